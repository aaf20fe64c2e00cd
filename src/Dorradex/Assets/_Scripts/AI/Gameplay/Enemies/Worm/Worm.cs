/*
 * Burrowing enemy that alternates between surfacing and digging. On surfacing it jumps to a floor
 * point near its target, faces it, re-enables its hitbox and HUD and starts Strike. Strike shows a
 * telegraph after 0.5 s and, one second later, locks rotation and plays the strike animation whose
 * event calls Shoot. Shoot hides the telegraph, enables the strike area, shakes the camera and
 * scatters randomly aimed projectiles, then schedules the dig after the exposed time. While
 * hidden, CheckState counts down a random dig time before surfacing again.
 */
using System.Collections;
using Dorradex.Managers;
using UnityEngine;

public class Worm : EnemyBehaviour
{
    #region STATS
    // -----------------------
    // VARIABLES
    // -----------------------

    // DATA
    private float minTimeDigging;
    private float maxTimeDigging;
    private int numBullets;
    private float bulletSpeedOffset;
    private float timeExposed;

    // RUNTIME
    private float timerDigging;
    /// <summary>
    /// True while dug in; it gates rotation in UpdateBehaviour and the dig countdown in CheckState.
    /// </summary>
    private bool isHidden;

    // -----------------------
    // CONFIG
    // -----------------------
    [Header("WORM")]
    [SerializeField] private ParticleSystem spawnPS;
    [SerializeField] private AreaBehaviour strikeDS;
    [SerializeField] private SpriteRenderer telegraph;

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
        minTimeDigging = enemyData.variables[0];
        maxTimeDigging = enemyData.variables[1];
        numBullets = (int)enemyData.variables[2];
        bulletSpeedOffset = enemyData.variables[3];
        timeExposed = enemyData.variables[4];
    }

    public override void Init()
    {
        base.Init();
        attackTimer = 0.2f; // Always attack as soon as it spawns
        isHidden = false;
        // Init surfaces the worm directly, so a fresh worm starts its first strike right away.
        ChangeOutsideMode();
    }

    // Enemy behaviour
    protected override void UpdateBehaviour()
    {
        CheckState();
        SpotTarget();
        if(!isHidden && basicStats.canRotate)
        {
            Rotate();
        }
    }

    // ----------- ENEMY ACTIONS ---------------------
    public override void Shoot()
    {
        base.Shoot();

        audioEntity.Play("strike", transform.position);
        telegraph.gameObject.SetActive(false);

        strikeDS.SetDamage(GetCurrentDamage(), MutationFamily.None);
        strikeDS.gameObject.SetActive(true);

        RunManager.Instance.GetEffectManager().ShakeCamera(0.15f, 0.4f, 40);
        // Attack with projectiles
        for (int i = 0; i < numBullets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            if (ds != null && ds.GetDamageType() == DamageType.Projectile)
            {
                ds.gameObject.SetActive(true);
                ProjectileBehaviour p = (ProjectileBehaviour)ds;

                // Rand direction
                Vector3 shootDirection = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up) * rotationRoot.forward;

                // Rand bullet speed
                float bulletSpeed = GetCurrentBulletSpeed() + Random.Range(-bulletSpeedOffset, bulletSpeedOffset);
                p.Shoot(firePoint.position, shootDirection, bulletSpeed, GetCurrentDamage(), MutationFamily.None, true);
            }
        }

        EndAttack();

        // ChangeDigMode runs by name after timeExposed seconds, leaving the worm hittable for that
        // window.
        Invoke("ChangeDigMode", timeExposed);
    }

    // ------------- ENEMY STATUS -------------

    private void CheckState()
    {
        if (isHidden)
        {
            timerDigging -= Time.deltaTime;
            if (timerDigging <= 0)
            {
                ChangeOutsideMode();
            }
        }
    }
    
    private void ChangeDigMode()
    {
        isHidden = true;

        spawnPS.Play();
        anim.Play("Hide");
        // Rolled once per dig, e.g. somewhere between 2 and 5 seconds when the data gives 2 and 5,
        // and counted down by CheckState.
        timerDigging = Random.Range(minTimeDigging, maxTimeDigging);

        audioEntity.Play("dig", transform.position);

        // The hitbox and HUD stay off until ChangeOutsideMode turns them back on.
        hitBox.enabled = false;

        enemyHud.EnableHud(false);
    }

    private void ChangeOutsideMode()
    {
        // Spawn in floor point
        transform.position = WorldManager.Instance.GetFloorPoint(target, 4, false, true);
        // Rotate towards player
        Vector3 diff = target - transform.position;
        rotationRoot.localRotation = Quaternion.LookRotation(diff, rotationRoot.up);

        hitBox.enabled = true;

        
        SetCanRotate(true);
        mesh.SetActive(true);

        enemyHud.EnableHud(true);

        // Reset attack
        attackTimer = 0.2f;
        isHidden = false;
        anim.Play("Appear");
        spawnPS.Play();
        AttackTrigger();
        audioEntity.Play("dig", transform.position);
    }

    protected override void AttackTrigger()
    {
        base.AttackTrigger();
        // Runs the telegraph-then-strike sequence; Shoot is reached only when the strike animation
        // fires its event.
        StartCoroutine(Strike());
    }

    private IEnumerator Strike()
    {
        yield return new WaitForSeconds(0.5f);
        telegraph.gameObject.SetActive(true);
        yield return new WaitForSeconds(1f);

        SetCanRotate(false);
        anim.Play("Strike");
    }
    #endregion
}
