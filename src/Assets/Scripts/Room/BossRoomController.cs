/*
 * Drives a boss or miniboss room from its intro cutscene to the exit. Create arms the cutscene
 * trigger and subscribes to events. When that trigger fires, StartBossBattleCutscene moves the
 * camera, spawns the bosses and starts the music and health bar, which OnEnemyHit keeps current.
 * OnWavesFinished ends the fight through EndBossBattleCutscene, which drops rewards and counts
 * them in rewardsDrop. Each OnRewardItemPicked lowers that count, and at zero it opens the exit
 * pod or leaves the room. Boss Rush skips rewards and leaves right after the fight.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BossRoomController : RoomController
{
    [Header("BOSS ROOM")]
    [SerializeField]
    protected float bossSpawnDuration;
    [SerializeField]
    protected GameObject exitPod;
    [SerializeField]
    protected Collider oneWayCollider;
    [SerializeField]
    protected Collider cutsceneTrigger;
    [SerializeField]
    protected Transform cutsceneWaypoint;
    [SerializeField]
    protected GameObject shop;
    [SerializeField]
    protected List<Boss> bosses;

    /// <summary>
    /// The trigger that OnCutsceneTriggered compares against; it starts as cutsceneTrigger.
    /// </summary>
    protected Collider currCutsceneTrigger;

    /// <summary>
    /// Rewards still waiting to be picked; the way out opens only when picks bring this to zero or
    /// below.
    /// </summary>
    protected int rewardsDrop;

    protected PlayerBehaviour player;

    protected LevelCamera levelCamera;

    [Header("BossRush")]
    [SerializeField]
    private World world;

    /// <summary>
    /// True only when the room type is Boss; it selects boss rather than miniboss music and
    /// rewards.
    /// </summary>
    protected bool isBoss;
    protected int currBoss;

    protected override void Awake()
    {
        base.Awake();

        player = RunManager.Instance.GetActivePlayer();
        levelCamera = RunManager.Instance.GetLevelCamera();
        currCutsceneTrigger = cutsceneTrigger;
    }

    public override void Create(int difficulty)
    {
        base.Create(difficulty);

        isBoss = roomType == RoomType.Boss;
        currCutsceneTrigger.gameObject.SetActive(true);
        if (shop != null)
        {
            // The shop is shown only when DNA upgrade 36 is unlocked.
            shop.SetActive(AppController.Instance.GetProgressionManager().GetDnaUpgrades().IsUnlocked(36));
        }

        eventBus.Subscribe<OnCutsceneTriggered>(OnCutsceneTriggered);
        eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);
        eventBus.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    protected override void OnRoomUnloaded(OnRoomUnloaded eventData)
    {
        base.OnRoomUnloaded(eventData);

        eventBus.Unsubscribe<OnCutsceneTriggered>(OnCutsceneTriggered);
        eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
        eventBus.Unsubscribe<OnRewardItemPicked>(OnRewardItemPicked);
        eventBus.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }

    protected virtual IEnumerator StartBossBattleCutscene()
    {
        eventBus.Publish(new OnCutsceneStarted());

        if (oneWayCollider)
        {
            oneWayCollider.gameObject.SetActive(true);
        }

        levelCamera.SetNewWaypoint(cutsceneWaypoint, 2);

        yield return new WaitForSeconds(1);

        InitBosses();

        if (isBoss)
        {
            StartCoroutine(AppController.Instance.GetSoundtrackManager().StopAllSongs(1));
        }

        // The one-second wait above counts toward bossSpawnDuration. For example, a duration of 3
        // gives 1 s before InitBosses and 2 s after it.
        yield return new WaitForSeconds(bossSpawnDuration - 1);

        EndSpawnBosses();
        InitBossBar();
        // Boss Rush plays the boss song tied to this room's world scene, story bosses play it with
        // no scene, and minibosses just switch tracks.
        if (AppController.Instance.GetGameMode() == GameMode.BossRush)
        {
            AppController.Instance.GetSoundtrackManager().PlayBossSong(currBoss, AppController.Instance.ParseWorldToScene(world));
        }
        else if (isBoss)
        {
            AppController.Instance.GetSoundtrackManager().PlayBossSong(currBoss, Scene.NULL_SCENE);
        }
        else
        {
            AppController.Instance.GetSoundtrackManager().SwitchTracks(1);
        }
        levelCamera.SetCameraType(CameraMode.Follow);
        // Raises the follow camera by 4 units for the fight; EndBossBattleCutscene resets the
        // offset afterwards.
        levelCamera.IncreaseFollowOffset(new Vector3(0, 4, 0));

        eventBus.Publish(new OnCutsceneFinished("Game"));

        eventBus.Publish(new OnBossBattleStarted(bosses[0]));
    }

    protected virtual void InitBosses()
    {
        foreach (Boss boss in bosses)
        {
            boss.Init();
        }
    }

    protected virtual void EndSpawnBosses()
    {
        foreach (Boss boss in bosses)
        {
            boss.EndSpawn();
        }
    }

    protected virtual void EndBossBattleCutscene()
    {
        eventBus.Publish(new OnBossBattleFinished(bosses[0]));

        RunManager.Instance.GetUIManager().GetHudUI().DisableBossBar();
        RunManager.Instance.GetLevelCamera().ResetCameraOffset();

        // In Boss Rush no reward is dropped, rewardsDrop is left untouched, and the room is exited
        // after half a second.
        if (AppController.Instance.GetGameMode() == GameMode.BossRush)
        {
            StartCoroutine(AppController.Instance.GetSoundtrackManager().StopAllSongs(1));
            RunManager.Instance.ExitRoomWithPet(.5f);
            return;
        }
        else if (isBoss)
        {
            StartCoroutine(AppController.Instance.GetSoundtrackManager().StopAllSongs(1));
        }
        else
        {
            AppController.Instance.GetSoundtrackManager().SwitchTracks(1);
        }

        if (isBoss)
        {
            DropBossReward();
        }
        else
        {
            DropMiniBossReward();
        }

        List<int> valuesToAdd;
        // With upgrade 13 equipped, its first value is a percent chance of an extra attribute
        // reward. Random.Range(0, 100) yields 0 to 99, so a value of 25 succeeds on 25 of every
        // 100 rolls. The reward is placed 1.5 units along negative x from the player.
        if (AppController.Instance.GetProgressionManager().GetDnaUpgrades().IsEquipped(13, false, out valuesToAdd))
        {
           if (Random.Range(0, 100) < valuesToAdd[0])
            {
                Vector3 pos = player.GetPosition();
                pos.y = 1;
                pos.x -= 1.5f;
                RunManager.Instance.CreateReward(RewardItemType.Attribute, pos, false, World.None);
                rewardsDrop++;
            }
        }

        AppController.Instance.GetSoundtrackManager().PlayUISound("endWorld");

        // Subscribed only after every drop above is counted, so each later pick counts down from
        // the full total.
        eventBus.Subscribe<OnRewardItemPicked>(OnRewardItemPicked);
    }

    private void DropBossReward()
    {
        // RoboBoss fights, and other boss fights before narrative 11 is shown, drop no item. They
        // open the exit pod directly instead, with the hunter enabled in the second case, and
        // leave rewardsDrop unchanged.
        if (bosses[0].GetEnemyType() != EnemyType.RoboBoss)
        {
            if (AppController.Instance.GetProgressionManager().IsNarrativeShown(11))
            {
                Vector3 pos = player.GetPosition();
                pos.y = 1;

                RunManager.Instance.CreateReward(GetReward(), pos, false, RunManager.Instance.GetCurrentWorld());
                rewardsDrop++;
            }
            else
            {
                exitPod.SetActive(true);
                exitPod.GetComponentInChildren<RecallCapsule>().EnableHunter();
            }
        }
        else
        {
            exitPod.SetActive(true);
        }
    }

    private void DropMiniBossReward()
    {
        // Once two or more worlds are completed, the miniboss drops the room reward plus an
        // attribute reward 1.5 units along negative x, adding 2 to rewardsDrop. Otherwise it drops
        // just the room reward, created with the third argument set to true.
        bool isAposcriptNeeded = RunManager.Instance.GetWorldsCompleted() >= 2;

        Vector3 pos = player.GetPosition();
        pos.y = 1;

        RunManager.Instance.CreateReward(GetReward(), pos, !isAposcriptNeeded, World.None);
        rewardsDrop++;

        if (isAposcriptNeeded)
        {
            pos = player.GetPosition();
            pos.y = 1;
            pos.x -= 1.5f;

            RunManager.Instance.CreateReward(RewardItemType.Attribute, pos, false, World.None);
            rewardsDrop++;
        }
    }

    protected virtual void OnCutsceneTriggered(OnCutsceneTriggered eventData)
    {
        if (eventData.Trigger == currCutsceneTrigger)
        {
            StartCoroutine(StartBossBattleCutscene());
        }
    }

    protected override void OnRewardItemPicked(OnRewardItemPicked eventData)
    {
        // For example, two drops leave rewardsDrop at 2. The first pick returns early at 1, and
        // the second reaches 0 and opens the way out.
        rewardsDrop--;

        if (rewardsDrop > 0)
        {
            return;
        }

        if (AppController.Instance.GetGameMode() == GameMode.BossRush)
        {
            RunManager.Instance.ExitRoomWithPet(.5f);
            return;
        }

        // Rooms without an exit pod are left directly after half a second.
        if (exitPod != null)
        {
            exitPod.SetActive(true);
        }
        else
        {
            RunManager.Instance.ExitRoomWithPet(.5f);
        }
    }

    protected override void OnWavesFinished(OnWavesFinished eventData)
    {
        EndBossBattleCutscene();
    }

    protected virtual void OnEnemyHit(OnEnemyHit eventData)
    {
        foreach (Boss boss in bosses)
        {
            if (boss == eventData.Enemy)
            {
                UpdateBossBar();
            }
        }
    }

    protected virtual void InitBossBar()
    {
        RunManager.Instance.GetUIManager().GetHudUI().InitBossBar((int)bosses[0].GetEnemyType(), bosses[0].IsMiniboss());
        UpdateBossBar();
    }

    protected virtual void UpdateBossBar()
    {
        RunManager.Instance.GetUIManager().GetHudUI().UpdateBossHealthBar(bosses[0].GetCurrentHealth(), bosses[0].GetMaxHealth());
    }

    public World World
    {
        get { return world; }
    }
}
