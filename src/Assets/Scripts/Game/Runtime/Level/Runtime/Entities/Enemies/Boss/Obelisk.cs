/*
 * Runs a stationary boss that guards itself with four turrets placed in a square around it, and
 * chooses among ring, corner and chasing-bullet attacks. Start builds the turrets and two bullet
 * pools, EndSpawn raises the shield and spawns the turrets, and UpdateBehaviour counts attackTimer
 * down to AttackTrigger, which starts one attack coroutine. Attacks mostly start animations; the
 * shots themselves come back through ObeliskAnimationEvents into ShootRing, ShootFireworks and
 * ShootCorner. activeTurrets is the shared state: OnEnemyDeath removes dead turrets, and once it
 * is empty the boss drops its shield and hides for timeDisabled seconds before the turrets return.
 */
using System.Collections;
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

public class Obelisk : Boss
{
    /// <summary>
    /// Distance from the boss centre at which InitTurret places each freshly spawned turret.
    /// </summary>
    private const float SpawnDist = 18f;
    
    /// <summary>
    /// With the 45 + i * 90 placement in InitTurret, four turrets sit at 45, 135, 225 and 315
    /// degrees from the boss's forward.
    /// </summary>
    private const int NumTurrets = 4;

    [Header("OBELISK")]
    [SerializeField] private GameObject turretPrefab;
    [SerializeField] private GameObject followBulletDS;
    [SerializeField] private GameObject ringBulletDS;
    [SerializeField] private ParticleSystem chargeRingPS;
    [SerializeField] private ParticleSystem shootPS;
    [SerializeField] private List<ParticleSystem> cornerAlertsPS;
    [SerializeField] private GameObject shieldPS;
    
    /// <summary>
    /// Seconds the boss stays hidden and shieldless after its last active turret dies.
    /// </summary>
    private float timeDisabled;
    /// <summary>
    /// Percentage passed to ReduceDamageTaken while the shield is on, and passed negated when it
    /// goes off.
    /// </summary>
    private int damageReductionPerc;
    
    // Ring vars
    private int ringNumBullets;
    private float ringAttackDuration;
    
    // Corner vars
    private int numCornerAttacks;
    private float timeBtwCornerAttacks;
    private int numCornersUsed;
    private int numCornerWaves;
    private int numBulletsWave;
    private float timeBtwWaves;
    
    // Follow bullets vars
    private int numFireworks;
    private float timeBtwFireworks;
    private float fireworksSpeedMult;
    private int fireworksDeflectablePerc;
    
    /// <summary>
    /// Corner indices 0 to 3 for the current corner attack; ShootCorner reads the first
    /// numCornersUsed entries on every wave.
    /// </summary>
    private List<int> corners;
    private List<ObeliskTurret> turrets;
    /// <summary>
    /// Health of each active turret saved by ChooseCorners, indexed like activeTurrets so
    /// InitTurret can restore it.
    /// </summary>
    private List<float> turretsHealth;
    /// <summary>
    /// Turrets alive in the current cycle; when OnEnemyDeath empties it, Hide starts.
    /// </summary>
    private List<ObeliskTurret> activeTurrets;
    /// <summary>
    /// True while Hide runs; it freezes the attack timer in UpdateBehaviour.
    /// </summary>
    private bool isHidden;
    private int followBulletId;
    private int ringBulletId;
    private bool shieldOn;
    /// <summary>
    /// Follow offset captured at battle start and restored by Hide.
    /// </summary>
    private Vector3 cameraOffset;

    protected override void Awake()
    {
        base.Awake();
        turrets = new List<ObeliskTurret>();
        turretsHealth = new List<float>();
        activeTurrets = new List<ObeliskTurret>();
        corners = new List<int>();
    }

