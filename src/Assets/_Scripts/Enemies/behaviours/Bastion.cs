/*
 * Runs a boss with three attacks, picked in AttackTrigger. The first is an aimed charge run that
 * ends in a backward bullet burst. The second is a jump to the world origin followed by disc
 * waves. The third is rings of snake projectiles. Each attack is split between coroutines here and
 * calls that come back through BastionAnimationEvents, so animator events drive the steps between
 * coroutines. Two flags track the charge: isCharging while aiming and hasCharged while running,
 * and UpdateBehaviour and CheckCharge branch on them every frame. An OnEnemyDeath event for a
 * Bastion starts a loop that revives pooled cell minions.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bastion : Boss
{
    [Header("BASTION")]
    [SerializeField]
    private Transform armFirePoint;
    [SerializeField]
    private Transform backFirePoint;
    [SerializeField]
    private ParticleSystem markHitPS;
    [SerializeField]
    private ParticleSystem snakesPS;
    [SerializeField]
    private ParticleSystem breakGroundPS;
    [SerializeField]
    private ParticleSystem hitGroundPS;
    [SerializeField]
    private GameObject snakeProjDS;
    [SerializeField]
    private GameObject cellPrefab;
    [SerializeField]
    private GameObject chargePS;
    [SerializeField]
    private SpriteRenderer chargeImage;
    [SerializeField]
    private LayerMask collisionLayer;

    /// <summary>
    /// Attack parameters filled by GetStatsData from enemyData.variables, which is indexed in its
    /// own fixed order, not the order of these fields.
    /// </summary>
    private int numBulletsExplosion;
    private int angleWindow;
    private int numWaves;
    private float timeBtwWaves;
    private int wavesDoorBullets;
    private int numBulletsPerWave;
    private float waveSpeedMult;
    private float jumpTime;
    private float spawnRadius;
    private int maxCells;
    private int spawnRate;
    private float timeBtwBulletsCharge;
    private int numSkanesPerRing;
    private float timeBtwSnakeRings;
    private int numSnakeRings;
    private int deflectableSnakesPercent;
    private int snakeId;
    private int currRing;

    /// <summary>
    /// isCharging covers the aim phase from Charging until Charge. hasCharged covers the run from
    /// Charge until EndCharge. They are never both true.
    /// </summary>
    private bool isCharging;
    private bool hasCharged;
    private float velocityIncrease;
    private float secondsCharging;
    private float chargeDamageMult;
    /// <summary>
    /// Remaining run length in world units. Charge sets it and CheckCharge counts it down each
    /// frame.
    /// </summary>
    private float chargeDistance;

    /// <summary>
    /// Pool built once in Start with maxCells entries. CreateCell only reactivates these and never
    /// instantiates more.
    /// </summary>
    private List<EnemyBehaviour> cells;
    /// <summary>
    /// Non-null while the SpawnCell loop runs, which stops OnEnemyDeath from starting a second
    /// loop. Init stops and clears it.
    /// </summary>
    private Coroutine spawnCellRoutine;

    protected override void GetStatsData()
    {
        base.GetStatsData();
        // The int casts truncate, so a stored 2.9 becomes 2.
        secondsCharging = enemyData.variables[0];
        velocityIncrease = enemyData.variables[1];
        chargeDamageMult = enemyData.variables[2];
        numBulletsExplosion = (int)enemyData.variables[3];
        angleWindow = (int)enemyData.variables[4];
        numWaves = (int)enemyData.variables[5];
        timeBtwWaves = enemyData.variables[6];
        numBulletsPerWave = (int)enemyData.variables[7];
        waveSpeedMult = enemyData.variables[8];
        jumpTime = enemyData.variables[9];
        spawnRadius = enemyData.variables[10];
        maxCells = (int)enemyData.variables[11];
        spawnRate = (int)enemyData.variables[12];
        timeBtwBulletsCharge = enemyData.variables[13];
        numSnakeRings = (int)enemyData.variables[14];
        numSkanesPerRing = (int)enemyData.variables[15];
        timeBtwSnakeRings = enemyData.variables[16];
        deflectableSnakesPercent = (int)enemyData.variables[17];
        wavesDoorBullets = (int)enemyData.variables[18];
    }

    protected override void Start()
    {
        base.Start();
        cells = new List<EnemyBehaviour>();
        // Cells are created inactive under entityRoot, so at most maxCells of them can be alive
        // from this pool at once.
        for (int i = 0; i < maxCells; i++)
        {
            EnemyBehaviour enemy = Instantiate(cellPrefab, entityRoot).GetComponent<EnemyBehaviour>();
            enemy.gameObject.SetActive(false);
            cells.Add(enemy);
        }

        // One snake projectile is instantiated as a template and registered with the pool manager
        // with a count of 30. ShootSnake later draws copies by snakeId.
        DamageSource ds = Instantiate(snakeProjDS, entityRoot).GetComponent<DamageSource>();
        poolManager.AddDamageSource(ds.gameObject, 30, true);
        snakeId = ds.GetId();

        var mainMarkParticle = markHitPS.main;
        // The mark particle lives exactly jumpTime, which matches the airborne wait in Jump after
        // the mark starts.
        mainMarkParticle.startLifetime = jumpTime;

        // Subscribed here, then removed again in both KillEnemy and OnDestroy.
        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    public override void Init()
    {
        base.Init();
        isAttacking = false;
        isCharging = false;
        hasCharged = false;
        rb.velocity = Vector3.zero;
        // A kinematic body lets the nav agent move the boss. Charge switches to physics only for
        // the run.
        rb.isKinematic = true;
        chargePS.SetActive(false);
        chargeImage.enabled = false;

        if (spawnCellRoutine != null) StopCoroutine(spawnCellRoutine);
        spawnCellRoutine = null;
        // This loop ticks for the enemy's whole life but fires only while hasCharged is true.
        StartCoroutine(ShootChargeBullets());
    }

    protected override void ApplyContactDamageToPlayer()
    {
        if (hasCharged)
        {
            // During a run, contact damage skips the event and forces damage of current damage ×
            // chargeDamageMult, for example 20 × 1.5 = 30.
            RunManager.Instance.GetActivePlayer().ForceReceiveDamage(GetCurrentDamage() * chargeDamageMult, false);
        }
        else
        {
            eventBus.Publish<OnEnemyPlayerCollide>(new OnEnemyPlayerCollide(contactDamage));
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    protected override void UpdateBehaviour()
    {
        // Pathing and the attack timer advance only between attacks.
        if (!isAttacking)
        {
            SpotTarget();
            if (IsPathCompleted()) Move();
            if ((attackTimer -= Time.deltaTime) <= 0) AttackTrigger();
        }

        // Turns while idle or while aiming. Once the run starts, isCharging is false, so the
        // heading stays fixed for the whole run.
        if ((isAttacking && isCharging) || !isAttacking) Rotate();
        CheckCharge();
    }

    protected override void Move()
    {
        if (basicStats.canMove)
        {
            if (targetSpotted || followingTarget) UpdatePath(true, true);
        }
    }

    protected override void AttackTrigger()
    {
        base.AttackTrigger();
        // If base leaves no attacks, nothing starts. Otherwise currAttack selects the entry.
        if (availableAttacks.Count <= 0) return;

        ResetPath();
        switch (availableAttacks[currAttack])
        {
            case BossAttacks.m1Charge: PrepareForCharging(); break;
            // Only the jump happens here. The disc waves start later, when ShootDiscsCoroutine
            // arrives from BastionAnimationEvents.
            case BossAttacks.m1Discs: StartCoroutine(Jump()); break;
            // Only the animation starts here. ShootRingsCoroutine and ShootSnakes arrive from
            // BastionAnimationEvents.
            case BossAttacks.m1Snakes: anim.Play("SnakeStart"); break;
        }
    }

    public override void KillEnemy(DamageSource ds)
    {
        // Ending a run first re-enables the agent that Charge disabled and makes the body
        // kinematic, before agent.ResetPath is called.
        if (hasCharged) EndCharge();
        agent.ResetPath();
        chargeImage.enabled = false;
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        base.KillEnemy(ds);
    }

    public override void KillAllMinions()
    {
        base.KillAllMinions();
        foreach (EnemyBehaviour cell in cells)
        {
            // Only cells still active are killed, with a forced damage source whose source is
            // None.
            if (cell.gameObject.activeInHierarchy) cell.KillEnemy(RunManager.Instance.GetForcedDS(Source.None));
        }
    }

    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("isAttacking", isAttacking);
        anim.SetBool("isStunned", alteredStates.IsStunned);
    }

    public void BreakGround()
    {
        breakGroundPS.Play();
        audioEntity.Play("hitGround");
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // The first qualifying death starts the spawn loop. Later deaths are ignored while
        // spawnCellRoutine is set.
        if (eventData.Enemy.GetEnemyType() == EnemyType.Bastion && spawnCellRoutine == null)
            spawnCellRoutine = StartCoroutine(SpawnCell());
    }

    #region Charge
    private void PrepareForCharging()
    {
        ResetPath();
        StartCoroutine(Charging(secondsCharging));
    }

    IEnumerator Charging(float secondsCharging)
    {
        // Aim phase: the indicator shows at 30% alpha while CheckCharge raycasts the destination
        // and stretches the indicator to it every frame.
        anim.Play("Charging", -1, 0);
        isCharging = true;
        chargeImage.enabled = true;
        Color chargeimageColor = chargeImage.color;
        chargeimageColor.a = 0.3f;
        chargeImage.color = chargeimageColor;
        yield return new WaitForSeconds(secondsCharging);
        // Charging ends by playing StartCharge. Charge itself is only reached through
        // BastionAnimationEvents.
        anim.Play("StartCharge", -1, 0);
        audioEntity.Play("charge");
    }

    public void Charge()
    {
        isCharging = false;
        hasCharged = true;
        chargePS.SetActive(true);

        rb.isKinematic = false;
        // Run speed is speed × velocityIncrease along the facing. The run length comes from the
        // destination CheckCharge found while aiming. The agent is disabled so the rigidbody alone
        // moves the boss.
        rb.velocity = basicStats.speed * velocityIncrease * rotationRoot.forward;
        chargeDistance = (destination - transform.position).magnitude;
        agent.enabled = false;
        Color chargeimageColor = chargeImage.color;
        chargeimageColor.a = 1f;
        chargeImage.color = chargeimageColor;

        audioEntity.Play("run");
    }

    private void ShootCharge()
    {
        Shoot();

        anim.Play("ChargeCollision", -1, 0);
        audioEntity.Play("impact");

        for (int i = 0; i < numBulletsExplosion; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            if (ds != null)
            {
                ds.gameObject.SetActive(true);
                ds.SetActiveTime(6f);
                ds.SetLifeTime(6f);
                Vector3 direction = rotationRoot.forward;
                // Splits angleWindow into equal slices. For example, 90 / 3 = 30.
                float angle = angleWindow / numBulletsExplosion;
                // Bullet i takes a random angle inside its own slice, shifted by half the window,
                // and is applied to the reversed facing. With a window of 90 and 3 bullets, they
                // fall in [-45,-15), [-15,15) and [15,45) degrees behind the boss.
                direction = Quaternion.AngleAxis(-angleWindow * 0.5f + Random.Range(angle * i, angle * (i + 1)), Vector3.up) * -direction;
                ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                pb.Shoot(firePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);
            }
        }
        // EndCharge clears the run state before EndAttack frees the boss for its next attack.
        EndCharge();
        EndAttack();
    }

    private void EndCharge()
    {
        agent.enabled = true;
        idleTimer = 0;
        chargeDistance = 0;
        isAttacking = false;
        hasCharged = false;
        anim.ResetTrigger("isHit");
        isCharging = false;
        rb.velocity = Vector3.zero;
        rb.isKinematic = true;

        // Each run end stuns for 1.5 s. This includes a run ended by KillEnemy.
        alteredStates.ApplyStun(1.5f);
        chargePS.SetActive(false);
        chargeImage.enabled = false;
    }

    private void CheckCharge()
    {
        if (!isAttacking) return;
        float distance = 8f;
        if (isCharging)
        {
            // Three parallel rays at y = 1, offset sideways by -0.8, 0 and 0.8 (10% of distance
            // 8). Each ray that hits overwrites destination, so the last hitting ray decides it.
            for (int i = 0; i < 3; i++)
            {
                Vector3 origin = transform.position; origin.y = 1;
                float offset = -distance * 0.1f + (distance * 0.1f * i);
                if (Physics.Raycast(origin + (rotationRoot.right * offset), rotationRoot.forward, out RaycastHit hit, 200, collisionLayer))
                {
                    destination = hit.point;
                }
            }
            // The indicator length equals the distance to the chosen destination.
            chargeImage.size = new Vector2(chargeImage.size.x, (destination - transform.position).magnitude);
        }
        else if(hasCharged)
        {
            // The countdown uses the same speed as the body's velocity. For example, speed 4 ×
            // velocityIncrease 3 gives 12 units/s, so a 24-unit run reaches 0.5 after about 1.96
            // s. The run ends on this countdown, not on a collision.
            chargeDistance -= Time.deltaTime * basicStats.speed * velocityIncrease;
            if (chargeDistance <= 0.5f) ShootCharge();
            // While running, the indicator shrinks with the remaining distance.
            chargeImage.size = new Vector2(chargeImage.size.x, chargeDistance);
        }
    }

    private IEnumerator ShootChargeBullets()
    {
        while (true)
        { 
            yield return new WaitForSeconds(timeBtwBulletsCharge);
            // Checks hasCharged once per timeBtwBulletsCharge interval, so side bullets appear
            // only during a run.
            if (hasCharged) ShootChargeRun();
        }
    }

    private void ShootChargeRun()
    {
        // i = 0 fires to the right and i = 1 to the left. Pooled objects that are not projectiles
        // are skipped.
        for (int i = 0; i < 2; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            if (ds != null && ds.GetDamageType() == DamageType.Projectile)
            {
                ds.gameObject.SetActive(true);
                Vector3 direction = rotationRoot.right;
                direction *= i % 2 == 0 ? 1 : -1;
                ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                pb.Shoot(firePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);
            }
        }
    }
    #endregion

    IEnumerator Jump()
    {
        anim.Play("Jump", -1, 0);
        // The hitbox and HUD stay hidden while airborne. ShootWaves restores both.
        hitBox.gameObject.SetActive(false);
        enemyHud.EnableHud(false);
        audioEntity.Play("jump");
        // The total air time is 1.3 s plus jumpTime. The mark particle covers the second part.
        yield return new WaitForSeconds(1.3f);
        markHitPS.Play();
        yield return new WaitForSeconds(jumpTime);
        // Always lands at the world origin, whatever the start point, then faces the target.
        transform.position = Vector3.zero;
        LookAtPosition(target);
        anim.Play("Land", -1, 0);
    }

    #region Shoot Disc
    public void ShootDiscsCoroutine()
    {
        StartCoroutine(ShootWaves());
    }

    IEnumerator ShootWaves()
    {
        hitBox.gameObject.SetActive(true);
        enemyHud.EnableHud(true);
        for (int i = 0; i < numWaves; i++)
        {
            // Only the first wave is fired directly. Later waves just play ShootDisc, and each
            // then needs a ShootWave call through BastionAnimationEvents within the timeBtwWaves
            // gap.
            if(i == 0)
            {
                ShootWave();
            }
            else
            {
                anim.Play("ShootDisc", -1, 0);
            }
            yield return new WaitForSeconds(timeBtwWaves);
        }
        EndAttack();
    }

    public void ShootWave()
    {
        // For example, 24 bullets per wave give 15° steps around a full circle.
        float angle = 360f / numBulletsPerWave;
        int halfWaveBullets = (int)(numBulletsPerWave * 0.5f);
        int doorBulletStart1 = Random.Range(0, wavesDoorBullets);
        // Two deflectable "door" windows: one starts in the first wavesDoorBullets indices, the
        // other at or just after the half-way index.
        int doorBulletStart2 = Random.Range(halfWaveBullets, halfWaveBullets + wavesDoorBullets);

        hitGroundPS.Play();
        audioEntity.Play("hitGround");

        RunManager.Instance.GetEffectManager().ShakeCamera(0.2f, 0.5f, 40f);
        for (int i = 0; i <= numBulletsPerWave; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            if (ds != null)
            {
                ds.gameObject.SetActive(true);
                ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                pb.SetActiveTime(10);
                pb.SetLifeTime(10);
                // A bullet is deflectable only strictly inside a window. With wavesDoorBullets 4
                // and doorBulletStart1 1, bullets 2, 3 and 4 are deflectable.
                pb.ChangeDeflectable((i > doorBulletStart1 && i < doorBulletStart1 + wavesDoorBullets) || (i > doorBulletStart2 && i < doorBulletStart2 + wavesDoorBullets));
                Vector3 direction = rotationRoot.forward;
                // Flattening y before rotating keeps the ring horizontal.
                direction.y = 0;
                direction = Quaternion.AngleAxis(angle * i, Vector3.up) * direction;
                pb.Shoot(armFirePoint.position, direction, GetCurrentBulletSpeed() * waveSpeedMult, GetCurrentDamage(), MutationFamily.None, true);
            }
        }
    }
    #endregion

    #region Spawn Cells
    IEnumerator SpawnCell()
    {
        while (true)
        {
            // spawnRate is an int, so the wait is in whole seconds.
            yield return new WaitForSeconds(spawnRate);
            CreateCell();
        }  
    }

    private void CreateCell()
    {
        List<EnemyBehaviour> enemies = WorldManager.Instance.GetWaveManager().GetActiveEnemies();
        // Spawns only while the wave manager lists at most maxCells active enemies. With maxCells
        // 3, a cell spawns at 3 active enemies but not at 4.
        if (enemies.Count < maxCells + 1)
        {
            for (int i = 0; i < cells.Count; i++)
            {
                // Reuses the first inactive cell. If all are active, no cell spawns this tick.
                if (!cells[i].gameObject.activeSelf)
                {
                    cells[i].transform.position = WorldManager.Instance.GetFloorPoint(transform.position, spawnRadius, false, true);
                    cells[i].Init();
                    // Registering the cell with the wave manager makes it count toward the limit
                    // above on the next tick.
                    WorldManager.Instance.GetWaveManager().AddEnemy(cells[i]);
                    break;
                }
            }
        }
    }
    #endregion

    #region Snakes
    public void ShootRingsCoroutine()
    {
        StartCoroutine(ShootSnakeRings());
    }

    IEnumerator ShootSnakeRings()
    {
        snakesPS.Play();
        for (int i = 0; i < numSnakeRings; i++)
        {
            anim.Play("SnakeShoot", -1, 0);
            audioEntity.Play("snakes");
            yield return new WaitForSeconds(timeBtwSnakeRings);
            // currRing advances after each wait, and ShootSnakes reads its parity.
            currRing++;
        }
        anim.Play("SnakeEnd", -1, 0);
        snakesPS.Stop();
        EndAttack();
    }

    public void ShootSnakes()
    {
        float angle = 360f / numSkanesPerRing;
        Vector3 direction = rotationRoot.forward;
        direction.y = 0;

        // Even rings are rotated by half a step, so consecutive rings interleave. With 8 per ring
        // (45°), even rings start at 22.5° and odd rings at 0°.
        if (currRing % 2 == 0) direction = Quaternion.AngleAxis(angle * 0.5f, Vector3.up) * direction;
        
        for (int i = 0; i < numSkanesPerRing; i++)
        {
            Vector3 ringDirection = Quaternion.AngleAxis(angle * i, Vector3.up) * direction;
            // Each direction gets its own coroutine, so all streams of a ring fire in parallel.
            StartCoroutine(ShootSnake(ringDirection));
        }
    }

    private IEnumerator ShootSnake(Vector3 direction)
    {
        // One roll per stream, shared by its 4 projectiles. A value of 25 gives a 0.25 chance.
        bool deflectable = Random.value < deflectableSnakesPercent * 0.01f;

        // Four snakes leave backFirePoint along the same direction, 0.1 s apart.
        for (int i = 0; i < 4; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(snakeId);
            if (ds != null)
            {
                ds.gameObject.SetActive(true);
                ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                pb.ChangeDeflectable(deflectable);
                pb.Shoot(backFirePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);
            }
            yield return new WaitForSeconds(0.1f);
        }
    }
    #endregion
}
