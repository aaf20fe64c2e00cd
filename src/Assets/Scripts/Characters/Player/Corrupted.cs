/*
 * Player character that fires crystals, throws a lingering eye by holding attack, and climbs three
 * active levels. Initialize reads tuning from playerData.variables by index, registers pooled
 * crystals, waves and particles, and replays saved active levels. Attack input only starts a hold.
 * CheckTimers grows a telegraph once the hold passes HoldDelay, and release either starts a normal
 * attack, whose animation later calls Attack, or sends the eye to the telegraph's end. While the
 * eye is out, attacks, the active and absorbed bullets also fire from it. A hit strips every
 * active bonus unless the level-three shield is up, in which case only the shield breaks.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections;
using System.Collections.Generic;
using Dorradex.Managers;

public class Corrupted : PlayerBehaviour
{
    private const float EyeCatchDistance = 25f;
    private const float HoldDelay = 0.27f;
    private const float AttackMaxHoldTime = 0.2f;

    [Header("CORRUPTED")]
    [SerializeField] private GameObject telegraphRoot;
    [SerializeField] private SpriteRenderer telegraphSprite;
    [SerializeField] private GameObject corruptedCrystal;
    [SerializeField] private GameObject eyeWaveDS; // damage source
    [SerializeField] private GameObject eyeDeflectWaveDS; // damage source
    [SerializeField] private ParticleSystem activePS;
    [SerializeField] private ParticleSystem speedPS;
    [SerializeField] private ParticleSystem breakShieldPS;
    [SerializeField] private GameObject shield;
    [SerializeField] private GameObject absorbedBulletEffectPrefab;
    [SerializeField] private List<GameObject> corruptedEye;
    [SerializeField] private List<GameObject> tentacleAssets;
    [SerializeField] private List<GameObject> tentacleAssetsSkin;
    [SerializeField] private List<GameObject> fortificationCharges;

    private float orbMaxDistance;
    private float crystalSpeed;
    private float crystalDistance;
    private float waveSize;
    private int activeSpeedIncPerc;
    private int activeRateIncPerc;
    private int activeRangeInc;
    private int activeRangeIncPerc;
    private int activeDamageIncPerc;
    private int activeDamageTakenRedPerc;
    private int activeExplosionDamagePerc;
    private float activeExplosionSize;
    private float attackHoldDelayTimer;
    private float attackHoldTimer;
    private bool isHoldingAttack;
    private bool attackHoldCharged;
    private ActiveLevel activeLevel;
    private CorruptedEye eye;
    private int crystalId;
    private int eyeWaveId;
    private int eyeDeflectWaveId;
    private bool activeShieldEnabled;
    private int absorbedBulletEffectId;
    private Dorradex.Managers.ParticleManager particleManager;
    private int eyeDamageInc; 
    private bool absorbing;
    private int absorbedBullets;

    private enum ActiveLevel
    {
        Zero, One, Two, Three
    }

    #region Mono Methods

    public override void Initialize()
    {
        base.Initialize();

        // Indices 0 to 10 of variables map to these fields in order, so the list needs at least
        // eleven entries.
        orbMaxDistance = playerData.variables[0];
        crystalSpeed = playerData.variables[1];
        crystalDistance = playerData.variables[2];
        waveSize = playerData.variables[3];
        activeSpeedIncPerc = (int)playerData.variables[4];
        activeRateIncPerc = (int)playerData.variables[5];
        activeRangeIncPerc = (int)playerData.variables[6];
        activeDamageIncPerc = (int)playerData.variables[7];
        activeDamageTakenRedPerc = (int)playerData.variables[8];
        activeExplosionDamagePerc = (int)playerData.variables[9];
        activeExplosionSize = playerData.variables[10];

        // skinId picks the eye prefab, and the eye stays hidden until the first charged throw.
        eye = Instantiate(corruptedEye[skinId], entityRoot).GetComponent<CorruptedEye>();
        eye.gameObject.SetActive(false);

        DamageSource crystal = Instantiate(corruptedCrystal, entityRoot).GetComponent<DamageSource>();
        crystalId = poolManager.AddDamageSource(crystal.gameObject, 5, false);
        // Every pooled copy of both the player's and the eye's crystals is added to mainWeapons.
        // The eye's crystal id is read only after its Awake has registered that pool.
        foreach (DamageSource ds in poolManager.GetAllDamageSources(crystalId))
        {
            mainWeapons.Add(ds);
        }
        foreach (DamageSource ds in poolManager.GetAllDamageSources(eye.GetCrystalId()))
        {
            mainWeapons.Add(ds);
        }

        particleManager = RunManager.Instance.GetParticleManager();
        absorbedBulletEffectId = particleManager.AddParticleSystem(absorbedBulletEffectPrefab, 10, true, entityRoot);   

        DamageSource eyeWave = Instantiate(eyeWaveDS, entityRoot).GetComponent<DamageSource>();
        eyeWaveId = poolManager.AddDamageSource(eyeWave.gameObject, 4, true);

        DamageSource eyeDeflectWave = Instantiate(eyeDeflectWaveDS, entityRoot).GetComponent<DamageSource>();
        eyeDeflectWaveId = poolManager.AddDamageSource(eyeDeflectWave.gameObject, 4, true);

        if (AppController.Instance.GetProgressionManager().CheckRunSaved())
        {
            RunSaveData runSave = AppController.Instance.GetProgressionManager().GetRunSaveData();
            // Saved levels are replayed one at a time. IncreaseActiveLevel applies only the bonus
            // of the level just reached, so stepping through each level stacks them as UseActive
            // would, without the explosion or the event.
            for (int i = 0; i < runSave.corruptedActiveLvl; ++i)
            {
                activeLevel++;
                IncreaseActiveLevel();
            }
        }

        eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
        eventBus.Subscribe<OnPlayerHit>(OnPlayerHit);
    }

    private void OnEnable()
    {
        if (activeLevel >= ActiveLevel.One)
        {
            speedPS.Play();
        }

        if (!isSpawning)
        {
            EnableTentacleMeshes();
        }
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // move eye
        if (!eye.gameObject.activeSelf) return;

        eye.UpdateRotation(target);

        // An eye more than 25 units away is recalled to the player.
        if ((transform.position - eye.transform.position).magnitude > EyeCatchDistance)
        {
            eye.ComeBack(transform);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (AppController.Instance == null) return;
        eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
        eventBus.Unsubscribe<OnPlayerHit>(OnPlayerHit);
        // The cancel handler is attached in OnInputMapSwitched, so it must be detached here as
        // well.
        inputManager.GetInputMap("Game").FindAction("Attack").canceled -= ReleaseAttackHold;
    }

    #endregion

    #region Input
    protected override void AttemptToDeflect(InputAction.CallbackContext context)
    {
        if (context.performed && deflectStats.canDeflect && !isDeflecting && deflectCdTimer <= 0)
        {
            isDeflecting = true;
            anim.SetTrigger("deflect");
            SetCanRotate(false);
            Vector3 toTarget = target - transform.position;
            toTarget.y = 0;
            rotationRoot.transform.rotation = Quaternion.LookRotation(toTarget);
        }
    }

    /// <summary>
    /// Pressing only marks the hold; release decides between a normal attack and an eye throw.
    /// </summary>
    protected override void AttemptToAttack(InputAction.CallbackContext context)
    {
        isHoldingAttack = true;
    }

    #endregion

    /// <summary>
    /// Called from the attack animation. The main crystal always fires, and the eye fires too while
    /// it is active.
    /// </summary>
    public override void Attack()
    {
        ShootCrystal();

        if (eye.gameObject.activeSelf)
        {
            Vector3 dir = (target - eye.transform.position).normalized;
            dir.y = 0;

            if (inputManager.UsingController())
            {
                Vector3 attackDirection = (target - transform.position).normalized;
                attackDirection.y = 0f;

                // On a controller, a 2-unit-radius sphere cast up to 30 units against the enemy
                // layer snaps both the target and the eye's aim to the first enemy hit.
                if (Physics.SphereCast(transform.position, 2f, attackDirection, out RaycastHit hit, 30f,
                        1 << LayerMask.NameToLayer("Enemy Combat")))
                {
                    target = hit.point;
                    dir = (hit.point - eye.transform.position).normalized;
                    dir.y = 0f;
                }
            }

            eye.UpdateRotation(target, true);
            // Eye shots start from the crystal damage and add eyeDamageInc percent on top.
            float damage = IncrementEyeDamage(GetCrystalsDamage());
            eye.ShootCrystal(dir, GetCrystalDistance(), crystalSpeed, damage, Source.Player);
        }

        audioEntity.Play("shoot");
        
    }

    private void ShootCrystal()
    {
        DamageSource ds = poolManager.GetDamageSource(crystalId);
        ds.gameObject.SetActive(true);
        // Lifetime is distance over speed so the crystal expires at range; for example, 20 units
        // at 40 units per second gives 0.5 s.
        ds.SetLifeTime(GetCrystalDistance()/crystalSpeed);
        ProjectileBehaviour crystal = (ProjectileBehaviour)ds;
        Vector3 dir = target - firePoint.position;
        dir.y = 0;
        crystal.Shoot(transform.position, dir.normalized, crystalSpeed, GetCrystalsDamage(), MutationFamily.Damage);
        eventBus.Publish(new OnPlayerAttack(ds));
    }

    protected override void CheckTimers()
    {
        base.CheckTimers();
        CheckAttackHold();
    }

    private void CheckAttackHold()
    {
        if (isHoldingAttack)
        {
            // A hold shorter than 0.27 s counts as a tap. Past that, attackHoldTimer fills up to
            // its 0.2 s cap.
            if ((attackHoldDelayTimer += Time.fixedDeltaTime) > HoldDelay)
            {
                if (!attackHoldCharged)
                {
                    attackHoldCharged = true;
                    telegraphRoot.SetActive(true);
                }
                if ((attackHoldTimer += Time.deltaTime) > AttackMaxHoldTime)
                {
                    attackHoldTimer = AttackMaxHoldTime;
                }

                Vector3 toTarget = (target - transform.position).normalized;
                toTarget.y = 0;
                telegraphRoot.transform.rotation = Quaternion.LookRotation(toTarget, Vector3.up);
                // Telegraph length is the hold fraction times orbMaxDistance: 0.1 s of a 0.2 s cap
                // with orbMaxDistance 16 gives 8 units.
                telegraphSprite.size = new Vector2(telegraphSprite.size.x, (attackHoldTimer/AttackMaxHoldTime) * orbMaxDistance);
            }
        }
    }

    private void ReleaseAttackHold(InputAction.CallbackContext context)
    {
        if (context.canceled && isHoldingAttack)
        {
            if (!attackHoldCharged)
            {
                // A tap starts a normal attack only when it is allowed, off cooldown, and the
                // target is more than 1.5 units from the fire point. Attack itself then comes from
                // the animation.
                if (basicStats.canAttack && !isAttacking && !isDeflecting && attackRateTimer <= 0)
                {
                    if ((target - firePoint.position).magnitude > 1.5f)
                    {
                        isAttacking = true;
                        SetCanRotate(false);
                        Vector3 toTarget = target - transform.position;
                        toTarget.y = 0;
                        rotationRoot.transform.rotation = Quaternion.LookRotation(toTarget);
                    }
                }
            }
            else
            {
                // A hidden eye appears at the fire point; an eye already out moves from where it
                // is.
                if (!eye.gameObject.activeSelf)
                {
                    eye.gameObject.SetActive(true);
                    eye.transform.position = firePoint.position;
                }
                // The destination lies along the aim from the player, at the current telegraph
                // length, with y set to 0.
                Vector3 eyeTarget = transform.position + (target - transform.position).normalized * telegraphSprite.size.y; 
                eyeTarget.y = 0;
                eye.SetNewDestination(eyeTarget, true, 8);
                eventBus.Publish(new OnCorruptedEyeMoved());

                audioEntity.Play("throwEye");
                EndAttack();
            }

            // The hold state is cleared on both paths, so the next press starts fresh.
            attackHoldTimer = 0;
            attackHoldDelayTimer = 0;
            attackHoldCharged = false;
            isHoldingAttack = false;
            telegraphRoot.SetActive(false);
        }
    }

    private IEnumerator AbsorbBullets()
    {
        // absorbing lets only one coroutine run per burst, and every bullet that touches during
        // the short wait adds to absorbedBullets.
        absorbing = true;
        yield return new WaitForSeconds(0.01f); // small time to wait for all the bullets touching the shield
        absorbing = false;
        ReleaseEyeWave();
        eventBus.Publish(new OnCorruptedBulletsAbsorbed(absorbedBullets));
        // The count resets even when no eye was out to release a wave.
        absorbedBullets = 0;
    }

    private void ReleaseEyeWave()
    {
        if (!eye.gameObject.activeSelf) return;
        ProjectileBehaviour ds = (ProjectileBehaviour)poolManager.GetDamageSource(eyeDeflectWaveId); ;
        ds.gameObject.SetActive(true);
        float damage = IncrementEyeDamage(GetDeflectDamage());
        // Wave damage scales with the number absorbed; three bullets at 10 damage each gives 30.
        ds.SetDamage(damage * absorbedBullets, MutationFamily.Deflect);
        ds.SetSize(GetWaveSize());
        ds.SetPosition(eye.transform.position + Vector3.up);
        ds.SetDeflectedByPlayer(true);
    }

    protected override void UseActive()
    {
        base.UseActive();
        activePS.Play();
        anim.SetTrigger("active");
        ActiveExplosion();
        // Every use triggers the explosion. At level Three the early return also skips the event
        // and EndDeflect.
        if (activeLevel >= ActiveLevel.Three) return;
        activeLevel++;
        IncreaseActiveLevel();
        eventBus.Publish(new OnCorruptedActiveLevelReached((int)activeLevel));
        EndDeflect();
    }

    /// <summary>
    /// Only the bonus of the level now held is applied, so callers must increment activeLevel
    /// first.
    /// </summary>
    private void IncreaseActiveLevel()
    {
        if (activeLevel == ActiveLevel.One)
        {
            fortificationCharges[0].SetActive(true);
            IncreaseSpeed(activeSpeedIncPerc);
            IncreaseAttackRate(activeRateIncPerc);
            speedPS.Play();
        }
        else if (activeLevel == ActiveLevel.Two)
        {
            fortificationCharges[1].SetActive(true);
            IncreaseActiveRanges(activeRangeIncPerc);
        }
        else if (activeLevel == ActiveLevel.Three)
        {
            fortificationCharges[2].SetActive(true);
            IncreaseActiveDamages(activeDamageIncPerc);
            EnableActiveShield(true);
        }
    }

    private void ActiveExplosion()
    {
        if (!eye.gameObject.activeSelf) return;
        DamageSource ds = poolManager.GetDamageSource(eyeWaveId); ;
        ds.gameObject.SetActive(true);
        float damage = IncrementEyeDamage(GetActiveExplosionDamage());
        ds.SetDamage(damage, MutationFamily.Damage);
        ds.SetSize(GetActiveExplosionSize());
        ds.SetPosition(eye.transform.position + Vector3.up);
    }

    /// <summary>
    /// The damage reduction is added and removed by the same amount. A break also plays its effect
    /// and publishes an event.
    /// </summary>
    private void EnableActiveShield(bool state)
    {
        activeShieldEnabled = state;
        if (state)
        {
            ReduceDamageTaken(activeDamageTakenRedPerc);
        }
        else
        {
            breakShieldPS.Play();
            ReduceDamageTaken(-activeDamageTakenRedPerc);
            eventBus.Publish(new OnCorruptedShieldBroken());
        }
        shield.SetActive(state);
    }

    public void EnableTentacleMeshes()
    {
        foreach (var item in tentacleAssets)
        {
            // Skin 0 shows the base tentacles and skin 1 the skin set; any other skinId hides
            // both.
            item.SetActive(skinId == 0);
        }

        foreach (var item in tentacleAssetsSkin)
        {
            item.SetActive(skinId == 1);
        }
    }

    #region Triggers

    protected override void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        DamageSource ds = eventData.DamageSource;
        // Absorption needs the player's own deflect trigger, an active projectile, and one that is
        // deflectable, not yet deflected by the player and absorbable.
        if (eventData.DeflectorCollider == deflect.GetDeflectorTrigger() && ds.gameObject.activeSelf && ds.GetDamageType() == DamageType.Projectile)
        {
            ProjectileBehaviour projectile = (ProjectileBehaviour)ds;
            if (projectile.IsDeflectable() && !projectile.IsDeflectedByPlayer() && projectile.CanBeAbsorbed())
            {
                ParticleSystem absorbEffect = particleManager.GetParticleSystem(absorbedBulletEffectId);
                absorbEffect.transform.position = projectile.transform.position;
                absorbEffect.Play();

                projectile.Disable();
                absorbedBullets++;
                if (!absorbing) StartCoroutine(AbsorbBullets());
                ParryFeedback(projectile);
            }
        }

        // The base handler still runs, even after the projectile was disabled above.
        base.OnDamageSourceDeflectorCollide(eventData);
    }

    protected override void OnInputMapSwitched(OnInputMapSwitched eventData)
    {
        base.OnInputMapSwitched(eventData);
        if (eventData.NewInputMap == "Game")
        {
            // The release handler is attached only while the Game map is active.
            inputManager.GetInputMap("Game").FindAction("Attack").canceled += ReleaseAttackHold;
        }
        else
        {
            inputManager.GetInputMap("Game").FindAction("Attack").canceled -= ReleaseAttackHold;
        }
    }

    private void OnRoomUnloaded(OnRoomUnloaded eventData)
    {
        eye.gameObject.SetActive(false);
    }

    private void OnPlayerHit(OnPlayerHit eventData)
    {
        // Without the shield, each bonus of every level reached is undone, mirroring
        // IncreaseActiveLevel, and the level drops to Zero. With the shield, only the shield
        // breaks and the level stays.
        if (activeLevel == ActiveLevel.Zero) return;
        if (!activeShieldEnabled) 
        {
            if (activeLevel >= ActiveLevel.One)
            {
                IncreaseSpeed(-activeSpeedIncPerc);
                IncreaseAttackRate(-activeRateIncPerc);
                speedPS.Stop();
            }
            if (activeLevel >= ActiveLevel.Two)
            {
                IncreaseActiveRanges(-activeRangeIncPerc);
            }
            if (activeLevel == ActiveLevel.Three)
            {
                IncreaseActiveDamages(-activeDamageIncPerc);
            }
            foreach (var item in fortificationCharges)
            {
                item.SetActive(false);
            }
            activeLevel = ActiveLevel.Zero;
            DisableActive();
        }
        else 
        {
            EnableActiveShield(false);
        }
    }
    #endregion

    #region Getters

    public float IncrementEyeDamage(float damage)
    {
        // 10 damage with eyeDamageInc 25 gives 10 + 2.5 = 12.5.
        return damage + damage * eyeDamageInc * 0.01f;
    }

    public float GetCrystalsDamage()
    {
        // weaponDamagePerc is a percent of base damage, so 100 means unchanged.
        return GetBaseAttackDamage() * weaponDamagePerc * 0.01f;
    }

    private void IncreaseActiveDamages(int percent)
    {
        // The same percent is added to both weapon and deflect damage.
        weaponDamagePerc += percent;
        deflectDamagePerc += percent;
    }

    #endregion

    #region Setters

    private void IncreaseActiveRanges(int percent)
    {
        // activeRangeInc accumulates the level-two bonus and is separate from the stored
        // activeRangeIncPerc.
        activeRangeInc += percent;
    }

    private float GetWaveSize()
    {
        // Range values grow by activeRangeInc percent; waveSize 4 with 20 gives 4.8.
        return waveSize + waveSize * activeRangeInc * 0.01f;
    }

    public float GetCrystalDistance()
    {
        return crystalDistance + crystalDistance * activeRangeInc * 0.01f;
    }

    private float GetActiveExplosionSize()
    {
        return activeExplosionSize + activeExplosionSize * activeRangeInc * 0.01f;
    }

    private float GetActiveExplosionDamage()
    {
        // Explosion damage comes from base attack damage, so weaponDamagePerc does not affect it.
        return GetBaseAttackDamage() * activeExplosionDamagePerc * 0.01f;
    }

    #endregion

    #region External use
    public CorruptedEye GetCorruptedEye()
    {
        return eye;
    }

    public float GetCrystalsDistance()
    {
        // This returns the unscaled distance, unlike GetCrystalDistance.
        return crystalDistance;
    }

    public bool IsCyrstalDSFromEye(int damageSourceId)
    {
        return damageSourceId == eye.GetCrystalId();
    }

    public void IncreaseEyeDamage(int perc)
    {
        eyeDamageInc += perc;
    }

    public bool IsMaxLevel()
    {
        return activeLevel == ActiveLevel.Three;
    }

    public int GetActiveLvl()
    {
        return (int)activeLevel;
    }

    public int GetEyeWaveId()
    {
        return eyeWaveId;
    }

    public int GetActiveDamageInc()
    {
        return activeDamageIncPerc;
    }
    #endregion
}
