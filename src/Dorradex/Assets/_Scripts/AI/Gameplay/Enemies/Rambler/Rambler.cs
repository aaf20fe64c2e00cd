/*
 * Slow wandering enemy with a blocking front: player damage sources that hit it from within 90
 * degrees of where it faces are stopped, while hits from behind go to the base handler. Its attack
 * scatters a configured number of large pooled spikes in random directions. When one of those
 * spikes is destroyed, it splits into an evenly spaced ring of smaller projectiles. A coroutine
 * started in Init keeps spawning spider minions while health stays positive, and the large-spike
 * pool lives from Start until RemoveAnyActiveRef.
 */
using System.Collections;
using Dorradex.Managers;
using UnityEngine;

public class Rambler : EnemyBehaviour
{
    #region STATS
    // -----------------------
    // VARIABLES
    // -----------------------

    // DATA
    private int numSpikes;
    private int spikeDivideBullets;
    private float spikeLifeTime;
    private float timeBtwSpiders;
    private int spikeBigId;

    // RUNTIME

    // -----------------------
    // CONFIG
    // -----------------------
    [Header("RAMBLER")]
    [SerializeField] private GameObject spikeBigDS;
    [SerializeField] private GameObject rablerJrPrefab;
    [SerializeField] private ParticleSystem blockPS;
    #endregion

    #region UNITY_EVENTS
    // -----------------------
    // UNITY EVENTS
    // -----------------------

    protected override void Awake()
    {
        base.Awake();
        // Subscribed in Awake and released in OnDestroy, so split handling is active for the
        // component's whole lifetime.
        eventBus.Subscribe<OnProjectileDestroy>(OnProjectileDestroy);
    }

    #endregion

    #region ENEMY_BEHAVIOUR
    // -----------------------
    // ENEMY BEHAVIOUR
    // -----------------------

    protected override void GetStatsData()
    {
        base.GetStatsData();

        numSpikes = (int)enemyData.variables[0];
        spikeLifeTime = enemyData.variables[1];
        spikeDivideBullets = (int)enemyData.variables[2];
        timeBtwSpiders = enemyData.variables[3];
    }

    protected override void Start()
    {
        base.Start();

        DamageSource spikeBig = Instantiate(spikeBigDS, entityRoot).GetComponent<DamageSource>();
        // The returned id is what ShootSpike draws from and what OnProjectileDestroy compares
        // against to recognise a large spike.
        spikeBigId = poolManager.AddDamageSource(spikeBig.gameObject, 2, true);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        poolManager.RemoveDamageSource(spikeBigId);
    }

    public override void Init()
    {
        base.Init();
        // Started on each Init; Unity stops the coroutine when this object is disabled or
        // destroyed.
        StartCoroutine(SpawnSpiders());
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventBus.Unsubscribe<OnProjectileDestroy>(OnProjectileDestroy);
    }

    protected override void Move()
    {
        if (basicStats.canMove)
        {
            // Wanders only: a new path is picked each time the idle timer runs out, then the timer
            // is rerolled between the idle bounds.
            if ((idleTimer -= Time.deltaTime) <= 0)
            {
                UpdatePath(false, true);
                idleTimer = Random.Range(MinIdleTime, MaxIdleTime);
            }
        }
    }

    protected override void Rotate()
    {
        if (basicStats.canRotate)
        {
            Vector3 directionToLook = destination - transform.position;
            directionToLook.y = 0;

            // rotationSpeed is in degrees per second and RotateTowards takes radians; at 90 and a
            // 0.02 s frame the turn is about 1.8 degrees.
            float singleStep = rotationSpeed * Mathf.Deg2Rad * Time.deltaTime;
            directionToLook = Vector3.RotateTowards(rotationRoot.forward, directionToLook, singleStep, 0.0f);
            rotationRoot.localRotation = Quaternion.LookRotation(directionToLook);
        }
    }

    public override void Shoot()
    {
        base.Shoot();

        for(int i = 0; i < numSpikes; i++)
        {
            ShootSpike();
        }
        EndAttack();
    }

