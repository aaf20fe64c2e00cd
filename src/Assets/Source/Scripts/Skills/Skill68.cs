/*
 * Every enemy death, minions included, restores a tier-scaled number of dash charges.
 */
using UnityEngine;
using Dorradex.Managers;

public class NeutralSkill68 : Skill
{
    private int chargesToRestore;
    private int chargesToRestoreInc;


    private int currChargesToRestore;

    private void Start()
    {
        chargesToRestore = (int)skillData.variables[0];
        chargesToRestoreInc = (int)skillData.variables[1];

        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        player.IncreaseDashCharge(currChargesToRestore);
    }

    public override void UpdateSkillStackValues()
    {
        // chargesToRestore 1, chargesToRestoreInc 1 and tier 3 give 3 charges per kill.
        currChargesToRestore = chargesToRestore + (skillObject.tier - 1) * chargesToRestoreInc;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }
}
