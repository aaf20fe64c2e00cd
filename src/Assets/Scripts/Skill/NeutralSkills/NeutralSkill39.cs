/*
 * Gives each non-minion enemy death a tier-scaled percent chance to drop a pooled area of falling
 * bones at the enemy's position. Lifetime and tick time are set on the template before it is
 * registered with the pool. Position, damage, size and effect are set on each activation. Both
 * chance and size scale with tier.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill39 : Skill
{
    // Static values
    private int damagePerc;
    private float tickTime;
    private float size;
    private float lifeTime;
    private int chance; // in %
    private int chanceInc;
    private float sizeInc;

    // Dynmaic values
    private int currChance; // in %
    private float currSize;

    // Variables
    [SerializeField] private GameObject bonesRainDS;

    private int fallingBonesId;

    protected void Start()
    {
        // Loads data from the SO
        damagePerc = (int)skillData.variables[0];
        tickTime = skillData.variables[1];
        size = skillData.variables[2];
        lifeTime = skillData.variables[3];
        chance = (int)skillData.variables[4];
        chanceInc = (int)skillData.variables[5];
        sizeInc = skillData.variables[6];

        DamageSource fallingBones = Instantiate(bonesRainDS, playerRoot).GetComponent<DamageSource>();
        fallingBones.SetLifeTime(lifeTime);
        fallingBones.SetTickTime(tickTime);

        fallingBonesId = poolManager.AddDamageSource(fallingBones.gameObject, 3, true);

        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (eventData.Enemy.IsMinion())
        {
            return;
        }

        // Random.Range(0, 100) yields 0 to 99, so currChance 30 fires on 30 of the 100 values.
        if(Random.Range(0, 100) < currChance)
        {
            DamageSource ds = poolManager.GetDamageSource(fallingBonesId);

            ds.gameObject.SetActive(true);
            ds.SetPosition(eventData.Enemy.GetPosition());
            ds.SetDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
            // Size is set on every activation because currSize changes with tier.
            ds.SetSize(currSize);
            ds.ChangeEffect(skillObject.alteredState);
        }
    }

    public override void UpdateSkillStackValues()
    {
        currChance = chance + (skillObject.tier - 1) * chanceInc;
        // Both values grow linearly with tier: size 2 with sizeInc 0.5 gives 3 at tier 3.
        currSize = size + (skillObject.tier - 1) * sizeInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        poolManager.RemoveDamageSource(fallingBonesId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }
}
