/*
 * Lowers the player's dash regeneration by an amount that grows with tier. Each update backs out
 * the amount applied last time before applying the new one, and removal backs it out again.
 */
using UnityEngine;
using Dorradex.Managers;

public class NeutralSkill58 : Skill
{
    private int reduction;
    private int reductionInc;


    private int currReduction;

    private void Start()
    {
        reduction = (int)skillData.variables[0];
        reductionInc = (int)skillData.variables[1];
    }

    public override void UpdateSkillStackValues()
    {
        // This negates last update's reduction. On the first call currReduction is still 0, so
        // nothing is undone.
        player.ReduceDashRegen(-currReduction);
        currReduction = reduction + (skillObject.tier - 1) * reductionInc;
        player.ReduceDashRegen(currReduction);

    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        player.ReduceDashRegen(-currReduction);
    }


}
