/*
 * Drives the gun-wielding player character. Pressing attack sets isShooting, and FixedUpdate then
 * fires pooled bullets through a coroutine whenever the attack rate allows, until the attack
 * action's canceled callback clears the flag. Holding deflect raises a protective wall that lowers
 * attack rate and speed until release adds them back, and the wall is turned toward target each
 * physics step. While the active is on, handled active input places turrets from a fixed set built
 * at startup, and a room unload switches them all off. LateUpdate adds a short recoil to the chest
 * aim and turns the body toward target when standing still.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Dorradex.Managers;

public class Gunslinger : PlayerBehaviour
{
    // ATTRIBUTES
    #region Attributes

    private const float MaxSpread = 3f;
    /// <summary>
    /// Recoil starts at AnimRecoil and shrinks by AnimRecoilSpeed per second in LateUpdate; over
    /// the 0.15 s shot window it falls from 1 to about 0.25 before being reset to 0.
    /// </summary>
    private const float AnimRecoil = 1f;
    private const float AnimRecoilSpeed = 5f;

    #region Stats
    private TurretStats turretStats;
    #endregion

    /// <summary>
    /// Built once in Initialize and kept inactive until PlaceTurret enables one.
    /// </summary>
    private List<GunslingerTurret> turrets;
    private int maxTurrets;
    private float gunRange;
    private int gunBulletId;
    /// <summary>
    /// Applied to each shot right after it is fired; set through SetBulletPierce.
    /// </summary>
    private bool bulletPierce;

    private bool isShooting;
    private bool isHoldingDeflect;

    /// <summary>
    /// Percentages taken off attack rate and speed while deflect is held, and added back on
    /// release.
    /// </summary>
    private int rateRedPerc;
    private int wallSpeedRed;

    private bool recoil;
    private float recoilOffset;

    [Header("GUNSLIGER")]
    [SerializeField] private GameObject turretPrefab;
    [SerializeField] private BoneLookAt chestAim;
    [SerializeField] private ParticleSystem gunShootPS;
    [SerializeField] private GameObject gunBulletDS;
    [SerializeField] private GameObject cape;
    [SerializeField] private ProtectiveWall wall;
    /// <summary>
    /// Indexed in step with turrets, so it needs at least maxTurrets entries.
    /// </summary>
    [SerializeField] private GameObject[] turretIcons;

    #endregion

    #region Generic Methods

    public override void Initialize()
    {
        base.Initialize();

        // TURRETS
        turrets = new List<GunslingerTurret>();
        // playerData.variables is read by position, indices 0 to 10, so the data asset must keep
        // this order.
        maxTurrets = (int)playerData.variables[0];
        turretStats.rate = playerData.variables[1];
        turretStats.range = playerData.variables[2];
        turretStats.bulletSpeed = playerData.variables[3];
        turretStats.damagePerc = playerData.variables[4];
        turretStats.activeTime = playerData.variables[5];

        activeDuration = playerData.variables[6];

        gunRange = playerData.variables[7];
        basicStats.bulletSpeed = playerData.variables[8];

        rateRedPerc = (int) playerData.variables[9];
        wallSpeedRed = (int) playerData.variables[10];

        // The cape object is shown only for skin 0.
        cape.SetActive(skinId == 0);

        DamageSource bullet = Instantiate(gunBulletDS, entityRoot).GetComponent<DamageSource>();
        // Lifetime and active time are both set to gunRange, so the bullet's reach comes from how
        // long it lives.
        bullet.SetLifeTime(gunRange);
        bullet.SetActiveTime(gunRange);
        // Registered as piercing with a stack of 4; every bullet in this pool is then added to
        // mainWeapons.
        gunBulletId = poolManager.AddDamageSource(bullet.gameObject, stackAmount: 4, pierce: true);

        foreach (DamageSource d in poolManager.GetAllDamageSources(gunBulletId))
        {
            mainWeapons.Add(d);
        }

        // Every turret is built up front and deactivated, so PlaceTurret only reuses them and at
        // most maxTurrets can be out.
        for (int i = 0; i < maxTurrets; i++)
        {
            GunslingerTurret turret = Instantiate(turretPrefab, entityRoot).GetComponent<GunslingerTurret>();
            turret.gameObject.SetActive(false);
            turrets.Add(turret);
        }

        eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
    }

    #endregion  

    #region Monobehaviour's Methods

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // When AppController.Instance no longer exists, the unsubscriptions below are skipped.
        if (AppController.Instance == null) return;

        // Eliminamos las referencias
        eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
        // Detaches the canceled handlers added in OnInputMapSwitched; removing a handler that is
        // not attached has no effect.
        inputManager.GetInputMap("Game").FindAction("Attack").canceled -= FinishShooting;
        inputManager.GetInputMap("Game").FindAction("Deflect").canceled -= ReleaseHoldDeflect;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // Shooting is polled each physics step while the attack input is held.
        if (isShooting) CheckShooting();
        if (wall.protectiveWall.activeSelf)
        {
            Vector3 direction = target - firePoint.position;
            // Flattened so the wall turns only about the vertical axis.
            direction.y = 0f;
            wall.protectiveWall.transform.rotation = Quaternion.LookRotation(direction.normalized, transform.up);
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        if (basicStats.currentHealth > 0 && !isSpawning)
        {
            if (recoil) recoilOffset -= AnimRecoilSpeed * Time.deltaTime;

            // Standing still, the whole body faces target at the character's own height; while
            // moving, Rotate steers the body and only the chest aims.
            if (!IsMoving())
            {
                Vector3 forward = new Vector3(target.x, transform.position.y, target.z);
                rotationRoot.transform.LookAt(forward);
            }

            // The chest always tracks target, shifted by the current recoil offset.
            chestAim.LookAtXZ(target, recoilOffset);
        }
    }

    #endregion

    #region Active methods

    protected override void AttemptToUseActive(InputAction.CallbackContext context)
    {
        base.AttemptToUseActive(context);
        // Each handled use while the active is on places the next free turret.
        if (activeEnabled) PlaceTurret();
    }

    protected override void UseActive()
    {
        base.UseActive();
        // Icons are shown when the active starts and hidden one by one as turrets are placed.
        foreach (GameObject icon in turretIcons) { icon.SetActive(true); }
    }

    public override void DisableActive()
    {
        base.DisableActive();
        foreach (GameObject icon in turretIcons) { icon.SetActive(false); }
    }

    // Metodo que coloca una turret
    private void PlaceTurret()
    {
        // Takes the first inactive turret; when all maxTurrets are out, nothing happens.
        for (int i = 0; i < maxTurrets; i++)
        {
            if (!turrets[i].gameObject.activeSelf)
            {
                turrets[i].gameObject.SetActive(true);
                // Init runs before the position is set and schedules the turret's own disable
                // after its active time.
                turrets[i].Init();
                turrets[i].transform.position = WorldManager.Instance.GetFloorPoint(transform.position, 1f, false, true);
                turretIcons[i].SetActive(false);
                return;
            }
        }
    }

    #endregion

    #region Weapon Methods

    #region Attack Methods

    // Metodo que llama todo lo del ataque
    protected override void AttemptToAttack(InputAction.CallbackContext context)
    {
        // Cambia a verdadero cuando intentas atacar
        isShooting = true;
    }

    /// <summary>
    /// Fires only when attacks are allowed, the rate timer has run out and no cycle is running;
    /// isAttacking is set before the coroutine starts, so FixedUpdate cannot start a second one.
    /// </summary>
    private void CheckShooting()
    {
        // Si puedes atacar y el objetivo esta mas alla de la distancia minima...
        if (basicStats.canAttack && attackRateTimer <= 0 && !isAttacking)
        {
            // Targets within 1.5 units of the fire point do not trigger a shot, for example a
            // cursor right on the character.
            if ((target - firePoint.position).magnitude > 1.5f)
            {
                isAttacking = true;
                StartCoroutine(WeaponShoot(deflect: false));
            }
        }
    }

    /// <summary>
    /// Runs one cycle: fire or deflect, hold the recoil for 0.15 s, then call EndAttack for shots
    /// only.
    /// </summary>
    private IEnumerator WeaponShoot(bool deflect)
    {
        // AUTOAIM
        if (deflect) Deflect();
        else Attack();

        recoil = true;
        recoilOffset = AnimRecoil;
        yield return new WaitForSeconds(0.15f);
        recoilOffset = 0f;
        recoil = false;

        if (!deflect) EndAttack();
    }

    /// <summary>
    /// Attached to the attack action's canceled callback while the Game map is active; stops the
    /// polling in FixedUpdate.
    /// </summary>
    protected void FinishShooting(InputAction.CallbackContext context)
    {
        isShooting = false;
    }

    public override void Attack()
    {
        DamageSource damageSource = poolManager.GetDamageSource(gunBulletId);
        if (damageSource != null)
        {
            damageSource.gameObject.SetActive(true);
            ProjectileBehaviour shot = damageSource as ProjectileBehaviour;

            Vector3 direction = target - firePoint.position;
            // Aim is kept horizontal both before and after auto-aim.
            direction.y = 0;

            Vector3 dirAutoAim = autoAim.GetSphereAutoAimDirection(firePoint.position, direction, 2f, 20);
            dirAutoAim.y = 0;

            // Adds a random spread of up to MaxSpread degrees to either side about the vertical
            // axis.
            dirAutoAim = Quaternion.AngleAxis(Random.Range(-MaxSpread, MaxSpread), Vector3.up) * dirAutoAim;

            shot.Shoot(firePoint.position, dirAutoAim, GetCurrentBulletSpeed(), GetGunDamage(), MutationFamily.Damage, true);
            // Pierce is set after Shoot, from bulletPierce.
            shot.ChangePierce(bulletPierce, false);

            eventBus.Publish<OnPlayerAttack>(new OnPlayerAttack(damageSource));
        }

        // Muzzle flash, sound and camera shake play even when the pool returned no bullet.
        gunShootPS.Play();
        audioEntity.Play("shoot");
        RunManager.Instance.GetEffectManager().ShakeCamera(0.05f, DashInvTime, 40f);
    }

    public override void EndAttack()
    {
        base.EndAttack();
        // Each finished shot clears the deflect cooldown, so the wall can be raised right after
        // shooting.
        deflectCdTimer = 0;
    }

    #endregion

    #region Deflect Methods

    protected override void AttemptToDeflect(InputAction.CallbackContext context)
    {
        // Si se pulsa el boton, no se mantiene ya y el cooldown ha terminado...
        if (context.performed && !isHoldingDeflect && deflectCdTimer <= 0)
        {
            isDeflecting = true;
            isHoldingDeflect = true;
            StartCoroutine(WeaponShoot(deflect: true));

            // ReleaseHoldDeflect removes this penalty by adding rateRedPerc and wallSpeedRed back.
            IncreaseAttackRate(-rateRedPerc);
            IncreaseSpeed(-wallSpeedRed);
            wall.startWall.PlayFeedbacks();
        }
    }

    /// <summary>
    /// This override only plays the sound and publishes OnPlayerDeflect.
    /// </summary>
    public override void Deflect()
    {
        audioEntity.Play("deflect");
        eventBus.Publish<OnPlayerDeflect>(new OnPlayerDeflect());
    }

    private void ReleaseHoldDeflect(InputAction.CallbackContext context)
    {
        if (context.canceled && isHoldingDeflect)
        {
            EndDeflect();
            isHoldingDeflect = false;
            wall.endWall.PlayFeedbacks();

            IncreaseAttackRate(rateRedPerc);
            IncreaseSpeed(wallSpeedRed);
        }
    }

    #endregion

    #endregion

    #region Body Movement Methods

    protected override void Rotate()
    {
        if (basicStats.canRotate)
        {
            if (IsMoving())
            {
                Vector3 inputDir = movement;
                // When movement points more than 90 degrees away from the chest aim, the body
                // faces the opposite way and walks backwards: aiming north while moving south
                // keeps it facing north.
                if (Vector3.Angle(movement, chestAim.GetForward()) > 90f)
                {
                    inputDir = -movement;
                }

                inputDir.y = 0;
                // A lerp factor of 10 * deltaTime eases the turn over several frames.
                rotationRoot.transform.rotation = Quaternion.Lerp(rotationRoot.transform.rotation, Quaternion.LookRotation(inputDir), 10f * Time.deltaTime);
            }
        }
    }

    #endregion

    #region InputSystem Methods

    protected override void OnInputMapSwitched(OnInputMapSwitched eventData)
    {
        base.OnInputMapSwitched(eventData);

        // Comprobamos el mapa en el que entramos
        if (eventData.NewInputMap == "Game")
        {
            // Canceled handlers are attached only while the Game map is active and detached on any
            // other map.
            inputManager.GetInputMap("Game").FindAction("Attack").canceled += FinishShooting;
            inputManager.GetInputMap("Game").FindAction("Deflect").canceled += ReleaseHoldDeflect;
        }
        else
        {
            inputManager.GetInputMap("Game").FindAction("Attack").canceled -= FinishShooting;
            inputManager.GetInputMap("Game").FindAction("Deflect").canceled -= ReleaseHoldDeflect;
        }
    }

    #endregion

    #region Event Methods

    private void OnRoomUnloaded(OnRoomUnloaded eventData)
    {
        // A room unload switches off every turret, placed or not.
        foreach (GunslingerTurret turret in turrets)
        {
            turret.DisableTurret();
        }
    }

    #endregion

    #region Set and Get

    public List<GunslingerTurret> GetTurrets() { return turrets; }

    public TurretStats GetTurretStats() { return turretStats; }

    // Metodo para devolver el daño del disparo
    public float GetGunDamage() { return GetBaseAttackDamage() * weaponDamagePerc * 0.01f; }

    public float GetGunRange() { return gunRange; }

    public void SetBulletPierce(bool state) { bulletPierce = state; }

    public int GetBulletId() { return gunBulletId; }

    public void SetWeaponDamagePerc(int perc)
    {
        weaponDamagePerc = perc;
    }

    /// <summary>
    /// Raises the speed penalty used by later deflect holds.
    /// </summary>
    public void IncreaseWallSpeedReduction(int perc)
    {
        wallSpeedRed += perc;
    }

    public void IncreaseTurretsDuration(int perc)
    {
        // Each turret stores the percentage, and it takes effect the next time Init schedules that
        // turret's disable.
        foreach (GunslingerTurret turret in turrets) turret.IncreaseActiveTime(perc);
    }

    public bool IsHoldingDeflect() { return isHoldingDeflect; }

    public ProtectiveWall GetWall() { return wall; }

    public void AddRateReductionPerc(int value) { rateRedPerc += value; }

    #endregion
}
