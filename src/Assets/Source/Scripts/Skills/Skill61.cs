/*
 * When one of the player's main weapons hits an enemy that has no other enemy within
 * isolatedRadius, a chance roll may spawn a spike strike at the enemy's last hit position. The
 * spike deals a tier-scaled percent of base attack damage. A struck enemy goes into a list for
 * ResetTime seconds, and while listed it cannot trigger another spike.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class NeutralSkill61 : Skill
{
    /// <summary>
    /// Seconds an enemy stays in the list after triggering a spike.
    /// </summary>
    private const float ResetTime = 1f;

    private int damagePerc;
    private float isolatedRadius;
    private int chance;
    private int damagePercInc;


    private int spikeId;

    [SerializeField]
    private GameObject spikeStrikeDS;

    private int currDamagePerc;

    private List<EnemyBehaviour> enemies;

    private void Start()
    {
        enemies = new List<EnemyBehaviour>();

        damagePerc = (int)skillData.variables[0];
        isolatedRadius = skillData.variables[1];
        chance = (int)skillData.variables[2];
        damagePercInc = (int)skillData.variables[3];

        DamageSource damageSource = Instantiate(spikeStrikeDS, playerRoot).GetComponent<AreaBehaviour>();
        spikeId = poolManager.AddDamageSource(damageSource.gameObject, 3, true);

        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // Any enemy found around the hit enemy's position means it is not isolated, and the
        // handler ends.
        if (FindCloseEnemies(eventData.Enemy.GetPosition(), isolatedRadius).Count > 0)
        {
            return;
        }

        // Random.Range with ints returns 0–99, so a chance of 25 passes on 25 values. A chance of
        // 100 or more always passes, and 0 or less never does.
        if (Random.Range(0, 100) < chance && player.GetMainWeapons().Contains(eventData.DamageSource) && !enemies.Contains(eventData.Enemy))
        {
            enemies.Add(eventData.Enemy);
            // The coroutine removes this enemy after ResetTime, which lets it trigger again.
            StartCoroutine(RemoveEnemyFromList(eventData.Enemy));

            DamageSource damageSource = poolManager.GetDamageSource(spikeId);
            damageSource.gameObject.SetActive(true);
            damageSource.SetPosition(eventData.Enemy.GetLastHitPosition(true));
            // Base attack 40 and currDamagePerc 150 give 40 × 150 × 0.01 = 60.
            damageSource.SetDamage(player.GetBaseAttackDamage() * currDamagePerc * 0.01f, MutationFamily.Damage);
            damageSource.ChangeEffect(skillObject.alteredState);
        }
    }

    private IEnumerator RemoveEnemyFromList(EnemyBehaviour enemy)
    {
        yield return new WaitForSeconds(ResetTime);
        enemies.Remove(enemy);
    }

    public override void UpdateSkillStackValues()
    {
        currDamagePerc = damagePerc + (skillObject.tier - 1) * damagePercInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        poolManager.RemoveDamageSource(spikeId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
}
