/*
 * Every hit the player takes lowers max health by a fixed amount for as long as the strain exists.
 * The running total is kept on the virus strains manager, so a new instance reapplies it in Start.
 * Destroying the strain gives all of it back and zeroes the shared total.
 */
using Dorradex.Managers;
using UnityEngine;

public class VirusStrain05 : VirusStrain
{
    private int maxHealthRedPerc;
    private int totalMaxHealthRed;
    private ProgressionManager progressionManager;

    private void Start()
    {
        maxHealthRedPerc = (int)virusData.variables[0];
        progressionManager = AppController.Instance.GetProgressionManager();

        totalMaxHealthRed = RunManager.Instance.GetVirusStrainsManager().TotalMaxHealthRed;
        player.IncreaseMaxHealth(-totalMaxHealthRed, false);

        eventManager.Subscribe<OnPlayerDamageReceived>(OnPlayerDamageReceived);
    }

    private void OnDestroy()
    {
        player.IncreaseMaxHealth(totalMaxHealthRed, false);
        RunManager.Instance.GetVirusStrainsManager().TotalMaxHealthRed = 0;

        eventManager.Unsubscribe<OnPlayerDamageReceived>(OnPlayerDamageReceived);
    }

    private void OnPlayerDamageReceived(OnPlayerDamageReceived eventData)
    {
        // Example: 5 per hit and three hits make the total 15, so max health ends up 15 lower.
        totalMaxHealthRed += maxHealthRedPerc;
        player.IncreaseMaxHealth(-maxHealthRedPerc, false);

        RunManager.Instance.GetVirusStrainsManager().TotalMaxHealthRed = totalMaxHealthRed;
    }

}
