/*
 * Tells the wave manager to draw enemies from all worlds when loaded and again on every world
 * load, so the setting carries across worlds while the strain exists.
 */
using Dorradex.Managers;
using UnityEngine;

public class VirusStrain15 : VirusStrain
{
    private void Start()
    {
        eventManager.Subscribe<OnWorldLoaded>(OnWorldLoaded);
    }

    public override void Load()
    {
        base.Load();
        WorldManager.Instance.GetWaveManager().SetEnemiesFromAllWorlds(true);
    }

    private void OnWorldLoaded(OnWorldLoaded eventData)
    {
        WorldManager.Instance.GetWaveManager().SetEnemiesFromAllWorlds(true);
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
    }
}
