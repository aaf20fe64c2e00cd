/*
 * Adds up the maximum and current health of every boss in the room and sends both totals to the
 * HUD, so all the bosses share one health bar.
 */
using UnityEngine;
using Dorradex.Managers;

public class BastionBossRoomController : BossRoomController {
    protected override void UpdateBossBar() {
        float maxhealth = 0;
        float currHealth = 0;

        foreach(var b in bosses) {
            maxhealth += b.GetMaxHealth();
            currHealth += b.GetCurrentHealth();
        }

        RunManager.Instance.GetUIManager().GetHudUI().UpdateBossHealthBar(currHealth, maxhealth);
    }
}
