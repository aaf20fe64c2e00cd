/*
 * Sets the chance of champions in cell rooms, taken from the first data variable, when the strain
 * is loaded and again on every world load while the strain exists.
 */
using Dorradex.Managers;
using UnityEngine;

public class VirusStrain14 : VirusStrain
{
    private void Start()
    {
        eventManager.Subscribe<OnWorldLoaded>(OnWorldLoaded);
    }

    public override void Load()
    {
        base.Load();
        WorldManager.Instance.GetWaveManager().SetChampionsInCellRoomsChance((int)virusData.variables[0]);    
    }

    private void OnWorldLoaded(OnWorldLoaded eventData)
    {
        WorldManager.Instance.GetWaveManager().SetChampionsInCellRoomsChance((int)virusData.variables[0]);
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
    }

}
