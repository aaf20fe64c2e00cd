/*
 * Restores dash charges once per deflect, after enough parries land within it. OnPlayerDeflect
 * resets the counter and the once-only flag. OnPlayerParry counts every parry, whatever its damage
 * type.
 */
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill08 : Skill
{
    private int bulletsToDeflect, chargesToRestore, bulletsToDeflectRed, currBulletsToDeflect;
    private bool alreadyDeflected;
    private int counter;

    private void Start()
    {
        bulletsToDeflect = (int)skillData.variables[0];
        chargesToRestore = (int)skillData.variables[1];
        bulletsToDeflectRed = (int)skillData.variables[2];

        eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    private void OnPlayerDeflect(OnPlayerDeflect eventData)
    {
        alreadyDeflected = false;
        counter = 0;
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        counter++;
        // The flag limits the restore to once per deflect, even though counter keeps rising past
        // the threshold.
        if (alreadyDeflected == false && counter >= currBulletsToDeflect)
        {
            alreadyDeflected = true;
            player.IncreaseDashCharge(chargesToRestore);
        }
    }

    public override void UpdateSkillStackValues()
    {
        // The requirement falls with tier: bulletsToDeflect 5, bulletsToDeflectRed 1 and tier 3
        // need 5 − 2 = 3 parries.
        currBulletsToDeflect = bulletsToDeflect - (skillObject.tier - 1) * bulletsToDeflectRed;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
        eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }
}
