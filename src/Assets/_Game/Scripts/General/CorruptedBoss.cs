/*
 * A boss enemy that alternates between a dash phase and one attack picked by the base Boss.
 * UpdateBehaviour moves the boss and counts down attackTimer until AttackTrigger starts an attack
 * coroutine; Dashes, Rain and Circles finish by calling EndAttack. GetStatsData overwrites the
 * tuning defaults from enemyData.variables by index. Bullets, the ground wave and crystals are
 * taken from poolManager by ids registered in Start. A single CorruptedEye instance is shared by
 * the strike, crystal and thrown-eye routines; each one moves it and later calls ComeBack on it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class CorruptedBoss : Boss
{
    /// <summary>
    /// Set only for the length of Dash; it stops UpdateBehaviour from calling Rotate so the facing
    /// chosen in Dash holds during the move.
    /// </summary>
    bool isDashing;
    CorruptedEye eye;
    int waveId;
    int crystalId;
    /// <summary>
    /// Toggles between attack triggers: false means the next trigger runs the dash phase, and true
    /// means it runs an attack from the base list.
    /// </summary>
    bool dashAttackPerformed;

    [Header("CORRUPTED")]
    [SerializeField] GameObject corruptedCrystal;
    [SerializeField] GameObject corruptedEye;
    [SerializeField] GameObject waveDS;
    [SerializeField] ParticleSystem circleTelegraphEffect;
    [SerializeField] ParticleSystem dashEffect;
    [SerializeField] SpriteRenderer[] lineTelegraphs;
    [SerializeField] List<GameObject> tentacleMeshes;
    [SerializeField] GameObject shield;
    
    /// <summary>
    /// Defaults used until GetStatsData runs. timeBtwTrail, eyeNumBullets, throwEyeSpeed and
    /// bulletActiveTime are not read from the data, so they keep these values.
    /// </summary>
    float dashSpeedMult = 8f;
    int numDashes = 5;
    float timeBtwDashes = 2f;
    float dashRadius = 14;
    int numStrikes = 3;
    float timeBtwStrikes = 0.1f;
    float strikeDelay = 0.6f;
    float strikeEyeSpeed = 8f;
    int strikeNumBullets = 20;
    float chargeSize = 10f;
    float chargeDelay = 0.8f;
    float chargedStrikeDamage = 10f;
    int numCrystals = 3;
    float crystalDistance = 40f;
    float crystalSpeed = 50f;
    float crystalsDelay = 0.3f;
    float timesBtwCrystals = 0.3f;
    float crystalDashRadius = 16f;
    float rainRate = 0.3f;
    int rainNumLines = 3;
    float rainAngle = 45f;
    float rainDuration = 4f;
    float rainSpeed = 10f;
    int numRains = 6;
    float timeBtwRains = 2f;
    float rainTimeBtwStrike = 1f;
    float timeBetweenCircles = 1.2f;
    int numCircles = 5;
    int wavesPerCircle = 3;
    float timeBtwTrail = 0.05f;
    int eyeNumBullets = 20;
    float throwEyeSpeed = 5f;
    float bulletActiveTime = 10f;

    protected override void GetStatsData()
    {
        base.GetStatsData();

        // The index order must match the enemy data asset. Values read into int fields are
        // truncated by the cast, so 4.9 becomes 4.
        dashSpeedMult = enemyData.variables[0];
        numDashes = (int)enemyData.variables[1];
        timeBtwDashes = enemyData.variables[2];
        dashRadius = enemyData.variables[3];
        numStrikes = (int)enemyData.variables[4];
        timeBtwStrikes = enemyData.variables[5];
        strikeDelay = enemyData.variables[6];
        strikeEyeSpeed = enemyData.variables[7];
        strikeNumBullets = (int)enemyData.variables[8];
        chargeSize = enemyData.variables[9];
        chargeDelay = enemyData.variables[10];
        chargedStrikeDamage = enemyData.variables[11];
        numCrystals = (int)enemyData.variables[12];
        crystalDistance = enemyData.variables[13];
        crystalSpeed = enemyData.variables[14];
        crystalsDelay = enemyData.variables[15];
        timesBtwCrystals = enemyData.variables[16];
        crystalDashRadius = enemyData.variables[17];
        rainRate = enemyData.variables[18];
        rainNumLines = (int)enemyData.variables[19];
        rainAngle = enemyData.variables[20];
        rainDuration = enemyData.variables[21];
        rainSpeed = enemyData.variables[22];
        numRains = (int)enemyData.variables[23];
        timeBtwRains = enemyData.variables[24];
        rainTimeBtwStrike = enemyData.variables[25];
        timeBetweenCircles = enemyData.variables[26];
        numCircles = (int)enemyData.variables[27];
        wavesPerCircle = (int)enemyData.variables[28];
    }

    protected override void Start()
    {
        base.Start();

        // The eye is created once, under entityRoot rather than the boss, and stays hidden until
        // an attack activates it.
        eye = Instantiate(corruptedEye, entityRoot).GetComponent<CorruptedEye>();
        eye.gameObject.SetActive(false);

        DamageSource ds = Instantiate(waveDS, entityRoot).GetComponent<DamageSource>();
        // Five wave damage sources are pooled. Their id comes from the instance itself, while the
        // crystal id below is the return value of AddDamageSource.
        poolManager.AddDamageSource(ds.gameObject, 5, true);
        waveId = ds.GetId();

        ds = Instantiate(corruptedCrystal, entityRoot).GetComponent<DamageSource>();
        ds.SetInitialSource(Source.Enemy);
        crystalId = poolManager.AddDamageSource(ds.gameObject, 2, true);

        // Parenting effects that should be world space and not attached to Boss
        circleTelegraphEffect.transform.parent = entityRoot;
        // The parent of each line telegraph is moved out of the boss hierarchy, so turning or
        // dashing does not drag the telegraphs along. Crystals later positions and rotates that
        // parent object.
        lineTelegraphs[0].transform.parent.parent = entityRoot;
        lineTelegraphs[1].transform.parent.parent = entityRoot;
    }

    public override void Spawn()
    {
        base.Spawn();

        // The tentacles are switched on 0.2 seconds after spawning.
        StartCoroutine(EnableTentacles());
    }

    IEnumerator EnableTentacles()
    {
        yield return new WaitForSeconds(0.2f);

        foreach (GameObject obj in tentacleMeshes)
        {
            obj.SetActive(true);
        }
    }

    protected override void UpdateBehaviour()
    {
        // Movement and the attack countdown run only between attacks. The countdown is decremented
        // inside the condition, so it is only reduced while isAttacking is false.
        SpotTarget();
        
        if (!isAttacking)
        {
            // A new path is requested only after the current one has completed.
            if (IsPathCompleted())
            {
                Move();
            }
            
            if ((attackTimer -= Time.deltaTime) <= 0.0f)
            {
                AttackTrigger();
            }
        }

        if (!isDashing && !isAttacking)
        {
            Rotate();
        }
    }

    protected override void Move()
    {
        if (!basicStats.canMove) return;

        if (targetSpotted || followingTarget)
        {
            UpdatePath(true, true);
        }
    }

    protected override void AttackTrigger()
    {
        // Triggers alternate. The first runs Dashes, the second runs Rain or Circles, and the
        // third runs Dashes again. Only the b6RainSpread and b6Circles entries start a coroutine
        // here.
        isAttacking = true;

        if (!dashAttackPerformed)
        {
            dashAttackPerformed = true;
            StartCoroutine(Dashes());
        }
        else
        {
            base.AttackTrigger();
            
            if (availableAttacks.Count <= 0) return;

            switch (availableAttacks[currAttack])
            {
                case BossAttacks.b6RainSpread:
                    StartCoroutine(Rain());
                    break;

                case BossAttacks.b6Circles:
                    StartCoroutine(Circles());
                    break;
            }

            // Cleared so that the next trigger goes back to the dash phase.
            dashAttackPerformed = false;
        }
    }

    /// <summary>
    /// There is one shared telegraph effect, so each call moves it and restarts it. Its height is
    /// fixed at 0.2, its scale follows size, and the particle lifetime equals duration so the ring
    /// lasts as long as the caller's wait. ChargedDash later reads its position to place the wave.
    /// </summary>
    void CreateCircleDamageSourceTelegraph(Vector3 pos, float size, float duration)
    {
        Vector3 circlePos = pos;
        circlePos.y = 0.2f;
        circleTelegraphEffect.transform.position = circlePos;
        circleTelegraphEffect.transform.localScale = Vector3.one * size;
        ParticleSystem.MainModule main = circleTelegraphEffect.main;
        main.startLifetime = new ParticleSystem.MinMaxCurve(duration);
        circleTelegraphEffect.Play();
    }

    public override void KillEnemy(DamageSource ds)
    {
        base.KillEnemy(ds);

        // The telegraphs are no longer children of the boss, so they are hidden here explicitly.
        // Otherwise they could stay visible if death happens during Crystals.
        lineTelegraphs[0].transform.parent.gameObject.SetActive(false);
        lineTelegraphs[1].transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// While the shield is shown, the boss cannot take damage.
    /// </summary>
    void SetShield(bool state)
    {
        shield.SetActive(state);
        canReceiveDamage = !state;
    }

    IEnumerator Dashes()
    {
        // Builds a bag by adding 0, 1 and 2 in rounds until it holds at least numDashes entries,
        // then draws from it without replacement. For example, with numDashes = 5 the bag is
        // 0,1,2,0,1,2, so each move runs at most twice and one entry is left over. With numDashes
        // = 0 the bag is empty and EndAttack is reached immediately.
        List<int> dashAttacks = new List<int>();
        while (dashAttacks.Count < numDashes)
        {
            for (int i = 0; i < 3; i++)
            {
                dashAttacks.Add(i);
            }
        }

        for (int i = 0;i < numDashes; i++)
        {
            int random = Random.Range(0, dashAttacks.Count);
            int attackId = dashAttacks[random];

            switch(attackId)
            {
                case 0:
                    yield return StartCoroutine(Crystals());
                    break;

                case 1:
                    yield return StartCoroutine(Strikes());
                    break;

                case 2:
                    yield return StartCoroutine(ChargedDash());
                    break;
            }
            
            // The drawn index is removed only after the chosen move has finished. The list does
            // not change in between, so the index is still valid.
            dashAttacks.RemoveAt(random);
            yield return new WaitForSeconds(timeBtwDashes);
        }

        EndAttack();
    }

    /// <summary>
    /// Switches from the navigation agent to rigidbody motion for the move. The landing point is
    /// center + direction × radius, with direction turned by a random angle within ±angleOffset/2
    /// degrees. The travel time is distance / speed. For example, a distance of 20 at a speed of 5
    /// × 8 = 40 takes 0.5 s. Afterwards the position is snapped to the landing point to remove any
    /// physics drift, and the agent is re-enabled.
    /// </summary>
    IEnumerator Dash(Vector3 center, Vector3 direction, float radius, float angleOffset)
    {
        ResetPath();
        isDashing = true;
        rb.isKinematic = false;
        agent.enabled = false;

        anim.SetBool("isDashing", true);
        audioEntity.Play("dash");
        dashEffect.Play();

        direction.y = 0f;
        // Height is zeroed first so the rotation about the up axis stays horizontal. With
        // angleOffset = 180, the landing point can be anywhere in the half circle around the given
        // direction.
        direction = Quaternion.AngleAxis(Random.Range(-angleOffset * 0.5f, angleOffset * 0.5f), Vector3.up) * direction;
        Vector3 newPos = center + direction.normalized * radius;

        float distance = (newPos - transform.position).magnitude;
        float speed = GetCurrentSpeed() * dashSpeedMult;
        float timer = distance / speed;

        // To avoid that the boss looks in another direction while dashing
        LookAtPosition(newPos);

        // Recomputed from the boss's actual position, because the earlier direction was measured
        // from center. When radius is 0 the landing point is center itself.
        direction = newPos - transform.position;
        direction.y = 0f;

        rb.velocity = speed * direction.normalized;

        yield return new WaitForSeconds(timer);

        transform.position = newPos;
        LookAtPosition(target);
        agent.enabled = true;
        isDashing = false;

        anim.SetBool("isDashing", false);
        dashEffect.Stop();
        ResetPath();
    }

    IEnumerator BulletEye()
    {
        // Zero minus the target points away from the target, so the boss lands dashRadius from the
        // origin, roughly on the far side of the arena. The routine then throws the eye and waits
        // until the eye deactivates itself.
        yield return StartCoroutine(Dash(Vector3.zero, Vector3.zero - target, dashRadius, 180));

        yield return new WaitForSeconds(1f);

        ThrowEye();

        while (eye.gameObject.activeSelf)
        {
            yield return null;
        }
    }

    void ThrowEye()
    {
        eye.gameObject.SetActive(true);
        eye.transform.position = firePoint.position;

        // The eye flies to where a 50-unit ray along the aim hits the "Invisible Obstacles" layer,
        // at floor height. If the ray hits nothing, the eye is active but gets no destination and
        // no trail is started.
        Vector3 direction = target - base.transform.position;
        direction.y = 0f;

        RaycastHit hit;
        if (Physics.Raycast(eye.transform.position, direction, out hit, 50f, 1 << LayerMask.NameToLayer("Invisible Obstacles")))
        {
            Vector3 newPos = hit.point;
            newPos.y = 0f;
            eye.SetNewDestination(newPos, false, throwEyeSpeed);

            StartCoroutine(EyeBulletTrail());
        }
    }

    IEnumerator EyeBulletTrail()
    {
        // While the eye is more than 1 unit from its destination, a stationary bullet is dropped
        // at its position every timeBtwTrail seconds, and each lives bulletActiveTime. On arrival
        // the eye fires a 180° burst toward the origin, stops, and is recalled 0.5 s later through
        // Invoke by method name.
        while ((eye.transform.position - eye.GetDestination()).magnitude > 1f)
        {
            yield return new WaitForSeconds(timeBtwTrail);

            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            ds.gameObject.SetActive(true);
            ds.SetPosition(eye.transform.position);
            ds.SetDamage(GetCurrentDamage());
            ds.SetActiveTime(bulletActiveTime);
            ds.SetLifeTime(bulletActiveTime);
        }

        // The direction is normalized before height is zeroed, so it may be slightly shorter than
        // unit length. The burst starts 1 unit above the eye.
        Vector3 direction = (Vector3.zero - eye.transform.position).normalized;
        direction.y = 0f;
        Explode(eyeNumBullets, eye.transform.position + Vector3.up, direction, 180f, false);

        eye.Stop();
        Invoke("EyeComeback", 0.5f);
    }

    void EyeComeback()
    {
        eye.ComeBack(transform);
    }

    IEnumerator Strikes()
    {
        // After dashing away, the boss runs numStrikes strikes in sequence. Each targets a floor
        // point that WorldManager derives from the target's position, raised to firePoint height.
        // Each strike finishes before the next begins. The coroutine ends only once the recalled
        // eye has deactivated.
        yield return StartCoroutine(Dash(Vector3.zero, Vector3.zero - target, dashRadius, 180));

        for (int i = 0; i < numStrikes; i++)
        {
            Vector3 tempPos = WorldManager.Instance.GetFloorPoint(target, 5f);
            tempPos.y = firePoint.position.y;

            yield return StartCoroutine(EyeStrike(tempPos, false));

            yield return new WaitForSeconds(timeBtwStrikes);
        }

        eye.ComeBack(transform);

        while (eye.gameObject.activeSelf)
        {
            yield return null;
        }
    }

    IEnumerator EyeStrike(Vector3 position, bool deflectable)
    {
        // The eye starts from firePoint only if it is not already out, so consecutive strikes
        // launch from wherever the previous one ended.
        if (!eye.gameObject.activeSelf)
        {
            eye.gameObject.SetActive(true);
            eye.transform.position = firePoint.position;
        }

        anim.Play("Throw", -1, 0f);
        eye.SetNewDestination(position, true, strikeEyeSpeed);

        // Waits for the eye to land. The ring telegraph is then shown for exactly strikeDelay
        // before the burst.
        while (eye.IsMoving())
        {
            yield return null;
        }

        eye.PlayStrikeAnim();
        CreateCircleDamageSourceTelegraph(position, 3f, strikeDelay);

        yield return new WaitForSeconds(strikeDelay);

        Explode(strikeNumBullets, eye.transform.position, eye.transform.forward, 360f, deflectable);
        RunManager.Instance.GetEffectManager().ShakeCamera(0.1f, 0.2f, 40f);
    }

    void Explode(int numBullets, Vector3 position, Vector3 direction, float angle, bool deflectable)
    {
        // Bullet i is fired at initAngle + i × angle / numBullets. With 20 bullets over 360°, the
        // step is 18° and the angles run from −180° to +162°, which makes a full ring without a
        // duplicate at ±180°. With 20 bullets over 180°, the angles run from −90° to +81°.
        float increase = angle / numBullets;
        float initAngle = angle * -0.5f;
        audioEntity.Play("eyeStrike", position);

        for (int i = 0; i < numBullets; i++)
        {
            GameObject bullet = poolManager.GetDamageSource(damageSourceId).gameObject;
            bullet.SetActive(true);

            Vector3 dir = Quaternion.AngleAxis(initAngle + increase * i, Vector3.up) * direction;

            ProjectileBehaviour proj = bullet.GetComponent<ProjectileBehaviour>();
            proj.SetActiveTime(6f);
            proj.SetLifeTime(6f);
            proj.Shoot(position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);
            proj.ChangeDeflectable(deflectable);
        }
    }

    IEnumerator ChargedDash()
    {
        // Using center = target, the approach direction, radius 2 and no random offset lands the
        // boss 2 units past the target along its line of approach. For example, a boss at the
        // origin and a target at (10,0,0) give a landing point of (12,0,0).
        yield return StartCoroutine(Dash(target, target - transform.position, 2, 0));

        anim.Play("ChargedAttack", -1, 0f);
        // The ring ends 0.15 s before the wave appears. The wave is then placed at the ring's
        // centre and sized to match it.
        CreateCircleDamageSourceTelegraph(transform.position, chargeSize, chargeDelay - 0.15f);

        yield return new WaitForSeconds(chargeDelay);

        DamageSource wave = poolManager.GetDamageSource(waveId);
        wave.gameObject.SetActive(true);
        wave.SetDamage(chargedStrikeDamage);
        wave.SetPosition(circleTelegraphEffect.transform.position + Vector3.up * .2f);
        wave.SetSize(chargeSize);
        audioEntity.Play("strikeGround");

        // Two 12-bullet, 70° fans aimed at the target are fired 0.1 s apart. ShootCircle is called
        // without randomize here, so every bullet is deflectable.
        ShootCircle(12, transform.position + Vector3.up, (target - transform.position).normalized, 70f);
        yield return new WaitForSeconds(0.1f);
        ShootCircle(12, transform.position + Vector3.up, (target - transform.position).normalized, 70f);
        RunManager.Instance.GetEffectManager().ShakeCamera(0.2f, 0.5f, 60f);
    }

    IEnumerator Crystals()
    {
        for (int i = 0; i < numCrystals; i++)
        {
            if (!eye.gameObject.activeSelf)
            {
                eye.gameObject.SetActive(true);
                eye.transform.position = firePoint.position;
            }

            // A random heading sends the eye to crystalDashRadius from the origin along it. The
            // boss dashes to the opposite side within ±45°, so the two flank the arena before
            // firing.
            Vector3 dir = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up) * Vector3.forward;
            eye.SetNewDestination(dir.normalized * crystalDashRadius, true, 8f);

            yield return StartCoroutine(Dash(Vector3.zero, -dir, crystalDashRadius, 90));

            // Each line telegraph starts at its shooter and points at the target. After
            // crystalsDelay both are hidden and both shots fire.
            Vector3 direction = target - eye.transform.position;
            direction.y = 0f;

            lineTelegraphs[0].transform.parent.position = eye.transform.position + Vector3.up * .15f;
            lineTelegraphs[0].transform.parent.gameObject.SetActive(true);
            lineTelegraphs[0].transform.parent.rotation = Quaternion.LookRotation(direction, Vector3.up);
            lineTelegraphs[0].size = new Vector2(lineTelegraphs[0].size.x, 40);

            direction = target - firePoint.position;
            direction.y = 0f;

            lineTelegraphs[1].transform.parent.position = transform.position + Vector3.up * .15f;
            lineTelegraphs[1].transform.parent.gameObject.SetActive(true);
            lineTelegraphs[1].transform.parent.rotation = Quaternion.LookRotation(direction, Vector3.up);
            lineTelegraphs[1].size = new Vector2(lineTelegraphs[1].size.x, 40);
            
            yield return new WaitForSeconds(crystalsDelay);
            
            lineTelegraphs[0].transform.parent.gameObject.SetActive(false);
            lineTelegraphs[1].transform.parent.gameObject.SetActive(false);

            anim.Play("Attack", -1, 0f);

            DamageSource crystal = poolManager.GetDamageSource(crystalId);
            crystal.gameObject.SetActive(true);
            // The lifetime is distance / speed, so the crystal travels about crystalDistance. For
            // example, 40 / 50 gives 0.8 s.
            crystal.SetLifeTime(crystalDistance / crystalSpeed);
            crystal.GetComponent<ProjectileBehaviour>().Shoot(transform.position, direction.normalized, crystalSpeed, GetCurrentDamage());

            // Re-aimed from the eye, because the target may have moved during the telegraph delay.
            direction = target - eye.transform.position;
            direction.y = 0f;
            eye.ShootCrystal(direction, crystalDistance, crystalSpeed, GetCurrentDamage(), Source.Enemy);

            yield return new WaitForSeconds(timesBtwCrystals);
        }

        eye.ComeBack(transform);
    }

    IEnumerator Rain()
    {
        // A radius of 0 places the boss exactly at the origin. The shield makes it immune to
        // damage, and the +4 camera offset is undone by the matching −4 below, so both steps must
        // stay paired.
        yield return StartCoroutine(Dash(Vector3.zero, Vector3.zero - transform.position, 0, 0));

        // Big shield, camera zoom
        SetShield(true);
        RunManager.Instance.GetLevelCamera().IncreaseFollowOffset(new Vector3(0f, 4f, 0f));
        yield return new WaitForSeconds(.5f);

        // The eye strikes run in parallel with the spreads. The spreads start timeBtwRains apart
        // with no wait after the last one. The rainDuration wait then lets the last spread, which
        // itself runs rainDuration, finish before the shield drops.
        StartCoroutine(RainStrikes());
        for (int i = 0; i < numRains; i++)
        {
            StartCoroutine(Spread());

            if (i < numRains - 1)
                yield return new WaitForSeconds(timeBtwRains);
        }

        yield return new WaitForSeconds(rainDuration);

        SetShield(false);
        RunManager.Instance.GetLevelCamera().IncreaseFollowOffset(new Vector3(0f, -4f, 0f));
        EndAttack();
    }

    IEnumerator Spread()
    {
        // Fires rainNumLines bullets across a rainAngle fan from the arena origin, every rainRate
        // seconds. The fan turns rainSpeed degrees per volley in a randomly chosen direction. For
        // example, 45° with 3 lines gives a step of 15° and angles of −22.5°, −7.5° and 7.5°. A
        // rate of 0.3 s over 4 s gives about 14 volleys.
        float initAngle = rainAngle * -.5f;
        float angleInc = rainAngle / rainNumLines;
        float timer = 0;
        bool right = Random.value < 0.5f;

        Vector3 direction = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up) * Vector3.forward;

        while (timer < rainDuration)
        {
            for (int i = 0; i < rainNumLines; i++)
            {
                GameObject bullet = poolManager.GetDamageSource(damageSourceId).gameObject;
                bullet.SetActive(true);

                Vector3 dir = Quaternion.AngleAxis(initAngle + angleInc * i, Vector3.up) * direction;

                ProjectileBehaviour proj = bullet.GetComponent<ProjectileBehaviour>();
                proj.SetActiveTime(3f);
                proj.SetLifeTime(3f);
                proj.Shoot(new Vector3(0f, firePoint.position.y, 0f), dir, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);
                proj.ChangeDeflectable(false);
            }

            direction = Quaternion.AngleAxis(rainSpeed * (right ? 1 : -1), Vector3.up) * direction;
            timer += rainRate;
            yield return new WaitForSeconds(rainRate);
        }
    }

    IEnumerator RainStrikes()
    {
        // Keeps striking as long as isAttacking stays true. Nothing in this class sets it to
        // false, so the loop ends only when the base class does. These strikes are deflectable,
        // unlike the spread bullets.
        while (isAttacking)
        {
            Vector3 tempPos = WorldManager.Instance.GetFloorPoint(target, 6f);
            tempPos.y = firePoint.position.y;

            yield return StartCoroutine(EyeStrike(tempPos, true));

            yield return new WaitForSeconds(rainTimeBtwStrike);
        }

        eye.ComeBack(transform);
    }
    
    IEnumerator Circles()
    {
        // Uses the same centre dash and camera offset pairing as Rain. Each round fires
        // wavesPerCircle rings of 40 bullets, 0.15 s apart, on a shared random heading. For
        // example, 5 rounds × 3 rings gives 600 bullets.
        yield return StartCoroutine(Dash(Vector3.zero, Vector3.zero - transform.position, 0, 0));
        RunManager.Instance.GetLevelCamera().IncreaseFollowOffset(new Vector3(0f, 4f, 0f));
        yield return new WaitForSeconds(.5f);

        for (int i = 0; i < numCircles; i++)
        {
            anim.Play("Circle", -1, 0f);
            audioEntity.Play("circles");
            Vector3 newDirection = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up) * Vector3.forward;

            for (int j = 0; j < wavesPerCircle; j++)
            {
                ShootCircle(40, transform.position + Vector3.up, newDirection, 360f, true);

                yield return new WaitForSeconds(.15f);
            }

            yield return new WaitForSeconds(timeBetweenCircles);
        }

        yield return new WaitForSeconds(1f);
        RunManager.Instance.GetLevelCamera().IncreaseFollowOffset(new Vector3(0f, -4f, 0f));
        EndAttack();
    }

    void ShootCircle(int numBullets, Vector3 position, Vector3 direction, float angle, bool randomize=false)
    {
        float increase = angle / numBullets;
        float initAngle = angle * -0.5f;
        // The first bullet is always deflectable. With randomize set, each later bullet has a 35%
        // chance of being non-deflectable, because Range(0, 100) returns an integer from 0 to 99.
        bool deflectable = true;

        for (int i = 0; i < numBullets; i++)
        {
            GameObject bullet = poolManager.GetDamageSource(damageSourceId).gameObject;
            bullet.SetActive(true);

            Vector3 dir = Quaternion.AngleAxis(initAngle + increase * i, Vector3.up) * direction;

            ProjectileBehaviour proj = bullet.GetComponent<ProjectileBehaviour>();
            proj.SetActiveTime(2.5f);
            proj.SetLifeTime(2.5f);
            proj.Shoot(position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);
            proj.ChangeDeflectable(deflectable);

            if (randomize)
                deflectable = Random.Range(0, 100) < 35 ? false : true;
        }
    }
}
