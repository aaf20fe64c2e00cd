/*
 * When a projectile the player deflected hits an enemy, may spawn a pooled circular wave at the
 * hit point that deals a share of the player's base attack damage. The roll succeeds on currChance
 * out of 100. Each enemy that triggers a wave is kept in enemies for ResetTime seconds, so it
 * cannot trigger another wave in that window. Chance and wave size scale with the skill tier
 * through UpdateSkillStackValues.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill44 : Skill
{
    private int damagePerc;
    private int chance;
    private float size;
    private int chanceInc;
    private float sizeInc;

    [SerializeField] private GameObject attackCircleWaveDS;
    private int waveId;

    private int currChance;
    private float currSize;

    /// <summary>
    /// Enemies on cooldown; each entry is removed by its own coroutine after ResetTime.
    /// </summary>
    private List<EnemyBehaviour> enemies;

    private const float ResetTime = 1f;

    private void Start()
    {
        enemies = new List<EnemyBehaviour>();
        damagePerc = (int)skillData.variables[0];
        chance = (int)skillData.variables[1];
        size = skillData.variables[2];
        chanceInc = (int)skillData.variables[3];
        sizeInc = skillData.variables[4];

        DamageSource wave = Instantiate(attackCircleWaveDS, playerRoot).GetComponent<DamageSource>();
        waveId = poolManager.AddDamageSource(wave.gameObject, 4, true);

        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            // The cast relies on the Projectile damage type checked just above.
            ProjectileBehaviour projectile = (ProjectileBehaviour)eventData.DamageSource;

            // Integer Range(0, 100) returns 0 to 99, so a currChance of 25 passes on 25 of the 100
            // values.
            if (UnityEngine.Random.Range(0, 100) < currChance && projectile.IsDeflectedByPlayer() && !enemies.Contains(eventData.Enemy))
            {
                // The enemy is added before the wave spawns, so further hits on it within
                // ResetTime fail the Contains check.
                enemies.Add(eventData.Enemy);
                StartCoroutine(RemoveEnemyFromList(eventData.Enemy));

                DamageSource wave = RunManager.Instance.GetPoolManager().GetDamageSource(waveId);
                wave.gameObject.SetActive(true);
                wave.SetPosition(eventData.Enemy.GetLastHitPosition());
                wave.SetSize(currSize);
                wave.ChangeEffect(skillObject.alteredState);
                // damagePerc is a percentage: 50 with a base attack of 20 gives 20 * 50 * 0.01 =
                // 10.
                wave.SetDamage(player.GetBaseAttackDamage() * damagePerc * .01f, MutationFamily.Damage);
            }
        }
    }

    private IEnumerator RemoveEnemyFromList(EnemyBehaviour enemy)
    {
        yield return new WaitForSeconds(ResetTime);

        enemies.Remove(enemy);
    }

    public override void UpdateSkillStackValues()
    {
        // Tier 1 uses the base values; each later tier adds one increment to both chance and size.
        currChance = chance + ((skillObject.tier - 1) * chanceInc);
        currSize = size + ((skillObject.tier - 1) * sizeInc);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        poolManager.RemoveDamageSource(waveId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
}
