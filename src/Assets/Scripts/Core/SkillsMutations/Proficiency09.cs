/*
 * Raises the Slasher's active hits on kill by variables[0] when the component starts.
 */
using UnityEngine;

public class Proficiency09 : Proficiency
{
    private int activeHitsInc;

    private void Start()
    {
        activeHitsInc = (int)proficiencyData.variables[0];
        ((Slasher)player).IncreaseActiveHitOnKill(activeHitsInc);
    }

    private void OnDestroy()
    {
        ((Slasher)player).IncreaseActiveHitOnKill(0);
    }
}
