/*
 * Makes parried projectiles pierce. When a piercing projectile that the player deflected hits an
 * enemy, it gains bonus deflect damage and the skill's altered state. OnPlayerParry sets the
 * piercing, and OnEnemyHit adds the damage.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill07 : Skill
{
    private int extraDamagePerc, extraDamagePercInc, currExtraDamagePerc;

    private void Start()
    {
        extraDamagePerc = (int)skillData.variables[0];
        extraDamagePercInc = (int)skillData.variables[1];

        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        // Non-projectile parries are ignored; the cast relies on projectile sources being
        // ProjectileBehaviour.
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            ((ProjectileBehaviour)eventData.DamageSource).ChangePierce(true);
        }
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            ProjectileBehaviour projectile = ((ProjectileBehaviour)eventData.DamageSource);
            // Both checks are needed: piercing alone is not enough, so piercing projectiles the
            // player did not deflect gain nothing.
            if (projectile.IsPiercing() && projectile.IsDeflectedByPlayer())
            {
                // The bonus is added to the damage the projectile already carries, so each further
                // pierced enemy raises it again; 10 damage with a 5 bonus becomes 15, then 20.
                projectile.SetDamage(projectile.GetDamage() + (player.GetBaseDeflectDamage() * currExtraDamagePerc * 0.01f),
                    MutationFamily.Deflect);
                projectile.ChangeEffect(skillObject.alteredState);
            }
        }
    }

    public override void UpdateSkillStackValues()
    {
        // extraDamagePerc 10, extraDamagePercInc 5 and tier 3 give 10 + 2 × 5 = 20 percent.
        currExtraDamagePerc = extraDamagePerc + (skillObject.tier - 1) * extraDamagePercInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }
}
