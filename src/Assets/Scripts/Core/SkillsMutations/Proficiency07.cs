/*
 * Raises the Slasher's rage by variables[0] on start and takes the same amount back on destroy.
 */
using UnityEngine;

public class Proficiency07 : Proficiency
{
    private int rageIncPerc;

    private void Start()
    {
        this.rageIncPerc = (int)proficiencyData.variables[0];
        ((Slasher)player).IncreaseRage(rageIncPerc);
    }

    private void OnDestroy()
    {
        ((Slasher)player).IncreaseRage(-rageIncPerc);
    }
}
