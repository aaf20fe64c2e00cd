/*
 * Runs a stationary boss that keeps a pool of shooting tentacles popping up at free spawn points
 * and picks one of four attacks from availableAttacks whenever its attack timer runs out. Awake
 * creates the lists, GetStatsData reads the tuning values, Start builds the tentacle pool from
 * them, Init frees every spawn point, and EndSpawn starts the endless spawn loop. Whenever a
 * shooting tentacle dies from a damage source, the boss loses tentacleKillDamage and that
 * tentacle's spawn point is freed. Once health drops to the second-phase threshold, the attack
 * list is emptied and the boss instead sinks side islands one at a time, forever.
 */
using System.Collections;
using System.Collections.Generic;
using Dorradex.Managers;
using TMPro;
using UnityEngine;

public class ToxicTentacles : Boss
{
    [Header("TOXIC TENTACLES")]
    [SerializeField] private Transform centerFirePoint;
    [SerializeField] private SinkingIslands pathIsland;
    [SerializeField] private GameObject shootTentaclePrefab;
    [SerializeField] private IslandSwallow centerIsland;
    [SerializeField] private ParticleSystem spiralAppearPS;
    [SerializeField] private List<IslandSwallow> sideIslands;
    [SerializeField] private List<SpinningTentacle> spinningTentacles;
    [SerializeField] private List<Transform> spawnPoints;
    
    //STATS
    private int maxShootingTentacles;
    private float shootTentacleSpawnRate;
    private float tentacleKillDamage;
    private int dodgeBulletSpeedRed;
    private int dodgeAttackRateInc;
    private float dodgeDuration;
    private int numDodgeTentacles;
    private float spiralSpeed;
    private float spiralDuration;
    private int numSpirals;
    private int spiralDoorPercent;
    private int spiralNumDoor;
    private float timeBtwSwallow;
    private float swallowDuration;
    private int waveNumBullets;
    private int waveDeflectablePercent;
    private float spinLength;
    private int spinNumBullets;
    private float spinSpeed;
    private float spinDuration;
    
    /// <summary>
    /// Used both as the appear time passed to Swallow and as the wait before an attack continues,
    /// so the two stay in step.
    /// </summary>
    private const float SwallowSpawnTime = 1.5f;
    private bool spawnTentacles;
    /// <summary>
    /// Spawn points not held by a live tentacle: GetSpawn takes one out of the list and FreeSpawn
    /// puts it back.
    /// </summary>
    private List<Transform> availableSpawns;
    private List<ShootingTentacle> shootingTentacles;
    /// <summary>
    /// Tentacles that were up when the island dodge began, brought back by ShowSameTentacles once
    /// the dodge ends.
    /// </summary>
    private List<ShootingTentacle> tentaclesHiden;
    /// <summary>
    /// Keeps every ShootSpiralLine coroutine looping; ShootSpiral clears it after spiralDuration.
    /// </summary>
    private bool shootingSpiral;

    protected override void Awake()
    {
        base.Awake();
        shootingTentacles = new List<ShootingTentacle>();
        tentaclesHiden = new List<ShootingTentacle>();
        availableSpawns = new List<Transform>();
    }

    /// <summary>
    /// Each stat comes from a fixed index in enemyData.variables; the int casts truncate, so 2.9
    /// becomes 2.
    /// </summary>
    protected override void GetStatsData()
    {
        base.GetStatsData();
        maxShootingTentacles = (int)enemyData.variables[0];
        shootTentacleSpawnRate = enemyData.variables[1];
        tentacleKillDamage = enemyData.variables[2];
        dodgeBulletSpeedRed = (int)enemyData.variables[3];
        dodgeAttackRateInc = (int)enemyData.variables[4];
        dodgeDuration = enemyData.variables[5];
        numDodgeTentacles = (int)enemyData.variables[6];
        spiralSpeed = enemyData.variables[7];
        spiralDuration = enemyData.variables[8];
        numSpirals = (int)enemyData.variables[9];
        spiralDoorPercent = (int)enemyData.variables[10];
        spiralNumDoor = (int)enemyData.variables[11];
        timeBtwSwallow = enemyData.variables[12];
        swallowDuration = enemyData.variables[13];
        waveNumBullets = (int)enemyData.variables[14];
        waveDeflectablePercent = (int)enemyData.variables[15];
        spinLength = enemyData.variables[16];
        spinNumBullets = (int)enemyData.variables[17];
        spinSpeed = enemyData.variables[18];
        spinDuration = enemyData.variables[19];
    }