    protected override void Start()
    {
        base.Start();
        // Turrets are created once and left inactive; SpawnAllTurrets and InitTurret reuse these
        // same instances every cycle.
        for (int i = 0; i < NumTurrets; i++)
        {
            ObeliskTurret turret = Instantiate(turretPrefab, entityRoot).GetComponent<ObeliskTurret>();
            turret.gameObject.SetActive(false);
            turret.SetData(this, enemyData);
            turrets.Add(turret);
        }
        DamageSource ds = Instantiate(followBulletDS, entityRoot).GetComponent<DamageSource>();
        // Two chasing bullets are pooled, while the ring pool is sized by ringNumBullets, so that
        // value has to be loaded before Start runs.
        poolManager.AddDamageSource(ds.gameObject, 2, true);
        followBulletId = ds.GetId();
        
        ds = Instantiate(ringBulletDS, entityRoot).GetComponent<DamageSource>();
        poolManager.AddDamageSource(ds.gameObject, ringNumBullets, true);
        ringBulletId = ds.GetId();
        
        // Both subscriptions are removed again in OnDestroy.
        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Subscribe<OnBossBattleStarted>(OnBossBattleStarted);
    }

    protected override void GetStatsData()
    {
        base.GetStatsData();
        // Index 0 is not read here; ObeliskTurret reads it as turret health from the same data,
        // which SetData hands on.
        timeDisabled = enemyData.variables[1];
        damageReductionPerc = (int)enemyData.variables[2];
        ringNumBullets = (int)enemyData.variables[3];
        ringAttackDuration = enemyData.variables[4];
        numCornerAttacks = (int)enemyData.variables[5];
        timeBtwCornerAttacks = enemyData.variables[6];
        numCornersUsed = (int)enemyData.variables[7];
        numCornerWaves = (int)enemyData.variables[8];
        numBulletsWave = (int)enemyData.variables[9];
        timeBtwWaves = enemyData.variables[10];
        numFireworks = (int)enemyData.variables[11];
        timeBtwFireworks = enemyData.variables[12];
        fireworksSpeedMult = enemyData.variables[13];
        fireworksDeflectablePerc = (int)enemyData.variables[14];
    }

    public override void Init()
    {
        base.Init();
        // The boss stays in place and does not turn, since Rotate returns early while canRotate is
        // false.
        basicStats.canMove = false;
        basicStats.canRotate = false;
    }
    
    public override void EndSpawn()
    {
        base.EndSpawn();
        // Shield first, then turrets, the same order Hide follows when the boss reappears.
        EnableShield(true);
        SpawnAllTurrets();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Unsubscribe<OnBossBattleStarted>(OnBossBattleStarted);
    }
    
    private void OnBossBattleStarted(OnBossBattleStarted eventData)
    {
        // Kept so Hide can reset the camera, which also undoes the 6 unit rise from ChooseCorners
        // if that coroutine is stopped before lowering it.
        cameraOffset = RunManager.Instance.GetLevelCamera().GetFollowOffset();
    }

    protected override void UpdateBehaviour()
    {
        // No new attack starts while one runs or while hidden, and the timer does not count down
        // in either case.
        if(isAttacking || isHidden)
            return;
        
        if((attackTimer -= Time.deltaTime) <= 0)
        {
            AttackTrigger();
        }
    }
    
    protected override void Rotate()
    {
        if(basicStats.canRotate == false)
            return;

        // Turns only about the vertical axis: the height difference is dropped and rotationSpeed,
        // in degrees per second, becomes a radian step for RotateTowards.
        Vector3 rotationTarget = target - transform.position;
        rotationTarget.y = 0;
        float step = rotationSpeed * Mathf.Deg2Rad * Time.deltaTime;
        rotationTarget = Vector3.RotateTowards(rotationRoot.forward, rotationTarget, step, 0.0f);
        rotationRoot.localRotation = Quaternion.LookRotation(rotationTarget);
    }
    
    protected override void AttackTrigger()
    {
        base.AttackTrigger();
        // With no configured attacks nothing happens; a value other than the three cases below
        // also starts nothing.
        if(availableAttacks.Count <= 0)
            return;
        
        switch (availableAttacks[currAttack])
        {
            case BossAttacks.m3Rings:
                StartCoroutine(Rings());
                break;
            case BossAttacks.m3Corners:
                StartCoroutine(ChooseCorners());
                break;
            case BossAttacks.m3Fireworks:
                StartCoroutine(Fireworks());
                break;
        }
    }

