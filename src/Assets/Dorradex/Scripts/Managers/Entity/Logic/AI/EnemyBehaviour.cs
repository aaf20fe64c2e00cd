/*
 * Drives one enemy: loads its stats from data, scales them, then each physics tick refreshes the
 * target position, runs a sight check and chooses between attacking and moving on the NavMesh,
 * while always turning toward the target or destination. Sight, movement and attack share the
 * flags targetSpotted, followingTarget and isAttacking and the timers delayTimer, awareTimer,
 * idleTimer and attackTimer. Damage arrives through the event bus or the public receive methods,
 * passes through Ouch and HitEnemy, and ends in KillEnemy, which publishes the death event. Awake
 * resolves the id and data that Init needs, and Start registers the pooled damage source that
 * OnDestroy removes.
 */
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public class EnemyBehaviour : Entity
{
    [Header("ENEMY")]
    [SerializeField] protected GameObject mesh;
    [SerializeField] protected EnemyType enemyType;
    [SerializeField] protected EnemyDifficulty enemyDifficulty;
    [SerializeField] protected EnemyAlteredStates alteredStates;
    [SerializeField] protected EnemyHud enemyHud;
    [SerializeField] protected Transform rotationRoot;
    [SerializeField] protected GameObject damageSource;
    /// <summary>
    /// Number of pooled copies of damageSource that Start registers.
    /// </summary>
    [SerializeField] protected int numInstances;
    [SerializeField] protected ParticleSystem enemyHitPS;
    [SerializeField] protected SightStats sightStats;

    protected ProgressionManager progression;
    protected EnemyData enemyData;
    protected EnemyVisualEffects visualEffects;
    protected NavMeshAgent agent;
    protected GeneralLibrary generalLibrary;

    protected Vector3 destination;
    protected Vector3 wanderCenter;
    protected bool runFinished;
    /// <summary>
    /// Bounds of the random travel distance in UpdatePath; the same distance is the NavMesh search
    /// radius there.
    /// </summary>
    protected float MinTravelDist = 5;
    protected float MaxTravelDist = 8;
    protected float stopDistance;
    protected float rotationSpeed;
    protected int damageSourceId;
    protected bool isAttacking;
    protected bool targetSpotted;
    protected bool followingTarget;
    /// <summary>
    /// delayTimer adds up time with the target in view, awareTimer counts down after sight is lost,
    /// idleTimer spaces out repaths and attackTimer counts down to the next attack.
    /// </summary>
    protected float delayTimer;
    protected float idleTimer;
    protected float awareTimer;
    protected float attackTimer;
    protected float contactDamage;

    private bool isMinion;
    protected const float TimeAware = 15;
    protected const float MinIdleTime = 1;
    protected const float MaxIdleTime = 2;

    protected override void Awake()
    {
        base.Awake();

        // Must run before GetEnemyData on the line below, because the id it sets picks the data
        // entry.
        SetIdBasedOnEntityType();
        alteredStates.Init(this);

        agent = GetComponent<NavMeshAgent>();
        anim = mesh.GetComponent<Animator>();
        visualEffects = GetComponent<EnemyVisualEffects>();
        progression = AppController.Instance.GetProgressionManager();
        enemyData = AppController.Instance.GetStatsManager().GetEnemyData(id);
        entityRoot = WorldManager.Instance.GetEnemyRoot();
        generalLibrary = AppController.Instance.GetStatsManager().GetGeneralLibrary();

        // Paired with the Unsubscribe calls in OnDestroy.
        eventBus.Subscribe<OnDamageSourceEnemyCollide>(OnDamageSourceEnemyCollide);
        eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
    }
    protected override void Start()
    {
        base.Start();

        if (damageSource != null)
        {
            // Registers an instantiated copy under entityRoot with the pool and keeps the returned
            // id, so RemoveAnyActiveRef can release it.
            var ds = Instantiate(damageSource, entityRoot).GetComponent<DamageSource>();
            damageSourceId = poolManager.AddDamageSource(ds.gameObject, numInstances, true);
        }
    }

    /// <summary>
    /// Re-arms an enemy for use: it restores the ability flags, reloads and scales stats, points
    /// non-boss enemies at the target and resets wandering. The random 1–2 s idleTimer delays the
    /// first repath. destination and wanderCenter start at the spawn point, so wandering circles
    /// around it.
    /// </summary>
    public virtual void Init()
    {
        canReceiveDamage = true;
        basicStats.canRotate = true;
        basicStats.canMove = true;
        basicStats.canAttack = true;

        GetStatsData();
        UpdateTarget();

        if (!IsBoss() && !IsMiniboss())
        {
            LookAtPosition(target);
        }

        if (enemyHud != null)
        {
            enemyHud.InitEnemyBar(this);
        }

        idleTimer = UnityEngine.Random.Range(MinIdleTime, MaxIdleTime);
        destination = transform.position;
        wanderCenter = transform.position;
    }
    protected virtual void GetStatsData()
    {
        // GetStatsData also activates the object, so Init works on a pooled, inactive enemy.
        gameObject.SetActive(true);

        basicStats.health = enemyData.health;
        basicStats.damage = enemyData.damage;
        basicStats.bulletSpeed = enemyData.bulletSpeed;
        basicStats.speed = enemyData.speed;
        basicStats.attackRate = enemyData.attackRate;
        sightStats.angle = enemyData.sightAngle;
        sightStats.maxRadius = enemyData.sightMaxDistance;
        sightStats.minRadius = enemyData.sightMinDistance;
        sightStats.delay = enemyData.sightDelay;
        contactDamage = enemyData.contactDamage;
        stopDistance = enemyData.stopDistance;
        rotationSpeed = enemyData.rotationSpeed;

        // Scaling runs before currentHealth is set, so the enemy starts at its scaled maximum.
        SetStatsIncrement();
        basicStats.currentHealth = basicStats.health;
    }
    /// <summary>
    /// Percentages stack one on another. For example, health 100 with hpPerc 20 gives 120; an elite
    /// with eliteHpPerc 50 then gives 180; strain level 2 with strainHpPerc 10 adds 180*2*10*0.01 =
    /// 36, giving 216. Minibosses and bosses skip the progression and elite steps but still get
    /// strain scaling.
    /// </summary>
    private void SetStatsIncrement()
    {
        //Progession
        if (IsNormal() || IsElite() || IsChampion())
        {
            basicStats.health += basicStats.health * progression.GetDifficultyProgression("hpPerc") * 0.01f;
            basicStats.damage += basicStats.damage * progression.GetDifficultyProgression("damagePerc") * 0.01f;
            basicStats.bulletSpeed += basicStats.bulletSpeed * progression.GetDifficultyProgression("bulletSpeedPerc") * 0.01f;
        }

        //Elite
        if (IsElite())
        {
            basicStats.health += basicStats.health * generalLibrary.run.eliteHpPerc * 0.01f;
        }

        //Virus Strain
        var strainLvl = AppController.Instance.GetSelectedVirusStrainLvl();
        // Strain level 0 leaves stats unscaled.
        if (strainLvl != 0)
        {
            basicStats.health += basicStats.health * strainLvl * generalLibrary.run.strainHpPerc * 0.01f;
            basicStats.damage += basicStats.damage * strainLvl * generalLibrary.run.strainDmgPerc * 0.01f;
        }
    }
    protected void FixedUpdate()
    {
        // AI is frozen after the run ends, at zero health, and while spawning.
        if (!runFinished && basicStats.currentHealth > 0 && !isSpawning)
        {
            UpdateTarget();
            UpdateBehaviour();
        }
    }
    /// <summary>
    /// Clears combat state so a pooled enemy starts fresh when re-enabled. attackTimer is refilled
    /// to the full attack rate, so the first attack after re-enable waits one whole period.
    /// </summary>
    protected virtual void OnDisable()
    {
        ResetAllAnimTriggers();

        if (enemyHud != null)
        {
            enemyHud.EnableHud(false);
        }

        delayTimer = 0;
        awareTimer = 0;
        basicStats.attackRateIncrement = 0;
        basicStats.bulletSpeedIncrement = 0;
        basicStats.damageIncrement = 0;
        isAttacking = false;
        targetSpotted = false;
        followingTarget = false;
        sightStats.canSee = true;
        attackTimer = GetCurrentAttackRate();
    }
    private void OnTriggerEnter(Collider other)
    {
        // Only colliders on the "Player Combat" layer cause contact damage.
        if (other.gameObject.layer == LayerMask.NameToLayer("Player Combat"))
        {
            if (basicStats.currentHealth > 0 && !isSpawning)
            {
                ApplyContactDamageToPlayer();
            }
        }
    }
    protected virtual void OnDestroy()
    {
        RemoveAnyActiveRef();
        eventBus.Unsubscribe<OnDamageSourceEnemyCollide>(OnDamageSourceEnemyCollide);
        eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
    }
    private void SetIdBasedOnEntityType()
    {
        // The id starts as the enum value. Minibosses and bosses other than CrystalShell and
        // Corrupted shift it by the number of worlds completed, capped at 2. For example, value 10
        // with 3 worlds completed gives 12.
        id = (int)enemyType;

        if (IsMiniboss() || IsBoss())
        {
            if (enemyType == EnemyType.CrystalShell || enemyType == EnemyType.Corrupted)
            {
                return;
            }

            var worldsCompleted = RunManager.Instance.GetWorldsCompleted();

            if (worldsCompleted == 1)
            {
                id += 1;
            }
            else if (worldsCompleted >= 2)
            {
                id += 2;
            }
        }
    }
    protected virtual void RemoveAnyActiveRef()
    {
        if (enemyHud != null)
        {
            enemyHud.RemoveHud();
        }

        // Releases the pool entry registered in Start.
        poolManager.RemoveDamageSource(damageSourceId);
    }
    /// <summary>
    /// Blocks damage and, through isSpawning, the AI and contact damage until EndSpawn.
    /// </summary>
    public virtual void Spawn()
    {
        canReceiveDamage = false;
        isSpawning = true;
        if (audioEntity != null)
        {
            audioEntity.Play("spawn");
        }
    }
    public virtual void EndSpawn()
    {
        canReceiveDamage = true;
        isSpawning = false;
        // OnEnemySpawn is published only once spawning ends, not when it starts.
        eventBus.Publish(new OnEnemySpawn(this));
    }
    protected void UpdateTarget()
    {
        var player = RunManager.Instance.GetEnemyTarget();
        // With no target, canSee turns false and target keeps its last known position.
        sightStats.canSee = player != null;
        if (sightStats.canSee)
        {
            target = player.position;
        }
    }
    /// <summary>
    /// Sight runs first. The &amp;&amp; short-circuit means attackTimer counts down only while the
    /// target is spotted, and an attack takes priority over moving. Move runs only once the agent
    /// has reached its current destination. Rotate runs every tick, even mid-attack.
    /// </summary>
    protected virtual void UpdateBehaviour()
    {
        SpotTarget();
        if (!isAttacking)
        {
            if (targetSpotted && (attackTimer -= Time.deltaTime) < 0)
            {
                AttackTrigger();
            }
            else if (IsPathCompleted())
            {
                Move();
            }
        }
        Rotate();
    }
    protected virtual void Move()
    {
        if (!basicStats.canMove)
        {
            return;
        }
        // Following without sight does not refill idleTimer, so it stays at or below zero and the
        // enemy repaths each time it arrives.
        if ((idleTimer -= Time.deltaTime) <= 0)
        {
            if (targetSpotted || followingTarget)
            {
                UpdatePath(true); // follow target
                if (targetSpotted)
                {
                    idleTimer = UnityEngine.Random.Range(MinIdleTime, MaxIdleTime);
                }
            }
            else
            {
                UpdatePath(false); // wander
                idleTimer = UnityEngine.Random.Range(MinIdleTime, MaxIdleTime);
            }
        }
    }
    /// <summary>
    /// In follow mode the destination is 5–8 units along the direction to the target, turned by up
    /// to ±30° when offset is true, and reversed when closer than stopDistance. For example, a
    /// target 10 east with distance 6 gives a point 6 east, while a target 3 east with stopDistance
    /// 4 gives 6 west. In wander mode it is a random point around wanderCenter. The point is
    /// snapped to the "Walkable" NavMesh and used only if a complete path exists.
    /// </summary>
    protected void UpdatePath(bool followTarget = false, bool offset = true)
    {
        float randomDist = UnityEngine.Random.Range(MinTravelDist, MaxTravelDist);
        var dirToTarget = target - transform.position;

        if (followTarget)
        {
            var unitVector = dirToTarget.normalized * randomDist;
            if (offset)
            {
                unitVector = Quaternion.AngleAxis(UnityEngine.Random.Range(-30f, 30f), Vector3.up) * dirToTarget.normalized * randomDist;
            }

            if (dirToTarget.magnitude < stopDistance)
            {
                unitVector *= -1;
            }

            destination = unitVector + transform.position;
        }
        else
        {
            // Normalizing insideUnitCircle puts the point exactly at randomDist from the centre,
            // not inside the circle.
            Vector2 circle = UnityEngine.Random.insideUnitCircle.normalized * randomDist;
            destination = new Vector3(circle.x, 0, circle.y) + wanderCenter;
        }

        int areaMask = 1 << NavMesh.GetAreaFromName("Walkable");
        if (NavMesh.SamplePosition(destination, out NavMeshHit hit, randomDist, areaMask))
        {
            // The sampled point's height is replaced by 0.
            destination = new Vector3(hit.position.x, 0, hit.position.z);
        }

        NavMeshPath path = new();
        NavMesh.CalculatePath(transform.position, destination, areaMask, path);
        // Partial or invalid paths are ignored, so the agent keeps its previous path.
        if (path.status == NavMeshPathStatus.PathComplete)
        {
            agent.speed = GetCurrentSpeed();
            agent.SetDestination(destination);
            Debug.DrawLine(transform.position, destination, Color.yellow, 2f);
        }
    }
    protected bool CheckStopDistance()
    {
        return targetSpotted && (target - transform.position).magnitude < stopDistance;
    }
    protected virtual void Rotate()
    {
        if (basicStats.canRotate)
        {
            Vector3 targetPos;
            // Faces the target while attacking, or while standing with it in sight; otherwise
            // faces the destination.
            if ((IsPathCompleted() && targetSpotted) || isAttacking)
            {
                targetPos = target - transform.position;
            }
            else
            {
                targetPos = destination - transform.position;
            }

            targetPos.y = 0;
            // rotationSpeed is in degrees per second; for example, 180 at a 0.02 s step gives
            // about 0.063 rad of turn.
            float step = rotationSpeed * Mathf.Deg2Rad * Time.deltaTime;
            var newDir = Vector3.RotateTowards(rotationRoot.forward, targetPos, step, 0);
            rotationRoot.localRotation = Quaternion.LookRotation(newDir);
        }
    }
    /// <summary>
    /// With attacks disabled the timer is refilled, so the next try waits a full period. Otherwise
    /// movement stops and isAttacking blocks moving and further attacks until EndAttack.
    /// </summary>
    protected virtual void AttackTrigger()
    {
        if (!basicStats.canAttack)
        {
            attackTimer = GetCurrentAttackRate();
            return;
        }

        ResetPath();
        isAttacking = true;

        if (anim != null)
        {
            anim.SetTrigger("isShooting");
        }
    }
    public virtual void Shoot()
    {
        if (audioEntity != null)
        {
            audioEntity.Play("shoot", firePoint.position);
        }
    }
    public virtual void EndAttack()
    {
        // Zeroing idleTimer makes the Move invoked 0.3 s later repath at once.
        idleTimer = 0;
        isAttacking = false;
        attackTimer = GetCurrentAttackRate();

        if (anim != null)
        {
            anim.ResetTrigger("isHit");
        }

        Invoke(nameof(Move), 0.3f);
    }
    /// <summary>
    /// Movement reset runs only when movement is allowed, and also makes the rigidbody kinematic.
    /// The isHit trigger is cleared either way.
    /// </summary>
    public virtual void ResetPath()
    {
        if (basicStats.canMove)
        {
            if (agent != null && agent.isActiveAndEnabled)
            {
                agent.ResetPath();
                agent.velocity = Vector3.zero;
            }
            rb.velocity = Vector3.zero;
            rb.isKinematic = true;
        }

        if (anim != null)
        {
            anim.ResetTrigger("isHit");
        }
    }
    protected bool IsPathCompleted()
    {
        // Disabled movement or a disabled agent counts as arrived, so callers don't wait on a path
        // that will never finish.
        return !basicStats.canMove || !agent.enabled || (agent.remainingDistance <= agent.stoppingDistance && !agent.pathPending);
    }
    /// <summary>
    /// Decides targetSpotted and followingTarget. In Survival rooms awareTimer is refilled each
    /// tick, so after losing sight the enemy keeps following and never returns to wandering.
    /// </summary>
    protected void SpotTarget()
    {
        if (WorldManager.Instance.GetActiveRoom().GetRoomType() == RoomType.Survival)
        {
            awareTimer = TimeAware;
        }

        if (sightStats.canSee)
        {
            float dist = (transform.position - target).magnitude;
            var dir = (target - transform.position).normalized;
            // The target must be between the min and max radius, within half the sight angle of
            // facing (90 means 45° each side), and not blocked by an "Obstacles" ray.
            if (dist < sightStats.maxRadius && dist > sightStats.minRadius && Vector3.Angle(rotationRoot.forward, dir) < sightStats.angle / 2f
                && !Physics.Raycast(transform.position, dir, dist, 1 << LayerMask.NameToLayer("Obstacles")))
            {
                // delayTimer is not cleared on a brief loss of view, so time in view adds up until
                // following ends or the target is gone.
                delayTimer += Time.deltaTime;
                if (delayTimer > sightStats.delay)
                {
                    awareTimer = TimeAware;
                    if (!targetSpotted && !followingTarget)
                    {
                        // The path is reset only on the change from wandering to spotted.
                        ResetPath();
                    }
                    targetSpotted = true;
                    followingTarget = false;
                }
            }
            else // target not spotted
            {
                targetSpotted = false;
                awareTimer -= Time.deltaTime;
                if (awareTimer <= 0)
                {
                    if (followingTarget)
                    {
                        // After TimeAware seconds out of sight, the enemy goes back to wandering
                        // around the spot where it gave up.
                        wanderCenter = transform.position; //new center when back to idle state
                        ResetPath();
                        followingTarget = false;
                        delayTimer = 0;
                    }
                }
                else
                {
                    followingTarget = true;
                }
            }
        }
        else
        {
            if (followingTarget || targetSpotted)
            {
                ResetPath();
            }
            delayTimer = 0;
            targetSpotted = false;
            followingTarget = false;
        }
    }
    public void ReceiveDamage(DamageSource ds)
    {
        Ouch(ds, ds.GetDamage());
    }
    public void ForceReceiveDamage(float damageReceived, MutationFamily damageFamily = MutationFamily.None)
    {
        var ds = RunManager.Instance.GetForcedDS(Source.Player);
        ds.SetDamage(damageReceived, damageFamily);
        Ouch(ds, damageReceived);
    }
    private void Ouch(DamageSource ds, float damageReceived)
    {
        if (canReceiveDamage && basicStats.currentHealth > 0)
        {
            // damageReduction is a percentage; 100 damage with 25 reduction becomes 75.
            damageReceived -= damageReceived * damageReduction * 0.01f;

            // The hit event fires before the zero-damage check, so harmless hits still publish it.
            eventBus.Publish(new OnEnemyHit(this, ds, damageReceived));

            // Tests the source's raw damage, not the reduced value.
            if (ds.GetDamage() > 0)
            {
                HitEnemyFeedback();
                HitEnemy(ds, damageReceived);
            }
        }
    }
    protected virtual void HitEnemy(DamageSource ds, float damageReceived)
    {
        if (!godMode)
        {
            if (basicStats.currentHealth > 0)
            {
                // The int cast truncates, so 75.9 removes 75.
                basicStats.currentHealth -= (int)damageReceived;

                UpdateHud(damageReceived, ds.GetDamageFamily());
            }

            if (basicStats.currentHealth <= 0)
            {
                KillEnemy(ds);
            }
        }
    }
    private void HitEnemyFeedback()
    {
        if (!isAttacking && anim != null)
        {
            anim.SetTrigger("isHit");
        }
        if (visualEffects != null)
        {
            visualEffects.ActivateHitEffect();
        }
        if (audioEntity != null)
        {
            audioEntity.Play("hit");
        }
        if (enemyHitPS != null)
        {
            enemyHitPS.Play();
        }
    }
    public virtual void KillEnemy(DamageSource ds)
    {
        // Health is forced to 0 so the bar shows empty. DisableEntity also resets the path before
        // the death event is published.
        basicStats.currentHealth = 0;

        if (audioEntity != null)
        {
            audioEntity.Play("death");
        }
        DisableEntity();

        UpdateHealthBar();
        eventBus.Publish(new OnEnemyDeath(this, ds));
    }
    public override void Heal(float healthToAdd, bool revived = false)
    {
        base.Heal(healthToAdd, revived);
        eventBus.Publish(new OnEnemyHeal(this));
    }
    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        if (basicStats.canMove)
        {
            // isMoving is updated only while movement is allowed, so it keeps its last value
            // otherwise.
            anim.SetBool("isMoving", agent.velocity != Vector3.zero);
        }
    }
    /// <summary>
    /// Resets every trigger parameter; OnDisable uses it so a reused enemy does not fire stale
    /// triggers.
    /// </summary>
    protected void ResetAllAnimTriggers()
    {
        if (anim != null)
        {
            foreach (var parameter in anim.parameters)
            {
                if (parameter.type == AnimatorControllerParameterType.Trigger)
                {
                    anim.ResetTrigger(parameter.name);
                }
            }
        }
    }
    protected void LookAtPosition(Vector3 position)
    {
        if (sightStats.canSee && basicStats.canRotate)
        {
            var direction = position - transform.position;
            direction.y = 0;
            // Turns instantly, unlike the stepped turn in Rotate.
            rotationRoot.localRotation = Quaternion.LookRotation(direction, rotationRoot.up);
        }
    }
    protected virtual void ApplyContactDamageToPlayer()
    {
        // Sends contact damage minus the weakness amount that alteredStates derives from it.
        eventBus.Publish(new OnEnemyPlayerCollide(contactDamage - alteredStates.GetWeaknessValue(contactDamage)));
    }
    public override void DisableEntity()
    {
        ResetPath();
        base.DisableEntity();
    }
    protected virtual void OnDamageSourceEnemyCollide(OnDamageSourceEnemyCollide eventData)
    {
        var damageSource = eventData.DamageSource;

        // Reacts only to player-owned sources hitting this enemy's hitbox. Refilling awareTimer
        // sends an unaware enemy into follow mode.
        if (eventData.EnemyHitbox == hitBox && damageSource.GetSource() == Source.Player)
        {
            awareTimer = TimeAware;

            if (gameObject.activeSelf && !targetSpotted && !followingTarget)
            {
                ResetPath();
            }
            ReceiveDamage(damageSource);
        }
    }
    private void OnRunCompleted(OnRunCompleted eventData)
    {
        // Stops FixedUpdate's AI for good.
        runFinished = true;
        StopAllCoroutines();

        if (audioEntity != null)
        {
            audioEntity.StopAll();
        }
    }
    public Transform GetRotationRoot()
    {
        return rotationRoot;
    }
    public Vector3 GetLastHitPosition(bool disableY = false)
    {
        // The last hit position is read from the hit particle system's transform.
        var pos = enemyHitPS.transform.position;

        if (disableY)
        {
            pos.y = 0;
        }

        return pos;
    }
    public EnemyType GetEnemyType()
    {
        return enemyType;
    }
    public EnemyVisualEffects GetVisualEffects()
    {
        return visualEffects;
    }
    public ParticleSystem GetHitParticleSystem()
    {
        return enemyHitPS;
    }
    public EnemyAlteredStates GetAlteredStates()
    {
        return alteredStates;
    }
    public override void UpdateHealthBar()
    {
        // Redraws the bar with zero damage, so no damage number appears.
        UpdateHud(0);
    }
    protected virtual void UpdateHud(float damageReceived, MutationFamily family = MutationFamily.None)
    {
        if (enemyHud != null)
        {
            enemyHud.UpdateHud(damageReceived, family);
        }
    }
    public void SetHudAlteredIcon(Effect effect, bool state)
    {
        if (enemyHud != null)
        {
            enemyHud.SetAlteredState(effect, state);
        }
    }
    public int GetDamageSourceId()
    {
        return damageSourceId;
    }
    protected float GetCurrentDamage()
    {
        // damageIncrement is a percentage; 20 damage with 50 gives 30.
        return basicStats.damage + (basicStats.damage * basicStats.damageIncrement * 0.01f);
    }
    #region Difficulties
    public void SetMinion()
    {
        isMinion = true;
    }
    public bool IsMinion()
    {
        return isMinion;
    }
    public bool IsNormal()
    {
        return enemyDifficulty == EnemyDifficulty.Normal;
    }
    public bool IsElite()
    {
        return enemyDifficulty == EnemyDifficulty.Elite;
    }
    public bool IsChampion()
    {
        return enemyDifficulty == EnemyDifficulty.Champion;
    }
    public bool IsMiniboss()
    {
        return enemyDifficulty == EnemyDifficulty.Miniboss;
    }
    public bool IsBoss()
    {
        return enemyDifficulty == EnemyDifficulty.Boss;
    }
    public void SetDifficulty(EnemyDifficulty difficulty)
    {
        enemyDifficulty = difficulty;
    }
    #endregion Difficulties
    #region WaypointValues
    public virtual float GetClosestDistanceToEnemy(Vector3 origin)
    {
        // Distance to the hitbox's centre less 0.5, floored at 0; for example, 3.2 gives 2.7 and
        // 0.3 gives 0.
        float sub = (GetHitBox().transform.position - origin).magnitude - 0.5f;
        if (sub > 0)
        {
            return sub;
        }

        return 0;
    }
    public virtual Collider GetClosestHitbox(Vector3 origin)
    {
        return GetHitBox();
    }
    public void SetCurrHealth(float health)
    {
        // Clamped to max health and rounded, so 99.6 becomes 100.
        if (health > basicStats.health)
        {
            health = basicStats.health;
        }
        basicStats.currentHealth = Mathf.Round(health);
        UpdateHealthBar();
    }
    #endregion WaypointValues
}