    protected override void Start()
    {
        base.Start();
        // centerFirePoint must carry a CurveRotation, or the calls that follow throw.
        CurveRotation spiralRotation = centerFirePoint.gameObject.GetComponent<CurveRotation>();
        spiralRotation.SetSpeed(spiralSpeed);
        spiralRotation.SetDuration(spiralDuration);
        
        // The pool holds twice numDodgeTentacles, the count the second-phase dodge needs;
        // maxShootingTentacles must not be larger, because the spawn loop indexes the pool up to
        // that value.
        for (int i = 0; i < numDodgeTentacles * 2; i++)
        {
            ShootingTentacle shootingTentacle = Instantiate(shootTentaclePrefab, entityRoot).GetComponent<ShootingTentacle>();
            shootingTentacle.SetEnemyData(enemyData);
            shootingTentacle.gameObject.SetActive(false);
            shootingTentacles.Add(shootingTentacle);
        }
        
        // Paired with the Unsubscribe in OnDestroy.
        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    public override void Init()
    {
        base.Init();
        ResetSpawns();
        shootingSpiral = false;
        spawnTentacles = true;
        // The boss stays in place and never looks or turns; it works only through its attacks and
        // minions.
        basicStats.canMove = false;
        sightStats.canSee = false;
        basicStats.canRotate = false;
    }

    public override void EndSpawn()
    {
        base.EndSpawn();
        // The spawn loop never ends by itself; spawnTentacles only pauses it.
        StartCoroutine(SpawnShootingTentacles());
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    protected override void UpdateBehaviour()
    {
        if (!isAttacking)
        {
            // Example: health 1000 and secondPhasePercentage 40 give 400, so the phase change
            // fires at 400 or lower; it is checked before the timer, so that frame starts no
            // attack.
            float secondPhaseHealth = basicStats.health * (secondPhasePercentage / 100f);
            if (!secondPhase && basicStats.currentHealth <= secondPhaseHealth)
            {
                StartSecondPhase();
            }
            else if ((attackTimer -= Time.deltaTime) <= 0f)
            {
                AttackTrigger();
            }
        }
    }

    protected override void AttackTrigger()
    {
        base.AttackTrigger();
        if (availableAttacks.Count <= 0)
            return;

        // Attack kinds not listed here do nothing.
        switch (availableAttacks[currAttack])
        {
            case BossAttacks.b2IslandDodge:
                StartCoroutine(SwallowAllSideIslands());
                break;
            case BossAttacks.b2SpiralTentacles:
                StartCoroutine(ShootSpiral());
                break;
            case BossAttacks.b2BulletWave:
                StartCoroutine(ShootBulletWaves());
                break;
            case BossAttacks.b2SpinningTentacles:
                SpinTentacles();
                break;
        }
    }

    public override void KillAllMinions()
    {
        // Active shooting tentacles are killed, spinning ones are only hidden, and every island is
        // forced back up.
        base.KillAllMinions();
        foreach (ShootingTentacle shootingTentacle in shootingTentacles)
        {
            if (shootingTentacle.gameObject.activeSelf)
            {
                shootingTentacle.KillEnemy(RunManager.Instance.GetForcedDS(Source.None));
            }
        }
        foreach (SpinningTentacle spinningTentacle in spinningTentacles)
        {
            if (spinningTentacle.gameObject.activeSelf)
            {
                spinningTentacle.Hide();
            }
        }
        
        RecoverIslands();
    }

    /// <summary>
    /// Unlike KillAllMinions, this removes tentacles from the wave manager without killing them, so
    /// OnEnemyDeath never runs and the boss takes no damage.
    /// </summary>
    private void HideAllTentacles()
    {
        foreach (ShootingTentacle shootingTentacle in shootingTentacles)
        {
            if (shootingTentacle.gameObject.activeSelf)
            {
                WorldManager.Instance.GetWaveManager().RemoveEnemy(shootingTentacle);
                FreeSpawn(shootingTentacle);
                shootingTentacle.Hide();
            }
        }
        foreach (SpinningTentacle spinningTentacle in spinningTentacles)
        {
            if (spinningTentacle.gameObject.activeSelf)
            {
                spinningTentacle.Hide();
            }
        }
    }
    
    private void RecoverIslands()
    {
        centerIsland.ForceIslandRecover();
        for (int i = 0; i < sideIslands.Count; i++)
        {
            sideIslands[i].ForceIslandRecover();
        }
    }

    /// <summary>
    /// Clearing availableAttacks makes AttackTrigger return early from then on, so the endless
    /// island swallowing takes the place of the normal attacks.
    /// </summary>
    protected override void StartSecondPhase()
    {
        secondPhase = true;
        attackTimer = 0;
        availableAttacks.Clear();
        StartCoroutine(SwallowIslands());
    }

    #region EVENTS

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // The type check guards the cast below; a death with no damage source neither hurts the
        // boss nor frees the spawn.
        if (eventData.DamageSource != null && eventData.Enemy.GetEnemyType() == EnemyType.ShootingTentacle)
        {
            ForceReceiveDamage(tentacleKillDamage, MutationFamily.None);
            FreeSpawn((ShootingTentacle)eventData.Enemy);
        }
    }

    #endregion
    
    #region SPAWN TENTACLES
    private IEnumerator SpawnShootingTentacles()
    {
        while (true)
        {
            // Waits before each round, and a round starts at most one tentacle: the first inactive
            // one among the first maxShootingTentacles. With rate 2 and max 3, that is at most one
            // new tentacle every 2 seconds until three are up.
            yield return new WaitForSeconds(shootTentacleSpawnRate);
            if (spawnTentacles)
            {
                for (int i = 0; i < maxShootingTentacles; i++)
                {
                    if (!shootingTentacles[i].gameObject.activeInHierarchy)
                    {
                        shootingTentacles[i].transform.position = GetSpawn().position;
                        shootingTentacles[i].Init();
                        WorldManager.Instance.GetWaveManager().AddEnemy(shootingTentacles[i]);
                        break;
                    }
                }
            }
        }
    }
    
    private Transform GetSpawn()
    {
        // Random.Range with ints excludes the upper bound; an empty list gives Range(0,0) = 0 and
        // the index throws, so a free spawn must exist.
        Transform spawn = availableSpawns[Random.Range(0, availableSpawns.Count)];
        availableSpawns.Remove(spawn);
        return spawn;
    }
    
    private void FreeSpawn(ShootingTentacle tentacle)
    {
        for (int i = 0; i < spawnPoints.Count; i++)
        {
            // Matches by Unity's approximate Vector3 equality, so the tentacle must still stand on
            // its spawn point; every spawn point at that spot is added back.
            if (tentacle.GetPosition() == spawnPoints[i].position)
                availableSpawns.Add(spawnPoints[i]);
        }
    }

    private void ResetSpawns()
    {
        availableSpawns.Clear();
        for (int i = 0; i < spawnPoints.Count; i++)
        {
            availableSpawns.Add(spawnPoints[i]);
        }
    }
    #endregion
    
    #region SWALLOW ISLANDS
    /// <summary>
    /// Each tick sinks the first side island, after Shuffle, that is not already swallowed, or none
    /// if all are; then it waits timeBtwSwallow.
    /// </summary>
    private IEnumerator SwallowIslands()
    {
        while (true)
        {
            sideIslands.Shuffle();
            for (int i = 0; i < sideIslands.Count; i++)
            {
                if (!sideIslands[i].IsSwallowed())
                {
                    sideIslands[i].Swallow(SwallowSpawnTime, swallowDuration, 0);
                    break;
                }
            }
            yield return new WaitForSeconds(timeBtwSwallow);
        }
    }

    private IEnumerator SwallowAllSideIslands()
    {
        for (int i = 0; i < sideIslands.Count; i++)
        {
            // The duration of 50 is cut short by the ForceIslandRecover calls further down.
            sideIslands[i].Swallow(SwallowSpawnTime, 50f, 0);
        }
        
        SaveTentaclesPosAndHide();

        // Doubling in the second phase matches the pool size built in Start, so the indexes below
        // stay in range.
        int amountOfTentacles = secondPhase ? numDodgeTentacles * 2 : numDodgeTentacles;
        
        //WAIT FOR ISLANDS TO BE SWALLOWED
        yield return new WaitForSeconds(SwallowSpawnTime + 0.5f);
        
        //SPAWN TENTACLES IN RADIUS 12
        for (int i = 0; i < amountOfTentacles; i++)
        {
            // Pool slots that are already active are skipped and get no dodge mode.
            if (!shootingTentacles[i].gameObject.activeSelf)
            {
               Vector3 spawnDir = 12 * centerFirePoint.forward;
               // Integer division: 5 tentacles step 72°, but 7 step 51°, leaving a gap. The vector
               // is assigned as a world position, so the ring of radius 12 is centered on the
               // world origin at height 0.
               spawnDir = Quaternion.AngleAxis((360/amountOfTentacles) * i, Vector3.up) * spawnDir;
               spawnDir.y = 0;
            
               shootingTentacles[i].transform.position = spawnDir;
               shootingTentacles[i].Init();
               shootingTentacles[i].SetDodgeMode(-dodgeBulletSpeedRed,dodgeAttackRateInc);
               WorldManager.Instance.GetWaveManager().AddEnemy(shootingTentacles[i]);
            }
        }
        
        //DODGE
        float timer = dodgeDuration;
        // While any dodge tentacle lives, this yields once per frame. Once none do, nothing
        // yields, deltaTime stays the same, and the loop drains the timer within that frame,
        // ending the dodge early.
        while ((timer -= Time.deltaTime) > 0) 
        {
            bool oneActive = false;
            for (int i = 0; i < amountOfTentacles; i++)
            {
                if (shootingTentacles[i].gameObject.activeSelf)
                    oneActive = true;
            }

            if(oneActive)
                yield return null;
        }
        
        //RECOVER ISLANDS
        for (int i = 0; i < sideIslands.Count; i++)
        {
            sideIslands[i].ForceIslandRecover();
        }
        // Islands rise before the tentacles hide, 0.5 seconds apart.
        yield return new WaitForSeconds(0.5f);

        //HIDE TENTACLES
        HideAllTentacles();
        yield return new WaitForSeconds(2f);
        
        //REACTIVATE TENTACLES
        ShowSameTentacles();
        
        //END ATTACK
        EndAttack();
    }

    /// <summary>
    /// The active tentacles are recorded before hiding, so ShowSameTentacles brings back the same
    /// ones. Spawns reset after the hide, and the spawn loop pauses until the show.
    /// </summary>
    private void SaveTentaclesPosAndHide()
    {
        foreach (ShootingTentacle tentacle in shootingTentacles)
        {
            if (tentacle.gameObject.activeInHierarchy)
            {
                tentaclesHiden.Add(tentacle);
            }
        }
        HideAllTentacles();
        ResetSpawns();
        spawnTentacles = false;
    }

    private void ShowSameTentacles()
    {
        for(int i = 0; i < tentaclesHiden.Count; i++)
        {
            // Each returning tentacle takes a new random free spawn, not its old spot.
            tentaclesHiden[i].transform.position = GetSpawn().position;
            tentaclesHiden[i].Init();
            WorldManager.Instance.GetWaveManager().AddEnemy(tentaclesHiden[i]);
        }
        
        tentaclesHiden.Clear();
        // Clears the record so the next dodge starts empty, then resumes the spawn loop.
        spawnTentacles = true;
    }
    #endregion
    
    #region SPIRAL
    private IEnumerator ShootSpiral()
    {
        // Passed to Swallow as hide time and waited again at the end; total length is 1.5 +
        // spiralDuration + timeHide + 2 seconds.
        float timeHide = 1f;
        
        //CENTER ISLAND APPEARS AND LAUNCH PS
        centerIsland.Swallow(SwallowSpawnTime, spiralDuration, timeHide);
        yield return new WaitForSeconds(SwallowSpawnTime);
        spiralAppearPS.Play();

        //RESET ISLAND FIRE POINT ROTATION
        centerFirePoint.localRotation = Quaternion.identity;
        
        //SHOOT
        for (int i = 0; i < numSpirals; i++)
        {
            // One coroutine per arm; each arm stops when shootingSpiral is cleared.
            StartCoroutine(ShootSpiralLine(i));
        }

        yield return new WaitForSeconds(spiralDuration);
        
        //RESET AND END ATTACK
        shootingSpiral = false;
        yield return new WaitForSeconds(timeHide + 2f);
        EndAttack();
    }

    private IEnumerator ShootSpiralLine(int i)
    {
        shootingSpiral = true;
        // Integer division: 4 spirals put arm i at 90·i degrees, 7 spirals step 51°.
        int startingAngle = 360/numSpirals;
        bool door = false;
        int doorCount = 0;
        while (shootingSpiral)
        {
            // Outside a door, each shot has spiralDoorPercent% chance to open one. Inside a door,
            // shots stay deflectable until spiralNumDoor of them, the opening shot included, have
            // been counted. Example: spiralNumDoor 3 gives three deflectable shots in a row, then
            // rolling resumes.
            if(!door)
                door = Random.Range(0, 100) < spiralDoorPercent;
            DamageSource projectile = poolManager.GetDamageSource(damageSourceId);
            if (projectile != null)
            {
                projectile.gameObject.SetActive(true);
                Vector3 position = centerFirePoint.position;
                Vector3 direction = Quaternion.AngleAxis(startingAngle * i, Vector3.up) * centerFirePoint.forward;
                ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)projectile;
                projectileBehaviour.Shoot(position, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);
                projectileBehaviour.ChangeDeflectable(door);
            }

            // Counted even when the pool returned no projectile.
            if (door)
            {
                doorCount++;
            }
            
            if (doorCount == spiralNumDoor)
            {
                door = false;
                doorCount = 0;
            }
            yield return new WaitForSeconds(0.1f);
        }
    }
    #endregion
    
