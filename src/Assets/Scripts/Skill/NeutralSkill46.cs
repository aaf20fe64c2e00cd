/*
 * On each use of the player's active ability, drops up to currProjectiles pooled projectiles, 0.15
 * seconds apart, onto randomly chosen enemies within range of the player. Each shot re-reads the
 * pool and the nearby enemies, so targets follow the player's current position. A shot is skipped,
 * but still costs its delay, when the pool returns nothing or no enemy is in range.
 */
using Dorradex.Managers;
using System.Collections;
using UnityEngine;

public class NeutralSkill46 : Skill
{
    private int damagePerc;
    private float range;
    private int initProjectiles;
    private int projectilesInc;
    private int currProjectiles;

    [SerializeField] private GameObject flyingProjectileDS;
    private int projectileId;

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        range = skillData.variables[1];
        initProjectiles = (int)skillData.variables[2];
        projectilesInc = (int)skillData.variables[3];

        DamageSource projectile = Instantiate(flyingProjectileDS, playerRoot).GetComponent<DamageSource>();
        projectileId = poolManager.AddDamageSource(projectile.gameObject, 3, true);

        eventManager.Subscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
    }

    private void OnPlayerActiveUsed(OnPlayerActiveUsed eventData)
    {
        // Each activation starts its own coroutine, so rapid uses run storms side by side.
        StartCoroutine(MissileStorm());
    }

    private IEnumerator MissileStorm()
    {
        for (int i = 0; i < currProjectiles; i++)
        {
            DamageSource projectile = poolManager.GetDamageSource(projectileId);
            var enemies = FindCloseEnemies(player.GetPosition(), range);

            if (projectile != null && enemies.Count > 0)
            {
                projectile.gameObject.SetActive(true);
                // Integer Random.Range excludes the upper bound, so any index from 0 to Count - 1
                // may be picked.
                projectile.SetPosition(enemies[Random.Range(0, enemies.Count)].GetParticlesRoot().position);
                projectile.SetDamage(player.GetBaseAttackDamage() * damagePerc * .01f, MutationFamily.Damage);
                projectile.ChangeEffect(skillObject.alteredState);
            }

            yield return new WaitForSeconds(.15f);
        }
    }

    public override void UpdateSkillStackValues()
    {
        // With 3 initial projectiles and 1 per tier, tier 4 fires 3 + 3 * 1 = 6.
        currProjectiles = initProjectiles + ((skillObject.tier - 1) * projectilesInc);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        poolManager.RemoveDamageSource(projectileId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnPlayerActiveUsed>(OnPlayerActiveUsed);
    }
}
