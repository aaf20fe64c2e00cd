/*
 * Sets anomalies per room to 2 on every world load while present; destroying the strain sets the
 * value back to 1.
 */
using Dorradex.Managers;
using UnityEngine;

public class VirusStrain11 : VirusStrain
{
    private void Start()
    {
        eventManager.Subscribe<OnWorldLoaded>(OnWorldLoaded);
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
        WorldManager.Instance.SetAnomaliesPerRoom(1);
    }

    private void OnWorldLoaded(OnWorldLoaded eventData)
    {
        WorldManager.Instance.SetAnomaliesPerRoom(2);
    }


}
