/*
 * Drives one Obelisk turret, a stationary enemy that turns toward its target every frame and only
 * attacks when the boss calls it. Obelisk passes itself and its enemy data through SetData, and
 * the turret reads its health and attack values from that shared data. Ring and Fireworks start
 * animations whose events, through ObeliskTurretAnimationEvents, call ShootRing and
 * ShootFireworks, and KillEnemy publishes the death event the boss counts.
 */
using System.Collections;
using Dorradex.Managers;
using UnityEngine;

public class ObeliskTurret : EnemyBehaviour
{
    [Header("OBELISK TURRET")]
    [SerializeField] private ParticleSystem chargeRingPS;
    [SerializeField] private GameObject ringBulletDS;
    [SerializeField] private GameObject followBulletDS;
    [SerializeField] private ParticleSystem shootPS;
    [SerializeField] private ParticleSystem connectionPS;
    
    private int ringNumBullets;
    private float ringAttackDuration;
    private int followBulletId;
    private int ringBulletId;
    private float fireworksSpeedMult;
    private int fireworksDeflectablePerc;
    /// <summary>
    /// The boss set by SetData; Connect aims at it.
    /// </summary>
    private Boss owner;

    protected override void Start()
    {
        base.Start();
        DamageSource ds = Instantiate(followBulletDS, entityRoot).GetComponent<DamageSource>();
        // Same pool sizes as the boss: two chasing bullets and ringNumBullets ring bullets.
        poolManager.AddDamageSource(ds.gameObject, 2, true);
        followBulletId = ds.GetId();
        
        ds = Instantiate(ringBulletDS, entityRoot).GetComponent<DamageSource>();
        poolManager.AddDamageSource(ds.gameObject, ringNumBullets, true);
        ringBulletId = ds.GetId();
    }

    public override void Init()
    {
        base.Init();
        // The turret does not move, attack on its own or look for targets; only the boss's calls
        // make it fire.
        basicStats.canMove = false;
        basicStats.canAttack = false;
        sightStats.canSee = false;
    }

    protected override void GetStatsData()
    {
        // Activates the turret while loading stats; Obelisk.Start leaves each turret inactive
        // until then.
        gameObject.SetActive(true);
        basicStats.damage = enemyData.damage;
        basicStats.bulletSpeed = enemyData.bulletSpeed;
        // Health comes from index 0 of the boss's data; base.GetStatsData is not called, so only
        // the stats set here change.
        basicStats.health = basicStats.currentHealth = enemyData.variables[0];
        rotationSpeed = enemyData.rotationSpeed;
        ringNumBullets = (int)enemyData.variables[3];
        ringAttackDuration = enemyData.variables[4];
        fireworksSpeedMult = enemyData.variables[13];
        fireworksDeflectablePerc = (int)enemyData.variables[14];
    }
    
    protected override void Rotate()
    {
        if(basicStats.canRotate == false)
            return;
        
        Vector3 rotationTarget = target - transform.position;
        rotationTarget.y = 0;
        float step = rotationSpeed * Mathf.Deg2Rad * Time.deltaTime;
        rotationTarget = Vector3.RotateTowards(rotationRoot.forward, rotationTarget, step, 0.0f);
        rotationRoot.localRotation = Quaternion.LookRotation(rotationTarget);
    }
    
    protected override void UpdateBehaviour()
    {
        // Turning toward the target is the turret's only per-frame work.
        Rotate();
    }
    
    /// <summary>
    /// Nothing to reset, since turrets never move.
    /// </summary>
    public override void ResetPath()
    {
        //Do nothing
    }
    
    protected override void UpdateAnimatorValues()
    {
        //Do nothing
    }
    
    public override void KillEnemy(DamageSource ds)
    {
        // The base kill is not called; health drops to 0, so Obelisk's Rings and Fireworks skip
        // this turret.
        ResetAllAnimTriggers();
        basicStats.currentHealth = 0;
        anim.Play("Hide", -1, 0);
        audioEntity.Play("death");
        UpdateHealthBar();
        // Cancels a pending EndAttack from ShootRing and a RingCoroutine still charging.
        CancelInvoke();
        StopAllCoroutines();
        // Ring bullets from this turret's pool are destroyed with it.
        foreach (DamageSource damageSource in poolManager.GetAllDamageSources(ringBulletId))
        {
            ((ProjectileBehaviour)damageSource).Destroy();
        }
        // Obelisk.OnEnemyDeath removes this turret from activeTurrets on this event.
        eventBus.Publish(new OnEnemyDeath(this, ds));
    }

    /// <summary>
    /// Points the connection particles at the boss; reached from ConnectEvent.
    /// </summary>
    public void Connect()
    {
        //Facing obelisk
        connectionPS.transform.LookAt(owner.transform.position);
    }

    #region Rings

    public void Ring()
    {
        StartCoroutine(RingCoroutine());
    }
    
    private IEnumerator RingCoroutine()
    {
        chargeRingPS.Play();
        yield return new WaitForSeconds(0.8f);
        // The clip restarts from time 0 even if it is already playing.
        anim.Play("Shoot Ring", -1, 0);
    }
    
    public void ShootRing()
    {
        // Same spacing as the boss's ring, e.g. 12 bullets at 30 degrees, but centred on this
        // turret.
        float offset = 360f / ringNumBullets;
        audioEntity.Play("shoot");
        for (int i = 0; i < ringNumBullets; i++)
        {
            //Shoot ring formation
            Vector3 forwardDir = Quaternion.AngleAxis(offset * i, Vector3.up) * firePoint.forward;
            Vector3 finalPos = transform.position + forwardDir.normalized * 1f;
            finalPos.y = firePoint.position.y;
        
            DamageSource ds = poolManager.GetDamageSource(ringBulletId);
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
        // The attack ends once the ring bullets' lifetime has passed.
        Invoke(nameof(EndAttack), ringAttackDuration);
    }
    #endregion

    #region Fireworks
    
    public void Fireworks()
    {
        // Restarts the clip from time 0 on every call; the bullet comes from ShootFireworks
        // through the animation event.
        anim.Play("Shoot Fireworks", -1, 0);
    }
    
    public void ShootFireworks()
    {
        shootPS.Play();
        audioEntity.Play("shootChaseBullet");
        DamageSource ds = poolManager.GetDamageSource(followBulletId);
        ds.gameObject.SetActive(true);
        ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)ds;
        Vector3 finalPos = transform.position;
        finalPos.y = firePoint.position.y;
        // Spawns at the turret centre at fire point height, turned -120 to 119 degrees from
        // firePoint.forward rather than from the target direction.
        Vector3 baseDir = Quaternion.AngleAxis(Random.Range(-120, 120), Vector3.up) * firePoint.forward; 
        projectileBehaviour.Shoot(finalPos, baseDir, 
            GetCurrentBulletSpeed() * fireworksSpeedMult, GetCurrentDamage(), MutationFamily.None, false);
        projectileBehaviour.ChangeDeflectable(Random.Range(0,100) < fireworksDeflectablePerc);
        PlayerBehaviour player = RunManager.Instance.GetActivePlayer();
        projectileBehaviour.Follow(player, player.transform);
    }
    #endregion

    /// <summary>
    /// Called by Obelisk.Start right after instantiation, before the turret's stats are read from
    /// enemyData.
    /// </summary>
    public void SetData(Boss boss, EnemyData data)
    {
        owner = boss;
        enemyData = data;
    }

    public void Hide()
    {
        anim.Play("Hide", -1, 0);
    }
}
