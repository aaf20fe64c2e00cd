/*
 * Runs a stationary boss that switches between a closed, invulnerable phase and an open,
 * damageable phase. While closed it counts down the attack timer and launches one of four bullet
 * patterns as coroutines, while eye enemies are spawned whose number grows as its health falls.
 * Each eye death flips the deflectability of live bullets, and once enough eyes die the boss
 * opens, cancels running attacks, draws in a stream of bullets, bursts them outward and closes
 * again with fresh eyes. Attack coroutines are tracked in one list so a phase change or death can
 * stop them together, and event-bus handlers deal with parries and wall rebounds.
 */
using Dorradex.Managers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CrystalShell : Boss
{
    [Header("CRYSTAL SHELL")]
    [SerializeField] private float roomDiameter = 0f;
    [SerializeField] private GameObject rotatingBulletDS;
    [SerializeField] private GameObject waveBulletDS;
    [SerializeField] private GameObject bigBulletDS;
    /// <summary>
    /// Only collisions with this collider are turned into rebounds by
    /// OnDamageSourceDeflectorCollide; other deflectors are ignored there.
    /// </summary>
    [SerializeField] private Collider bouncingWall;
    [SerializeField] private Collider eyeCollider;
    [SerializeField] private Collider absorbCollider;
    [SerializeField] private LineRenderer lineRenderer;
    /// <summary>
    /// Instanced once in InitEyes and reused by every closed phase rather than spawned anew.
    /// </summary>
    [SerializeField] private EnemyBehaviour eyePrefab;

    [Header("EFFECTS")]
    [SerializeField] private ParticleSystem absorbPS;
    [SerializeField] private ParticleSystem explosionPS;
    [SerializeField] private ParticleSystem deathPS;
    [SerializeField] private ParticleSystem chargedPS;
    [SerializeField] private ParticleSystem changeDeflectablePS;
    [SerializeField] private GameObject crystalPsPrefab;

    /// <summary>
    /// Hidding is the closed, attacking, invulnerable phase; Exposed is the open phase in which
    /// ChangeState enables damage and the hit box.
    /// </summary>
    private enum State { Hidding, Exposed, }
    private State state = State.Exposed;

    /// <summary>
    /// Seconds spent absorbing while open, and also the life and active time given to absorbed,
    /// explosion and ring bullets.
    /// </summary>
    private const int ExposedTime = 6;
    private const float DeflectableTime = 5f;
    private const float AbsorbBulletRadius = 30f;
    private const float AbsorbBulletSpeed = 11f;
    /// <summary>
    /// With ExposedTime of 6, one bullet every 0.05 seconds gives about 120 absorb spawns per open
    /// phase.
    /// </summary>
    private const float AbsorbBulletInterval = 0.05f;
    private const int ExplosionNumBullets = 80;
    private const float ExplosionBulletSpeed = 15f;

    /// <summary>
    /// Overwritten by SpawnEyesCoroutine with the eye count for the current health band;
    /// OnEnemyDeath compares kills against it.
    /// </summary>
    private int enemiesKilledToShow = 3;

    private float deflectableTimer = 0f;
    /// <summary>
    /// Pool ids stay -1 until Start registers the templates with the pool manager.
    /// </summary>
    private int rotatingBulletId = -1;
    private int bigBulletId = -1;
    private int crystalPSid = -1;
    ///////////////////////////////
    /// BASIC ASPECTS
    ///////////////////////////////
    public override void Init()
    {
        base.Init();
        // The boss never moves or turns; only firePoint and the pattern origins decide where
        // bullets come from.
        this.basicStats.canMove = false;
        this.basicStats.canRotate = false;
    }

    protected override void GetStatsData()
    {
        base.GetStatsData();
        // Counts are stored as floats and cast to int, which truncates, so a value of 3.9 gives 3
        // reallocs.
        this.numReallocs = (int)enemyData.variables[(int)BossVars.ReallocNum];
        this.timeBtwReallocs = enemyData.variables[(int)BossVars.TimeBtwReallocs];
        this.reallocAwareTime = enemyData.variables[(int)BossVars.ReallocAwareTime];
        this.reallocLineSpeed = enemyData.variables[(int)BossVars.ReallocLineSpeed];
        this.numErantCircles = (int)enemyData.variables[(int)BossVars.ErantCircleNum];
        this.timeBtwCircles = enemyData.variables[(int)BossVars.ErantCircleTimeBtw];
        this.circleNumBullets = (int)enemyData.variables[(int)BossVars.ErantCircleNumBullets];
        this.circleTimeExpand = enemyData.variables[(int)BossVars.ErantCircleTimeToExpand];
        this.circleMaxMoves = (int)enemyData.variables[(int)BossVars.ErantCircleMaxMoves];
        this.circleSpeed = enemyData.variables[(int)BossVars.ErantCircleSpeed];
        this.ringNumBullets = (int)enemyData.variables[(int)BossVars.RingsNumBullets];
        this.numRings = (int)enemyData.variables[(int)BossVars.RingsNum];
        this.timeBtwRings = enemyData.variables[(int)BossVars.RingsTimeBtw];
        this.numBouncingLines = (int)enemyData.variables[(int)BossVars.BouncingLinesNum];
        this.timeBtwBouncingLines = enemyData.variables[(int)BossVars.BouncingLinesTimeBtw];
        this.numBounces = (int)enemyData.variables[(int)BossVars.BouncingLinesNumBounces];
    }

    protected override void Start()
    {
        base.Start();

        this.attackCoroutines = new List<Coroutine>();

        // Each template gets active and life time 0 before being registered; the returned id is
        // what GetDamageSource and GetAllDamageSources take later.
        DamageSource ds = Instantiate(this.rotatingBulletDS, this.entityRoot).GetComponent<DamageSource>();
        ds.SetActiveTime(0f);
        ds.SetLifeTime(0f);
        this.rotatingBulletId = this.poolManager.AddDamageSource(ds.gameObject, 15, true);

        ds = Instantiate(this.bigBulletDS, this.entityRoot).GetComponent<DamageSource>();
        ds.SetActiveTime(0f);
        ds.SetLifeTime(0f);
        this.bigBulletId = this.poolManager.AddDamageSource(ds.gameObject, 50, true);

        // Five crystal particle systems are pooled, one per concurrently running ErantCircle.
        this.crystalPSid = RunManager.Instance.GetParticleManager().AddParticleSystem(this.crystalPsPrefab, 5, true, this.entityRoot);

        // Eyes must exist before EndSpawn, since SpawnEyesCoroutine indexes into this array.
        InitEyes();

        eventBus.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
        eventBus.Subscribe<OnPlayerParry>(OnPlayerParry);
        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    public override void Spawn()
    {
        // Invoke finds SpawnDelay by its string name, so renaming that method would stop the base
        // spawn silently.
        this.Invoke("SpawnDelay", 2f);
    }

    private void SpawnDelay()
    {
        base.Spawn();
    }

    public override void EndSpawn()
    {
        base.EndSpawn();
        // The fight begins closed, so the first eyes appear as soon as spawning ends.
        ChangeState(State.Hidding, SpawnEyes);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Removes the same three handlers Start subscribed, so the bus keeps no handler pointing
        // at a destroyed boss.
        eventBus.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
        eventBus.Unsubscribe<OnPlayerParry>(OnPlayerParry);
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    protected override void UpdateBehaviour()
    {
        // The attack timer only runs while closed and idle; ChangeState clears isAttacking, so a
        // phase switch lets the countdown resume.
        if (isAttacking || state != State.Hidding) return;
        if ((attackTimer -= Time.deltaTime) <= 0f)
        {
            AttackTrigger();
        }
    }

    ///////////////////////////////
    /// MAIN ASPECTS
    ///////////////////////////////
    private void StartAttackCoroutine(IEnumerator routine)
    {
        // Refuses new attack coroutines while open, and records every started one so
        // StopAllAttacks can halt it.
        if (this.state == State.Exposed)
        {
            return;
        }
        this.attackCoroutines.Add(this.StartCoroutine(routine));
    }

    private void CheckBulletDeflectable()
    {
        this.changeDeflectablePS.Play();
        // Pool entries are cast to ProjectileBehaviour by the foreach, and only active bullets are
        // toggled, so deflectable ones become undeflectable and the reverse.
        var bullets = this.poolManager.GetAllDamageSources(this.damageSourceId);
        foreach (ProjectileBehaviour bullet in bullets)
        {
            if (!bullet.gameObject.activeSelf) continue;
            bullet.ChangeDeflectable(!bullet.IsDeflectable());
        }

        var waves = this.poolManager.GetAllDamageSources(this.rotatingBulletId);
        foreach (ProjectileBehaviour wave in waves)
        {
            if (!wave.gameObject.activeSelf) continue;
            wave.ChangeDeflectable(!wave.IsDeflectable());
        }

        this.deflectableTimer = 0f;
    }

    protected override void AttackTrigger()
    {
        base.AttackTrigger();

        if (availableAttacks.Count <= 0)
        {
            return;
        }

        // currAttack and availableAttacks come from the base class; an attack not listed in the
        // switch starts nothing.
        switch (availableAttacks[currAttack])
        {
            case (BossAttacks.b5FastRealloc):
                StartAttackCoroutine(FastReallocs());
                break;
            case (BossAttacks.b5Circles):
                StartAttackCoroutine(ErantCircles());
                break;
            case (BossAttacks.b5Rings):
                StartAttackCoroutine(CreateRings());
                break;
            case (BossAttacks.b5BouncingBullets):
                StartAttackCoroutine(BouncingBullets());
                break;
        }
    }

    private void ChangeState(State newState, Action actionToDo)
    {
        this.anim.Play(newState == State.Hidding ? "Close" : "Open", -1, 0f);
        audioEntity.Play(newState == State.Hidding ? "closeEye" : "openEye", null);
        // The action runs before state is assigned, so it still sees the old state and still
        // passes the Exposed check in StartAttackCoroutine.
        if (actionToDo != null)
        {
            actionToDo();
        }
        this.lineRenderer.gameObject.SetActive(false);
        this.isAttacking = false;
        this.state = newState;
        // Damage and the hit box follow the state, so the boss can only be hurt while open.
        this.canReceiveDamage = this.state == State.Exposed;
        this.hitBox.enabled = this.state == State.Exposed;
    }

    public override void KillEnemy(DamageSource ds)
    {
        base.KillEnemy(ds);
        // Stopping attacks also publishes DestroyAllBullets, clearing the arena on death.
        this.StopAllAttacks();
        this.absorbPS.Stop();
        this.deathPS.Play();
        this.lineRenderer.gameObject.SetActive(false);
    }

    private void StopAllAttacks()
    {
        foreach (var attack in this.attackCoroutines)
        {
            StopCoroutine(attack);
        }
        this.attackCoroutines.Clear();
        // Clears every bullet, not just those from the stopped coroutines.
        eventBus.Publish<DestroyAllBullets>(new DestroyAllBullets());
    }
    
    private IEnumerator AbsorbBulletsCoroutine()
    {
        // One second passes between opening and the start of absorption.
        yield return new WaitForSeconds(1f);

        // absorb bullets
        float exposedTotalTime = ExposedTime;
        this.absorbCollider.enabled = true;
        this.isAbsorbing = true;
        this.absorbPS.Play();
        while (exposedTotalTime > 0f)
        {
            yield return new WaitForSeconds(AbsorbBulletInterval);
            exposedTotalTime -= AbsorbBulletInterval;
            // The loop subtracts the interval rather than measuring real time, so frame rate does
            // not change the spawn count.
            this.lastBulletAbsorved = AbsorbBullet();
        }
        this.isAbsorbing = false;
        this.absorbPS.Stop();
        this.chargedPS.Play();
        audioEntity.Play("absorbCharged", null);
        // Absorbed bullets still in flight are cleared before the explosion so they do not mix
        // with its burst.
        eventBus.Publish<DestroyAllBullets>(new DestroyAllBullets());
        yield return new WaitForSeconds(.3f);

        // do explosion
        Explosion();
        // Waits the ring delay after the burst, then closes and spawns a fresh set of eyes for the
        // new health band.
        yield return new WaitForSeconds(TimeToShootRing);
        ChangeState(State.Hidding, SpawnEyes);
    }

    private ProjectileBehaviour AbsorbBullet()
    {
        // instantiate
        float angle = UnityEngine.Random.Range(0, 360);
        DamageSource bullet = poolManager.GetDamageSource(damageSourceId);
        // Returns null when the pool is empty or yields a non-projectile, so that tick simply
        // spawns nothing.
        if (bullet == null || bullet.GetDamageType() != DamageType.Projectile) return null;

        bullet.SetLifeTime(ExposedTime);
        bullet.SetActiveTime(ExposedTime);

        // The spawn sits 30 units out along a direction rotated around the vertical from
        // firePoint.forward, then flies back toward firePoint at 8 to 14 units per second.
        Vector3 position = firePoint.position + (Quaternion.AngleAxis(angle, Vector3.up) * firePoint.forward) * AbsorbBulletRadius;
        position.y = 1f;

        ProjectileBehaviour projectile = (ProjectileBehaviour)bullet;
        projectile.SetInitialDeflectable(false);
        projectile.ChangeDeflectable(false);
        projectile.gameObject.SetActive(true);
        projectile.Shoot(position, (firePoint.position - position).normalized, UnityEngine.Random.Range(AbsorbBulletSpeed - 3f, AbsorbBulletSpeed + 3f), GetCurrentDamage(), MutationFamily.None);
        return projectile;
    }

    private void Explosion()
    {
        this.explosionPS.Play();
        audioEntity.Play("explode", null);

        // 360 / 80 gives 4.5 degrees between explosion bullets, so bullet i sits at i * 4.5
        // degrees.
        float angle = 0 + 360f / ExplosionNumBullets;
        this.absorbCollider.enabled = false;
        for (int i = 0; i < ExplosionNumBullets; i++)
        {
            DamageSource bullet = poolManager.GetDamageSource(damageSourceId);
            if (bullet == null || bullet.GetDamageType() != DamageType.Projectile) continue;

            bullet.SetLifeTime(ExposedTime);
            bullet.SetActiveTime(ExposedTime);

            // Each position is 3 units along the rotated forward vector, and each bullet then
            // travels along position minus firePoint.position, at 11 to 19 units per second.
            Vector3 position = Quaternion.AngleAxis(0 + (angle * i), Vector3.up) * firePoint.forward * 3f;
            position.y = 1f;
            bullet.SetPosition(position);

            ProjectileBehaviour projectile = (ProjectileBehaviour)bullet;
            projectile.ChangeDeflectable(false);
            projectile.gameObject.SetActive(true);
            projectile.Shoot(position, (position - firePoint.position).normalized, UnityEngine.Random.Range(ExplosionBulletSpeed - 4f, ExplosionBulletSpeed + 4f), GetCurrentDamage(), MutationFamily.None);
        }
    }

    // ATTACKS ///////////////////////////////
    private IEnumerator FastReallocs()
    {
        // Each sweep runs as its own coroutine, so sweeps overlap when timeBtwReallocs is shorter
        // than one sweep.
        for (int n = 0; n < this.numReallocs; n++)
        {
            // Only the final sweep is flagged, so EndAttack fires after that sweep finishes rather
            // than when this loop ends.
            StartAttackCoroutine(this.FastRealloc(n == this.numReallocs - 1));
            yield return new WaitForSeconds(this.timeBtwReallocs);
        }
    }

    private IEnumerator FastRealloc(bool lastRealloc)
    {
        // Sweeps start on the room edge at half the diameter from the origin and aim at a floor
        // point found from target with radius 8.
        Vector3 startPoint = RandomPointOnCircleEdge(this.roomDiameter * 0.5f);
        startPoint.y = 1f;
        Vector3 endPoint = WorldManager.Instance.GetFloorPoint(this.target, 8f, true, true);
        endPoint.y = 1f;
        Vector3 direction = (endPoint - startPoint).normalized;
        audioEntity.Play("laser", null);
        ReallocAware(startPoint, direction);
        yield return new WaitForSeconds(this.reallocAwareTime);
        ReallocStart(startPoint, direction);
        yield return new WaitForSeconds(1f);
        // One second after launch the big-bullet pool is disabled through DisableDamageSource,
        // ending the wall.
        this.poolManager.DisableDamageSource(this.bigBulletId);
        if (lastRealloc)
        {
            EndAttack();
        }
    }

    private void ReallocAware(Vector3 startPoint, Vector3 direction)
    {
        this.lineRenderer.gameObject.SetActive(true);
        this.lineRenderer.SetPosition(0, startPoint - direction);
        // The warning line runs from one unit behind the start to twice the room diameter ahead,
        // so it crosses the whole room.
        this.lineRenderer.SetPosition(1, startPoint + direction * this.roomDiameter * 2f);
    }

    private void ReallocStart(Vector3 startPoint, Vector3 direction)
    {
        this.lineRenderer.gameObject.SetActive(false);

        // 21 columns across the room; with a diameter of 42, step is 2 and half is 10.
        float bulletScale = 21f;
        float lineNumBullets = 4;

        // dif is the horizontal perpendicular to the sweep direction; moving the start back by
        // half the diameter along it makes the columns span the room side to side.
        var dif = Vector3.Cross(direction, Vector3.up);
        float step = roomDiameter / bulletScale;
        int half = (int)(bulletScale * 0.5f);
        startPoint -= (roomDiameter * 0.5f) * dif;
        for (int i = 0; i < lineNumBullets; i++)
        {
            for (int j = 0; j < bulletScale; j++)
            {
                // Columns 10 and 11 are left out, leaving a two-column gap the player can pass
                // through.
                if (j == half || j == half + 1)
                {
                    continue;
                }
                DamageSource bullet = this.poolManager.GetDamageSource(bigBulletId);
                if (bullet != null)
                {
                    bullet.SetLifeTime(0f);
                    bullet.SetActiveTime(0f);
                    bullet.gameObject.SetActive(true);

                    // Rows are set back lineNumBullets * i units behind the first, so the four
                    // rows sit 0, 4, 8 and 12 units behind it; a null from the pool just leaves
                    // that slot empty.
                    Vector3 shootPos = startPoint + (step * j) * dif + lineNumBullets * i * -direction;
                    shootPos.y = 1f;
                    ProjectileBehaviour projectile = (ProjectileBehaviour)bullet;
                    projectile.Shoot(shootPos, direction, this.reallocLineSpeed, GetCurrentDamage(), MutationFamily.None);
                    projectile.ChangeObstacleCollision(false);
                    projectile.ChangeDeflectable(false);
                }
            }
        }
    }

    private IEnumerator ErantCircles()
    {
        // Like FastReallocs, each circle runs on its own and only the last one calls EndAttack.
        for (int n = 0; n < this.numErantCircles; n++)
        {
            StartAttackCoroutine(this.ErantCircle(n == this.numErantCircles - 1));
            yield return new WaitForSeconds(this.timeBtwCircles);
        }
    }

    private IEnumerator ErantCircle(bool lastCircle)
    {
        // An empty object serves as the circle centre; bullets parented to it move with it while
        // their own speed is zero.
        GameObject center = new GameObject("ErantCircle");
        center.transform.SetParent(this.entityRoot);
        center.transform.position = WorldManager.Instance.GetFloorPoint(Vector3.zero, CircleSpawnRadius, true, false);

        List<ProjectileBehaviour> circleBullets = new List<ProjectileBehaviour>();

        ParticleSystem cristalPs = RunManager.Instance.GetParticleManager().GetParticleSystem(this.crystalPSid);
        cristalPs.transform.position = center.transform.position;
        cristalPs.Play();
        audioEntity.Play("crystalBreak", cristalPs.transform.position);
        yield return new WaitForSeconds(0.5f);

        float angle = 360f / this.circleNumBullets;
        for (int i = 0; i < this.circleNumBullets; i++)
        {
            DamageSource bullet = this.poolManager.GetDamageSource(damageSourceId);
            if (bullet != null)
            {
                bullet.SetLifeTime(0f);
                bullet.SetActiveTime(0f);
                bullet.gameObject.SetActive(true);
                // Reparenting is what ExpandCircle, StopCircle and DestroyCircle later check to
                // know a bullet still belongs to this circle.
                bullet.transform.SetParent(center.transform);
                Vector3 direction = (Quaternion.AngleAxis(angle * i, Vector3.up) * firePoint.forward);
                Vector3 shootPos = center.transform.position + direction * 1f;
                shootPos.y = 1f;
                ProjectileBehaviour projectile = (ProjectileBehaviour)bullet;
                projectile.ChangeObstacleCollision(false);
                // Bullets start one unit out, facing inward at speed 0, so the first expansion,
                // which reverses direction, sends them outward.
                projectile.Shoot(shootPos, -direction, 0f, GetCurrentDamage(), MutationFamily.None);
                circleBullets.Add(projectile);
            }
        }
        yield return new WaitForSeconds(1f);

        int moves = 0;
        // walkTo starts at the centre itself, so the first pass of the loop sees a zero difference
        // and expands at once.
        Vector3 walkTo = center.transform.position;
        while (moves < this.circleMaxMoves)
        {
            Vector3 difference = walkTo - center.transform.position;
            difference.y = 0f;
            center.transform.position += this.circleSpeed * Time.deltaTime * difference.normalized;
            // The check uses the distance measured before this frame's step, and normalized of a
            // zero vector is zero, so a centre already at walkTo does not move.
            if (difference.magnitude < 0.2f)
            {
                ExpandCircle(center, circleBullets);
                yield return new WaitForSeconds(this.circleTimeExpand);
                StopCircle(center, circleBullets, true);
                yield return new WaitForSeconds(0.5f);
                // StopCircle keeps each bullet's direction, so this second reversal sends the ring
                // back inward; the first stop also toggles deflectability.
                ExpandCircle(center, circleBullets);
                yield return new WaitForSeconds(this.circleTimeExpand);
                StopCircle(center, circleBullets, false);
                // A new floor point within CircleSpawnRadius of the origin is chosen, and the
                // centre walks there frame by frame before the next expand cycle.
                walkTo = WorldManager.Instance.GetFloorPoint(Vector3.zero, CircleSpawnRadius, true, false);
                moves++;
            }
            yield return null;
        }
        // Runs after circleMaxMoves cycles; with a value of 0 the circle is torn down right after
        // forming.
        DestroyCircle(center, circleBullets);
        if (lastCircle)
        {
            EndAttack();
        }
    }

    private void ExpandCircle(GameObject center, List<ProjectileBehaviour> circleBullets)
    {
        foreach (var bullet in circleBullets)
        {
            // Bullets no longer parented to this centre or no longer enemy-sourced are left alone.
            if (bullet.transform.parent != center.transform || bullet.GetSource() != Source.Enemy)
            {
                continue;
            }
            // Reverses the bullet's current direction at the normal bullet speed.
            bullet.Shoot(bullet.GetPosition(), bullet.GetDirection() * -1f, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None);
        }
    }

    private void StopCircle(GameObject center, List<ProjectileBehaviour> circleBullets, bool changeDeflectable)
    {
        foreach (var bullet in circleBullets)
        {
            if (bullet.transform.parent != center.transform || bullet.GetSource() != Source.Enemy)
            {
                continue;
            }
            // Speed 0 halts the bullet while keeping its direction for the next reversal.
            bullet.Shoot(bullet.GetPosition(), bullet.GetDirection(), 0f, GetCurrentDamage(), MutationFamily.None);
            if (changeDeflectable)
            {
                bullet.ChangeDeflectable(!bullet.IsDeflectable());
            }
        }
    }

    private void DestroyCircle(GameObject center, List<ProjectileBehaviour> circleBullets)
    {
        foreach (var bullet in circleBullets)
        {
            // Only bullets still under this centre are returned to entityRoot and disabled before
            // the centre object is destroyed.
            if (bullet.transform.parent != center.transform)
            {
                continue;
            }
            bullet.transform.SetParent(this.entityRoot);
            bullet.Disable();
        }
        Destroy(center);
    }

    private IEnumerator CreateRings()
    {
        bool deflectable = false;
        // Waits once before the first ring, and again between placing each ring and firing it.
        yield return new WaitForSeconds(TimeToShootRing);
        for (int n = 0; n < this.numRings; n++)
        {
            List<ProjectileBehaviour> newRing = CreateRing();
            deflectable = !deflectable;
            yield return new WaitForSeconds(TimeToShootRing);
            // Ring positions follow target at creation, but ShootRing aims at target at firing
            // time, so the ring closes on where the player is after the delay.
            ShootRing(newRing);
            yield return new WaitForSeconds(this.timeBtwRings);
        }

        EndAttack();
    }

    private List<ProjectileBehaviour> CreateRing()
    {
        var bullets = new List<ProjectileBehaviour>();
        var angle = 360f / this.ringNumBullets;
        // A random starting angle rotates each ring; with 12 bullets they are 30 degrees apart
        // starting from that angle.
        float randomAngle = UnityEngine.Random.Range(0, 360);
        for (int i = 0; i < this.ringNumBullets; i++)
        {
            DamageSource bullet = this.poolManager.GetDamageSource(damageSourceId);
            if (bullet == null || bullet.GetDamageType() != DamageType.Projectile) continue;

            bullet.SetLifeTime(ExposedTime);
            bullet.SetActiveTime(ExposedTime);

            // Bullets are placed at RingRadius around target and left unshot, so they hang in
            // place until ShootRing.
            Vector3 position = this.target + Quaternion.AngleAxis(randomAngle + angle * i, Vector3.up) * firePoint.forward * RingRadius;
            position.y = 1f;
            bullet.SetPosition(position);

            ProjectileBehaviour projectile = (ProjectileBehaviour)bullet;
            projectile.ChangeDeflectable(false);
            bullets.Add(projectile);
            projectile.gameObject.SetActive(true);
        }

        return bullets;
    }

    private void ShootRing(List<ProjectileBehaviour> ringProjectiles)
    {
        for (int i = 0; i < ringProjectiles.Count; i++)
        {
            Vector3 origin = ringProjectiles[i].GetPosition();
            // Each ring bullet is fired from its current position toward target at the current
            // bullet speed.
            ringProjectiles[i].Shoot(origin, this.target - origin, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None);
        }
    }

    private IEnumerator BouncingBullets()
    {
        for (int n = 0; n < this.numBouncingLines; n++)
        {
            StartAttackCoroutine(this.CreateBouncingLine());
            yield return new WaitForSeconds(this.timeBtwBouncingLines);
        }
        // EndAttack comes right after the last line is started, not after its bullets finish.
        EndAttack();
    }

    private IEnumerator CreateBouncingLine()
    {
        Vector3 origin = RandomPointOnCircleEdge(this.roomDiameter * 0.4f);
        origin.y = 1f;
        Vector3 direction = (this.target - origin).normalized;
        // The integer Range excludes its upper bound, so each line has 2 to 4 bullets.
        int random = UnityEngine.Random.Range(2, 5);
        int deflectableRand = UnityEngine.Random.Range(0, 100);
        // All bullets of a line share origin and direction and leave 0.1 seconds apart, forming a
        // trail from a point at 0.4 of the diameter from the origin.
        for (int i = 0; i < random; i++)
        {
            DamageSource bullet = this.poolManager.GetDamageSource(damageSourceId);
            if (bullet != null)
            {
                bullet.SetLifeTime(0f);
                bullet.SetActiveTime(0f);
                bullet.gameObject.SetActive(true);
                ProjectileBehaviour projectile = (ProjectileBehaviour)bullet;
                projectile.Shoot(origin, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None);
                projectile.ChangeObstacleCollision(false);
                projectile.SetBounceWithWalls(true);
                // One roll per line: 50 to 99 makes the whole line undeflectable, otherwise
                // deflectability is left as the pool gave it.
                if (deflectableRand >= 50)
                {
                    projectile.ChangeDeflectable(false);
                }
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    private Vector3 RandomPointOnCircleEdge(float radius)
    {
        // Normalizing a point inside the unit circle gives a direction, scaled to the radius and
        // laid on the XZ plane around the origin.
        var point = UnityEngine.Random.insideUnitCircle.normalized * radius;
        return new Vector3(point.x, 0f, point.y);
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        // Only main-pool, still enemy-sourced bullets hitting bouncingWall are handled; parried
        // bullets and other walls fall through.
        if (this.damageSourceId != eventData.DamageSource.GetId() || eventData.DeflectorCollider != this.bouncingWall || eventData.DamageSource.GetSource() != Source.Enemy)
        {
            return;
        }

        ProjectileBehaviour projectile = (ProjectileBehaviour)eventData.DamageSource;
        if (!projectile.IsBouncingWithWalls())
        {
            return;
        }

        // With numBounces of 3 a bullet is destroyed on the wall hit where its bounce count reads
        // 4.
        if (projectile.GetWallBounces() > this.numBounces)
        {
            ((ProjectileBehaviour)eventData.DamageSource).Destroy();
            return;
        }

        // The wall normal points from the bullet toward the origin, treating the wall as a circle;
        // a bullet moving along +x at (r,0,0) gets normal -x and rebounds along -x.
        Vector3 wallNormal = (Vector3.zero - projectile.GetPosition()).normalized;
        Vector3 rebound = Vector3.Reflect(projectile.GetDirection(), wallNormal);
        ((ProjectileBehaviour)eventData.DamageSource).Shoot(projectile.GetPosition(), rebound, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None);
    }

    private void OnPlayerParry(OnPlayerParry eventData)
    {
        if (this.damageSourceId != eventData.DamageSource.GetId())
        {
            return;
        }
        ProjectileBehaviour projectile = (ProjectileBehaviour)eventData.DamageSource;
        // A parried bullet stops bouncing and collides with obstacles again, so the rebound
        // handler no longer acts on it.
        projectile.SetBounceWithWalls(false);
        projectile.ChangeObstacleCollision(true);
    }

    // EYES ///////////////////////////////
    private int numReallocs = 0;
    private float timeBtwReallocs = 0f;
    private float reallocAwareTime = 0f;
    private float reallocLineSpeed = 0f;

    private int numErantCircles = 0;
    private float timeBtwCircles = 0f;
    private int circleNumBullets = 0;
    private float circleTimeExpand = 0f;
    private int circleMaxMoves = 0;
    private float circleSpeed = 0f;
    /// <summary>
    /// Circle centres are picked within this radius of the world origin.
    /// </summary>
    private const float CircleSpawnRadius = 12f;

    private int ringNumBullets = 0;
    private int numRings = 0;
    private float timeBtwRings = 0f;
    private const float RingRadius = 7f;
    /// <summary>
    /// Delay before the first ring, between placing and firing a ring, and after the explosion
    /// before closing.
    /// </summary>
    private const float TimeToShootRing = 1.5f;

    private int numBouncingLines = 0;
    private float timeBtwBouncingLines = 0f;
    private int numBounces = 0;

    private EnemyBehaviour[] eyes;
    /// <summary>
    /// Eyes appear at floor points within this radius of the boss.
    /// </summary>
    private const float RadiusToSpawn = 12f;

    private int enemiesKilled = 0;
    private bool isAbsorbing = false;
    private ProjectileBehaviour lastBulletAbsorved = null;

    private List<Coroutine> attackCoroutines;

    private void InitEyes()
    {
        // Health ratio 0 gives the largest count, 6, so the array is large enough for any health
        // band.
        this.eyes = new EnemyBehaviour[GetEyesToSpawnBasedOnHp(0f)];
        for (int i = 0; i < this.eyes.Length; i++)
        {
            EnemyBehaviour eye = Instantiate(this.eyePrefab, this.entityRoot).GetComponent<EnemyBehaviour>();
            eye.gameObject.SetActive(false);
            this.eyes[i] = eye;
        }
    }

    private void SpawnEyes()
    {
        this.StartCoroutine(SpawnEyesCoroutine());
    }

    private int GetEyesToSpawnBasedOnHp(float remainingHealth)
    {
        // Ratio above 0.6 gives 2 eyes, 0.6 or less gives 4, and 0.3 or less gives 6; at 50%
        // health the result is 4.
        int eyesToSpawn = 2;  // 60% - 100%
        if (remainingHealth <= 0.6f)
        { // 30% - 60%
            eyesToSpawn += 2;
        }
        if (remainingHealth <= 0.3f)
        { // 0% - 30%
            eyesToSpawn += 2;
        }
        return eyesToSpawn;
    }

    private IEnumerator SpawnEyesCoroutine()
    {
        yield return new WaitForSeconds(1f);

        // Health is read after a one-second delay, so damage taken while open sets the size of the
        // next wave.
        this.enemiesKilledToShow = GetEyesToSpawnBasedOnHp(GetCurrentHealth() / GetMaxHealth());
        for (int i = 0; i < this.enemiesKilledToShow; i++)
        {
            // Each reused eye is placed, reinitialized and handed to the wave manager, which takes
            // over its life.
            this.eyes[i].transform.position = WorldManager.Instance.GetFloorPoint(this.transform.position, RadiusToSpawn, false, true);
            this.eyes[i].Init();
            WorldManager.Instance.GetWaveManager().AddEnemy(this.eyes[i]);
        }
        // The kill count resets only after the new eyes are placed.
        this.enemiesKilled = 0;
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // Ignores deaths after the boss has died and any enemy whose type is not CrystalEye.
        if (basicStats.currentHealth <= 0f || eventData.Enemy.GetEnemyType() != EnemyType.CrystalEye)
        {
            return;
        }
        this.enemiesKilled++;
        // Every eye kill flips deflectability, even the kill that opens the boss.
        CheckBulletDeflectable();
        if (this.enemiesKilled < this.enemiesKilledToShow)
        {
            return;
        }

        // The action stops current attacks first, then starts the absorb routine and adds it to
        // the tracked list so death can still cancel it.
        ChangeState(State.Exposed, () =>
        {
            StopAllAttacks();
            this.attackCoroutines.Add(this.StartCoroutine(AbsorbBulletsCoroutine()));
        });
    }
}
