/*
 * Builds and runs enemy waves for combat rooms, driven by event-bus messages. A world load fills
 * the candidate enemy lists. A room load sets the room type, the wave count and the tuning. A
 * player spawn or boss start begins play, each enemy death can end a wave and start the next, and
 * a room unload or run completion clears everything. A wave spends a point budget, grown by run
 * progress, on random candidates from the world's normal enemies plus one neutral slot; the first
 * wave of some rooms buys champions first. Survival rooms instead spawn on a timer up to an enemy
 * cap until the survival time runs out. spawnedEnemies is the shared live list behind the wave-end
 * checks and the enemy queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dorradex.Managers;
using UnityEngine;

public class WaveManager : MonoBehaviour
{
    [Header("WAVES")] 
    [SerializeField] 
    private List<EnemySpawn> spawns;
    [SerializeField] 
    private List<EnemySpawn> keySpawns;

    [Header("POOL")]
    [SerializeField]
    private EnemiesLibrary enemiesLibrary;
    /// <summary>
    /// Live enemies in the room. Non-survival waves end when this list runs empty, and survival
    /// rooms use its size as the spawn cap.
    /// </summary>
    [SerializeField]
    private List<EnemyBehaviour> spawnedEnemies;

    /// <summary>
    /// Set only for the six combat room types in InitializeWaveManager. While false, enemy deaths
    /// neither remove entries nor advance waves.
    /// </summary>
    private bool waveManagerEnabled;

    private IEventBus eventBus;
    private GeneralLibrary library;
    private World currentWorld;
    private RoomType currentRoomType;
    /// <summary>
    /// Zero-based index of the running wave, compared with maxWaves to decide whether another wave
    /// follows.
    /// </summary>
    public int currentWave;
    public int maxWaves;
    
    private bool hasAnomaly;
    private bool autoPlayOnSpawn;

    /// <summary>
    /// Percentage applied to the room point budget: 100 leaves it unchanged and 50 halves it.
    /// </summary>
    private float wavePointsMultiplier;
    private int survivalsWaveReduction;
    private int survivalsWaveReductionDecreasePerWorld;
    private int survivalTime;
    private int survivalTimeMax;
    private int survivalTimeMin;
    private int timeBetweenWaves;
    private int survivalMaxEnemies;
    
    private float normalBase;
    private float normalInc;
    private float normalNodeMult;
    
    private float eliteBase;
    private float eliteInc;
    private float eliteNodeMult;
    
    private float wavesBase;
    private float wavesCost;
    private float wavesInc;
    private float wavesNodeMult;
    
    private float randomness;
    private float eliteProbability;

    private Wave wave;
    
    private int championsInCellRoomsChance;
    private bool enemiesFromAllWorlds;

    private List<WaveEnemyInfo> worldEnemiesInfo;
    private List<WaveEnemyInfo> neutralEnemiesInfo;
    private List<WaveEnemyInfo> worldNormalEnemies;
    private List<WaveEnemyInfo> worldChampionEnemies;
    
    [Header("DEBUG")]
    [SerializeField]
    private bool debug;
    
    /// <summary>
    /// The lists are created here, so anything assigned to them in the inspector is replaced.
    /// Tuning values are copied once from the general library, so later library changes do not
    /// reach this instance.
    /// </summary>
    private void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnWorldLoaded>(OnWorldLoaded);
        eventBus.Subscribe<OnRoomLoaded>(OnRoomLoaded);
        eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Subscribe<OnPlayerSpawn>(OnPlayerSpawn);
        eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
        eventBus.Subscribe<OnBossBattleStarted>(OnBossBattleStarted);
        
        spawns = new List<EnemySpawn>();
        keySpawns = new List<EnemySpawn>();
        spawnedEnemies = new List<EnemyBehaviour>();
        wave = new Wave();

        library = AppController.Instance.GetStatsManager().GetGeneralLibrary();

        normalBase = library.waveGenerator.normalBase;
        normalInc = library.waveGenerator.normalInc;
        normalNodeMult = library.waveGenerator.normalNodeMult;

        eliteBase = library.waveGenerator.eliteBase;
        eliteInc = library.waveGenerator.eliteInc;
        eliteNodeMult = library.waveGenerator.eliteNodeMult;

        wavesBase = library.waveGenerator.wavesBase;
        wavesCost = library.waveGenerator.wavesCost;
        wavesInc = library.waveGenerator.wavesInc;
        wavesNodeMult = library.waveGenerator.wavesNodeMult;

        randomness = library.waveGenerator.randomness;

        timeBetweenWaves = library.combatRooms.timeBetweenWaves;
        
        survivalTimeMax = library.combatRooms.survivalTimeMax;
        survivalTimeMin = library.combatRooms.survivalTimeMin;
        survivalsWaveReduction = library.combatRooms.waveReductionPerc;
        survivalsWaveReductionDecreasePerWorld = library.combatRooms.waveReductionDecreasePerWorld;
        survivalMaxEnemies = library.combatRooms.maxEnemies;
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnRoomLoaded>(OnRoomLoaded);
        eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
        eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Unsubscribe<OnPlayerSpawn>(OnPlayerSpawn);
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
        eventBus.Unsubscribe<OnBossBattleStarted>(OnBossBattleStarted);
    }

    /// <summary>
    /// Runs the normal initialization, then overrides the wave count and turns off auto-play. The
    /// caller must start the waves itself.
    /// </summary>
    public void ForceInitializeWaveManager(int waves, RoomType roomType)
    {
        InitializeWaveManager(roomType);
        maxWaves = waves;
        autoPlayOnSpawn = false;
    }

    private void InitializeWaveManager(RoomType roomType)
    {
        // Runs before currentRoomType is set. It reads the room type from WorldManager's active
        // room, not from the argument.
        CalculateEliteProbability();

        currentRoomType = roomType;
        if (roomType == RoomType.Mutation || roomType == RoomType.Cells || roomType == RoomType.Survival || roomType == RoomType.Attribute || roomType == RoomType.Boss || roomType == RoomType.Miniboss)
        {
            waveManagerEnabled = true;
            
            maxWaves = 0;
            currentWave = 0;
            wavePointsMultiplier = 100f;
            // Only these four types collect spawn points and auto-start on player spawn. Boss and
            // Miniboss keep maxWaves 0 and wait for OnBossBattleStarted.
            if (roomType == RoomType.Cells || roomType == RoomType.Mutation || roomType == RoomType.Attribute || roomType == RoomType.Survival)
            {
                spawns.Clear();
                keySpawns.Clear();
                CreateSpawns();
                maxWaves = GetWaveNum();
                autoPlayOnSpawn = true;
            }
            
            if (roomType == RoomType.Survival)
            {
                // Example: a reduction of 60, one world completed and a decrease of 10 per world
                // give 50, so survival waves get half the normal points.
                wavePointsMultiplier = survivalsWaveReduction - (RunManager.Instance.GetWorldsCompleted() * survivalsWaveReductionDecreasePerWorld);
                int nodesCompleted = RunManager.Instance.GetNodesCompleted() == 0 ? 1 : RunManager.Instance.GetNodesCompleted();
                // All integer math, with zero nodes treated as one. Example: min 60, max 120, no
                // worlds and 5 nodes give (60 / 3) / (15 / 5) = 20 / 3 = 6, so survivalTime is 66
                // seconds.
                survivalTime = survivalTimeMin + ((survivalTimeMax - survivalTimeMin) / (3 - RunManager.Instance.GetWorldsCompleted()) / (15 / nodesCompleted));
            }
        }
    }

    /// <summary>
    /// The handicap is chosen before the delay; OnPlayerSpawn passes 2 seconds when the room has an
    /// anomaly. Boss and Miniboss rooms only announce the wave here and spawn nothing.
    /// </summary>
    private IEnumerator StartWaveManager(float delay)
    {
        if (hasAnomaly)
        {
            WorldManager.Instance.ChooseRandomHandicap();
        }
        yield return new WaitForSeconds(delay);
        switch (currentRoomType)
        {
            case RoomType.Survival:
                StartCoroutine(StartSurvivalWavesCoroutine());
                break;
            case RoomType.Miniboss:
                eventBus.Publish(new OnWaveStarted(currentWave, maxWaves, survivalTime));
                break;
            case RoomType.Boss:
                eventBus.Publish(new OnWaveStarted(currentWave, maxWaves, survivalTime));
                break;
            default:
                StartCoroutine(WaitForWave(0));
                break;
        }
    }

    private IEnumerator WaitForWave(float time)
    {
        yield return new WaitForSeconds(time);
        StartWave();
    }

    /// <summary>
    /// Builds the wave, then hands each enemy to a spawn point in turn. OnWaveStarted is published
    /// even when the budget bought no enemies.
    /// </summary>
    public void StartWave()
    {
        CreateWave();
        int spawn = 0;
        foreach (SpawnableEnemy enemy in wave.spawnableEnemies)
        {
            if (AppController.Instance.GetGameMode() == GameMode.Main && currentRoomType == RoomType.Survival)
            {
                // In Main-mode survival rooms each spawn point is moved onto the player just
                // before use, so enemies appear at the player's position.
                spawns[spawn].gameObject.transform.position = RunManager.Instance.GetActivePlayer().transform.position;
            }
            spawns[spawn].CreateEnemy(enemy.enemy);
            // Round-robin: with 3 spawns, enemies go to points 0, 1, 2, 0, 1 and so on. spawns
            // needs at least one entry whenever the wave holds an enemy.
            spawn = spawn >= spawns.Count-1 ? 0 : spawn + 1;
            spawnedEnemies.Add(enemy.enemy);
        }

        eventBus.Publish(new OnWaveStarted(currentWave, maxWaves, survivalTime));
    }

    /// <summary>
    /// Splits the world's entries by their champion value: 0 joins the normal list and 1 the
    /// champion list. Other values are skipped.
    /// </summary>
    public void LoadWaves(World worldEnemies)
    {
        worldEnemiesInfo = AppController.Instance.GetStatsManager().GetWavesLibrary().ReturnWavesDataBasedOnWorld(worldEnemies);
        neutralEnemiesInfo = AppController.Instance.GetStatsManager().GetWavesLibrary().ReturnNeutralWave();
        worldNormalEnemies = new  List<WaveEnemyInfo>();
        worldChampionEnemies = new List<WaveEnemyInfo>();
        for (int i = 0; i < worldEnemiesInfo.Count; i++)
        {
            if (worldEnemiesInfo[i].champion == 0)
            {
                worldNormalEnemies.Add(worldEnemiesInfo[i]);
            }
            else if (worldEnemiesInfo[i].champion == 1)
            {
                worldChampionEnemies.Add(worldEnemiesInfo[i]);
            }
            else if (RunManager.Instance.GetWorldsCompleted() == 2 && worldEnemiesInfo[i].champion == 2)
            {
                worldChampionEnemies.Add(worldEnemiesInfo[i]);
            }
        }
    }

    public void CreateWave()
    {
        float roomPoints = GetRoomPoints();
        
        // Champions come only on the first wave, one per completed world, chosen at random with
        // repeats allowed. Their cost is subtracted without a check, so the budget can go negative
        // and leave no room for normal enemies.
        if (CanSpawnChampions() && currentWave == 0 && worldChampionEnemies.Count > 0)
        {
            var worldsCompleted = RunManager.Instance.GetWorldsCompleted();
            for (int i = 0; i < worldsCompleted; i++)
            {
                var randomIndex = UnityEngine.Random.Range(0, worldChampionEnemies.Count);
                roomPoints -= worldChampionEnemies[randomIndex].points;
                EnemyBehaviour championEnemy = PoolEnemy(worldChampionEnemies[randomIndex].id);
                wave.AddEnemy(worldChampionEnemies[randomIndex].id, championEnemy);
            }
        }

        int maxEnemiesInWave = 3;
        List<WaveEnemyInfo> possibleEnemies = new List<WaveEnemyInfo>();
        // One of the three candidate slots, picked at random, draws from the neutral list; the
        // other two draw from the world's normal list. The same enemy can fill two slots.
        int neutralEnemySlot = UnityEngine.Random.Range(0, maxEnemiesInWave); // random number between 0 and 3 , 3 is excluded

        for (int i = 0; i < maxEnemiesInWave; i++)
        {
            List<WaveEnemyInfo> possibleList = i == neutralEnemySlot ? neutralEnemiesInfo.Copy() : worldNormalEnemies.Copy();
            var random = UnityEngine.Random.Range(0, possibleList.Count);
            possibleEnemies.Add(possibleList[random]);
            possibleList.RemoveAt(random);
        }
        
        // The loop keeps buying random candidates, and an affordable one stays in play and can be
        // bought again. A candidate is dropped only once it no longer fits, and the loop ends when
        // none fit. Example: with 10 points and costs 3, 4 and 5, buying 4 then 5 leaves 1, after
        // which all three are dropped.
        while (possibleEnemies.Count > 0)
        {
            int random = UnityEngine.Random.Range(0, possibleEnemies.Count);
            // The test is strict, so a candidate costing exactly the remaining points is not
            // bought.
            if (roomPoints - possibleEnemies[random].points > 0)
            {
                roomPoints -= possibleEnemies[random].points;
                EnemyBehaviour enemy = PoolEnemy(possibleEnemies[random].id);
                enemy.SetDifficulty(ChooseEnemyDifficulty());
                wave.AddEnemy(possibleEnemies[random].id, enemy);
            }
            else
            {
                possibleEnemies.RemoveAt(random);
            }
        }
    }

    public void FinishWaves()
    {
        StopAllCoroutines();
        eventBus.Publish(new OnWavesFinished(WorldManager.Instance.GetActiveRoom()));
        eventBus.Publish(new DestroyAllBullets());
        KillActiveEnemies();
    }

    /// <summary>
    /// Tutorial stage forces zero. Otherwise, for example, base 5, per-world 3 and per-node 0.5
    /// with 1 world and 4 nodes give 10. Mutation rooms add the run's extra elite chance.
    /// </summary>
    private void CalculateEliteProbability()
    {
        if (AppController.Instance.GetProgressionManager().GetGameStage() == GameStage.Tutorial)
        {
            eliteProbability = 0;
            return;
        }
        int worldsCompleted = RunManager.Instance.GetWorldsCompleted();
        int nodesCompleted = RunManager.Instance.GetNodesCompleted();
        eliteProbability = eliteBase + (worldsCompleted * eliteInc) + (nodesCompleted * eliteNodeMult);
        if (WorldManager.Instance.GetActiveRoom().GetRoomType() == RoomType.Mutation)
        {
            eliteProbability += library.run.eliteProbabilityInc; 
        }
    }

    /// <summary>
    /// The probability is a percentage scaled by a random factor. Example: randomness 10 and
    /// probability 10 give 9 to 11, checked against an integer from 0 to 99.
    /// </summary>
    private EnemyDifficulty ChooseEnemyDifficulty()
    {
        float random = UnityEngine.Random.Range(1 - (randomness * 0.01f), 1 + (randomness * 0.01f));
        float finalEliteProbability = eliteProbability * random;

        if (UnityEngine.Random.Range(0, 100) < finalEliteProbability)
        {
            return EnemyDifficulty.Elite;
        }
        return EnemyDifficulty.Normal;
    }

    /// <summary>
    /// Mutation and Attribute rooms always allow champions. Cells rooms roll against
    /// championsInCellRoomsChance on each call, and all other types never do.
    /// </summary>
    private bool CanSpawnChampions()
    {
        if (currentRoomType == RoomType.Mutation || currentRoomType == RoomType.Attribute)
        {
            return true;
        }
        if (currentRoomType == RoomType.Cells && UnityEngine.Random.Range(0, 100) < championsInCellRoomsChance)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// InitializeWaveManager overwrites the point multiplier and elite chance on every room load,
    /// so this must be called after the room is loaded.
    /// </summary>
    public void SetSurvivalParameters(int timeBtwWaves, float wavePointMult, int maxEnemies, float eliteChance)
    {
        timeBetweenWaves = timeBtwWaves;
        wavePointsMultiplier = wavePointMult;
        survivalMaxEnemies = maxEnemies;
        eliteProbability = eliteChance;
    }
    
    /// <summary>
    /// Starts the survival spawn loop with no time limit; it runs until something stops this
    /// component's coroutines.
    /// </summary>
    public void StartSurvivalChamber()
    {
        StartCoroutine(WaitForSurvivalWave());
    }

    /// <summary>
    /// Runs the spawn loop alongside a timer. After survivalTime seconds FinishWaves stops every
    /// coroutine, including the loop.
    /// </summary>
    private IEnumerator StartSurvivalWavesCoroutine()
    {
        StartCoroutine(WaitForSurvivalWave());
        yield return new WaitForSeconds(survivalTime);
        FinishWaves();
    }
    
    /// <summary>
    /// Each tick spawns a full wave only while the live count is under the cap. It then waits,
    /// clears the wave record, counts the wave and restarts itself. The cap is checked before
    /// spawning, so one wave can push the count past it.
    /// </summary>
    private IEnumerator WaitForSurvivalWave()
    {
        if (spawnedEnemies.Count < survivalMaxEnemies)
        {
            StartWave();
        }
        
        yield return new WaitForSeconds(timeBetweenWaves);
        wave.ClearSpawnableEnemies();
        currentWave++;
        StartCoroutine(WaitForSurvivalWave());
    }

    /// <summary>
    /// One champion type is picked before the loop, so every forced champion is the same kind, each
    /// on a random spawn point. They go straight to spawnedEnemies and are not recorded in the
    /// wave.
    /// </summary>
    public void ForceCreateChampions(int championAmount)
    {
        var randomIndex = UnityEngine.Random.Range(0, worldChampionEnemies.Count);
        for (int i = 0; i < championAmount; i++)
        {
            EnemyBehaviour championEnemy = PoolEnemy(worldChampionEnemies[randomIndex].id);
            spawns[UnityEngine.Random.Range(0, spawns.Count)].CreateEnemy(championEnemy);
            spawnedEnemies.Add(championEnemy);
        }
    }

    /// <summary>
    /// Instantiates a new copy under the enemy root on each call and disables it until a spawn
    /// point creates it. World.None is asked for when enemies from all worlds are enabled.
    /// </summary>
    private EnemyBehaviour PoolEnemy(int id)
    {
        EnemyBehaviour enemy = Instantiate(enemiesLibrary.ReturnEnemyBasedOnWorldAndId(id, enemiesFromAllWorlds ? World.None : currentWorld).gameObject, WorldManager.Instance.GetEnemyRoot()).GetComponent<EnemyBehaviour>();
        if (enemy != null)
        {
            enemy.DisableEntity();
        }
        return enemy;
    }

    public void AddEnemy(EnemyBehaviour enemyToAdd)
    {
        spawnedEnemies.Add(enemyToAdd);
    }

    public void RemoveEnemy(EnemyBehaviour enemyToRemove)
    {
        spawnedEnemies.Remove(enemyToRemove);
    }

    private struct EnemyDistance
    {
        public EnemyBehaviour enemy;
        public float distance;
    }

    /// <summary>
    /// Returns in-range enemies sorted nearest first; the list is empty when none qualify.
    /// </summary>
    public List<EnemyBehaviour> GetClosestEnemies(Vector3 position, float range)
    {
        List<EnemyDistance> enemyDistances = new List<EnemyDistance>();
        List<EnemyBehaviour> closestEnemies = new List<EnemyBehaviour>();
        
        if (spawnedEnemies.Count > 0)
        {
            for (int i = 0; i < spawnedEnemies.Count; i++)
            {
                EnemyDistance enemyDistance = new EnemyDistance();
                enemyDistance.distance = spawnedEnemies[i].GetClosestDistanceToEnemy(position);
                enemyDistance.enemy = spawnedEnemies[i];

                // Inactive enemies are skipped, as is any enemy whose position equals the query
                // point, so an enemy querying from its own position does not find itself.
                if (enemyDistance.enemy.gameObject.activeSelf && enemyDistance.enemy.GetPosition() != position && enemyDistance.distance <= range)
                {
                    enemyDistances.Add(enemyDistance);
                }
            }
            enemyDistances = enemyDistances.OrderBy(d => d.distance).ToList();
        }

        for (int i = 0; i < enemyDistances.Count; i++)
        {
            closestEnemies.Add(enemyDistances[i].enemy);
        }

        return closestEnemies;
    }

    /// <summary>
    /// Returns the live list itself, not a copy, so changes by callers affect wave tracking.
    /// </summary>
    public List<EnemyBehaviour> GetActiveEnemies()
    {
        return spawnedEnemies;
    }

    public void DeactivateActiveEnemies()
    {
        for (int i = 0; i < spawnedEnemies.Count; i++)
        {
            spawnedEnemies[i].DisableEntity();
        }
    }

    /// <summary>
    /// Uses Source.None for the forced damage source, while the dev-key variant below uses
    /// Source.Player.
    /// </summary>
    public void KillActiveEnemies()
    {
        for (int i = 0; i < spawnedEnemies.Count; i++)
        {
            spawnedEnemies[i].KillEnemy(RunManager.Instance.GetForcedDS(Source.None));
        }
    }
    
    public void KillActiveEnemiesDevKey()
    {
        for (int i = 0; i < spawnedEnemies.Count; i++)
        {
            spawnedEnemies[i].KillEnemy(RunManager.Instance.GetForcedDS(Source.Player));
        }
    }

    /// <summary>
    /// Appends to the existing lists, so callers clear them first, as InitializeWaveManager does.
    /// Key spawns are kept apart and never receive wave enemies.
    /// </summary>
    public void CreateSpawns()
    {
        var enemySpawns = WorldManager.Instance.GetWorldRoot().GetComponentsInChildren<EnemySpawn>();
        foreach (var enemySpawn in enemySpawns)
        {
            if (enemySpawn.IsKeySpawn())
            {
                keySpawns.Add(enemySpawn);
                continue;
            }
            spawns.Add(enemySpawn);
        }
    }

    /// <summary>
    /// Example: base 10, per-world 5 and per-node 1 with 1 world and 4 nodes give 19. A random
    /// factor of 0.9 to 1.1 (randomness 10) and a multiplier of 100 leave about 17 to 21 points.
    /// </summary>
    private float GetRoomPoints()
    {
        float random = UnityEngine.Random.Range(1 - (randomness * 0.01f), 1 + (randomness * 0.01f));
        int worldsCompleted = RunManager.Instance.GetWorldsCompleted();
        int nodesCompleted = RunManager.Instance.GetNodesCompleted();
        return ((normalBase + (worldsCompleted * normalInc) + (nodesCompleted * normalNodeMult)) * random) * (wavePointsMultiplier * 0.01f);
    }

    /// <summary>
    /// The wave count is the point total divided by the cost per wave and truncated, with at least
    /// one wave. Example: 7.5 points at cost 3 gives 2 waves, and 2 points at cost 3 gives 1.
    /// </summary>
    private int GetWaveNum()
    {
        float random = UnityEngine.Random.Range(1 - (randomness * 0.01f), 1 + (randomness * 0.01f));
        int worldsCompleted = RunManager.Instance.GetWorldsCompleted();
        int nodesCompleted = RunManager.Instance.GetNodesCompleted();
        float finalPoints = (wavesBase + (worldsCompleted * wavesInc) + (nodesCompleted * wavesNodeMult)) * random;
        return (int) (finalPoints / wavesCost) == 0 ? 1 : (int) (finalPoints / wavesCost);
    }

    public int GetCurrentWave()
    {
        return currentWave;
    }

    /// <summary>
    /// True only in a single-wave room when the given enemy is the sole one left alive.
    /// </summary>
    public bool IsLastEnemy(EnemyBehaviour lastEnemy)
    {
        return spawnedEnemies.Count == 1 && maxWaves == 1 && lastEnemy == spawnedEnemies[0];
    }

    /// <summary>
    /// Counts the current wave's recorded enemies, not the live ones. It drops to 0 once a wave is
    /// cleared.
    /// </summary>
    public int GetCurrentRoomTotalEnemies()
    {
        if (wave == null)
        {
            return 0;
        }

        return wave.spawnableEnemies.Count;
    }

    public float GetSurvivalWavesTime()
    {
        return survivalTime;
    }

    public void SetWavePointMult(int mult)
    {
        wavePointsMultiplier = mult;
    }
    
    public void SetEliteProbability(float newValue)
    {
        eliteProbability = newValue;
    }

    /// <summary>
    /// This must come before any CreateWave, which reads the lists filled here.
    /// </summary>
    private void OnWorldLoaded(OnWorldLoaded eventData)
    {
        LoadWaves(enemiesFromAllWorlds ? World.None : eventData.WorldLoaded);
        currentWorld = RunManager.Instance.GetCurrentWorld();
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        StartCoroutine(CheckWaveFinished(eventData));
    }

    private IEnumerator CheckWaveFinished(OnEnemyDeath eventData)
    {
        // Removal waits for the end of the frame, so a loop over spawnedEnemies running in the
        // same frame is not altered under it.
        yield return new WaitForEndOfFrame();
        if (waveManagerEnabled)
        {
            spawnedEnemies.Remove(eventData.Enemy);
            if (currentRoomType != RoomType.Survival)
            {
                if (spawnedEnemies.Count <= 0)
                {
                    wave.ClearSpawnableEnemies();
                    eventBus.Publish(new OnWaveFinished(currentWave));
                    currentWave++;
                    // Next waves start after 1.5 seconds; after the last, FinishWaves publishes
                    // the end and clears leftovers.
                    if (currentWave < maxWaves)
                    {
                        StartCoroutine(WaitForWave(1.5f));
                    }
                    else
                    {
                        FinishWaves();
                    }
                }
            }
            else if (AppController.Instance.GetGameMode() == GameMode.Survival)
            {
                Destroy(eventData.Enemy.gameObject);
            }
        }
    }

    /// <summary>
    /// The anomaly flag is stored after initialization and read later by OnPlayerSpawn and
    /// StartWaveManager.
    /// </summary>
    private void OnRoomLoaded(OnRoomLoaded eventData)
    {
        InitializeWaveManager(eventData.Room.GetRoomType());
        hasAnomaly = eventData.Room.HasAnomaly();
    }
    
    /// <summary>
    /// Only auto-play rooms start on player spawn; boss rooms and forced setups start elsewhere.
    /// </summary>
    private void OnPlayerSpawn(OnPlayerSpawn eventData)
    {
        if (waveManagerEnabled && autoPlayOnSpawn)
        {
            StartCoroutine(StartWaveManager(hasAnomaly ? 2 : 0));
        }
    }
    
    private void OnBossBattleStarted(OnBossBattleStarted eventData)
    {
        StartCoroutine(StartWaveManager(0));
    }

    private void OnRoomUnloaded(OnRoomUnloaded eventData)
    {
        ClearWaveManager();
    }
    
    private void OnRunCompleted(OnRunCompleted eventData)
    {
        StopAllCoroutines();
        ClearWaveManager();
    }

    /// <summary>
    /// The lists are emptied only when the manager was enabled, but both flags are always reset. A
    /// following player spawn therefore starts nothing until a new room is initialized.
    /// </summary>
    public void ClearWaveManager()
    {
        if (waveManagerEnabled)
        {
            spawnedEnemies.Clear();
            if (wave != null)
            {
                wave.ClearSpawnableEnemies();
            }
        }

        waveManagerEnabled = false;
        autoPlayOnSpawn = false;
    }

    public List<EnemySpawn> GetEnemySpawns()
    {
        return spawns;
    }

    public void SetChampionsInCellRoomsChance(int amount)
    {
        championsInCellRoomsChance = amount;
    }

    /// <summary>
    /// Reloads the candidate lists at once with World.None. The next OnWorldLoaded reloads them
    /// according to the stored flag.
    /// </summary>
    public void SetEnemiesFromAllWorlds(bool state)
    {
        enemiesFromAllWorlds = state;
        LoadWaves(World.None);
    }
}