    private void ShootSpike()
    {
        DamageSource ds = RunManager.Instance.GetPoolManager().GetDamageSource(spikeBigId);
        ds.gameObject.SetActive(true);
        ds.SetActiveTime(spikeLifeTime);
        // Active time and lifetime both match spikeLifeTime, and the extra movement set below
        // lasts just as long.
        ds.SetLifeTime(spikeLifeTime);

        ProjectileBehaviour p = (ProjectileBehaviour)ds;

        // Random direction around the rambler
        Vector3 shootDirection = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up) * rotationRoot.forward;
     
        // Spawns on a circle around the rambler whose radius is its distance to the fire point,
        // e.g. 1.5 units out along the chosen direction, at fire-point height.
        Vector3 spawnPos = transform.position + shootDirection * (firePoint.position - transform.position).magnitude;
        spawnPos.y = firePoint.position.y;

        p.Shoot(spawnPos, shootDirection, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);

        // Add offset movement
        PlayerBehaviour pb = RunManager.Instance.GetActivePlayer();
        p.Follow(pb, pb.transform, false);
        p.SetAdditionalMovementDuration(spikeLifeTime);
    }

    private void OnProjectileDestroy(OnProjectileDestroy eventData)
    {
        // Only large spikes split, and only while the wave still has active enemies.
        if (eventData.Projectile.GetId() == spikeBigId && WorldManager.Instance.GetWaveManager().GetActiveEnemies().Count > 0)
        {
            // Spacing for the ring: with 4 pieces the angle is 90, giving 0, 90, 180 and 270
            // degrees from the rambler-to-target direction.
            float dividedAngle = 360f / spikeDivideBullets;
            for (int i = 0; i < spikeDivideBullets; i++)
            {
                DamageSource ds = poolManager.GetDamageSource(damageSourceId);
                ds.gameObject.SetActive(true);
                ds.SetActiveTime(spikeLifeTime);
                ds.SetLifeTime(spikeLifeTime);

                ProjectileBehaviour p = (ProjectileBehaviour)ds;

                // Chase the player playing
                Vector3 shootDirection = Quaternion.AngleAxis(dividedAngle * i, Vector3.up) * (target - transform.position).normalized;

                p.Shoot(eventData.Projectile.GetPosition(), shootDirection, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);

                // Add offset movement
                PlayerBehaviour pb = RunManager.Instance.GetActivePlayer();
                p.Follow(pb, pb.transform, false);
                p.SetAdditionalMovementDuration(spikeLifeTime);
            }
        }
    }

    private IEnumerator SpawnSpiders()
    {
        while (basicStats.currentHealth > 0)
        {
            // Waits before each spawn, so the first minion appears one full interval after Init.
            yield return new WaitForSeconds(timeBtwSpiders);
            GameObject g = Instantiate(rablerJrPrefab, entityRoot);
            EnemyBehaviour nE = g.GetComponent<EnemyBehaviour>();
            g.SetActive(false);
            nE.transform.position = transform.position;
            nE.Init();
            nE.SetMinion();
            WorldManager.Instance.GetWaveManager().AddEnemy(nE);
        }
    }

    protected override void OnDamageSourceEnemyCollide(OnDamageSourceEnemyCollide eventData)
    {
        if (eventData.EnemyHitbox == hitBox && eventData.DamageSource.GetSource() == Source.Player) {
            Vector3 to = eventData.DamageSource.GetPosition() - transform.position;
            float angleDifference = Vector3.Angle(rotationRoot.forward, to);

            // Vector3.Angle returns 0 to 180, so this accepts hits in the front half; a source
            // straight behind measures 180 and is passed to the base handler.
            if (angleDifference <= 90 && angleDifference >= -90)
            {
                audioEntity.Play("block");
                blockPS.Play();
                return;
            }

            base.OnDamageSourceEnemyCollide(eventData);
        }
    }
    #endregion
}
