/*
 * Adds the configured number of anomalies per world through the tree map manager on start, and
 * subtracts the same number on destroy.
 */
using Dorradex.Managers;
using UnityEngine;

public class VirusStrain10 : VirusStrain
{
    private int anomaliesPerWorldInc;

    private void Start()
    {
        anomaliesPerWorldInc = (int)virusData.variables[0];
        RunManager.Instance.GetTreeMapManager().IncreaseAnomalies(anomaliesPerWorldInc);
    }

    private void OnDestroy()
    {
        RunManager.Instance.GetTreeMapManager().IncreaseAnomalies(-anomaliesPerWorldInc);
    }

}