    private IEnumerator Hide()
    {
        // The camera goes back to the battle-start offset before anything else.
        RunManager.Instance.GetLevelCamera().SetCameraOffset(cameraOffset);
        isHidden = true;
        anim.Play("Hide");
        audioEntity.Play("turnOff");
        // Dropping the shield removes its damage reduction for the whole timeDisabled window.
        EnableShield(false);
        // Bullets already in flight are cleared through the event bus as the boss goes down.
        eventBus.Publish(new DestroyAllBullets());
        yield return new WaitForSeconds(timeDisabled);
        anim.Play("Show");
        EnableShield(true);
        // Turrets return one second after Show, and only then is isHidden cleared so the attack
        // timer runs again.
        yield return new WaitForSeconds(1);
        SpawnAllTurrets();
        isHidden = false;
    }
    
    private void EnableShield(bool state)
    {
        shieldPS.SetActive(state);
        shieldOn = state;
        // The off call passes the negation of the on call's percentage, e.g. 50 then -50, so
        // enables and disables need to alternate.
        if(state)
            ReduceDamageTaken(damageReductionPerc);
        else
            ReduceDamageTaken(-damageReductionPerc);
    }
    
    public override void KillAllMinions()
    {
        base.KillAllMinions();
        foreach (ObeliskTurret turret in turrets)
        {
            // Only turrets whose objects are active are killed, each with a forced damage source
            // of Source.None.
            if(turret.gameObject.activeSelf)
                turret.KillEnemy(RunManager.Instance.GetForcedDS(Source.None));
        }
    }

    protected override void HitEnemy(DamageSource ds, float damageReceived)
    {
        base.HitEnemy(ds, damageReceived);
        if(shieldOn)
            audioEntity.Play("shield");
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // Other enemy types are ignored, and so are turret deaths once the boss has no health, so
        // no Hide starts after the boss dies.
        if (eventData.Enemy.GetEnemyType() != EnemyType.ObeliskTurret ||
            basicStats.currentHealth <= 0)
            return;

        activeTurrets.Remove((ObeliskTurret)eventData.Enemy);
        if (activeTurrets.Count == 0)
        {
            // Stopping coroutines cuts off whatever attack is in progress, including a
            // ChooseCorners run that would re-init turrets, before EndAttack and Hide.
            StopAllCoroutines();
            EndAttack();
            StartCoroutine(Hide());
        }
    }
    
    private void SpawnAllTurrets()
    {
        // Adds all four without clearing the list first.
        for (int i = 0; i < NumTurrets; i++)
        {
            activeTurrets.Add(InitTurret(turrets, i));
        }
    }

    private ObeliskTurret InitTurret(List<ObeliskTurret> list, int i, bool preserveData = false)
    {
        list[i].Init();
        if (!preserveData)
        {
            // Fresh spawns sit at 45 + i * 90 degrees from the boss's forward, SpawnDist out; e.g.
            // i = 2 gives 225 degrees, 18 units away.
            Vector3 forward = Quaternion.AngleAxis(45 + i * 90, Vector3.up) * transform.forward;
            list[i].SetPosition(transform.position + forward.normalized * SpawnDist);
        }
        else
        {
            // Restore mode leaves the turret where it was and gives back the health ChooseCorners
            // saved at the same index.
            list[i].SetCurrHealth(turretsHealth[i]);
        }
        // Registering with the wave manager reverses the RemoveEnemy done in ChooseCorners.
        WorldManager.Instance.GetWaveManager().AddEnemy(list[i]);
        return list[i];
    }

    #region Ring

    private IEnumerator Rings()
    {
        // Uses the full turrets list filtered by health rather than activeTurrets.
        foreach (ObeliskTurret turret in turrets)
        {
            if(turret.GetCurrentHealth() > 0)
                turret.Ring();
        }
        
        chargeRingPS.Play();
        audioEntity.Play("ringAlert");
        // Boss and turrets both wait 0.8 seconds before playing Shoot Ring; the boss's bullets
        // come from ShootRing through its animation event.
        yield return new WaitForSeconds(0.8f);
        anim.Play("Shoot Ring");
    }

