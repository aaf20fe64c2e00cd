/*
 * Each frame, gives Lightfist a damage-taken reduction while at least one marked enemy is closer
 * than the configured distance, and removes it once none are. The reductionApplied flag keeps it
 * from being added or removed more than once per change.
 */
using UnityEngine;

public class Proficiency29 : Proficiency
{
    private int damageTakenRedPerc;
    private float distance;
    private bool reductionApplied;

    private void Start()
    {
        damageTakenRedPerc = (int)proficiencyData.variables[0];
        distance = proficiencyData.variables[1];
    }

    private void Update()
    {
        foreach (LightfistMark mark in ((Lightfist)player).GetMarkedEnemies())
        {
            if (Vector3.Distance(player.GetPosition(), mark.GetEnemy().GetPosition()) < distance) {
                if (!reductionApplied)
                {
                    player.ReduceDamageTaken(damageTakenRedPerc);
                    reductionApplied = true;
                }

                // Returning after the first close mark means the removal below only runs when no
                // marked enemy is within range.
                return;
            }
        }

        if (reductionApplied)
        {
            player.ReduceDamageTaken(-damageTakenRedPerc);
            reductionApplied = false;
        }
    }

}
