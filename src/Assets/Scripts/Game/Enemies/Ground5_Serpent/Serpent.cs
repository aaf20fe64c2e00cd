/*
 * A boss that teleports around an arena and runs one of three patterns per attack. The patterns
 * are circle volleys, closing rings and an island strike, each a coroutine chosen in AttackTrigger
 * from availableAttacks[currAttack]. Each coroutine moves the boss, plays an animation and
 * finishes with EndAttack. Rings fires from inside its coroutine, while the circle and strike
 * volleys fire when animation events call ShootCircles and ShootStrike. Positions are offsets from
 * the arena radius: radius + 5 for circles, radius - 4 for rings and radius for the strike.
 * isCharging links StrikeIsland to UpdateBehaviour, so the boss turns only while a strike charges.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class Serpent : Boss
{
    #region CONSTANTS
    /// <summary>
    /// TimeCharging is both how long the boss turns during a strike and the part subtracted from
    /// strikeTimeIdle.
    /// </summary>
    private const float TimeCharging = 1.8f;
    private const float StrikeDistance = 40f;
    #endregion

    [Header("SERPENT")]
    [SerializeField] private float radius;
    [SerializeField] private ParticleSystem splashPS;
    [SerializeField] private ParticleSystem strikePS;
    [SerializeField] private SpriteRenderer strikeTelegraph;

    private float prevAngle;
    private bool isCharging;

    #region VARIABLES
    private int ringNumBullets;
    private int ringNumDoor;
    private int numRings;
    private float timeBtwRings;

    private float strikeTimeIdle;
    private int strikeNumBullets;
    private float strikeSpeedOffset;

    private int numCircles;
    private int timeBtwCircles;
    private int circleNumBullets;
    private float circleSpeedMin;
    private float circleSpeedMax;
    private float circleExpandSpeed;
    private int numCirclesPerAttack;
    private float circlesAngleMin;
    private float circlesAngleMax;
    private int circleNumDoor;
    #endregion

    protected override void GetStatsData()
    {
        base.GetStatsData();

        // Slots 0–3 configure rings, 4–6 the strike and 7–16 the circles. The int casts truncate
        // fractions.
        ringNumBullets = (int)enemyData.variables[0];
        ringNumDoor = (int)enemyData.variables[1];
        numRings = (int)enemyData.variables[2];
        timeBtwRings = enemyData.variables[3];

        strikeTimeIdle = enemyData.variables[4];
        strikeNumBullets = (int)enemyData.variables[5];
        strikeSpeedOffset = enemyData.variables[6];

        numCircles = (int)enemyData.variables[7];
        // This is cast to whole seconds before it is used as the wait between circle volleys. For
        // example, 1.5 becomes 1.
        timeBtwCircles = (int)enemyData.variables[8];
        circleNumBullets = (int)enemyData.variables[9];
        circleSpeedMin = enemyData.variables[10];
        circleSpeedMax = enemyData.variables[11];
        circleExpandSpeed = enemyData.variables[12];
        numCirclesPerAttack = (int)enemyData.variables[13];
        circlesAngleMin = enemyData.variables[14];
        circlesAngleMax = enemyData.variables[15];
        circleNumDoor = (int)enemyData.variables[16];
    }

    public override void Init()
    {
        base.Init();
        LookAtPosition(target);
        // The boss never walks. It only changes place by direct position writes in the attack
        // coroutines.
        basicStats.canMove = false;
    }

    protected override void UpdateBehaviour()
    {
        if (!isAttacking)
        {
            // The second-phase check runs before the attack timer. The frame that starts the
            // second phase does not count the timer down.
            float percentage = basicStats.health * (secondPhasePercentage / 100);
            if (!secondPhase && basicStats.currentHealth <= percentage)
            {
                StartSecondPhase();
            }
            else if ((attackTimer -= Time.deltaTime) <= 0)
            {
                AttackTrigger();
            }
        }

        // Rotate runs only during the strike's charge window. At other times the facing comes from
        // LookAtPosition.
        if (isCharging)
            Rotate();
    }

    protected override void AttackTrigger()
    {
        base.AttackTrigger();

        // With no attacks configured, the trigger does nothing.
        if (availableAttacks.Count <= 0)
            return;

        switch (availableAttacks[currAttack])
        {
            case BossAttacks.m2GrowCircles:
                StartCoroutine(Circles());
                break;

            case BossAttacks.m2Rings:
                StartCoroutine(Rings());
                break;

            case BossAttacks.m2IslandStrike:
                StartCoroutine(StrikeIsland());
                break;
        }
    }

    public override void KillEnemy(DamageSource ds)
    {
        base.KillEnemy(ds);

        // A boss killed while the current attack is Rings restarts the "Leave Island" animation
        // from frame 0.
        if (availableAttacks[currAttack] == Boss.BossAttacks.m2Rings)
            anim.Play("Leave Island", -1, 0);
    }

    public void PlaySplash()
    {
        splashPS.Play();
    }

    private void SetRandomPosition()
    {
        // The new angle lands roughly opposite the previous one. Integer Random.Range gives
        // -50..49, so a prevAngle of 30 yields 160–259.
        float angle = prevAngle + 180 + Random.Range(-50, 50);
        // The offset rotates the boss's current forward vector, so the result also depends on
        // which way it faces.
        transform.localPosition = Quaternion.AngleAxis(angle, Vector3.up) * transform.forward * (radius + 5);
        prevAngle = angle;
    }

    private IEnumerator Circles()
    {
        // The camera offset is raised by 6 here and lowered by the same 6 at the end, so the two
        // calls must stay paired.
        RunManager.Instance.GetLevelCamera().IncreaseFollowOffset(new Vector3(0, 6, 0));
        yield return new WaitForSeconds(0.5f);

        for (int i = 0; i < numCircles; i++)
        {
            SetRandomPosition();
            LookAtPosition(target);
            // The bullets themselves come from ShootCircles when SerpentAnimationEvents relays
            // ShootCirclesEvent.
            anim.Play("Shoot", -1, 0);
            audioEntity.Play("appear");
            yield return new WaitForSeconds(timeBtwCircles);
        }
        
        RunManager.Instance.GetLevelCamera().IncreaseFollowOffset(new Vector3(0, -6, 0));
        EndAttack();
    }

    public void ShootCircles() 
    {
        for (int j = 0; j < numCirclesPerAttack; j++)
        {
            // The index j decides where this circle sits in the fan of movement directions.
            StartCoroutine(Circle(j));
        }
    }

    private IEnumerator Circle(int i)
    {
        // Bullets are parented to this empty object, so moving it carries the whole ring.
        GameObject center = new GameObject("ErantCircle");
        center.transform.SetParent(entityRoot);
        center.transform.position = firePoint.position;

        List<ProjectileBehaviour> circleBullets = new List<ProjectileBehaviour>();

        // The bullets are spaced evenly around 360°. For example, with 24 bullets and 3 door
        // bullets, the spacing is 15°, half is 12, randomUp falls in 0–8 and randomDown in 12–20.
        float angle = 360f / circleNumBullets;
        int half = (int)(circleNumBullets * 0.5f);
        int randomUp = Random.Range(0, half - circleNumDoor);
        int randomDown = Random.Range(half, circleNumBullets - circleNumDoor);

        for (int l = 0; l < circleNumBullets; l++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            if (ds != null)
            {
                ds.gameObject.SetActive(true);
                ds.SetLifeTime(0);
                ds.SetActiveTime(0);
                ds.transform.SetParent(center.transform);

                Vector3 direction = Quaternion.AngleAxis(angle * l, Vector3.up) * firePoint.forward;

                // Each bullet starts 1 unit from the center at height 1, with zero speed and
                // pointing inward.
                Vector3 position = center.transform.position + direction * 1;
                position.y = 1;

                ProjectileBehaviour proj = (ProjectileBehaviour)ds;
                proj.ChangeObstacleCollision(false);
                proj.Shoot(position, -direction, 0, GetCurrentDamage(), MutationFamily.None);
                // Two runs of circleNumDoor bullets are deflectable, one per half: indices
                // randomUp+1..randomUp+door and randomDown+1..randomDown+door. For example, door 3
                // and randomUp 4 makes 5, 6 and 7 deflectable.
                proj.ChangeDeflectable((l > randomUp && l <= randomUp + circleNumDoor) || (l > randomDown && !(l > randomDown + circleNumDoor)));

                circleBullets.Add(proj);
            }
        }

        foreach (ProjectileBehaviour bullet in circleBullets)
        {
            // Bullets that left the center or no longer count as enemy bullets are skipped. The
            // rest are reversed to move outward at circleExpandSpeed.
            if (bullet.transform.parent == center.transform && bullet.GetSource() == Source.Enemy)
            {
                bullet.Shoot(bullet.GetPosition(), bullet.GetDirection() * -1, circleExpandSpeed, GetCurrentDamage(), MutationFamily.None);
            }
        }

        float timer = 0;
        float randomAngle = Random.Range(circlesAngleMin, circlesAngleMax);
        float currSpeed = Random.Range(circleSpeedMin, circleSpeedMax);
        // The fan is centered on firePoint.forward. For example, 3 circles at 20° sit at -20°, 0°
        // and 20°. Each circle draws its own randomAngle and speed, so the fan is only even when
        // the min and max are equal.
        float initAngle = randomAngle * (numCirclesPerAttack - 1) * -0.5f;

        Vector3 movement = Quaternion.AngleAxis(initAngle + (randomAngle * i), Vector3.up) * firePoint.forward;

        // The circle drifts for 5 seconds and is then torn down.
        while ((timer += Time.deltaTime) < 5)
        {
            center.transform.position += currSpeed * Time.deltaTime * movement.normalized;
            yield return null;
        }

        DestroyCircle(center, circleBullets);
    }

    private void DestroyCircle(GameObject center, List<ProjectileBehaviour> circleBullets)
    {
        foreach (ProjectileBehaviour bullet in circleBullets)
        {
            // Bullets still attached are moved to entityRoot and disabled first. Destroying center
            // would otherwise also destroy these child pool objects.
            if (bullet.transform.parent == center.transform)
            {
                bullet.transform.SetParent(entityRoot);
                bullet.Disable();
            }
        }
        Destroy(center);
    }

    private IEnumerator Rings()
    {
        float angle = 360f / ringNumBullets;
        // The boss is placed at a random angle, radius - 4 from the arena origin.
        Vector3 newPos = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up) * Vector3.forward * (radius - 4.0f);
        SetPosition(newPos);

        // Crossing the position with up gives a tangent, so the boss faces along the arena's edge.
        Vector3 crossProduct = Vector3.Cross(transform.position, Vector3.up);
        LookAtPosition(newPos + crossProduct * 5);

        anim.Play("Enter Island");
        audioEntity.Play("appear");

        for (int j = 0; j < numRings; j++)
        {
            yield return new WaitForSeconds(0.5f);

            int half = (int)(ringNumBullets * 0.5f);
            int randomUp = Random.Range(0, half - ringNumDoor);
            int randomDown = Random.Range(half, ringNumBullets - ringNumDoor);

            List<ProjectileBehaviour> projectiles = new List<ProjectileBehaviour>();
            for (int i = 0; i < ringNumBullets; i++)
            {
                DamageSource ds = poolManager.GetDamageSource(damageSourceId);
                if (ds != null)
                {
                    ds.gameObject.SetActive(true);
                    // Ring bullets sit on the full radius around the origin and aim at it, so each
                    // ring closes inward. They are first shot with zero speed and zero damage as a
                    // telegraph.
                    Vector3 pos = Quaternion.AngleAxis(angle * i, Vector3.up) * transform.forward * radius;
                    pos.y = firePoint.position.y;

                    Vector3 dir = Vector3.zero - pos;
                    dir.y = 0;

                    ProjectileBehaviour proj = (ProjectileBehaviour)ds;
                    proj.Shoot(pos, dir, 0, 0, MutationFamily.None, false);
                    proj.ChangeDeflectable((i > randomUp && i <= randomUp + ringNumDoor) || (i > randomDown && !(i > randomDown + ringNumDoor)));

                    projectiles.Add(proj);
                }
                
            }

            // After a half-second telegraph, every bullet is relaunched along its stored direction
            // with the real speed and damage.
            yield return new WaitForSeconds(0.5f);

            foreach (ProjectileBehaviour projectile in projectiles)
            {
                projectile.Shoot(projectile.GetPosition(), projectile.GetDirection(), GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None);
            }

            yield return new WaitForSeconds(timeBtwRings);

        }

        anim.Play("Leave Island");
        audioEntity.Play("hide");

        EndAttack();
    }

    private IEnumerator StrikeIsland()
    {
        isCharging = true;
        strikeTelegraph.enabled = true;
        // The boss is placed at the arena radius along its forward.
        transform.localPosition = transform.forward * radius;
        LookAtPosition(target);

        anim.Play("Strike");
        audioEntity.Play("appear");
        RunManager.Instance.GetLevelCamera().IncreaseFollowOffset(new Vector3(0, 6, 0));

        yield return new WaitForSeconds(TimeCharging);
        isCharging = false;

        // The whole strike lasts strikeTimeIdle. For example, 4 gives 1.8 s of turning plus 2.2 s
        // standing still.
        yield return new WaitForSeconds(strikeTimeIdle - TimeCharging);

        RunManager.Instance.GetLevelCamera().IncreaseFollowOffset(new Vector3(0, -6, 0));
        anim.Play("Strike Hide");
        audioEntity.Play("hide");

        EndAttack();
    }

    public void ShootStrike()
    {
        // direction flips each iteration, so the strike bullets alternate right and left.
        float direction = 1;
        strikePS.Play();
        audioEntity.Play("strike");
        strikeTelegraph.enabled = false;
        RunManager.Instance.GetEffectManager().ShakeCamera(0.4f, 3f, StrikeDistance);

        for (int i = 0; i < strikeNumBullets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            if (ds != null)
            {
                ds.gameObject.SetActive(true);
                // Each bullet spawns at a random point along the boss's facing, up to
                // StrikeDistance away.
                Vector3 pos = GetPosition() + rotationRoot.transform.forward * Random.Range(0, StrikeDistance);
                pos.y = firePoint.position.y;

                Vector3 dir = transform.right * direction;

                ProjectileBehaviour proj = (ProjectileBehaviour)ds;
                float currBulletSpeed = GetCurrentBulletSpeed() + Random.Range(-strikeSpeedOffset, strikeSpeedOffset);

                proj.Shoot(pos, dir, currBulletSpeed, GetCurrentDamage(), MutationFamily.None);
            }

            direction *= -1;
        }
    }
}
