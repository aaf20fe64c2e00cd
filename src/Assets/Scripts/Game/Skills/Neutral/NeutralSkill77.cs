/*
 * Publishes the deflect bonuses at the start of every room: a damage percentage and a cooldown
 * reduction percentage, both growing with skill tier. Listeners receive whatever
 * UpdateSkillStackValues last computed.
 */
using Dorradex.Managers;

#pragma warning disable 1591

public class NeutralSkill77 : Skill
{
    private int damagePerc;
    private int cooldownRedPerc;
    private int damagePercInc;
    private int cooldownRedPercInc;
    private int currDamagePerc;
    private int currCooldownRedPerc;


    private void Start()
    {
        damagePerc = (int) skillData.variables[0];
        cooldownRedPerc = (int) skillData.variables[1];
        damagePercInc = (int) skillData.variables[2];
        cooldownRedPercInc = (int) skillData.variables[3];

        eventManager.Subscribe<OnRoomStarted>(OnRoomStarted);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnRoomStarted>(OnRoomStarted);
    }

    private void OnRoomStarted(OnRoomStarted eventData)
    {
        // Because this is republished each room, a tier change reaches listeners at the next room
        // start.
        eventManager.Publish(new OnDeflectableStatsChanged(currDamagePerc, currCooldownRedPerc));
    }

    public override void UpdateSkillStackValues()
    {
        currDamagePerc = damagePerc + (skillObject.tier - 1) * damagePercInc;
        // Example: cooldownRedPerc 10, cooldownRedPercInc 5, tier 2 gives 15 percent.
        currCooldownRedPerc = cooldownRedPerc + (skillObject.tier - 1) * cooldownRedPercInc;
    }
}
