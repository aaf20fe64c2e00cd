/*
 * Tracks a boss rush. Each finished boss battle counts as a boss or miniboss defeat, and every
 * second defeat advances the stage and records completed worlds on the run manager. Each shop room
 * spawns a reward orb whose reward depends on the current stage. The stage and both counters are
 * exposed as read-only properties.
 */
using Dorradex.Managers;
using UnityEngine;

public class BossRushManager : MonoBehaviour
{
    private IEventBus eventBus;

    private BossRushStage stage;
    private int bossDefeated;
    private int miniBossDefeated;

    [SerializeField] Transform rewardSpawn;
    [SerializeField] RewardOrb rewardOrbPrefab;

    void Start()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnBossBattleFinished>(OnBossBattleFinished);
        eventBus.Subscribe<OnRoomLoaded>(OnRoomLoaded);
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnBossBattleFinished>(OnBossBattleFinished);
        eventBus.Unsubscribe<OnRoomLoaded>(OnRoomLoaded);
    }

    private void OnBossBattleFinished(OnBossBattleFinished eventData)
    {
        if (eventData.Boss.IsBoss())
        {
            bossDefeated++;
        }
        else if (eventData.Boss.IsMiniboss())
        {
            miniBossDefeated++;
        }

        // The stage changes only when the combined total is exactly 2, 4, 6 or 8. Totals beyond 8
        // stay at Stage5, and reaching Stage5 does not update worlds completed.
        if (bossDefeated + miniBossDefeated == 2)
        {
            stage = BossRushStage.Stage2;
            RunManager.Instance.SetWorldsCompleted(1);
        }
        else if (bossDefeated + miniBossDefeated == 4)
        {
            stage = BossRushStage.Stage3;
            RunManager.Instance.SetWorldsCompleted(2);

        }
        else if (bossDefeated + miniBossDefeated == 6)
        {
            stage = BossRushStage.Stage4;
            RunManager.Instance.SetWorldsCompleted(3);
        }
        else if (bossDefeated + miniBossDefeated == 8)
        {
            stage = BossRushStage.Stage5;
        }

    }

    private void OnRoomLoaded(OnRoomLoaded eventData)
    {
        if (eventData.Room.GetRoomType() == RoomType.Shop)
        {
            RewardOrb rewardOrb = Instantiate(rewardOrbPrefab, WorldManager.Instance.GetEnemyRoot());
            rewardOrb.transform.position = rewardSpawn.position;

            // Stages 2 and 4 give an Evolution reward and stages 3 and 5 a Nucleolus; in any other
            // stage the orb is spawned but InitializeReward is not called.
            switch (stage)
            {
                case BossRushStage.Stage2:
                    rewardOrb.InitializeReward(RewardItemType.Evolution, false, World.None);

                    break;

                case BossRushStage.Stage3:
                    rewardOrb.InitializeReward(RewardItemType.Nucleolus, false, World.None);
                    break;

                case BossRushStage.Stage4:
                    rewardOrb.InitializeReward(RewardItemType.Evolution, false, World.None);
                    break;

                case BossRushStage.Stage5:
                    rewardOrb.InitializeReward(RewardItemType.Nucleolus, false, World.None);
                    break;
            }
        }
    }

    public BossRushStage Stage => stage;
    public int BossDefeated => bossDefeated;
    public int MiniBossDefeated => miniBossDefeated;
}
