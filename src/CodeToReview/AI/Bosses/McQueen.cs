/*
 * Runs a boss that takes turns between melee and ranged bullet attacks, a wall-jump barrage and
 * bouncing drones. UpdateBehaviour chases the target and counts down attackTimer; AttackTrigger
 * either starts a chosen attack or, every attacksBeforeBall triggers, throws drones. Most attacks
 * begin with an Animator clip whose events (through McQueenAnimationEvents) call the public
 * methods here, and each attack path finishes by calling EndAttack. Bullets come from pools by id.
 * Drone count and drone damage to the boss are kept by two event-bus handlers.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class McQueen : Boss
{
    [Header("MCQUEEN")]
    [SerializeField] private Collider deflector;
    /// <summary>
    /// Template for the pixel-wall bullets; a copy is pooled in Start and used through
    /// pixelBulletId.
    /// </summary>
    [SerializeField] private GameObject pixelBulletDS;
    [SerializeField] private GameObject ballDS;
    [SerializeField] private Transform pixelWallPos;
    [SerializeField] private AreaBehaviour spinArea;
    /// <summary>
    /// Candidate spots for the ranged-hit dash; GetClosestCornerPos picks one of them.
    /// </summary>
    [SerializeField] private List<Transform> corners;
    /// <summary>
    /// Colliders that reflect drones and make them explode; checked with Contains on every
    /// deflector collision.
    /// </summary>
    [SerializeField] private List<Collider> bouncingWalls;

    [Header("EFFECTS")]
    [SerializeField] private ParticleSystem spawnPS;
    [SerializeField] private ParticleSystem rightPropelerPS;
    [SerializeField] private ParticleSystem leftPropelerPS;
    [SerializeField] private ParticleSystem spinPS;
    [SerializeField] private ParticleSystem deflectPS;
    [SerializeField] private ParticleSystem rangeAttackLinePS;
    [SerializeField] private ParticleSystem rangeAttackLineReleasePS;
    [SerializeField] private ParticleSystem landMarkerPS;
    [SerializeField] private ParticleSystem droneHitPS;
    [SerializeField] private GameObject droneBlowUpPS;

    //Stats
    private float spinDamageMult;
    private float spinTickTime;
    private float spinDuration;
    private float timeBtwBullets;

    private int spinNumWaves;
    private int spinWavesBullets;

    private float arcAngle;
    private int arcNumBullets;

    private int arrowNumBullets;
    private int arrowWidth;

    private int rangeDistBtwBullets;
    private float rangeSpeedOffset;
    private int rangeDistance;

    private float wallWidth;
    private int wallNumBullets;
    private float wallDuration;
    private float wallPixelNumBullets;

    private int explosionNumBullets;
    private float bouncingBallSpeed;
    private float wallPixelBulletSpeed;

    private int droneDamage;
    private int maxBouncingBalls;
    private int attacksBeforeBall;
    private int ballsPhaseTwo;

    /// <summary>
    /// Counts down on each AttackTrigger; at zero the drone attack replaces the chosen attack and
    /// the counter reloads.
    /// </summary>
    private int currentAttacksBeforeBalls;

    private bool isFlying;
    /// <summary>
    /// Live drone count, raised in ShootBouncingBall and lowered in OnProjectileDestroy, capped by
    /// maxBouncingBalls.
    /// </summary>
    private int currentBalls;
    private int currDeflects = 0;

    private int droneBlowPSId;
    /// <summary>
    /// While true, UpdateBehaviour keeps moving even during an attack; only the second-phase spin
    /// sets it.
    /// </summary>
    private bool forceMovement = false;

    private int pixelBulletId;
    private int ballId;

    /// <summary>
    /// Reads tuning values from enemyData.variables by fixed index, so the data asset must list
    /// them in this order; integer stats are truncated by the cast (3.9 becomes 3).
    /// </summary>
    protected override void GetStatsData()
    {
        base.GetStatsData();
        spinDamageMult = enemyData.variables[0];
        spinTickTime = enemyData.variables[1];
        spinDuration = enemyData.variables[2];
        timeBtwBullets = enemyData.variables[3];

        spinNumWaves = (int) enemyData.variables[4];
        spinWavesBullets = (int) enemyData.variables[5];

        arcAngle = enemyData.variables[6];
        arcNumBullets = (int) enemyData.variables[7];

        arrowNumBullets = (int) enemyData.variables[8];
        arrowWidth = (int) enemyData.variables[9];

        rangeDistBtwBullets = (int) enemyData.variables[10];
        rangeSpeedOffset = enemyData.variables[11];
        rangeDistance = (int) enemyData.variables[12];

        wallWidth = enemyData.variables[13];
        wallNumBullets = (int) enemyData.variables[14];
        wallDuration = enemyData.variables[15];
        wallPixelNumBullets = enemyData.variables[16];
        wallPixelBulletSpeed = enemyData.variables[17];

        bouncingBallSpeed = enemyData.variables[18];
        explosionNumBullets = (int) enemyData.variables[19];

        attacksBeforeBall = (int) enemyData.variables[20];
        ballsPhaseTwo = (int) enemyData.variables[21];
        droneDamage = (int) enemyData.variables[22];
        maxBouncingBalls = (int) enemyData.variables[23];
    }

    protected override void Start()
    {
        base.Start();

        // Starts the count full, so the first drone throw comes on trigger number
        // attacksBeforeBall.
        currentAttacksBeforeBalls = attacksBeforeBall;

        // A fresh instance is registered as the pool template, and its id is kept to fetch pooled
        // copies later; the pixel pool is sized to wallNumBullets and the drone pool to
        // maxBouncingBalls.
        DamageSource pixelBullet = Instantiate(pixelBulletDS, entityRoot).GetComponent<DamageSource>();
        poolManager.AddDamageSource(pixelBullet.gameObject, wallNumBullets, true);
        pixelBulletId = pixelBullet.GetId();

        DamageSource ball = Instantiate(ballDS, entityRoot).GetComponent<DamageSource>();
        poolManager.AddDamageSource(ball.gameObject, maxBouncingBalls, true);
        ballId = ball.GetId();

        spinArea.SetTickTime(spinTickTime);
        // Spin damage is fixed here from the damage at Start, not recomputed per spin.
        spinArea.SetDamage(GetCurrentDamage() * spinDamageMult);
        spinArea.gameObject.SetActive(false);

        droneBlowPSId = RunManager.Instance.GetParticleManager().AddParticleSystem(droneBlowUpPS, maxBouncingBalls, true, entityRoot);

        TurnPropelers(true);

        eventBus.Subscribe<OnProjectileDestroy>(OnProjectileDestroy);
        eventBus.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if(eventBus != null) {
            eventBus.Unsubscribe<OnProjectileDestroy>(OnProjectileDestroy);
            eventBus.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
        }     
    }

    protected override void UpdateBehaviour()
    {
        // Attacks take full control of the boss unless forceMovement lets it keep chasing.
        if(isAttacking && !forceMovement)
            return;

        SpotTarget();

        if(IsPathCompleted())
            Move();

        if(!isAttacking)
        {
            //Second phase
            float healthLimit = basicStats.health * (secondPhasePercentage / 100f);
            if(!secondPhase && (basicStats.currentHealth <= healthLimit)) {
               StartSecondPhase();
            }  
            else if ((attackTimer -= Time.deltaTime) <= 0)
                AttackTrigger();

            Rotate();
        }
    }

    protected override void Move()
    {
        if(!basicStats.canMove)
            return;

        if(targetSpotted || followingTarget)
            UpdatePath(true, true);
    }

    protected override void AttackTrigger()
    {
        base.AttackTrigger();

        // An empty list (as after StartSecondPhase) stops the trigger before the drone counter is
        // touched.
        if(availableAttacks.Count <= 0)
            return;

        // Stops path following so the attack animation plays in place.
        ResetPath();

        currentAttacksBeforeBalls--;
        if(currentAttacksBeforeBalls <= 0)
        {
            currentAttacksBeforeBalls = attacksBeforeBall;
            
            //Drone attack
            if(currentBalls < maxBouncingBalls)
                anim.Play("ShootBounceBall");
            else
                EndAttack();

            return;
        }

        switch (availableAttacks[currAttack])
        {
            case BossAttacks.b3Spinning:
                anim.Play("StartSpin");
            break;

            case BossAttacks.b3ComboSlash:
                anim.Play("RightSlash");
            break;

            case BossAttacks.b3RangedHit:
                StartRangeHit();
            break;

            case BossAttacks.b3PixelWall:
                StartPixelWall();
            break;
        }
    }

    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();

        anim.SetBool("isAttacking", isAttacking);
        anim.SetBool("isFlying", isFlying);
    }

    protected override void StartSecondPhase()
    {
        secondPhase = true;

        attackTimer = 0;
        // With attackTimer at zero and the list empty, each later AttackTrigger stops right after
        // its base call while the list stays empty.
        availableAttacks.Clear();
    }

    /// <summary>
    /// Switches both propeller effects and the looping jetpack sound together.
    /// </summary>
    private void TurnPropelers(bool state)
    {
        if(state)
        {
            rightPropelerPS.Play();
            leftPropelerPS.Play();

            audioEntity.Play("jetpack");
        }
        else
        {
            rightPropelerPS.Stop();
            leftPropelerPS.Stop();

            audioEntity.Stop("jetpack");
        }
    }

    public override void KillEnemy(DamageSource ds)
    {
        // Stops pathing, the spin damage area and propellers before the base death logic runs.
        ResetPath();
        spinArea.Disable();
        TurnPropelers(false);
        base.KillEnemy(ds);
    }

    public void PlaySpawnSmash()
    {
        // Turns the hitbox back on when the entrance smash lands and stops the propellers that
        // Start turned on.
        hitBox.gameObject.SetActive(true);

        spawnPS.Play();
        TurnPropelers(false);
    }

    //Spin State
    public void StartSpin()
    {
        StartCoroutine(Spin());
        spinPS.Play();

        if(secondPhase)
        {
            forceMovement = true;
            StartCoroutine(ShootWaves());
        }
    }
    private IEnumerator Spin()
    {
        // Example: spinDuration 5 and timeBtwBullets 0.25 give 20 bullets, one every 0.25 s.
        int numBullets = (int)(spinDuration / timeBtwBullets);
        spinArea.gameObject.SetActive(true);

        audioEntity.Play("spin");

        for(int i = 0; i < numBullets; i++)
        {
            // An exhausted pool yields null, so that bullet is skipped but the wait still runs and
            // the spin length stays the same.
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            if(ds != null)
            {
                ds.gameObject.SetActive(true);
                ProjectileBehaviour pb = (ProjectileBehaviour)ds;

                //Vector that fixes the height of the shoot point
                Vector3 shootPosition = transform.position;
                shootPosition.y = firePoint.position.y;

                //Generates a random direction
                Vector3 randomDir = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up) * firePoint.forward;

                pb.Shoot(shootPosition, randomDir, GetCurrentBulletSpeed(), GetCurrentDamage());
            }
            yield return new WaitForSeconds(timeBtwBullets);
        }
        
        audioEntity.Stop("spin");
        spinArea.Disable();
        // Spin ends the attack here; the parallel ShootWaves only clears forceMovement.
        EndAttack();
    }

    private IEnumerator ShootWaves()
    {
        // Example: 4 waves over 5 s fire every 1.25 s; 12 bullets per wave sit 30 degrees apart.
        float timeBtwWaves = spinDuration / spinNumWaves;
        float angle = 360f / spinWavesBullets;

        for(int i = 0; i < spinNumWaves; i++)
        {
            for(int j = 0; j < spinWavesBullets; j++)
            {
                DamageSource ds = poolManager.GetDamageSource(damageSourceId);
                if(ds != null)
                {
                    ds.gameObject.SetActive(true);
                    ProjectileBehaviour pb = (ProjectileBehaviour)ds;

                    //Vector that fixes the height of the shoot point
                    Vector3 shootPosition = transform.position;
                    shootPosition.y = firePoint.position.y;

                    //Spreads the wave evenly around the boss
                    Vector3 randomDir = Quaternion.AngleAxis(angle * j, Vector3.up) * firePoint.forward;

                    pb.Shoot(shootPosition, randomDir, GetCurrentBulletSpeed(), GetCurrentDamage());

                    // Wave bullets can't be deflected, unlike the random spin bullets.
                    pb.ChangeDeflectable(false);
                }
            }
            yield return new WaitForSeconds(timeBtwWaves);
        }
        forceMovement = false;
    }

    //Slash state
    public void Slash(bool deflectable)
    {
        // Example: arcAngle 90 and 5 bullets give 18-degree steps at -45, -27, -9, 9 and 27, so
        // the arc is not mirrored.
        float angleOffset = arcAngle / arcNumBullets;
        float initialAngle = arcAngle * -0.5f;

        LookAtPosition(target);

        audioEntity.Play("slash");
        for(int i = 0; i < arcNumBullets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            if(ds != null)
            {
                ds.gameObject.SetActive(true);

                Vector3 direction = Quaternion.AngleAxis(initialAngle + (angleOffset * i), Vector3.up) * firePoint.forward;

                ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                pb.Shoot(firePoint.position, direction.normalized, GetCurrentBulletSpeed(), GetCurrentDamage());
                pb.ChangeDeflectable(deflectable);
            }
        }
    }

    //ArrowShoot State
    public void ShootArrow()
    {
        LookAtPosition(target);
        
        // Example: width 4 and 4 bullets give offset 1; bullets sit at the tip and at (±1,-1),
        // (±2,-2), (±3,-3) in right and forward units, 7 in total.
        float offset = (float)arrowWidth / arrowNumBullets;
        Vector3 initialPosition = firePoint.position;

        ShootArrowBullet(initialPosition);

        for(int i = 0; i < arrowNumBullets; i++)
        {
            // Index 0 is the tip, already fired above, so the loop only adds side pairs.
            if(i == 0)
                continue;

            float width = offset * i;
            
            ShootArrowBullet(initialPosition + firePoint.right * width - firePoint.forward * width);
            ShootArrowBullet(initialPosition - firePoint.right * width - firePoint.forward * width);
        }

        EndAttack();
    }

    private void ShootArrowBullet(Vector3 position)
    {
        DamageSource ds = poolManager.GetDamageSource(damageSourceId);
        if(ds != null)
        {
            ds.gameObject.SetActive(true);

            ProjectileBehaviour pb = (ProjectileBehaviour)ds;
            pb.Shoot(position, firePoint.forward, GetCurrentBulletSpeed(), GetCurrentDamage());
        }
    }

    //Range hit state
    private void StartRangeHit()
    {
        StartCoroutine(MoveToCorner());
    }

    private IEnumerator MoveToCorner()
    {
        Vector3 closestCorner = GetClosestCornerPos();

        LookAtPosition(closestCorner);
        agent.SetDestination(closestCorner);
        // Dash speed is 14 times the normal speed; this method doesn't restore it.
        agent.speed = GetCurrentSpeed() * 14;
        
        anim.Play("Dash");
        TurnPropelers(true);

        // Polls each frame until the agent reaches the corner.
        while(!IsPathCompleted())
        {
            yield return null;
        }

        TurnPropelers(false);
        // Faces the arena origin, so the bullet lines sweep across the middle.
        LookAtPosition(Vector3.zero);
        // Restarts the clip from its beginning on the default layer even if it is already playing.
        anim.Play("RangeHit", -1, 0f);

        audioEntity.Play("rangedHit");
        rangeAttackLinePS.Play();
    }

    public void RangeHit()
    {
        rangeAttackLinePS.Stop();
        rangeAttackLineReleasePS.Play();

        // Second phase fires two volleys 0.3 s apart instead of one.
        int numLines = secondPhase ? 2 : 1;
        StartCoroutine(ShootRangedLines(numLines, 0.3f));
    }

    private IEnumerator ShootRangedLines(int amount, float delay)
    {
        for(int j = 0; j < amount; j++)
        {
            // Bullets go out in pairs, one to each side, stepping forward along firePoint.
            // Example: distance 20 and step 4 give 10 bullets as pairs at forward offsets -5, -1,
            // 3, 7, 11.
            int iterations = (rangeDistance / rangeDistBtwBullets) * 2;
            int forwardOffset = -5;
            int rightDir = 1;

            for(int i = 1; i <= iterations; i++)
            {
                DamageSource ds = poolManager.GetDamageSource(damageSourceId);
                if(ds != null)
                {
                    ds.gameObject.SetActive(true);

                    ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                    pb.Shoot(
                        firePoint.position + firePoint.forward * forwardOffset,
                        firePoint.right * rightDir,
                        GetCurrentBulletSpeed() + Random.Range(-rangeSpeedOffset, rangeSpeedOffset),
                        GetCurrentDamage(),
                        MutationFamily.None,
                        true
                    );

                    // Only the leftward bullet of each pair can be deflected.
                    pb.ChangeDeflectable(rightDir < 0);
                }

                rightDir *= -1;

                if(i % 2 == 0)
                    forwardOffset += rangeDistBtwBullets;
            }
            yield return new WaitForSeconds(delay);
        }
        EndAttack();
    }

    /// <summary>
    /// Despite its name, returns the corner farthest from the player, with height pinned to 0.1; an
    /// empty list gives (0, 0.1, 0).
    /// </summary>
    private Vector3 GetClosestCornerPos()
    {
        Vector3 result = Vector3.zero;
        float distance = 0;
        foreach(Transform corner in corners)
        {
            float currentDistance = (corner.position - RunManager.Instance.GetActivePlayer().GetPosition()).magnitude;
            if(currentDistance > distance)
            {
                distance = currentDistance;
                result = corner.position;
            }
        }
        
        return new Vector3(result.x, 0.1f, result.z);
    }

    //Pixel wall state
    private void StartPixelWall()
    {
        anim.Play("FloorJump");
        isFlying = true;
        TurnPropelers(true);
        
        hitBox.gameObject.SetActive(false);
    }

    //Called by the animations
    public void Land()
    {
        Vector3 landPosition = isFlying ? pixelWallPos.position : Vector3.zero;
        Vector3 lookAt = isFlying ? Vector3.zero : RunManager.Instance.GetActivePlayer().GetPosition();

        canReceiveDamage = !isFlying;
        agent.enabled = !isFlying;

        transform.position = landPosition;
        LookAtPosition(lookAt);

        if(!isAttacking)
            TurnPropelers(false);
    }

    public void PixelWall()
    {
        StartCoroutine(ShootPixelBullets());
    }

    private IEnumerator ShootPixelBullets()
    {
        // Spreads the columns evenly over wallDuration; this local hides the spin field of the
        // same name.
        float timeBtwBullets = wallDuration / wallNumBullets;
        audioEntity.Play("wall");
        for(int i = 0; i < wallNumBullets; i++)
        {
            //Generates a random projection position
            float projectionRandom = Random.Range(wallWidth * -0.5f, wallWidth * 0.5f);
            
            // Each column starts 5 units behind firePoint at a random sideways spot within
            // wallWidth.
            Vector3 projectionPos = firePoint.position + firePoint.right * projectionRandom + firePoint.forward * -5;

            // Each column runs its own coroutine, so columns overlap while this loop keeps spacing
            // them.
            StartCoroutine(ShootPixelBullet(projectionPos, firePoint.forward));
            yield return new WaitForSeconds(timeBtwBullets);
        }
        audioEntity.Stop("wall");

        isFlying = false;
        // Ending is chained by name: land marker after 1.2 s, then EndAttack 1 s later.
        Invoke("PlayLandMarker", 1.2f);
    }

    private void PlayLandMarker()
    {
        landMarkerPS.Play();
        Invoke("EndAttack", 1f);
    }

    private IEnumerator ShootPixelBullet(Vector3 position, Vector3 direction)
    {
        // Fires wallPixelNumBullets shots 0.15 s apart from one spot, forming a column.
        for(int i = 0; i < wallPixelNumBullets; i++)
        {

            DamageSource ds = poolManager.GetDamageSource(pixelBulletId);
            if(ds != null)
            {
                ds.gameObject.SetActive(true);

                ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                pb.Shoot(position, direction, wallPixelBulletSpeed, GetCurrentDamage(), MutationFamily.None, false);
                
                pb.ChangeDeflectable(false);
            }
            yield return new WaitForSeconds(0.15f);
        }
    }

    //Bouncing ball state
    public void ShootBouncingBall()
    {
        // The cap is checked per drone, so a second-phase throw may launch fewer than
        // ballsPhaseTwo.
        int balls = secondPhase ? ballsPhaseTwo : 1;

        audioEntity.Play("throwDroid");

        for(int i = 0; i < balls; i++)
        {
            if(currentBalls >= maxBouncingBalls)
                continue;

            DamageSource ds = poolManager.GetDamageSource(ballId);
            if(ds != null)
            {
                ds.gameObject.SetActive(true);
                ProjectileBehaviour pb = (ProjectileBehaviour)ds;

                //Generates a random bounce direction
                Vector3 randomDir = Quaternion.AngleAxis(Random.Range(-90, 90), Vector3.up) * firePoint.forward;

                pb.Shoot(firePoint.position, randomDir, bouncingBallSpeed, GetCurrentDamage());
                // Drones bounce off walls and can't be absorbed; their wall hits are handled in
                // OnDamageSourceDeflectorCollide.
                pb.SetBounceWithWalls(true);
                pb.SetCanBeAbsorbed(false);
                currentBalls++;
            }
        }

        EndAttack();
    }

    private void Explode(Vector3 position, Vector3 forward)
    {
        // Integer division: 6 bullets give 30-degree steps at -90 to 60; 7 give 25 and leave a
        // gap, and zero throws.
        float angleOffset = 180 / explosionNumBullets;
        float initialAngle = -90;

        audioEntity.Play("droidExplode", position);
        for(int i = 0; i < explosionNumBullets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            if(ds != null)
            {
                ds.gameObject.SetActive(true);

                Vector3 direction = Quaternion.AngleAxis(initialAngle + (angleOffset * i), Vector3.up) * forward;

                ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                pb.Shoot(position, direction.normalized, GetCurrentBulletSpeed(), GetCurrentDamage());
                pb.ChangeDeflectable(false);
            }
        }
    }

    /// <summary>
    /// A drone hitting this boss's deflector while owned by the player is destroyed; a drone
    /// hitting a bouncing wall is reflected about the wall's forward, set back to enemy source and
    /// sets off an explosion fan plus a pooled blow-up effect.
    /// </summary>
    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        DamageSource d = eventData.DamageSource;
        Collider c = eventData.DeflectorCollider;

        if(ballId == eventData.DamageSource.GetId() && c == deflector && d.GetSource() == Source.Player)
        {
            ((ProjectileBehaviour)d).Destroy();
            droneHitPS.Play();
        }

        if(ballId == eventData.DamageSource.GetId() && bouncingWalls.Contains(c))
        {
            ProjectileBehaviour p = (ProjectileBehaviour)d;
            Vector3 bounceDir = Vector3.Reflect(p.GetDirection(), c.transform.forward);
            // Re-shooting resets speed and damage to drone values after any deflection.
            p.Shoot(p.GetPosition(), bounceDir, bouncingBallSpeed, GetCurrentDamage());
            p.ChangeSource(Source.Enemy);

            Explode(p.GetPosition(), c.transform.forward);

            ParticleSystem droneBlowPS = RunManager.Instance.GetParticleManager().GetParticleSystem(droneBlowPSId);
            droneBlowPS.transform.position = p.GetPosition();
            droneBlowPS.Play();

            audioEntity.Play("droidBounce", p.GetPosition());
        }
    }

    private void OnProjectileDestroy(OnProjectileDestroy eventData)
    {
        // Any destroyed drone frees a slot and hurts the boss by droneDamage.
        if(ballId == eventData.Projectile.GetId())
        {
            currentBalls--;
            ForceReceiveDamage(droneDamage);
        }
    }
}