    public void ShootRing()
    {
        // Bullets are spaced evenly, e.g. 12 bullets give a 30 degree step; a size of 0 makes the
        // loop run no times.
        float offset = 360f / ringNumBullets;
        audioEntity.Play("shoot");
        for (int i = 0; i < ringNumBullets; i++)
        {
            //Shoot ring formation
            Vector3 forwardDir = Quaternion.AngleAxis(offset * i, Vector3.up) * firePoint.forward;
            // Each bullet starts one unit from the boss at fire point height and travels outward
            // from the centre.
            Vector3 finalPos = transform.position + forwardDir.normalized * 1f;
            finalPos.y = firePoint.position.y;
        
            DamageSource ds = poolManager.GetDamageSource(ringBulletId);
            // An exhausted pool just leaves a gap in the ring.
            if (!ds) continue;
        
            ds.gameObject.SetActive(true);
            ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)ds;
            projectileBehaviour.SetActiveTime(ringAttackDuration);
            projectileBehaviour.SetLifeTime(ringAttackDuration);
            projectileBehaviour.SetAdditionalMovementDuration(ringAttackDuration);
            projectileBehaviour.SetAdditionalMovementCenter(transform.position);
            projectileBehaviour.Shoot(finalPos, finalPos - transform.position, 
                GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);
            projectileBehaviour.ChangeDeflectable(false);
        }
        // The attack ends when the bullets' lifetime runs out, not when they are fired.
        Invoke(nameof(EndAttack), ringAttackDuration);
    }

    #endregion

    #region Fireworks

    private IEnumerator Fireworks()
    {
        int count = 0;
        int currFireworks = 0;
        // An index walks over activeTurrets: a live turret at the index fires, an index at or past
        // the count makes the boss fire, and a dead turret uses up a wait without counting toward
        // numFireworks.
        while (currFireworks < numFireworks)
        {
            if (count < activeTurrets.Count)
            {
                if (activeTurrets[count].GetCurrentHealth() > 0)
                {
                    activeTurrets[count].Fireworks();
                    currFireworks++;
                }
            }
            else
            {
                anim.Play("Shoot Fireworks");
                currFireworks++;
            }

            yield return new WaitForSeconds(timeBtwFireworks);
            count = count > activeTurrets.Count ? 0 : count + 1;
        }
        EndAttack();
    }
    
    public void ShootFireworks()
    {
        shootPS.Play();
        audioEntity.Play("shootChaseBullet");
        DamageSource ds = poolManager.GetDamageSource(followBulletId);
        ds.gameObject.SetActive(true);
        ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)ds;
        Vector3 baseDir = (target - transform.position).normalized;
        // Integer Random.Range excludes the max, so the turn is -120 to 119 degrees around the
        // direction to the target.
        baseDir = Quaternion.AngleAxis(Random.Range(-120, 120), Vector3.up) * baseDir;
        // The bullet starts 3 units from the boss centre, at fire point height.
        Vector3 finalPos = transform.position + baseDir * 3f;
        finalPos.y = firePoint.position.y;
        projectileBehaviour.Shoot(finalPos, baseDir, 
            GetCurrentBulletSpeed() * fireworksSpeedMult, GetCurrentDamage(), MutationFamily.None, false);
        // Values 0 to 99 are drawn, so the percentage maps directly; e.g. 25 makes 25 of the 100
        // values deflectable.
        projectileBehaviour.ChangeDeflectable(Random.Range(0,100) < fireworksDeflectablePerc);
        PlayerBehaviour player = RunManager.Instance.GetActivePlayer();
        // After launch, the bullet chases the active player.
        projectileBehaviour.Follow(player, player.transform);
    }
    #endregion
    
    #region Corner
    private IEnumerator ChooseCorners()
    {
        // Raises the camera by 6 for the attack; the matching -6 comes at the end, or Hide's reset
        // does it if the run is stopped.
        RunManager.Instance.GetLevelCamera().IncreaseFollowOffset(new Vector3(0, 6f, 0));
        // Health is saved in activeTurrets order, then turrets are hidden and leave the wave
        // manager for the length of the attack.
        turretsHealth.Clear();
        for (int i = 0; i < activeTurrets.Count; i++)
        {
            turretsHealth.Add(activeTurrets[i].GetCurrentHealth());
            activeTurrets[i].Hide();
            WorldManager.Instance.GetWaveManager().RemoveEnemy(activeTurrets[i]);
        }
        yield return new WaitForSeconds(.3f);
        
        bool pairDone = true;
        for (int i = 0; i < numCornerAttacks; i++)
        {
            List<int> selectedCorners = new List<int> { 0, 1, 2, 3 };
            selectedCorners.Shuffle();

            //Move closest corner to player to the front
            int cornerPlayer = GetCornerBasedOnPlayerPosition();
            selectedCorners.Remove(cornerPlayer);
            selectedCorners.Insert(0,cornerPlayer);

            //Attempt to make sure there is at most one diagonal corner pair
            if (Mathf.Abs(selectedCorners[0] - selectedCorners[1]) == 1 ||
                Mathf.Abs(selectedCorners[0] - selectedCorners[1]) == 3)
            {
                // pairDone starts true and is true only after an adjacent first pair was kept; in
                // that state an adjacent pair is swapped for a diagonal, so two attacks in a row
                // never both open with adjacent corners.
                if (pairDone)
                {
                    selectedCorners.RemoveAt(1);
                    // (first + 2) % 4 is the opposite corner; e.g. 3 gives 1.
                    int oppDiag = (selectedCorners[0] + 2) % 4;
                    selectedCorners.Insert(1, oppDiag);
                    pairDone = false;
                }
                else
                {
                    pairDone = true;
                }
            }
            else
            {
                pairDone = false;
            }
            
            audioEntity.Play("cornerAlert");
            for (int j = 0; j < numCornersUsed; j++)
            {
                cornerAlertsPS[selectedCorners[j]].Play();
            }
            // The alert runs for one second before the waves begin.
            yield return new WaitForSeconds(1f);
            corners = selectedCorners.Copy();
            // Not awaited: the waves run during the wait below, and each wave reads corners when
            // it fires.
            StartCoroutine(ShootCorners());
            yield return new WaitForSeconds(timeBtwCornerAttacks);
        }
        
        // Turrets come back in place with their saved health.
        for (int i = 0; i < activeTurrets.Count; i++)
        {
            InitTurret(activeTurrets, i, true);
        }
        RunManager.Instance.GetLevelCamera().IncreaseFollowOffset(new Vector3(0, -6f, 0));
        EndAttack();
    }

    private IEnumerator ShootCorners()
    {
        for (int i = 0; i < numCornerWaves; i++)
        {
            anim.Play("Shoot Corner");
            yield return new WaitForSeconds(timeBtwWaves);
        }
    }

    public void ShootCorner()
    {
        // Each corner index owns a 90 degree sector from the boss's forward, and bullets fan
        // across it; e.g. 3 bullets on corner 1 fly at 90, 120 and 150 degrees.
        float offset = 90f;
        float newOffset = offset / numBulletsWave;
        audioEntity.Play("shoot");
        for (int i = 0; i < numCornersUsed; i++)
        {
            for (int j = 0; j < numBulletsWave; j++)
            {
                // Uses the base enemy pool and skips any source that is not a projectile.
                DamageSource ds = poolManager.GetDamageSource(damageSourceId);
                if (!ds || ds.GetDamageType() != DamageType.Projectile)
                    continue;
                
                ds.gameObject.SetActive(true);
                Vector3 forwardDir = Quaternion.AngleAxis(corners[i] * offset + newOffset * j, Vector3.up) * transform.forward;
                Vector3 finalPos = transform.position + forwardDir.normalized * 2f;
                finalPos.y = firePoint.position.y;
                ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)ds;
                projectileBehaviour.Shoot(finalPos, forwardDir, 
                    GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);
                projectileBehaviour.SetLifeTime(3f);
                projectileBehaviour.ChangeDeflectable(false);
            }
        }
    }
    
    private int GetCornerBasedOnPlayerPosition()
    {
        // Quadrant from the signs of the target's world x and z, with zero counted as positive: 0
        // is +x+z, 1 is +x-z, 2 is -x-z and 3 is -x+z.
        float targetX = target.x;
        float targetZ = target.z;
        bool xPositive = targetX >= 0;
        bool zPositive = targetZ >= 0;
        
        if (xPositive && zPositive)
            return 0;

        if (xPositive && !zPositive)
            return 1;

        if (!xPositive && !zPositive)
            return 2;

        if (!xPositive && zPositive)
            return 3;

        return 0;
    }
    #endregion
}