    #region BULLET WAVES
    private IEnumerator ShootBulletWaves()
    {
        // hideTime sets how long tentacles stay drowned, appearDelay sets the pause before the
        // stored bullets are relaunched, and shootingOffset sets how far from each tentacle's
        // center bullets start.
        float hideTime = 3f;
        float appearDelay = 0.3f;
        float shootingOffset = 1f;
        spawnTentacles = false;
        
        //SHOOT
        HideTentaclesForWave();
        
        List<ProjectileBehaviour> projectiles = new List<ProjectileBehaviour>();
        for (int i = 0; i < shootingTentacles.Count; i++)
        {
            // Only active tentacles fire. The deflectable roll is made once per tentacle, so its
            // whole ring is either deflectable or not.
            if (shootingTentacles[i].gameObject.activeInHierarchy)
            {
                bool deflectable = Random.Range(0, 100) < waveDeflectablePercent;
                Vector3 tentaclePos = shootingTentacles[i].GetPosition();
                tentaclePos.y = 1;
                for (int j = 0; j < waveNumBullets; j++)
                {
                    DamageSource projectile = poolManager.GetDamageSource(damageSourceId);
                    if (projectile != null)
                    {
                        projectile.gameObject.SetActive(true);
                        // Integer division: 8 bullets step 45°; bullets start 1 unit out from the
                        // tentacle, at height 1.
                        Vector3 direction = Quaternion.AngleAxis((360/waveNumBullets) * j, Vector3.up) * rotationRoot.forward;
                        ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)projectile;
                        projectileBehaviour.Shoot(tentaclePos + direction * shootingOffset, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);
                        projectileBehaviour.ChangeDeflectable(deflectable);
                        projectiles.Add(projectileBehaviour);
                    }
                }
            }
        }

