/*
 * A boss that runs whichever attack the base class has selected at currAttack: a radial spike wave
 * whose big spikes burst into smaller ones, a jump that lands near the target and leaves cobwebs
 * at both ends, or a series of bullet lines that alternate in deflectability. Start instantiates
 * one prototype for each damage source and registers it with the pool, and it pre-creates
 * numMaxHives inactive hives. A coroutine started in Init reactivates them over time, while
 * enemy-death events keep the live count. Much of the firing happens in methods the animator calls
 * through a relay component, which is why SpikesWave only plays an animation.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class Spider : Boss
{
    /// <summary>
    /// Tuning values loaded by GetStatsData from enemyData.variables indices 0 to 11. Start reads
    /// numSpikes, numSpikesExplosion, cobwebRadius and numMaxHives to size pools and hives, so
    /// these must be loaded before Start runs.
    /// </summary>
    private int numMaxHives = 0;
    private float timeBtwHives = 0;
    private int numSpikes = 0;
    private int numSpikesExplosion = 0;
    private float timeJumping = 0;
    private float landRadius = 0;
    private float cobwebRadius = 0;
    private int numLines = 0;
    private float timeBtwLines = 0;
    private int lineNumBullets = 0;
    private float lineDispersion = 0;
    private float lineSpeedMult = 0;

    /// <summary>
    /// Pool ids taken from the prototypes registered in Start. They fetch pooled copies, and
    /// OnProjectileDestroy uses spikeBigId to recognise big spikes.
    /// </summary>
    private int spikeBigId = 0;
    private int spikeId = 0;
    private int cobwebId = 0;
    /// <summary>
    /// Number of hives counted as alive. SpawnHives raises it on each activation, and OnEnemyDeath
    /// lowers it for every Hive death.
    /// </summary>
    private int numHives = 0;

    /// <summary>
    /// Reusable hive instances. SpawnHives only picks one whose GameObject is inactive.
    /// </summary>
    private List<EnemyBehaviour> hives;


    [Header("SPIDER")]
    [SerializeField] private GameObject spikeBigDS = null;
    [SerializeField] private GameObject spikeDS = null;
    [SerializeField] private GameObject bigCobwebDS = null;
    [SerializeField] private GameObject hivePrefab = null;
    [SerializeField] private ParticleSystem jumpAlertPS = null;
    [SerializeField] private ParticleSystem landMarkerPS = null;
    [SerializeField] private ParticleSystem landPS = null;

    /// <summary>
    /// Lines flips this after each line, and ShootAllLine reads it per bullet, so lines alternate
    /// between non-deflectable and deflectable, starting with non-deflectable. Because each bullet
    /// reads it when fired, a line that lasts longer than timeBtwLines (lineNumBullets × 0.1 s)
    /// switches value partway through.
    /// </summary>
    private bool deflectableLine = false;

    protected override void Awake()
    {
        base.Awake();
        hives = new List<EnemyBehaviour>();
        // Both subscriptions are removed again in OnDestroy.
        eventBus.Subscribe<OnProjectileDestroy>(OnProjectileDestroy);
        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    protected override void Start()
    {
        base.Start();
        // Big spikes need numSpikes pooled copies per wave. Small spikes need numSpikes ×
        // numSpikesExplosion, because every big spike bursts into numSpikesExplosion of them; for
        // example, 8 and 6 give 48.
        DamageSource spike = Instantiate(spikeBigDS, entityRoot).GetComponent<DamageSource>();
        poolManager.AddDamageSource(spike.gameObject, numSpikes, true);
        spikeBigId = spike.GetId();

        spike = Instantiate(spikeDS, entityRoot).GetComponent<DamageSource>();
        poolManager.AddDamageSource(spike.gameObject, numSpikes * numSpikesExplosion, true);
        spikeId = spike.GetId();

        spike = Instantiate(bigCobwebDS, entityRoot).GetComponent<DamageSource>();
        // The size is set on the prototype before registration. Two copies cover the jump, which
        // drops one web at take-off and one at landing.
        spike.SetSize(cobwebRadius);
        poolManager.AddDamageSource(spike.gameObject, 2, false);
        cobwebId = spike.GetId();

        hives = new List<EnemyBehaviour>();
        // Hives start inactive, and SpawnHives places and initialises them later.
        for(int i = 0; i < numMaxHives; i++)
        {
            EnemyBehaviour hive = Instantiate(hivePrefab, entityRoot).GetComponent<EnemyBehaviour>();
            hive.gameObject.SetActive(false);
            hives.Add(hive);
        }
    }

    public override void Init()
    {
        base.Init();
        // The hive loop has no exit, so it runs until the object stops running coroutines.
        StartCoroutine(SpawnHives());
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventBus.Unsubscribe<OnProjectileDestroy>(OnProjectileDestroy);
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    protected override void GetStatsData()
    {
        base.GetStatsData();
        numMaxHives = (int)enemyData.variables[0];
        timeBtwHives = enemyData.variables[1];
        numSpikes = (int)enemyData.variables[2];
        numSpikesExplosion = (int)enemyData.variables[3];
        timeJumping = enemyData.variables[4];
        landRadius = enemyData.variables[5];
        cobwebRadius = enemyData.variables[6];
        numLines = (int)enemyData.variables[7];
        timeBtwLines = enemyData.variables[8];
        lineNumBullets = (int)enemyData.variables[9];
        lineDispersion = enemyData.variables[10];
        lineSpeedMult = enemyData.variables[11];
    }

    protected override void UpdateBehaviour()
    {
        // Movement and the attack countdown only run while no attack is in progress.
        if(!isAttacking) 
        {
            SpotTarget();
            if (IsPathCompleted()) Move();

            attackTimer -= Time.deltaTime;
            if (attackTimer <= 0) AttackTrigger();
        }
        // Rotation continues during the Lines attack, so later lines keep tracking the target.
        if (!isAttacking || availableAttacks[currAttack] == BossAttacks.m4Lines) Rotate();
    }

    protected override void Move()
    {
        if (!basicStats.canMove) return;

        // The spider only repaths while the target is spotted or being followed; otherwise it
        // keeps its current path.
        if (targetSpotted || followingTarget) UpdatePath(true, true);
    }

    protected override void AttackTrigger()
    {
        base.AttackTrigger();

        // Returning before ResetPath leaves the current path untouched when there is no attack to
        // run.
        if (availableAttacks.Count <= 0) return;
        ResetPath();
        // SpikesWave only starts the animation; the spikes are fired and EndAttack is called when
        // the animation event reaches ShootSpikes.
        switch (availableAttacks[currAttack]) 
        {
            case BossAttacks.m4Jump:
                StartCoroutine(StartJump());
                break;
            case BossAttacks.m4Lines:
                StartCoroutine(Lines());
                break;
            case BossAttacks.m4SpikesWave:
                SpikesWave();
                break;
            default:
                break;
        }
    }

    public override void KillAllMinions()
    {
        base.KillAllMinions();
        // Every active Hive or Larve in the wave manager is killed, whoever spawned it.
        foreach(EnemyBehaviour enemy in WorldManager.Instance.GetWaveManager().GetActiveEnemies())
        {
            if(enemy.GetEnemyType() == EnemyType.Hive || enemy.GetEnemyType() == EnemyType.Larve)
            {
                enemy.KillEnemy(RunManager.Instance.GetForcedDS(Source.None));
            }
        }
    }

    public void PlayLandPS()
    {
        // The effect is placed under the spider with y fixed at 0.2, just above the floor.
        landPS.transform.position = new Vector3(transform.position.x, 0.2f, transform.position.z);
        landPS.Play();
        audioEntity.Play("hitGround");
    }

    #region SPAWNHIVES
    IEnumerator SpawnHives()
    {
        // Each pass activates at most one inactive hive at a random floor point within 15 units of
        // the world origin, registers it with the wave manager, then waits timeBtwHives. If the
        // count is below the cap but no hive is inactive, nothing spawns that pass.
        while (true)
        {
            if(numHives < numMaxHives)
            {
                for (int i = 0; i < hives.Count; i++)
                {
                    if (!hives[i].gameObject.activeSelf)
                    {
                        hives[i].transform.position = WorldManager.Instance.GetFloorPoint(Vector3.zero, 15, false, true);
                        hives[i].Init();
                        WorldManager.Instance.GetWaveManager().AddEnemy(hives[i]);
                        numHives++;
                        break;
                    }
                }
            }
            yield return new WaitForSeconds(timeBtwHives);
        }
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // Any Hive death lowers the count, so another spawn becomes possible on the next pass.
        if (eventData.Enemy.GetEnemyType() == EnemyType.Hive)
            numHives--;
    }

    #endregion

    #region SPIKES

    private void SpikesWave()
    {
        anim.Play("Shoot Spikes");
    }

    public void ShootSpikes()
    {
        PlayLandPS();
        // The circle is split into numSpikes equal sectors, measured from the spider-to-target
        // direction, and each spike flies at a random angle inside its own sector. For example, 8
        // spikes give 45° sectors, and spike 2 goes between 90° and 135°. Spikes start at the
        // spider's position, raised to the fire point's height.
        float angle = 360f / numSpikes;
        audioEntity.Play("shoot");
        for (int i  =0; i < numSpikes; i++)
        {
            Component dmgSource = poolManager.GetDamageSource(spikeBigId);
            dmgSource.gameObject.SetActive(true);
            Vector3 pos = transform.position;
            pos.y = firePoint.position.y;
            Vector3 dir = Quaternion.AngleAxis(Random.Range(angle * i, angle * (i + 1)), Vector3.up) * (target - transform.position);
            ((ProjectileBehaviour)dmgSource).Shoot(pos, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);
        }
        // The attack ends as soon as the wave is fired, without waiting for the spikes.
        EndAttack();
    }

    private void OnProjectileDestroy(OnProjectileDestroy eventData)
    {
        // A destroyed big spike bursts into numSpikesExplosion small spikes at the point where it
        // was destroyed. They use the same sector scheme, but the angles are measured from the
        // spider-to-target direction, not the spike's heading. The small spikes cannot be
        // deflected.
        if (eventData.Projectile.GetId() == spikeBigId)
        {
            float angle = 360f / numSpikesExplosion;
            for (int i = 0; i < numSpikesExplosion; i++)
            {
                Component dmgSource = poolManager.GetDamageSource(spikeId);
                dmgSource.gameObject.SetActive(true);
                Vector3 dir = target - transform.position;
                dir = Quaternion.AngleAxis(Random.Range(angle * i, angle * (i + 1)), Vector3.up) * dir;
                ProjectileBehaviour projectile = (ProjectileBehaviour)dmgSource;
                projectile.Shoot(eventData.Projectile.GetPosition(), dir, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);
                projectile.ChangeDeflectable(false);
            }
        }
    }
    #endregion

    #region JUMP
    private IEnumerator StartJump()
    {
        // Jump timeline: an alert plays at the current spot; 0.2 s later the jump animation plays
        // and the hitbox turns off; after timeJumping the spider teleports to a floor point within
        // landRadius of the target and a marker shows; 0.5 s later it lands; 1 s after that the
        // attack ends. The total is timeJumping + 1.7 s.
        jumpAlertPS.transform.position = new Vector3(transform.position.x, 0.2f, transform.position.z);
        jumpAlertPS.Play();
        audioEntity.Play("jump");

        yield return new WaitForSeconds(0.2f);
        anim.Play("Jump");
        hitBox.gameObject.SetActive(false);

        yield return new WaitForSeconds(timeJumping);
        // The teleport happens while the hitbox is off, and only Land turns the hitbox back on.
        transform.position = WorldManager.Instance.GetFloorPoint(target, landRadius, true, true);
        landMarkerPS.transform.position = new Vector3(transform.position.x, 0.2f, transform.position.z);
        landMarkerPS.Play();
        LookAtPosition(target);

        yield return new WaitForSeconds(0.5f);
        anim.Play("Land");
        audioEntity.Play("hitGround");

        yield return new WaitForSeconds(1);
        EndAttack();
    }

    public void Jump()
    {
        // This is called by the take-off animation event. It turns the hitbox off and leaves a
        // cobweb at the take-off point.
        hitBox.gameObject.SetActive(false);
        ShootCobweb();
    }

    public void Land()
    {
        // This restores the hitbox that StartJump and Jump turned off. If the landing event never
        // fires, the hitbox stays off.
        hitBox.gameObject.SetActive(true);
        PlayLandPS();
        ShootCobweb();
    }

    private void ShootCobweb()
    {
        // The cobweb is placed at floor level, y 0.2, under the spider.
        DamageSource dmgSource = poolManager.GetDamageSource(cobwebId);
        dmgSource.gameObject.SetActive(true);
        dmgSource.SetPosition(new Vector3(transform.position.x, 0.2f, transform.position.z));
    }

    #endregion

    #region LINES

    IEnumerator Lines()
    {
        // The camera offset is additive. It is raised by 6 here and lowered by the same amount
        // before EndAttack, so the two calls must stay paired.
        RunManager.Instance.GetLevelCamera().IncreaseFollowOffset(new Vector3(0, 6, 0));
        yield return new WaitForSeconds(0.5f);
        
        deflectableLine = false;
        for(int i = 0; i < numLines; i++)
        {
            // Each Shoot animation fires ShootLine through an animation event, giving one line per
            // iteration.
            anim.Play("Shoot");
            yield return new WaitForSeconds(timeBtwLines);
            deflectableLine = !deflectableLine;
        }

        RunManager.Instance.GetLevelCamera().IncreaseFollowOffset(new Vector3(0, -6, 0));
        EndAttack();
    }

    public void ShootLine()
    {
        StartCoroutine(ShootAllLine());
    }

    public IEnumerator ShootAllLine()
    {
        // The target direction is captured once. Each bullet then rotates the previous direction
        // by a random angle within ±lineDispersion, so the line drifts cumulatively; for example,
        // a dispersion of 5 over 10 bullets can wander up to 50°. Bullets are fired 0.1 s apart at
        // the bullet speed × lineSpeedMult.
        Vector3 direction = target - transform.position;
        audioEntity.Play("lineShoot");
        for (int i = 0; i < lineNumBullets; i++)
        {
            // Line bullets come from the base damageSourceId pool, not the spike pools.
            Component dmgSource = poolManager.GetDamageSource(damageSourceId);
            dmgSource.gameObject.SetActive(true);

            direction = Quaternion.AngleAxis(Random.Range(-lineDispersion, +lineDispersion), Vector3.up) * direction;
            ProjectileBehaviour projectile = (ProjectileBehaviour)dmgSource;
            projectile.Shoot(firePoint.position, direction, GetCurrentBulletSpeed() * lineSpeedMult, GetCurrentDamage(), MutationFamily.None, true);
            projectile.ChangeDeflectable(deflectableLine);
            yield return new WaitForSeconds(0.1f);
        }       
    }

    #endregion
}
