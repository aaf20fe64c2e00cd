/*
 * A finished dash arms a window of dashTime seconds. The first player attack inside it fires up to
 * currNumProjectiles pooled shurikens, one per enemy within bounceRange of the player. Each
 * shuriken bounces between enemies and moves at half the deflect bullet speed, dealing a percent
 * of base attack damage. Firing closes the window at once; otherwise the delayed
 * CancelShootProjectile closes it.
 */
using UnityEngine;
using Dorradex.Managers;

public class NeutralSkill66 : Skill
{
    private int damagePerc;
    private int bounces;
    private float dashTime;
    private float bounceRange;
    private int numProjectiles;
    private int numProjectilesInc;

    private int projId;
    private int currNumProjectiles;

    private bool shootProjectile;

    [SerializeField]
    private GameObject shurikenDS;

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        bounces = (int)skillData.variables[1];
        dashTime = skillData.variables[2];
        bounceRange = skillData.variables[3];
        numProjectiles = (int)skillData.variables[4];
        numProjectilesInc = (int)skillData.variables[5];

        DamageSource damageSource = Instantiate(shurikenDS, playerRoot).GetComponent<DamageSource>();
        projId = poolManager.AddDamageSource(damageSource.gameObject, 3, true);

        eventManager.Subscribe<OnPlayerAttack>(OnPlayerAttack);
        eventManager.Subscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
    }

    private void OnPlayerDashFinished(OnPlayerDashFinished eventData)
    {
        shootProjectile = true;
        Invoke(nameof(CancelShootProjectile), dashTime);
    }

    private void CancelShootProjectile()
    {
        shootProjectile = false;
    }

    private void OnPlayerAttack(OnPlayerAttack eventData)
    {
        if (shootProjectile)
        {
            var closeEnemies = FindCloseEnemies(player.GetPosition(), bounceRange);

            // The count is the smaller of the two. For example, 2 enemies and 4 projectiles fire
            // 2. With no enemies nothing is fired, but the window is still used up below.
            for (int i = 0; i < closeEnemies.Count && i < currNumProjectiles; i++)
            {
                ProjectileBehaviour shuriken = (ProjectileBehaviour)poolManager.GetDamageSource(projId);
                shuriken.gameObject.SetActive(true);
                shuriken.SetEnemyBounces(bounces);

                // Each shuriken is aimed from the fire point at a different enemy's position.
                Vector3 direction = closeEnemies[i].GetPosition() - player.GetFirePoint().position;

                // With base attack 30 and damagePerc 50, each shuriken deals 15.
                shuriken.Shoot(player.GetFirePoint().position, direction, player.GetCurrentDeflectBulletSpeed() * 0.5f, player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage, true);
                shuriken.ChangeEffect(skillObject.alteredState);
            }

            // Closing the window here allows only one volley per dash. The pending delayed call
            // later just sets the flag false again.
            CancelShootProjectile();
        }
    }

    public override void UpdateSkillStackValues()
    {
        // numProjectiles 1, numProjectilesInc 1 and tier 3 give 3 shurikens.
        currNumProjectiles = numProjectiles + (skillObject.tier - 1) * numProjectilesInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        poolManager.RemoveDamageSource(projId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerAttack>(OnPlayerAttack);
        eventManager.Unsubscribe<OnPlayerDashFinished>(OnPlayerDashFinished);
    }
}
