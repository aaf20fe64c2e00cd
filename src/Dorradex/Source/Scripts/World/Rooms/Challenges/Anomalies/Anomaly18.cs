/*
 * Subscribes to player dashes and makes the player take a fixed, forced amount of health loss
 * whenever a dash leaves zero charges.
 */
using Dorradex.Managers;
using UnityEngine;

public class DashDoesDamageHandicap : RoomHandicap
{
    private int healthLostByDash;

    protected override void Start()
    {
        base.Start();

        // The configured value is cast to int, so any fraction is dropped.
        healthLostByDash = (int)challengeData[id].variables[0];

        eventBus.Subscribe<OnPlayerDash>(OnPlayerDash);
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnPlayerDash>(OnPlayerDash);
    }

    private void OnPlayerDash(OnPlayerDash eventData)
    {
        if (player.GetDashStats().currCharges == 0) // Only apply to the last
        {
            RunManager.Instance.GetActivePlayer().ForceReceiveDamage(healthLostByDash, true);
        }
    }
}
