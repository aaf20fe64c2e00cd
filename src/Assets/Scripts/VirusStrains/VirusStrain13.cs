/*
 * Makes the configured percentage of tree map nodes invisible while present, and sets it back to
 * zero on destroy.
 */
using Dorradex.Managers;
using UnityEngine;

public class VirusStrain13 : VirusStrain
{
    private int invisibleNodesPerc;

    private void Start()
    {
        invisibleNodesPerc = (int)virusData.variables[0];
        RunManager.Instance.GetTreeMapManager().SetInvisibleNodesPerc(invisibleNodesPerc);
    }

    private void OnDestroy()
    {
        RunManager.Instance.GetTreeMapManager().SetInvisibleNodesPerc(0);
    }

}
