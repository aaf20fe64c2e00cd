/*
 * Lowers the player's healing by the configured percentage on start and gives it back on destroy.
 */
using UnityEngine;

public class VirusStrain01 : VirusStrain
{
    private int healReductionPerc;

    private void Start()
    {
        healReductionPerc = (int)virusData.variables[0];
        player.IncreaseHealing(-healReductionPerc);
    }

    private void OnDestroy()
    {
        player.IncreaseHealing(healReductionPerc);
    }

}
