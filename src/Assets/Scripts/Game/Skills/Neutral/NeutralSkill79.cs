/*
 * When one of the player's main weapons hits an enemy, deals an extra hit equal to a percentage of
 * the player's missing health. The extra hit goes through a separate damage source built from the
 * run's forced player template. The percentage grows with skill tier.
 */
using Dorradex.Managers;

#pragma warning disable 1591

public class NeutralSkill79 : Skill
{
    private int damagePerc;
    private int damagePercInc;
    private int currDamagePerc;

    private DamageSource forcedDS;


    private void Start()
    {
        damagePerc = (int)skillData.variables[0];
        damagePercInc = (int)skillData.variables[1];

        forcedDS = Instantiate(RunManager.Instance.GetForcedDS(Source.Player), playerRoot);
        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();

        Destroy(forcedDS.gameObject);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        if (player.GetMainWeapons().Contains(eventData.DamageSource))
        {
            var currHealth = player.GetBasicStats().currentHealth;
            var maxHealth = player.GetBaseMaxHealth();
            // Example: max health 100, current health 60, 15 percent gives 40 * 15 * 0.01 = 6.
            var dmg = (maxHealth - currHealth) * currDamagePerc * 0.01f;

            // At full health the missing amount is zero, so no extra hit happens.
            if (dmg > 0)
            {
                forcedDS.SetDamage(dmg, MutationFamily.Support);
                forcedDS.ChangeEffect(skillObject.alteredState);
                // Damage is dealt first, then the altered-state effect is applied to the enemy's
                // hitbox.
                eventData.Enemy.ReceiveDamage(forcedDS);
                forcedDS.ApplyEffect(eventData.Enemy.GetHitBox());
            }
        }
    }

    public override void UpdateSkillStackValues()
    {
        currDamagePerc = damagePerc + (skillObject.tier - 1) * damagePercInc;
    }
}
