/*
 * Turns on anomalies in boss rooms through the tree map manager while present, and turns them off
 * on destroy.
 */
using Dorradex.Managers;
using UnityEngine;

public class VirusStrain04 : VirusStrain
{
    private void Start()
    {
        RunManager.Instance.GetTreeMapManager().SetAnomaliesInBossRooms(true);
    }

    private void OnDestroy()
    {
        RunManager.Instance.GetTreeMapManager().SetAnomaliesInBossRooms(false);
    }


}
