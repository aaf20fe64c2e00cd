/*
 * Raises the player's damage taken by passing a negative reduction on start, and reverses it on
 * destroy.
 */
using UnityEngine;

public class VirusStrain09 : VirusStrain
{
    private int damageTakenIncPerc;

    private void Start()
    {
        damageTakenIncPerc = (int)virusData.variables[0];
        player.ReduceDamageTaken(-damageTakenIncPerc);
    }

    private void OnDestroy()
    {
        player.ReduceDamageTaken(damageTakenIncPerc);
    }
}
