/*
 * When the boss battle cutscene ends, the door is hidden unless challenge 1 is unlocked.
 */
using UnityEngine;
using Dorradex.Managers;

public class SpiderBossRoomController : BossRoomController {
    [SerializeField] GameObject door;

    protected override void EndBossBattleCutscene() {
        base.EndBossBattleCutscene();

        if(!AppController.Instance.GetProgressionManager().GetChallenges().IsUnlocked(1)) {
            door.SetActive(false);
        }
    }
}
