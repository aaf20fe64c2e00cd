/*
 * Raises lightfist mark damage while one or no marked enemies are left and takes it back when more
 * than one remain, checking every physics step with incrementApplied keeping the increase from
 * stacking.
 */
using Dorradex.Managers;
using UnityEngine;

public class SpecimenSkill41 : Skill
{
    private int damageIncPerc;

    private Lightfist lightfist;
    private bool incrementApplied;
    private void Start()
    {
        lightfist = (Lightfist)player;
        damageIncPerc = (int)skillData.variables[0];
    }

    private void FixedUpdate()
    {
        // The two conditions exclude each other within a step, so at most one change happens per
        // step.
        if(!incrementApplied && lightfist.GetMarkedEnemiesLeft() <= 1)
        {
            lightfist.IncreaseMarkDamage(damageIncPerc);
            incrementApplied = true;
        }
        if (incrementApplied && lightfist.GetMarkedEnemiesLeft() > 1)
        {
            lightfist.IncreaseMarkDamage(-damageIncPerc);
            incrementApplied = false;
        }
    }
}
