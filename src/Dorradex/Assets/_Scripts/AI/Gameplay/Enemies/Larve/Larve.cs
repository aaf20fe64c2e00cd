/*
 * Small enemy spawned by the hive that fires single pooled projectiles at its target through an
 * animation event. An elite larva also blinks from Init and, on death, turns into an area
 * explosion whose damage and size come from enemy data. The explosion object is created once in
 * Start and kept inactive. RemoveAnyActiveRef cleans it up either immediately or after it
 * finishes.
 */
using UnityEngine;

public class Larve : EnemyBehaviour
{
    #region STATS
    // -----------------------
    // VARIABLES
    // -----------------------

    // DATA
    private float explosionDamageMult = 0;
    private float explosionRange = 0;

    // RUNTIME
    private AreaBehaviour explosion;

    // -----------------------
    // CONFIG
    // -----------------------
    [Header("LARVE")]
    [SerializeField] private GameObject enemyExplosion;
    [SerializeField] private ParticleSystem blinkPS;
    #endregion

    #region UNITY_EVENTS
    // -----------------------
    // UNITY EVENTS
    // -----------------------
    #endregion

    #region ENEMY_BEHAVIOUR
    // -----------------------
    // ENEMY BEHAVIOUR
    // -----------------------

    // Cache enemy stats
    protected override void GetStatsData()
    {
        base.GetStatsData();

        // Both values pass through an int cast, so fractions are dropped: a multiplier of 2.5 is
        // stored as 2.
        explosionDamageMult = (int)enemyData.variables[0];
        explosionRange = (int)enemyData.variables[1];
    }

    protected override void Start()
    {
        base.Start();
        // Instantiate explosions
        if(enemyExplosion != null)
        {
            // Created up front and left inactive so KillEnemy only has to enable and configure it.
            explosion = Instantiate(enemyExplosion, entityRoot).GetComponent<AreaBehaviour>();
            explosion.gameObject.SetActive(false);
        }
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        // Remove active explotions
        if (explosion != null)
        {
            // Still exploding: destroy it once it is disabled
            if (explosion.gameObject.activeSelf )
            {
                explosion.DestroyOnDisable = true;
            }
            else
            {
                Destroy(explosion.gameObject);
            }
        }
    }

    public override void Init()
    {
        base.Init();
        if (IsElite())
        {
            blinkPS.Play();
        }
    }

    public override void Shoot()
    {
        base.Shoot();
        DamageSource g = poolManager.GetDamageSource(damageSourceId);

        // A pooled source that is missing or is not a projectile is skipped, but EndAttack below
        // still ends the attack.
        if (g != null && g.GetDamageType() == DamageType.Projectile)
        {
            g.gameObject.SetActive(true);
            Vector3 shootDirection = target - transform.position;

            ((ProjectileBehaviour)g).Shoot(firePoint.position, shootDirection, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);
        }

        EndAttack();
    }

    public override void KillEnemy(DamageSource ds)
    {
        base.KillEnemy(ds);
        // Only explode if it is an elite
        if (IsElite() && explosion != null)
        {
            audioEntity.Play("explode");
            
            explosion.gameObject.SetActive(true);
            explosion.SetPosition(transform.position);
            // Damage is scaled from the current attack damage: 10 damage with a multiplier of 3
            // deals 30.
            explosion.SetDamage(GetCurrentDamage() * explosionDamageMult, MutationFamily.None);
            explosion.SetSize(explosionRange);
        }
    }
    #endregion
}