        yield return new WaitForSeconds(hideTime);
        // Tentacle spawning resumes as the drowned tentacles reappear.
        spawnTentacles = true;
        AppearTentaclesForWave();
        yield return new WaitForSeconds(appearDelay);
        foreach(ProjectileBehaviour projectileBehaviour in projectiles){
            // Only projectiles whose source is still Source.Enemy are relaunched, from where they
            // are, with their own direction, speed and damage, now with the final flag set to
            // true.
            if (projectileBehaviour.GetSource() == Source.Enemy)
            {
                projectileBehaviour.Shoot(projectileBehaviour.GetPosition(), projectileBehaviour.GetDirection(), 
                                            projectileBehaviour.GetSpeed(), projectileBehaviour.GetDamage(false), MutationFamily.None, true);
            }
        }
        EndAttack();
    }

    private void AppearTentaclesForWave()
    {
        foreach (ShootingTentacle tentacle in shootingTentacles)
        {
            tentacle.Appear();
        }
    }

    private void HideTentaclesForWave()
    {
        foreach (ShootingTentacle tentacle in shootingTentacles)
        {
            tentacle.Drown();
        }
    }
    #endregion

    #region SPINNING TENTACLES

    /// <summary>
    /// Every spinning tentacle runs its own coroutine, and each one calls EndAttack, so EndAttack
    /// runs once per spinning tentacle.
    /// </summary>
    private void SpinTentacles()
    {
        foreach (SpinningTentacle tentacle in spinningTentacles)
        {
            StartCoroutine(SpawnSpinningTentacles(tentacle));
        }
    }

    /// <summary>
    /// Timeline per tentacle: 0.5 s spawn, bullets plus 1.2 s, spinDuration spinning, 0.5 s after
    /// stopping, then 1 s after hiding, for 3.2 + spinDuration seconds in all.
    /// </summary>
    private IEnumerator SpawnSpinningTentacles(SpinningTentacle tentacle)
    {
        float spawnDelay = 0.5f;
        float spinDelay = 1f;
        
        //SPAWN
        tentacle.Spawn();
        yield return new WaitForSeconds(spawnDelay);
        
        //SHOOT
        tentacle.SpawnBullets(spinDelay, spinNumBullets, spinLength, GetCurrentDamage());
        yield return new WaitForSeconds(spinDelay + 0.2f);
        
        //SPIN
        tentacle.Spin(spinSpeed, spinDuration);
        yield return new WaitForSeconds(spinDuration);
        //STOP
        tentacle.StopSpin();
        yield return new WaitForSeconds(spawnDelay);
        
        //HIDE DELAY
        tentacle.Hide();
        yield return new WaitForSeconds(1);
        
        //END ATTACK
        EndAttack();
    }
    #endregion
}
