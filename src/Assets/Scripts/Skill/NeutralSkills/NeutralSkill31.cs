/*
 * Counts non-minion enemy deaths inside a repeating time window. When the count reaches the
 * configured number, it strikes up to a tier-scaled number of nearby enemies with pooled lightning
 * damage sources. Update advances a shared timer that clears both the timer and the kill count
 * every killingTime seconds, so the kills have to land within one window. OnEnemyDeath, received
 * through the event manager, does the counting and the strikes, then resets the window after
 * firing. currNumTargets stays zero, and no strike lands, until UpdateSkillStackValues has run.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill31 : Skill
{
    // Static values
    private int damagePerc;
    private float killingTime;
    private int numEnemiesToKill;
    private int numTargets;
    private int numTargetsInc;

    // Dynamic values
    private int currNumTargets;
    private int enemiesKilled;
    private float timer;

    private int lightningStrikeId;

    // Variables
    [SerializeField] private GameObject lightningStrikeDS;

    protected void Start()
    {
        // Loads data from the SO
        damagePerc = (int)skillData.variables[0];
        killingTime = skillData.variables[1];
        numEnemiesToKill = (int)skillData.variables[2];
        numTargets = (int)skillData.variables[3];
        numTargetsInc = (int)skillData.variables[4];

        // One instance is created under playerRoot and registered with the pool manager, and the
        // returned id is what later GetDamageSource and RemoveDamageSource calls use.
        DamageSource lightningDS = Instantiate(lightningStrikeDS, playerRoot).GetComponent<DamageSource>();
        lightningStrikeId = poolManager.AddDamageSource(lightningDS.gameObject, 3, true);

        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    protected void Update()
    {
        timer += Time.deltaTime;
        // Elapsed time drops the kill count: with killingTime 5 and numEnemiesToKill 3, two kills
        // followed by a five second gap start the count over.
        if(timer >= killingTime)
        {
            ResetTimer();
        }
    }

    protected override void StopSkill()
    {
        base.StopSkill();
        ResetTimer();
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if(eventData.Enemy.IsMinion())
        {
            return;
        }

        enemiesKilled++;

        // If the limit of kills has been achieved, Eletric Burst it's fired
        if(enemiesKilled == numEnemiesToKill)
        {
            // Searches a radius of 30 around the dying enemy; when more enemies than
            // currNumTargets are found, the list order decides which ones are struck.
            List<EnemyBehaviour> targetEnemies = FindCloseEnemies(eventData.Enemy.GetPosition(), 30f);

            // Bounded by both the tier target count and the list size: 2 targets with 5 enemies
            // nearby strikes the first 2 entries.
            for(int i = 0; i < currNumTargets && i < targetEnemies.Count; i++)
            {
                if(targetEnemies.Count > 0)
                {
                    DamageSource ds = poolManager.GetDamageSource(lightningStrikeId);

                    ds.gameObject.SetActive(true);
                    // Each strike lands on the target's hitbox closest to the dead enemy,
                    // flattened to ground height.
                    Vector3 position = targetEnemies[i].GetClosestHitbox(eventData.Enemy.GetPosition()).transform.position;
                    position.y = 0;
                    ds.SetPosition(position);
                    // Damage is damagePerc percent of base attack damage, so 150 with a base of 20
                    // gives 30.
                    ds.SetDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
                    ds.ChangeEffect(skillObject.alteredState);
                }
            }

            ResetTimer();
        }
    }

    private void ResetTimer()
    {
        enemiesKilled = 0;
        timer = 0;
    }

    public override void UpdateSkillStackValues()
    {
        // Target count grows linearly with tier: numTargets 2 and numTargetsInc 1 give 4 at tier
        // 3.
        currNumTargets = numTargets + (skillObject.tier - 1) * numTargetsInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        // StopSkill clears the kill count and timer before the pooled strikes are removed.
        StopSkill();

        poolManager.RemoveDamageSource(lightningStrikeId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }
}
