/*
 * Runs a survival room. Six seconds after Start it begins enemy waves and a stream of bombs aimed
 * at the nexus, and every physics step it shows a score built from run time and kills. StartWaves
 * steps through the configured levels, and its currLevel also sets reward chance, bomb interval
 * and bomb speed. A bomb that reaches the nexus calls HitNexus, and when the nexus runs out of
 * health the player is killed. When the run completes, scoring stops and the score is saved and
 * posted if reporting is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using MoreMountains.Tools;
using Dorradex.Managers;

public class SurvivalChamber : RoomController {
    [Header("SURVIVAL CHAMBERS")]
    [SerializeField] GameObject nexus;
    /// <summary>
    /// The nexus starts at this value, which is also the bar's maximum. Each bomb hit subtracts
    /// bombDamage from it.
    /// </summary>
    [SerializeField] int nexusHealth;
    [SerializeField] int bombDamage;
    /// <summary>
    /// This is handed to every bomb and used only when a bomb explodes away from the nexus.
    /// </summary>
    [SerializeField] float explosionDamage;
    [SerializeField] GameObject enemyBombDS;
    [SerializeField] List<Transform> bombSpawnPoints;
    [SerializeField] GameObject toolTip;
    [SerializeField] ParticleSystem hitNexusPS;

    [Header("UI")]
    [SerializeField] TextMeshProUGUI scoreText;
    [SerializeField] CanvasGroup bossHealthBarCanvas;
    [SerializeField] MMProgressBar bossHealthBar;

    SurvivalData data;
    List<SurvivalLevel> levels;
    /// <summary>
    /// Holds the rewards for champion kills. Each level adds to the back, and kills take from the
    /// front.
    /// </summary>
    List<RewardItemType> rewardStack;
    PoolManager poolManager;
    bool survivalStarted, runFinished;
    int killCount, currLevel, bombId, nexusCurrHealth, score;

    #region UNITY CALLBACKS
    protected override void Awake() {
        base.Awake();

        data = AppController.Instance.GetStatsManager().GetSurvivalLibrary().data;
        levels = AppController.Instance.GetStatsManager().GetSurvivalLibrary().levels;
        poolManager = RunManager.Instance.GetPoolManager();

        rewardStack = new();

        nexusCurrHealth = nexusHealth;

        // Event subscribes
        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
    }

    protected override void Start() {
        GameObject bombGO = Instantiate(enemyBombDS, RunManager.Instance.GetPlayerRoot());
        DamageSource bombDS = bombGO.GetComponent<DamageSource>();
        // The id returned by the pool is what StartBombsSpawn uses to fetch bombs.
        bombId = poolManager.AddDamageSource(bombDS.gameObject, 5, true);

        // StartSurvivalChamber is invoked by its name as a string, so renaming that method stops
        // the room from ever starting.
        Invoke("StartSurvivalChamber", 6);
    }

    private void FixedUpdate() {
        if (!runFinished) {
            // Score
            score = RunManager.Instance.GetRunTimerInSeconds() * data.scorePerSecond + killCount * data.scorePerKill;
            scoreText.text = score.ToString();
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        // Event unsubscribes
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
    }
    #endregion

    public void StartSurvivalChamber() {
        survivalStarted = true;
        roomType = RoomType.Survival;

        WorldManager.Instance.GetWaveManager().ForceInitializeWaveManager(1, RoomType.Survival);
        WorldManager.Instance.GetWaveManager().LoadWaves(World.None);
        RunManager.Instance.GetLevelCamera().IncreaseFollowOffset(new Vector3(0, 4, 0));

        toolTip.SetActive(false);
        EnableHealthBar(true);

        StartCoroutine(StartWaves());
        StartCoroutine(StartBombsSpawn());
    }

    IEnumerator StartWaves() {
        yield return new WaitForSeconds(1);

        AppController.Instance.GetSoundtrackManager().SwitchTracks(0.3f);

        WorldManager.Instance.GetWaveManager().StartSurvivalChamber();

        // Each level lasts durationMin minutes. After the last level the loop ends, and currLevel
        // and the wave settings stay at the final level.
        for (int i = 0; i < levels.Count; i++) {
            currLevel = i;

            WorldManager.Instance.GetWaveManager().SetSurvivalParameters(levels[i].timeBtwWaves, levels[i].wavePointsMult,
                                                                         levels[i].maxEnemies, levels[i].eliteChance);
            RunManager.Instance.SetWorldsCompleted(levels[i].worldDifficulty);
            WorldManager.Instance.GetWaveManager().ForceCreateChampions(levels[i].champions);
            // A level adds a reward to the queue only if its championReward code is 1 or 2.
            AddRewardToStack(levels[i].championReward);

            yield return new WaitForSeconds(levels[i].durationMin * 60);
        }
    }

    void OnEnemyDeath(OnEnemyDeath eventData) {
        killCount++;

        Vector3 rewardPos = eventData.Enemy.GetPosition();
        rewardPos.y = 1;

        // A reward drops with the current level's rewardChance, and it is then a mutation 40% of
        // the time and an attribute otherwise. A chance of 0.25 gives a 10% chance of a mutation.
        if (Random.value <= levels[currLevel].rewardChance) {
            if (Random.value <= 0.4f) {
                RunManager.Instance.CreateReward(RewardItemType.Mutation, rewardPos);
            }
            else {
                RunManager.Instance.CreateReward(RewardItemType.Attribute, rewardPos);
            }
        }

        // A champion kill also pays out the oldest queued reward. If the queue is empty, nothing
        // extra drops.
        if(eventData.Enemy.IsChampion() && rewardStack.Count > 0) {
            RunManager.Instance.CreateReward(rewardStack[0], rewardPos);
            rewardStack.RemoveAt(0);
        }
    }

    IEnumerator StartBombsSpawn() {
        yield return new WaitForSeconds(1);

        while (nexusCurrHealth > 0) {
            // The interval is read from the current level on every pass, so it follows level
            // changes.
            yield return new WaitForSeconds(levels[currLevel].timeBtwBombs);

            SurvivalBomb newBomb = (SurvivalBomb)poolManager.GetDamageSource(bombId);
            newBomb.gameObject.SetActive(true);
            newBomb.SetCanBeAbsorbed(false);

            // A random spawn point is chosen, and its height is forced to 2.
            Vector3 spawnPos = bombSpawnPoints[Random.Range(0, bombSpawnPoints.Count)].position;
            spawnPos.y = 2;

            newBomb.Init(this, spawnPos, nexus.transform.position, levels[currLevel].bombSpeed, explosionDamage);
        }
    }
    
    public void EnableHealthBar(bool state) {
        bossHealthBarCanvas.alpha = state ? 1 : 0;
    }

    public void HitNexus() {
        nexusCurrHealth -= bombDamage;
        bossHealthBar.UpdateBar(nexusCurrHealth, 0, nexusHealth);
        hitNexusPS.Play();

        // runFinished stops the player from being killed once the run has already completed.
        if(nexusCurrHealth <= 0 && !runFinished) {
            EnableHealthBar(false);
            RunManager.Instance.GetActivePlayer().ForceKillPlayer();
        }
    }

    /// <summary>
    /// 1 maps to Evolution and 2 to Nucleolus; any other value adds nothing to the queue.
    /// </summary>
    void AddRewardToStack(int type) {
        switch (type) {
            case 1:
                rewardStack.Add(RewardItemType.Evolution);
                break;
            case 2:
                rewardStack.Add(RewardItemType.Nucleolus);
                break;
            default:
                break;
        }
    }

    #region EVENT CALLBACKS
    void OnRunCompleted(OnRunCompleted eventData) {
        // This stops FixedUpdate from updating the score, so the value used below is final.
        runFinished = true;

        PlayfabManager pm = AppController.Instance.GetPlayfabManager();
        SoundtrackManager sm = AppController.Instance.GetSoundtrackManager();

        StartCoroutine(sm.StopAllSongs(0.2f));

        // The score is saved and sent to the weekly, monthly and historic leaderboards only when
        // ReportScores returns true.
        if (pm.ReportScores()) {
            AppController.Instance.GetProgressionManager().SaveSurvivalScore(score);
            pm.SendLeaderboard(score, LeaderboardType.Weekly);
            pm.SendLeaderboard(score, LeaderboardType.Monthly);
            pm.SendLeaderboard(score, LeaderboardType.Historic);
        }
    }
    #endregion

    #region ENCAPSULATION
    public bool IsSurvivalChamberStarted() {
        return survivalStarted;
    }
    #endregion
}
