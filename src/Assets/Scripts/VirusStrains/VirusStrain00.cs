/*
 * Hides the enemy and player HUDs by setting their alpha to zero while the strain exists, and
 * restores full alpha on destroy.
 */
using Dorradex.Managers;
using UnityEngine;

public class VirusStrain00 : VirusStrain
{
    private void Start()
    {
        RunManager.Instance.GetUIManager().GetHudUI().GetEnemeyHUD().alpha = 0;
        RunManager.Instance.GetUIManager().GetHudUI().GetPlayerHUD().alpha = 0;
    }

    private void OnDestroy()
    {
        RunManager.Instance.GetUIManager().GetHudUI().GetEnemeyHUD().alpha = 1;
        RunManager.Instance.GetUIManager().GetHudUI().GetPlayerHUD().alpha = 1;
    }
}
