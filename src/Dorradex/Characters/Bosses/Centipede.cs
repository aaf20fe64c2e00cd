/*
 * Runs a boss that alternates between hiding and surfacing to attack. While no attack runs,
 * UpdateBehaviour counts attackTimer down, Hide starts a random hidden period, and Appear then
 * calls AttackTrigger. AttackTrigger picks one of six attack coroutines, and each one moves the
 * boss by setting transform.position, plays animations and ends with EndAttack. The half-wave,
 * jump, ring and chase bullets are fired by the public Shoot methods when CentipedeAnimationEvents
 * relays animation events. Circles and cobwebs are fired from their coroutines. The isJumping and
 * isChasing flags are shared by the jump and chase coroutines, the rotation step and the
 * contact-damage method.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class Centipede : Boss
{
    /// <summary>
    /// Fetched in Awake, because Start and PlaySpawnFX both use it.
    /// </summary>
    private ParticleManager particleManager;

    /// <summary>
    /// True while the boss is underground. Spawn sets it by room phase, and it drives the
    /// "isHidding" animator bool.
    /// </summary>
    private bool isHidding;
    /// <summary>
    /// Seconds left underground. Hide sets it and UpdateBehaviour counts it down.
    /// </summary>
    private float hideTimer;
    /// <summary>
    /// Pool id of the circle projectile that Start registers. ShootCircle draws from it instead of
    /// the default damageSourceId.
    /// </summary>
    private int circlesId;
    /// <summary>
    /// While either this or isChasing is true, Rotate is skipped and contact damage uses the
    /// attack's multiplier.
    /// </summary>
    private bool isJumping;
    private bool isChasing;
    private int cobwebId;
    private int spawnId;

    /// <summary>
    /// These fields are filled by GetStatsData from enemyData.variables in a fixed index order.
    /// </summary>
    private float hiddenTimeMin;
    private float hiddenTimeMax;
    private int halfWaveBullets;
    private int numHalfWaves;
    private float timeBtwHalfWaves;
    private int numCircles;
    private int circlesBullets;
    private float timeBtwCircles;
    private int numJumps;
    private float jumpRadius;
    private float jumpAirTime;
    private float jumpDamageMult;
    /// <summary>
    /// Stored as a float, so ShootJump's int counter rounds a fractional count up: 4.5 fires 5
    /// bullets.
    /// </summary>
    private float jumpNumBullets;
    private int numRings;
    private int ringBullets;
    private float ringRadius;
    private float timeBtwRings;
    private int numChases;
    private float chaseRadius;
    private int chaseNumBullets;
    private float chaseDamageMult;
    private float chaseSpeed;
    private int numCobwebs;
    private float cobwebsSpawnTime;
    private float cobwebsSpawnRadius;
    private float cobwebRange;

    /// <summary>
    /// With roomCenter, this bounds the random floor points used by Circles and TravelingRings.
    /// </summary>
    [Header("CENTIPEDE"), SerializeField] private float roomRadius;
    [SerializeField] private Transform roomCenter;
    [SerializeField] private CentipedeBossRoomController roomController;
    [SerializeField] private GameObject centipedeCirclesDS;
    [SerializeField] private GameObject spawnFX;
    [SerializeField] private GameObject cobwebDS;
    /// <summary>
    /// HalfWaves teleports to a random entry, so the list must hold at least one transform.
    /// </summary>
    [SerializeField] private List<Transform> roomCorners;
    /// <summary>
    /// Played before each jump take-off, each landing and each ring, as a warning half a second
    /// ahead.
    /// </summary>
    [SerializeField] private ParticleSystem telegraphMarker;

    protected override void Awake()
    {
        base.Awake();

        particleManager = RunManager.Instance.GetParticleManager();
    }

    public override void Init()
    {
        base.Init();
        // The boss never walks. It relocates only by assigning transform.position inside its
        // attack coroutines.
        basicStats.canMove = false;
    }

    protected override void Start()
    {
        base.Start();

        // Each optional prefab is instantiated once under entityRoot and handed to the pool (10
        // for circles, 5 for cobwebs). Its id is kept for later GetDamageSource calls.
        if (centipedeCirclesDS != null)
        {
            DamageSource ds = Instantiate(centipedeCirclesDS, entityRoot).GetComponent<DamageSource>();
            poolManager.AddDamageSource(ds.gameObject, 10, true);

            circlesId = ds.GetId();
        }

        if (cobwebDS != null)
        {
            DamageSource ds = Instantiate(cobwebDS, entityRoot).GetComponent<DamageSource>();
            poolManager.AddDamageSource(ds.gameObject, 5, true);

            cobwebId = ds.GetId();
        }

        if (spawnFX != null)
        {
            // The spawn effect gets a particle pool of 2, parented under the world's enemy root.
            spawnId = particleManager.AddParticleSystem(spawnFX, 2, true,
                WorldManager.Instance.GetEnemyRoot());
        }
    }

    protected override void GetStatsData()
    {
        base.GetStatsData();

        // Indices 0 to 25 are read, so the data asset must list at least 26 values.
        hiddenTimeMin = enemyData.variables[0];
        hiddenTimeMax = enemyData.variables[1];
        // Casts truncate, so 7.9 becomes 7.
        halfWaveBullets = (int)enemyData.variables[2];
        numHalfWaves = (int)enemyData.variables[3];
        timeBtwHalfWaves = enemyData.variables[4];
        numCircles = (int)enemyData.variables[5];
        circlesBullets = (int)enemyData.variables[6];
        timeBtwCircles = enemyData.variables[7];
        numJumps = (int)enemyData.variables[8];
        jumpRadius = enemyData.variables[9];
        jumpAirTime = enemyData.variables[10];
        jumpDamageMult = enemyData.variables[11];
        jumpNumBullets = enemyData.variables[12];
        numRings = (int)enemyData.variables[13];
        ringBullets = (int)enemyData.variables[14];
        ringRadius = enemyData.variables[15];
        timeBtwRings = enemyData.variables[16];
        numChases = (int)enemyData.variables[17];
        chaseRadius = enemyData.variables[18];
        chaseNumBullets = (int)enemyData.variables[19];
        chaseDamageMult = enemyData.variables[20];
        chaseSpeed = enemyData.variables[21];
        numCobwebs = (int)enemyData.variables[22];
        cobwebsSpawnTime = enemyData.variables[23];
        cobwebsSpawnRadius = enemyData.variables[24];
        cobwebRange = enemyData.variables[25];
    }

    public override void Spawn()
    {
        base.Spawn();

        // The first phase appears visible. Later appearances start hidden, and hideTimer is not
        // reset here, so the hidden countdown continues from its current value.
        if (roomController.IsFirstPhase())
        {
            if (anim != null) { anim.Play("FirstAppear"); }
            isHidding = false;
        }
        else
        {
            if (anim != null) { anim.Play("Appear"); }
            isHidding = true;
        }
    }

    public override void EndSpawn()
    {
        base.EndSpawn();

        // Enabled only when the spawn animation's EndSpawnEvent fires.
        GetComponent<NavMeshAgent>().enabled = true;
    }

    protected override void UpdateBehaviour()
    {
        if (!isAttacking)
        {
            // The threshold is a percentage of max health. For example, health 1000 with
            // secondPhasePercentage 50 gives 500, and currentHealth at or below 500 triggers
            // StartSecondPhase.
            float secondPhaseValue = basicStats.health * (secondPhasePercentage / 100f);
            attackTimer -= Time.deltaTime;
            // The phase check takes priority. Otherwise an expired timer hides a visible boss, and
            // a hidden boss counts down to Appear.
            if (!secondPhase && basicStats.currentHealth <= secondPhaseValue)
            {
                StartSecondPhase();
            }
            else if (!isHidding && attackTimer <= 0)
            {
                Hide();
            }
            else if (isHidding)
            {
                hideTimer -= Time.deltaTime;
                if (hideTimer <= 0)
                {
                    Appear();
                }
            }
        }

        // Jump and chase aim by position and LookAtPosition, so free rotation is held off during
        // them.
        if (!isJumping && !isChasing)
        {
            Rotate();
        }
    }

    protected override void AttackTrigger()
    {
        base.AttackTrigger();

        // With no available attacks, only the base trigger runs. Enum values not listed below
        // start nothing.
        if (availableAttacks.Count > 0)
        {
            switch (availableAttacks[currAttack])
            {
                case BossAttacks.b4HalfWaves:
                    StartCoroutine(HalfWaves());
                    break;
                case BossAttacks.b4Circles:
                    StartCoroutine(Circles());
                    break;
                case BossAttacks.b4Jump:
                    StartCoroutine(Jump());
                    break;
                case BossAttacks.b4TravelingRings:
                    StartCoroutine(TravelingRings());
                    break;
                case BossAttacks.b4Chase:
                    StartCoroutine(Chase());
                    break;
                case BossAttacks.b4Cobwebs:
                    StartCoroutine(Cobwebs());
                    break;
            }
        }
    }

    private void Hide()
    {
        // Float Random.Range, so any value between the min and max (both included) is possible.
        hideTimer = Random.Range(hiddenTimeMin, hiddenTimeMax);
        isHidding = true;
    }

    private void Appear()
    {
        isHidding = false;
        // Surfacing immediately starts an attack, so each hide/appear cycle ends in exactly one
        // attack trigger.
        AttackTrigger();
    }

    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("isHidding", isHidding);
        anim.SetBool("isAttacking", isAttacking);
    }

    protected override void ApplyContactDamageToPlayer()
    {
        if (isJumping || isChasing)
        {
            // isJumping is checked first. For example, damage 20 with jumpDamageMult 1.5 deals 30
            // straight to the player, bypassing the event bus.
            float damageMult = isJumping ? jumpDamageMult : chaseDamageMult;
            RunManager.Instance.GetActivePlayer().ForceReceiveDamage(GetCurrentDamage() * damageMult, false);
        }
        else
        {
            eventBus.Publish(new OnEnemyPlayerCollide(contactDamage));
        }
    }

    public void PlaySpawnFX()
    {
        // This public overload serves the animation event at the boss's own position. Chase calls
        // the private one with offsets.
        PlaySpawnFX(transform.position);
    }

    private void PlaySpawnFX(Vector3 position)
    {
        ParticleSystem ps = particleManager.GetParticleSystem(spawnId);
        // Raised 0.3 units so the effect sits above the floor.
        ps.transform.position = position + new Vector3(0, 0.3f, 0);
        ps.Play();
        audioEntity.Play("appear");
    }

    protected override void HitEnemy(DamageSource ds, float damageReceived)
    {
        // Only refreshes the HUD with the damage and its family. The base method is not called.
        if (!godMode && basicStats.currentHealth > 0)
        {
            UpdateHud(damageReceived, ds.GetDamageFamily());
        }
    }

    private IEnumerator HalfWaves()
    {
        anim.Play("Spawn");
        // Teleports to a random corner and waits 2 s. Each WaveShoot play then fires through
        // ShootHalfWave via the animation event.
        transform.position = roomCorners[Random.Range(0, roomCorners.Count)].position;
        yield return new WaitForSeconds(2f);

        for (int i = 0; i < numHalfWaves; i++)
        {
            anim.Play("WaveShoot");
            yield return new WaitForSeconds(timeBtwHalfWaves);
        }

        EndAttack();
    }

    public void ShootHalfWave()
    {
        // isRight randomly picks which half of the fan becomes non-deflectable.
        bool isRight = Random.value < 0.5;
        float arc = 180;
        // Fans a 180° arc centred on the target direction. With 10 bullets the step is 18°, so
        // offsets run from -90° to +72°.
        float angle = arc / halfWaveBullets;
        audioEntity.Play("shootHalfWaves");

        for (int i = 0; i < halfWaveBullets; i++)
        {
            // A null or non-projectile pool entry is skipped, so fewer bullets may fire.
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);

            if (ds != null && ds.GetDamageType() == DamageType.Projectile)
            {
                ds.gameObject.SetActive(true);

                Vector3 aux = Quaternion.AngleAxis(arc * -0.5f + angle * i, Vector3.up) * (target - transform.position);
                ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                pb.Shoot(firePoint.position, aux,
                    GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);

                // angle * i is the offset from the arc's start edge. With 10 bullets, isRight
                // locks i 0–5 (0°–90°), otherwise i 6–9.
                if ((isRight && angle * i <= 90) || (!isRight && angle * i > 90))
                {
                    pb.ChangeDeflectable(false);
                }
            }
        }
    }

    private IEnumerator Circles()
    {
        anim.Play("Spawn");
        // Moves to a random floor point within roomRadius of the room centre.
        transform.position = WorldManager.Instance.GetFloorPoint(roomCenter.position, roomRadius,
            false, true);
        yield return new WaitForSeconds(1f);

        anim.SetTrigger("startCircles");
        yield return new WaitForSeconds(0.3f);

        for (int i = 0; i < numCircles; i++)
        {
            ShootCircle();
            yield return new WaitForSeconds(timeBtwCircles);
        }

        EndAttack();
    }

    private void ShootCircle()
    {
        bool isRight = Random.value < 0.5;
        // Fires a full ring from the circle pool. With 8 bullets the step is 45°.
        float angle = 360f / circlesBullets;
        audioEntity.Play("shootWave");

        for (int i = 0; i < circlesBullets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(circlesId);

            if (ds != null && ds.GetDamageType() == DamageType.Projectile)
            {
                ds.gameObject.SetActive(true);

                Vector3 aux = Quaternion.AngleAxis(angle * i, Vector3.up) * (target - transform.position);
                ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                // Bullets start 2 units behind rotationRoot and 1 unit up.
                pb.Shoot(rotationRoot.position - rotationRoot.forward * 2 + Vector3.up, aux,
                    GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);

                float bulletAngle = angle * i;
                // Locks alternating quadrants: isRight locks [0,90) and [180,270). With 8 bullets
                // that is 0°, 45°, 180° and 225°.
                if ((isRight && (bulletAngle < 90 || (bulletAngle >= 180 && bulletAngle < 270))) ||
                    (!isRight && ((bulletAngle >= 90 && bulletAngle < 180) || bulletAngle >= 270)))
                {
                    pb.ChangeDeflectable(false);
                }
            }
        }
    }

    private IEnumerator Jump()
    {
        isJumping = true;
        audioEntity.Play("spawn");

        // Each jump lasts 0.5 + (jumpAirTime − 0.5) + 0.5 + jumpAirTime seconds. A jumpAirTime of
        // 1.5 gives 3.5 s.
        for (int i = 0; i < numJumps; i++)
        {
            // Take-off spot is a random floor point within jumpRadius of the target.
            transform.position = WorldManager.Instance.GetFloorPoint(target, jumpRadius, true, true);
            telegraphMarker.Play();
            yield return new WaitForSeconds(0.5f);
            
            anim.Play("Jump");
            yield return new WaitForSeconds(jumpAirTime - 0.5f);

            // The landing reads target again, so it tracks where the player moved while the boss
            // was airborne.
            transform.position = WorldManager.Instance.GetFloorPoint(target, 0, true, true);
            telegraphMarker.Play();
            yield return new WaitForSeconds(0.5f);

            anim.Play("Fall");
            yield return new WaitForSeconds(jumpAirTime);
        }

        anim.Play("Spawn");
        isJumping = false;
        EndAttack();
    }

    public void ShootJump()
    {
        for (int i = 0; i < jumpNumBullets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);

            if (ds != null && ds.GetDamageType() == DamageType.Projectile)
            {
                ds.gameObject.SetActive(true);

                ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                // The int overload of Random.Range gives whole degrees from 0 to 359, turning
                // rotationRoot.forward.
                Vector3 aux = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up) * rotationRoot.forward;
                pb.Shoot(firePoint.position, aux,
                    GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);
            }
        }
    }

    private IEnumerator TravelingRings()
    {
        // Each ring gets a fresh random room position, a 0.5 s warning and a total period of
        // timeBtwRings.
        for (int i = 0; i < numRings; i++)
        {
            transform.position = WorldManager.Instance.GetFloorPoint(roomCenter.position, roomRadius,
                false, true);
            telegraphMarker.Play();
            yield return new WaitForSeconds(0.5f);

            // Layer −1 and normalized time 0 restart ShootRing even if that state is already
            // playing.
            anim.Play("ShootRing", -1, 0);
            yield return new WaitForSeconds(timeBtwRings - 0.5f);
        }

        anim.Play("Spawn");
        EndAttack();
    }

    public void ShootRing()
    {
        bool isRight = Random.value < 0.5;
        float angle = 360f / ringBullets;
        audioEntity.Play("shootRing");

        for (int i = 0; i < ringBullets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);

            if (ds != null && ds.GetDamageType() == DamageType.Projectile)
            {
                ds.gameObject.SetActive(true);

                // Bullets are placed on a circle of ringRadius around the boss at firePoint
                // height. All fly in the same direction toward the target, so the ring travels as
                // a whole.
                Vector3 disp = transform.position;
                disp.y = firePoint.position.y;
                Vector3 aux = (target - transform.position).normalized;
                disp += Quaternion.AngleAxis(angle * i, Vector3.up) * aux * ringRadius;
                ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                pb.Shoot(disp, aux,
                    GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);

                // isRight locks the bullets placed from 0° to 90° and beyond 270°. Otherwise the
                // bullets between 90° and 270° are locked.
                if ((isRight && (angle * i <= 90 || angle * i > 270)) ||
                    (!isRight && angle * i > 90 && angle * i <= 270))
                {
                    pb.ChangeDeflectable(false);
                }
            }
        }
    }

    private IEnumerator Chase()
    {
        isChasing = true;

        for (int i = 0; i < numChases; i++)
        {
            anim.Play("Chase", -1, 0);

            // The first step teleports within chaseRadius of the target. Later steps jump
            // chaseSpeed units straight toward it, so 3 means 3 units per step, not per second.
            if (i == 0)
            {
                transform.position = WorldManager.Instance.GetFloorPoint(target, chaseRadius, true, true);
            }
            else
            {
                transform.position += (target - transform.position).normalized * chaseSpeed;
            }
            LookAtPosition(target);
            // Rotation stays locked for the step's 1.15 s, while spawn effects play 2.2 units
            // behind and then ahead.
            SetCanRotate(false);

            yield return new WaitForSeconds(0.1f);
            PlaySpawnFX(rotationRoot.position - rotationRoot.forward * 2.2f);
            yield return new WaitForSeconds(0.25f);
            PlaySpawnFX(rotationRoot.position + rotationRoot.forward * 2.2f);
            yield return new WaitForSeconds(0.8f);

            SetCanRotate(true);
        }

        anim.Play("Spawn");
        isChasing = false;
        EndAttack();
    }

    public void ShootChase()
    {
        for (int i = 0; i < chaseNumBullets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);

            if (ds != null && ds.GetDamageType() == DamageType.Projectile)
            {
                ds.gameObject.SetActive(true);

                ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                Vector3 aux = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up) * rotationRoot.forward;
                // The spawn point is offset 2 units along world +Z, not the boss's facing.
                pb.Shoot(firePoint.position + Vector3.forward * 2, aux,
                    GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);
            }
        }
    }

    private IEnumerator Cobwebs()
    {
        anim.Play("Spawn");
        transform.position = roomCenter.position;

        // Spreads the eggs evenly: 6 s over 4 cobwebs gives 1.5 s apart. With zero cobwebs the
        // loop is skipped.
        float timeBtwCobwebs = cobwebsSpawnTime / numCobwebs;
        for (int i = 0; i < numCobwebs; i++)
        {
            SpawnCobweb();
            yield return new WaitForSeconds(timeBtwCobwebs);
        }

        EndAttack();
    }

    private void SpawnCobweb()
    {
        // Each egg lands at a random floor point within cobwebsSpawnRadius of the target.
        Vector3 position = WorldManager.Instance.GetFloorPoint(target,
            cobwebsSpawnRadius, false, true);

        // The cast relies on the cobweb pool holding CobwebEggBehaviour instances.
        CobwebEggBehaviour cobwebEgg = (CobwebEggBehaviour)poolManager.GetDamageSource(cobwebId);
        cobwebEgg.gameObject.SetActive(true);
        cobwebEgg.InitializeEgg(position, cobwebRange);
    }
}
