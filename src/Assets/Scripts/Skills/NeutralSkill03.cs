/*
 * Counts projectile parries within each deflect and gives the player a force field when the count
 * reaches a threshold. The field lasts longer at higher tiers. OnPlayerDeflect resets the counter,
 * and OnPlayerParry increments it.
 */
using Dorradex.Managers;

public class NeutralSkill03 : Skill
{
    private int currBulletsDeflected, numBulletsDeflected;
    private float initDuration, durationInc, currDuration;

    private void Start()
    {
        numBulletsDeflected = (int)skillData.variables[0];
        initDuration = skillData.variables[1];
        durationInc = (int)skillData.variables[2];

        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        currBulletsDeflected = 0;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile)
        {
            // Parries of non-projectile sources neither count nor trigger the field.
            currBulletsDeflected++;
            // The check is equality, so the field triggers once per deflect on exactly the
            // threshold parry, and later parries go past it.
            if (currBulletsDeflected == numBulletsDeflected)
            {
                player.GetAlteredStates().ApplyForceField(currDuration);                
            }
        }
    }

    public override void UpdateSkillStackValues()
    {
        // initDuration 2, durationInc 1 and tier 2 give 2 + 1 × 1 = 3.
        currDuration = initDuration + (skillObject.tier - 1) * durationInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
