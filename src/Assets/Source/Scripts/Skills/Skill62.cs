/*
 * When a projectile the player deflected hits an enemy, a roll against a tier-scaled chance may
 * spawn a pooled explosion at the projectile's position. The explosion deals damagePerc of base
 * deflect damage. Only the chance grows with tier, and the explosion size is set once in Start.
 */
using UnityEngine;
using Dorradex.Managers;

public class NeutralSkill62 : Skill
{
    private int damagePerc;
    private float size;
    private int initChance;
    private int chanceInc;


    private int explosionId;
    private int currChance;

    [SerializeField]
    private GameObject explosionDS;

    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        size = skillData.variables[1];
        initChance = (int)skillData.variables[2];
        chanceInc = (int)skillData.variables[3];

        DamageSource damageSource = Instantiate(explosionDS, playerRoot).GetComponent<AreaBehaviour>();
        // Size is set on the instance before it is handed to the pool, not on each spawn.
        damageSource.SetSize(size);
        explosionId = poolManager.AddDamageSource(damageSource.gameObject, 3, true);

        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            // The cast relies on a Projectile damage type meaning the source is a
            // ProjectileBehaviour.
            ProjectileBehaviour playerProjectile = (ProjectileBehaviour)eventData.DamageSource;

            // Projectiles that the player did not deflect never trigger the roll.
            if (playerProjectile.IsDeflectedByPlayer() && Random.Range(0, 100) < currChance)
            {
                DamageSource damageSource = poolManager.GetDamageSource(explosionId);
                damageSource.gameObject.SetActive(true);
                damageSource.SetPosition(playerProjectile.GetPosition());
                damageSource.SetDamage(player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect);
                damageSource.ChangeEffect(skillObject.alteredState);
            }
        }
    }

    public override void UpdateSkillStackValues()
    {
        // initChance 10, chanceInc 5 and tier 3 give 20, which is compared against a roll of 0–99.
        currChance = initChance + (skillObject.tier - 1) * chanceInc;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        poolManager.RemoveDamageSource(explosionId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
}
