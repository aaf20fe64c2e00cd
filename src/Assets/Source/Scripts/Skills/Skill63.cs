/*
 * Lengthens the player's hit invulnerability time by a tier-scaled percent of the value read at
 * Start. Removal restores that value.
 */
using UnityEngine;
using Dorradex.Managers;

public class NeutralSkill63 : Skill
{

    private int initPerc;
    private int percInc;


    private int currPerc;
    private float initHitInvTime;

    private void Start()
    {
        initPerc = (int)skillData.variables[0];
        percInc = (int)skillData.variables[1];

        // Calling GetHitInvTime now is safe, because it won't be modified
        initHitInvTime = player.GetHitInvTime();
    }

    public override void UpdateSkillStackValues()
    {
        currPerc = initPerc + (skillObject.tier - 1) * percInc;
        // The percent is applied to initHitInvTime each time, so updates don't compound. For
        // example, 0.5 s at 20% gives 0.6 s.
        player.SetHitInvTime(initHitInvTime + (initHitInvTime * currPerc * 0.01f));
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        player.SetHitInvTime(initHitInvTime);
    }
}
