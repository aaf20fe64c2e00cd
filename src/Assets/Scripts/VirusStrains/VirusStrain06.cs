/*
 * Lowers the player's active charge by the configured percentage on start and restores it on
 * destroy.
 */
using UnityEngine;

public class VirusStrain06 : VirusStrain
{
    private int activeChargeRedPerc;

    void Start()
    {
        activeChargeRedPerc = (int)virusData.variables[0];
        player.IncreaseActiveCharge(-activeChargeRedPerc);
    }

    private void OnDestroy()
    {
        player.IncreaseActiveCharge(activeChargeRedPerc);
    }

}
