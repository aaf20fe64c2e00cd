/*
 * Gives every projectile the player parries a number of enemy bounces that grows with tier.
 */
using Dorradex.Managers;

public class NeutralSkill02 : Skill
{
    private int initBounces, bouncesInc, currBounces;

    private void Start()
    {
        initBounces = (int)skillData.variables[0];
        bouncesInc = (int)skillData.variables[1];

        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        // Parries of non-projectile sources are ignored, and the cast relies on projectile sources
        // being ProjectileBehaviour.
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            ((ProjectileBehaviour)eventData.DamageSource).SetEnemyBounces(currBounces);
        }
    }

    public override void UpdateSkillStackValues()
    {
        // initBounces 1, bouncesInc 1 and tier 3 give 1 + 1 × 2 = 3 bounces.
        currBounces = initBounces + bouncesInc * (skillObject.tier - 1);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
