/*
 * Controls the player character during a run. Each frame it reads movement and aim from the "Game"
 * input map, and each physics tick it applies velocity, climbs small steps and advances cooldown,
 * dash-regen and active-duration timers. Input callbacks only start attack, deflect, dash and
 * active states; attacks and deflects finish through public calls such as EndAttack and
 * EndDeflect. Awake subscribes to event-bus messages and sets the id, and Initialize must follow
 * to load stats from player data and any saved run. All damage funnels into one private routine
 * that handles DNA dodges, force fields, reductions, stacked invincibility windows and revive or
 * death.
 */
using System.Collections;
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

public class PlayerBehaviour : Entity
{
    /// <summary>
    /// Base values that the percentage fields scale, where 100 percent means unchanged; for
    /// example, max health is round(BaseHealth × (1 + healthIncrement/100) × healthPerc/100).
    /// </summary>
    protected const int BaseAttackDamage = 100;
    protected const int BaseDeflectDamage = 100;
    protected const int BaseHealth = 100;
    /// <summary>
    /// The active ability can only be used once currActiveCharge reaches this value.
    /// </summary>
    protected const float MaxActiveCharge = 100;
    /// <summary>
    /// Extra seconds of invulnerability added after the dash itself ends.
    /// </summary>
    protected const float DashInvTime = 0.1f;

    /// <summary>
    /// Queried for the Revive, AdrenalRush and Overheal effects.
    /// </summary>
    private DnaUpgrades dnaUpgrades;

    protected List<DamageSource> mainWeapons;

    protected PlayerData playerData;

    protected InputManager inputManager;

    protected Vector3 movement;

    protected AutoAim autoAim;

    protected PlayerVisualEffects visualEffects;
    protected PlayerAlteredStates alteredStates;
    /// <summary>
    /// Seconds of invulnerability granted after a hit or after a force field absorbs one; changed
    /// through SetHitInvTime.
    /// </summary>
    protected float hitInvTime = 1f;
    /// <summary>
    /// Percent, accumulated by ReduceContactDamage, applied only to enemy-contact damage before the
    /// general damageReduction.
    /// </summary>
    protected int contactDamageReduction = 0;
    protected int dashRegenReduction = 0;

    protected bool canUseActive;
    protected bool activeEnabled;
    protected bool ultimateEnabled;
    protected bool isAttacking;
    protected bool isDeflecting;
    protected bool isDashing;
    protected bool bulletDeflected;

    /// <summary>
    /// activeCharge is the amount gained per ChargeActive call; currActiveCharge is the running
    /// total compared against MaxActiveCharge.
    /// </summary>
    protected float activeCharge;
    protected float currActiveCharge;
    protected float deflectCdTimer;
    protected float dashRegenTimer;
    protected float attackRateTimer;
    /// <summary>
    /// Number of open invincibility windows; damage is accepted again only when this falls to zero
    /// or below.
    /// </summary>
    protected int invencibilities;

    /// <summary>
    /// One-time revive flag, consumed on the first lethal hit.
    /// </summary>
    protected bool revive;

    protected int skinId;

    /// <summary>
    /// Percent multipliers loaded from player data, 100 meaning no change.
    /// </summary>
    protected int weaponDamagePerc;
    protected int deflectDamagePerc;
    protected int healthPerc;
    /// <summary>
    /// Copied into activeTimer each time the active starts and counted down from there.
    /// </summary>
    protected float activeDuration;
    protected int maxActiveStacks;

    /// <summary>
    /// When true, Rotate turns toward the aim target even while standing still.
    /// </summary>
    protected bool lookAtTarget;
    /// <summary>
    /// Percent bonuses added on top of each heal and each active-charge gain.
    /// </summary>
    protected int healIncrement;
    protected int activeChargeIncrement;
    protected float activeTimer;

    [Header("CHARACTER")]
    [SerializeField] protected CharacterType charType;
    [SerializeField] protected GameObject rotationRoot;
    [SerializeField] protected AreaBehaviour deflect;
    [SerializeField] protected GameObject dashFeedbackRoot;
    [SerializeField] protected GameObject mesh;
    [SerializeField] protected List<GameObject> skins;
    [SerializeField] protected MoreMountains.Feedbacks.MMFeedbacks[] dashCharges;

    [SerializeField] protected DeflectStats deflectStats;
    [SerializeField] protected DashStats dashStats;

    [SerializeField] protected PlayerParticles particles;

    protected override void Awake()
    {
        // Base setup runs first so shared fields such as eventBus exist before subscribing below.
        base.Awake();

        // The id must be set here, because Initialize uses it to fetch this character's player
        // data.
        SetIdBasedOnEntityType();

        mainWeapons = new List<DamageSource>();

        inputManager = AppController.Instance.GetInputManager();
        dnaUpgrades = AppController.Instance.GetProgressionManager().GetDnaUpgrades();

        entityRoot = RunManager.Instance.GetPlayerRoot();

        autoAim = new AutoAim();

        alteredStates = GetComponent<PlayerAlteredStates>();

        // These subscriptions are removed in OnDestroy; input actions are not bound here but in
        // OnInputMapSwitched.
        eventBus.Subscribe<OnDamageSourcePlayerCollide>(OnDamageSourcePlayerCollide);
        eventBus.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
        eventBus.Subscribe<OnRoomStarted>(OnRoomStarted);
        eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
        eventBus.Subscribe<OnInputMapSwitched>(OnInputMapSwitched);
        eventBus.Subscribe<OnWorldUnloaded>(OnWorldUnloaded);
        eventBus.Subscribe<OnCutsceneStarted>(OnCutsceneStarted);
        eventBus.Subscribe<OnEnemyPlayerCollide>(OnEnemyPlayerCollide);
        eventBus.Subscribe<OnCutsceneFinished>(OnCutsceneFinished);
        eventBus.Subscribe<OnDialogTriggered>(OnDialogTriggered);
        eventBus.Subscribe<OnDialogFinished>(OnDialogFinished);

        canReceiveDamage = true;
        basicStats.canRotate = true;
        basicStats.canMove = true;
        basicStats.canAttack = true;
    }

    public virtual void Initialize()
    {
        // Requires Awake to have set id; stats come from the stats manager entry for this
        // character.
        playerData = AppController.Instance.GetStatsManager().GetPlayerData(id);

        activeCharge = playerData.activeCharge;
        weaponDamagePerc = (int)playerData.weaponDamagePerc;
        deflectDamagePerc = (int)playerData.deflectDamagePerc;
        // healthPerc must be assigned before GetMaxHealth is used below, since max health scales
        // by it and would round to 0 while it is still 0.
        healthPerc = playerData.health;

        basicStats.health = BaseHealth;
        basicStats.currentHealth = GetMaxHealth();
        basicStats.speed = playerData.speed;
        basicStats.damage = BaseAttackDamage;
        basicStats.attackRate = playerData.attackRate;

        deflectStats.canDeflect = true;
        deflectStats.cooldown = playerData.deflectCd;
        deflectStats.duration = playerData.deflectDuration;
        deflectStats.damage = BaseDeflectDamage;
        deflectStats.bulletSpeed = playerData.deflectBulletSpeed;

        dashStats.canDash = true;
        dashStats.regenTime = playerData.dashRegenTime;
        dashStats.speed = playerData.dashSpeed;
        dashStats.distance = playerData.dashDistance;
        // The charge count equals the number of feedback slots, which IncreaseDashCharge and
        // AttemptToDash index directly.
        dashStats.maxCharges = dashCharges.Length;

        revive = dnaUpgrades.IsEquipped((int)DNAEffect.Revive, false);

        // A saved run overrides the DNA revive flag and replaces full health with the stored
        // current health.
        if (AppController.Instance.GetProgressionManager().CheckRunSaved())
        {
            RunSaveData runSaveData = AppController.Instance.GetProgressionManager().GetRunSaveData();
            revive = runSaveData.revive;
            basicStats.currentHealth = runSaveData.currentHealth;
        }

        // Passing true enables the active without clearing any charge; only false resets it.
        SetCanUseActive(true);

        UpdateHealthBar();
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        alteredStates.Init();
    }

    /// <summary>
    /// Enables only the skin at newSkinId, so an out-of-range id leaves every skin hidden. It then
    /// takes anim and visualEffects from mesh, so it must run before anything that uses them, such
    /// as UpdateAnimatorValues or taking a hit.
    /// </summary>
    public void SetSkin(int newSkinId)
    {
        skinId = newSkinId;

        for (int i = 0; i < skins.Count; i++)
        {
            skins[i].SetActive(i == skinId);
        }

        anim = mesh.GetComponent<Animator>();
        visualEffects = mesh.GetComponent<PlayerVisualEffects>();
    }

    private void Update()
    {
        // Nothing here runs while another input map is active or during the spawn sequence.
        if (inputManager.IsInputMapEnabled("Game") && !isSpawning)
        {
            // The target is refreshed before Rotate so facing uses this frame's aim.
            UpdateTarget();

            // While rooted, movement keeps its last value; FixedUpdate also skips applying it.
            if (!alteredStates.IsRooted())
            {
                AttemptToMove(inputManager.GetInputMap("Game").FindAction("Movement").ReadValue<Vector2>().x, inputManager.GetInputMap("Game").FindAction("Movement").ReadValue<Vector2>().y);
            }

            Rotate();
        }
    }

    protected virtual void FixedUpdate()
    {
        // Velocity is set on the physics tick; step climbing (3 rays across 45 degrees, 6 heights
        // 0.2 apart) only runs while there is movement.
        if (basicStats.canMove && !alteredStates.IsRooted())
        {
            ApplyMovement();
            if (IsMoving())
            {
                ClimbSteps(3, 45, 6, 0.2f);
            }
        }

        // Cooldowns, dash regen and active duration pause whenever the Game map is off or the
        // player is spawning.
        if (inputManager.IsInputMapEnabled("Game") && !isSpawning)
        {
            CheckTimers();
        }
    }

    /// <summary>
    /// Deactivating the GameObject stops its coroutines, so pending invincibility expiries never
    /// fire; resetting the counter keeps it from staying stuck above zero. Zeroing dashRegenTimer
    /// makes a missing dash charge refill on the first tick after re-enabling.
    /// </summary>
    protected virtual void OnDisable()
    {
        mesh.SetActive(false);
        dashRegenTimer = 0;

        dashFeedbackRoot.SetActive(false);

        ResetInvencibility();
    }

    protected virtual void OnDestroy()
    {
        // Skips cleanup when the app controller is already gone, for example while the application
        // shuts down.
        if(AppController.Instance == null)
        {
            return;
        }

        // The Game map is enabled around the unbinding and left disabled afterwards.
        inputManager.GetInputMap("Game").Enable();
        inputManager.GetInputMap("Game").FindAction("Attack").performed -= AttemptToAttack;
        inputManager.GetInputMap("Game").FindAction("Deflect").performed -= AttemptToDeflect;
        inputManager.GetInputMap("Game").FindAction("Dash").performed -= AttemptToDash;
        inputManager.GetInputMap("Game").FindAction("Active").performed -= AttemptToUseActive;
        inputManager.GetInputMap("Game").Disable();

        eventBus.Unsubscribe<OnDamageSourcePlayerCollide>(OnDamageSourcePlayerCollide);
        eventBus.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
        eventBus.Unsubscribe<OnRoomStarted>(OnRoomStarted);
        eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
        eventBus.Unsubscribe<OnInputMapSwitched>(OnInputMapSwitched);
        eventBus.Unsubscribe<OnWorldUnloaded>(OnWorldUnloaded);
        eventBus.Unsubscribe<OnCutsceneStarted>(OnCutsceneStarted);
        eventBus.Unsubscribe<OnEnemyPlayerCollide>(OnEnemyPlayerCollide);
        eventBus.Unsubscribe<OnCutsceneFinished>(OnCutsceneFinished);
        eventBus.Unsubscribe<OnDialogTriggered>(OnDialogTriggered);
        eventBus.Unsubscribe<OnDialogFinished>(OnDialogFinished);
    }

    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("isAttacking", isAttacking);
        anim.SetBool("isDeflecting", isDeflecting);
        anim.SetBool("isDashing", isDashing);
        anim.SetBool("isMoving", IsMoving());
    }

    /// <summary>
    /// Attack and deflect timers only decrease while non-negative, so they settle slightly below
    /// zero; the attempt methods test for &lt;= 0.
    /// </summary>
    protected virtual void CheckTimers()
    {
        if (attackRateTimer >= 0)
        {
            attackRateTimer -= Time.fixedDeltaTime;
        }

        if (deflectCdTimer >= 0)
        {
            deflectCdTimer -= Time.fixedDeltaTime;
        }

        CheckActiveDuration();

        UpdateDashCharges();
    }

    private void SetIdBasedOnEntityType()
    {
        id = (int)charType;
    }

    /// <summary>
    /// Handles player movement.
    /// PRE: the speed is not 0 and the character can move.
    /// POST: Sets the player movement direction.
    /// </summary>
    protected void AttemptToMove(float x, float z)
    {
        // Any non-zero stick input is normalized to length 1, so (0.3, 0) becomes (1, 0) and
        // diagonals are not faster. Movement is built from the camera's up and right vectors and
        // then flattened by zeroing y, without renormalizing afterwards. During a dash, input is
        // ignored so the dash keeps its direction.
        if (basicStats.canMove && !isDashing)
        {
            if (x != 0 || z != 0)
            {
                Vector2 xzDir = new Vector2(x, z);
                Vector2 result = 1 / xzDir.magnitude * xzDir;
                x = result.x;
                z = result.y;
            }
            this.movement = Camera.main.transform.up.normalized * z + Camera.main.transform.right.normalized * x;
            this.movement.y = 0;
        }
    }

    /// <summary>
    /// Applies the player movement with the current player speed.
    /// </summary>
    private void ApplyMovement()
    {
        // A dash replaces the walking speed and removes the constant -3 downward velocity, so
        // dashes stay level.
        float speed = isDashing ? dashStats.speed : GetCurrentSpeed();
        float fallSpeed = isDashing ? 0f : -3f;

        // A dash without input goes where the character faces; this also makes IsMoving true from
        // then on.
        if (isDashing && !IsMoving())
        {
            movement = rotationRoot.transform.forward;
        }

        rb.velocity = new Vector3(movement.x * speed, fallSpeed, movement.z * speed);
    }

    /// <summary>
    /// Sends multiple rays to check if the player can move up a slope.
    /// </summary>
    /// <param name="numRaysX">Num of rays to check horizontal angle.</param>
    /// <param name="angleWindow">Angle of the window to check.</param>
    /// <param name="numRaysY">Num of rays to check vertical space.</param>
    /// <param name="rayDistance">Max distance of the rays to check.</param>
    protected void ClimbSteps(int numRaysX, float angleWindow, int numRaysY, float rayDistance)
    {
        // Needs numRaysX of at least 2. With the call in FixedUpdate (3 rays, 45 degrees), the
        // step is 22.5, so rays fan out at -22.5, 0 and 22.5 degrees around movement. Levels sit
        // at heights 0.05, 0.25, 0.45 and so on, and each ray is 1 unit long against the Floor
        // layer.
        float angleWindowStep = angleWindow / (numRaysX - 1);
        float angleWindowStart = angleWindow * -0.5f;

        Vector3 rayOrigin;
        bool foundHit = false;
        bool foundHitLevelY0 = false;

        for (int numY = 0; numY < numRaysY; numY++)
        {
            rayOrigin = transform.position + new Vector3(0, rayDistance * numY + 0.05f, 0);
            for (int numX = 0; numX < numRaysX; numX++)
            {
                Vector3 dir = Quaternion.AngleAxis(angleWindowStart + angleWindowStep * numX, Vector3.up) * movement;

                RaycastHit hit;
                if (Physics.Raycast(rayOrigin, dir, out hit, 1, 1 << LayerMask.NameToLayer("Floor")))
                {
                    foundHit = true;
                    break;
                }
            }

            // foundHitLevelY0 holds the previous level's result. If the bottom level (0.05) hits
            // floor and the next (0.25) is clear, the player is raised by 0.25, the height of the
            // first clear level rather than the exact obstacle top.
            if (foundHitLevelY0 && !foundHit)
            {
                transform.position += Vector3.up * (rayDistance * numY + 0.05f);
                return;
            }
            // Carries this level's result upward so each level is compared only with the one
            // directly below.
            foundHitLevelY0 = foundHit;
            foundHit = false;
        }
    }

    /// <summary>
    /// Rotates the player sprite according to the movement input.
    /// PRE: the sprite is not null and the player can rotate.
    /// POST: the sprite rotates with the correct player rotation.
    /// </summary>
    protected virtual void Rotate()
    {
        if (basicStats.canRotate)
        {
            if (IsMoving() || lookAtTarget)
            {
                Vector3 dir = lookAtTarget ? (target - transform.position).normalized : movement;
                dir.y = 0;

                // Lerps with factor 20 × deltaTime, about a third of the remaining angle per frame
                // at 60 fps.
                rotationRoot.transform.rotation = Quaternion.Lerp(rotationRoot.transform.rotation, Quaternion.LookRotation(dir), 20 * Time.deltaTime);
            }
        }
    }

    private void UpdateTarget()
    {
        // The controller takes its aim point from the input manager's aim helper; the mouse
        // raycasts up to 100 units against the "Mouse Raycast" layer. If that ray misses, hit
        // keeps its default and the target becomes the world origin.
        if (inputManager.UsingController())
        {
            target = inputManager.GetPlayerAim().GetPosition(this);
        }
        else
        {
            Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 100, LayerMask.GetMask("Mouse Raycast"));
            target = new Vector3(hit.point.x, hit.point.y, hit.point.z);
        }
    }

    public override void StopMovement()
    {
        base.StopMovement();
        rb.velocity = Vector3.zero;
        movement = Vector3.zero;
        // Clearing isDashing here does not stop the Dash coroutine, which still publishes
        // OnPlayerDashFinished when its wait ends.
        isDashing = false;
    }

    protected virtual void AttemptToAttack(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        if (context.performed && basicStats.canAttack)
        {
            // Attack and deflect exclude each other. Clicking within 1.5 units of firePoint starts
            // nothing. This method only enters the attack state and snaps facing; damage is dealt
            // when Attack is called.
            if (!isAttacking && !isDeflecting && attackRateTimer <= 0)
            {
                if((target - firePoint.position).magnitude > 1.5f){
                    isAttacking = true;
                    SetCanRotate(false);
                    Vector3 targetDir = target - transform.position;
                    targetDir.y = 0;
                    rotationRoot.transform.rotation = Quaternion.LookRotation(targetDir);
                }
            }
        }
    }

    /// <summary>
    /// Method controlled by attack animation; creates a player bullet bullet pool and spawns it.
    /// Sets the redirection of the bullet and its damage.
    /// </summary>
    public virtual void Attack() { }

    /// <summary>
    /// Method to end the attack state, controlled by attack animation.
    /// </summary>
    public virtual void EndAttack()
    {
        // The attack-rate cooldown starts here, at the end of the attack, not when it began, and
        // rotation is unlocked again.
        isAttacking = false;
        attackRateTimer = GetCurrentAttackRate();
        SetCanRotate(true);
    }

    protected virtual void AttemptToDeflect(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        if (context.performed && deflectStats.canDeflect)
        {
            // Mirrors AttemptToAttack: the deflect state starts and facing snaps to the target,
            // but the area is only enabled when Deflect is called.
            if (!isAttacking && !isDeflecting && deflectCdTimer <= 0)
            {
                isDeflecting = true;
                SetCanRotate(false);
                Vector3 targetDir = target - transform.position;
                targetDir.y = 0;
                rotationRoot.transform.rotation = Quaternion.LookRotation(targetDir);
            }
        }
    }

    /// <summary>
    /// Deflect magic box ray, how the deflect works 
    /// </summary>
    public virtual void Deflect()
    {
        // Enables the deflect area aligned to the current facing; this method does not disable it
        // again.
        deflect.gameObject.SetActive(true);
        deflect.transform.rotation = rotationRoot.transform.rotation;

        //Feedbacks
        audioEntity.Play("deflect");
        eventBus.Publish(new OnPlayerDeflect());
    }

    public virtual void EndDeflect()
    {
        isDeflecting = false;
        // The deflect cooldown is measured from the end of the deflect, and the per-deflect parry
        // flag is cleared.
        deflectCdTimer = deflectStats.cooldown;
        bulletDeflected = false;
        SetCanRotate(true);
    }

    protected virtual void ParryFeedback(DamageSource ds)
    {
        bulletDeflected = true;
        audioEntity.Play("deflectBullet", ds.GetPosition());
        eventBus.Publish(new OnPlayerParry(ds));
    }

    private void UpdateDashCharges()
    {
        // While any charge is missing the timer runs down. Each expiry asks for dashCharges.Length
        // charges, which IncreaseDashCharge clamps, so all missing charges return at once: with 3
        // slots and 1 left, both return together.
        if (dashStats.currCharges < dashStats.maxCharges)
        {
            dashRegenTimer -= Time.fixedDeltaTime;
            if (dashRegenTimer <= 0)
            {
                IncreaseDashCharge(dashCharges.Length);
                ResetDashRegenTimer();
            }
        }
    }

    public void IncreaseDashCharge(int charges)
    {
        // Clamps to the free slots: with 3 slots, 1 filled and 5 requested, charges becomes 2 and
        // the feedbacks for slots 1 and 2 play.
        if (dashStats.currCharges + charges > dashCharges.Length)
        {
            charges = dashCharges.Length - dashStats.currCharges;
        }

        for (int i = dashStats.currCharges; i < dashStats.currCharges + charges; i++)
        {
            dashCharges[i].PlayFeedbacks();
        }

        dashStats.currCharges += charges;
    }

    private void AttemptToDash(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        if (context.performed && basicStats.canMove && dashStats.canDash && !isDashing && dashStats.currCharges > 0 && !alteredStates.IsRooted())
        {
            // The count is decremented first, so the index points at the slot just emptied.
            // Resetting the regen timer means every dash restarts the countdown.
            dashStats.currCharges--;
            dashCharges[dashStats.currCharges].PlayFeedbacks();
            ResetDashRegenTimer();
            StartCoroutine(Dash());
        }
    }

    protected virtual IEnumerator Dash()
    {
        // Distance grows by speedIncrement percent and is divided by dash speed. For example,
        // distance 5, increment 20 and speed 25 give (5 + 1) / 25 = 0.24 s of dash and 0.34 s of
        // invulnerability.
        float dashTime = (dashStats.distance + (dashStats.distance * basicStats.speedIncrement * 0.01f)) / dashStats.speed;

        isDashing = true;
        ApplyInvencibility(dashTime + DashInvTime);

        eventBus.Publish(new OnPlayerDash());
        audioEntity.Play("dash");
        particles.dashForward.Play(true);
        particles.dashForward.transform.rotation = rotationRoot.transform.rotation;

        yield return new WaitForSeconds(dashTime);

        isDashing = false;
        eventBus.Publish(new OnPlayerDashFinished());
    }

    private void ResetDashRegenTimer()
    {
        dashRegenTimer = GetCurrentDashRegen();
    }

    /// <summary>
    /// Checks when active is fully charged and uses it by button input.
    /// </summary>
    protected virtual void AttemptToUseActive(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        // Needs a full charge, the active allowed, and no active already running.
        if (context.performed && canUseActive && !activeEnabled && currActiveCharge >= MaxActiveCharge)
        {
            UseActive();
        }
    }

    protected virtual void UseActive()
    {
        // Charge is not consumed here; DisableActive zeroes it when the duration ends.
        activeEnabled = true;
        activeTimer = activeDuration;
        audioEntity.Play("activeSkill");
        eventBus.Publish(new OnPlayerActiveUsed());
    }

    /// <summary>
    /// Updates the duration of active to deactivate it while active.
    /// </summary>
    private void CheckActiveDuration()
    {
        if (!activeEnabled)
        {
            return;
        }

        // This runs from FixedUpdate via CheckTimers, where Time.deltaTime returns the fixed step.
        // The HUD bar shows the remaining time against the full duration while active.
        activeTimer -= Time.deltaTime;
        UpdateActiveUI(activeTimer, activeDuration) ;

        if (activeTimer <= 0)
        {
            DisableActive();
        }
    }

    public virtual void DisableActive()
    {
        activeEnabled = false;
        // Zeroing the charge here is what consumes the active, and the HUD bar switches back to
        // showing charge.
        currActiveCharge = 0;

        UpdateActiveUI(currActiveCharge, MaxActiveCharge);
        eventBus.Publish(new OnPlayerActiveFinished());
    }

    /// <summary>
    /// This method is called in DamageSource.cs when the Player has preformed damage when collides against the enemy
    /// </summary>
    /// <param name="toMax">Fills the charge completely.</param>
    public void ChargeActive(bool toMax = false)
    {
        // No charge is gained while the active runs or is disabled. Each call adds activeCharge ×
        // (1 + activeChargeIncrement/100), for example 10 with 50 percent gives 15, and the total
        // is not capped: 95 + 15 = 110. Only toMax lands exactly on the maximum.
        if (canUseActive && !activeEnabled && currActiveCharge < MaxActiveCharge)
        {
            currActiveCharge += toMax ? (MaxActiveCharge - currActiveCharge) : activeCharge + (activeCharge * activeChargeIncrement * 0.01f);
            
           UpdateActiveUI(currActiveCharge, MaxActiveCharge);
            if (currActiveCharge >= MaxActiveCharge)
            {
                particles.activeReady.Play();
                audioEntity.Play("aSkillReady");
                eventBus.Publish(new OnPlayerActiveReach());
            }
        }
    }
    public void UpdateActiveUI(float curr, float max)
    {
        RunManager.Instance.GetUIManager().GetHudUI().UpdateActiveBar(curr, max);
    }
    public void ReceiveDamage(DamageSource damageSource)
    {
        if (canReceiveDamage)
        {
            // Tick hits skip the invincibility window, so damage over time can land repeatedly.
            Ouch(damageSource, damageSource.GetDamage(), damageSource.GetHitType() != HitType.Tick);
        }
    }

    public void ForceReceiveDamage(float damageReceived, bool trueDamage)
    {
        // trueDamage bypasses the canReceiveDamage check. The hit uses a generic enemy damage
        // source and always grants invincibility.
        if (canReceiveDamage | trueDamage)
        {
            Ouch(RunManager.Instance.GetForcedDS(Source.Enemy), damageReceived, true);
        }
    }

    private void Ouch(DamageSource damageSource, float damageReceived, bool applyInvencibility)
    {
        // Order matters: guards, then the AdrenalRush dodge, then force field, reduction,
        // invincibility and finally health.
        if (godMode || basicStats.currentHealth <= 0 || damageReceived <= 0)
        {
            return;
        }

        //USING DNA COMPATIBILITY
        List<int> values;
        // Dodge chance is values[0] × missing health fraction. With values[0] = 30 and health
        // 25/100, the threshold is 22.5, so rolls 0 to 22 (23 of 100) cancel the hit entirely.
        if(dnaUpgrades.IsEquipped((int)DNAEffect.AdrenalRush, false, out values)){
            int probability = values[0];
            if(Random.Range(0, 100) < probability * (1 - (GetCurrentHealth() / GetMaxHealth()))){
                return;
            }
        }

        // A force field absorbs the whole hit, removes all force fields and grants invincibility
        // without any health change or hit events.
        if (!alteredStates.HasForceField)
        {
            if (AppController.Instance.IsTrainingWorld())
            {
                damageReceived = 1;
            }
            else
            {
                // Reduction is a percent and the result is truncated: 37 damage with 25 percent
                // gives 27.75, then 27.
                damageReceived = (float) System.Math.Truncate(damageReceived - (damageReceived * damageReduction * 0.01f));
            }

            if (applyInvencibility)
            {
                ApplyInvencibility(hitInvTime);
            }

            eventBus.Publish(new OnPlayerHit(this, damageSource));

            // A hit reduced to zero still grants invincibility and publishes OnPlayerHit, but
            // changes no health and plays no hit effects.
            if (damageReceived <= 0)
            {
                return;
            }

            basicStats.currentHealth -= damageReceived;

            if (basicStats.currentHealth <= 0)
            {
                basicStats.currentHealth = 0;

                // Revive heals by the DNA Value2 amount through Heal, so healing bonuses apply,
                // and it is consumed so it works once.
                if (revive){
                    //USING DNA COMPATIBILITY
                    Heal(dnaUpgrades.GetValue((int)DNAEffect.Revive, (int)DNAEffectType.Value2), true);
                    revive = false;
                }
                else{
                    PlayerDeath(damageSource);
                }
            }

            UpdateHealthBar();
            visualEffects.ActivateHitEffect();
            audioEntity.Play("hit");
            eventBus.Publish(new OnPlayerDamageReceived(this, damageSource, damageReceived));
        }
        else
        {
            alteredStates.RemoveAllForceFields();
            ApplyInvencibility(hitInvTime);
        }
    }

    public void ApplyInvencibility(float time)
    {
        // Each call opens its own window. A hit at 0 s (1 s window) and a dash at 0.5 s (0.34 s)
        // leave the player vulnerable again only at 1.0 s.
        StartCoroutine(CheckInvencibility(time));
    }

    private IEnumerator CheckInvencibility(float time)
    {
        invencibilities++;
        canReceiveDamage = false;
        // A time of 0 opens a window that never closes by itself; only RemoveOneInvincibility or
        // ResetInvencibility will close it.
        if (time != 0)
        {
            yield return new WaitForSeconds(time);
            RemoveOneInvincibility();
        }
    }

    protected void RemoveOneInvincibility()
    {
        invencibilities--;
        canReceiveDamage = invencibilities <= 0;
    }

    protected void ResetInvencibility()
    {
        invencibilities = 0;
        canReceiveDamage = true;
    }

    public void ForceKillPlayer()
    {
        // Bypasses revive, force fields and invincibility.
        basicStats.currentHealth = 0;
        UpdateHealthBar();
        PlayerDeath(RunManager.Instance.GetForcedDS(Source.None));
    }

    protected virtual void PlayerDeath(DamageSource damageSource)
    {
        inputManager.SwitchInputMap("None", true);
        SetCanMove(false);
        StopMovement();
        canReceiveDamage = false;
        anim.SetTrigger("playerDead");
        // Cancels pending invincibility expiries and any running dash or spawn coroutine.
        StopAllCoroutines();
        particles.death.Play();
        audioEntity.Play("die");
        visualEffects.SetPlayerDissolveEffect(false);
        visualEffects.ActivatePlayerDissolveEffect(0.5f);
        RunManager.Instance.FinishRun(true, damageSource, 3);
    }

    public override void Heal(float healthToAdd, bool revived = false)
    {
        // Adds healIncrement percent with a floor of 1, so 0.4 with no bonus still heals 1.
        healthToAdd += healthToAdd * healIncrement * 0.01f;

        if (healthToAdd < 1)
        {
            healthToAdd = 1;
        }

        //USING DNA COMPATIBILITY
        List<int> values;
        // Overheal spawns cells for the overflow above max health: at 90/100 healing 20 with
        // values[0] = 2, the overflow is 10 and 20 cells spawn. The overflow is truncated to an
        // int before multiplying.
        if(dnaUpgrades.IsEquipped((int)DNAEffect.Overheal, false, out values) && GetCurrentHealth() + healthToAdd > GetMaxHealth()){
            int nCells = ((int)(GetCurrentHealth() + healthToAdd - GetMaxHealth())) * values[0];
            RunManager.Instance.GetParticleManager().SpawnCellParticles(transform.position, nCells);
        }

        base.Heal(healthToAdd, revived);
        // The displayed amount includes the bonus and is truncated to an int.
        RunManager.Instance.GetParticleManager().DisplayRewardQuantity((int)healthToAdd, RewardItemType.Health, GetPosition());
        particles.healthPickUp.Play();
        eventBus.Publish(new OnPlayerHeal(GetCurrentHealth(), revived));
    }

    public void HealPercentatge(float healthToAddPerc, bool revived = false)
    {
        // Percent of max health: with max 120 and 25 percent, 30 is passed to Heal, which then
        // applies its own bonus.
        float healthToAdd = GetMaxHealth() * healthToAddPerc * 0.01f;

        Heal(healthToAdd, revived);
    }


    public void LoseHealth(float healthToLose)
    {
        // Only truncates and subtracts; none of Ouch's guards, reductions or invincibility apply.
        visualEffects.ActivateHitEffect();
        audioEntity.Play("hit");
        basicStats.currentHealth -= (float)System.Math.Truncate(healthToLose);
        UpdateHealthBar();
    }

    public override void UpdateHealthBar()
    {
        //Update HUD
        RunManager.Instance.GetUIManager().GetHudUI().UpdateHealthBar(basicStats.currentHealth, GetMaxHealth());
        RunManager.Instance.GetUIManager().GetHudUI().UpdateReviveIcon(revive);
    }

    public virtual void Spawn()
    {
        // isSpawning blocks re-entry and pauses Update and the timers until EndSpawn. The object
        // is activated first because coroutines cannot start on an inactive GameObject.
        if (!isSpawning)
        {
            isSpawning = true;
            gameObject.SetActive(true);
            StartCoroutine(SpawnAnimation(0.5f, 0.2f));
        }
    }

    /// <summary>
    /// This player also receives the OnCutsceneStarted it publishes, which stops movement and
    /// blocks damage. After 0.5 s the spawn particles play, after another 0.2 s the mesh and Spawn
    /// animation appear, and 0.2 s later the shockwave starts.
    /// </summary>
    protected IEnumerator SpawnAnimation(float delayStartSpawn, float delayActivateMesh)
    {
        // Publish start to ensure the player can see
        eventBus.Publish(new OnCutsceneStarted());

        yield return new WaitForSeconds(delayStartSpawn);

        particles.spawn.Play();
        audioEntity.Play("spawn");

        yield return new WaitForSeconds(delayActivateMesh);

        mesh.SetActive(true);
        anim.Play("Spawn");

        yield return new WaitForSeconds(0.2f);

        RunManager.Instance.GetEffectManager().StartShockWave(transform.position);
    }

    public virtual void EndSpawn()
    {
        canReceiveDamage = true;
        dashFeedbackRoot.SetActive(true);
        isSpawning = false;
        // This player's OnCutsceneFinished handler re-enables movement and damage in response to
        // this message.
        eventBus.Publish(new OnCutsceneFinished("Game"));
        eventBus.Publish(new OnPlayerSpawn(this));
    }

    //EVENTS

    protected virtual void OnEnemyPlayerCollide(OnEnemyPlayerCollide eventData)
    {
        // The contact reduction stacks with damageReduction in Ouch: 40 with 25 percent contact
        // reduction becomes 30 before the general reduction is applied.
        float finalDamage = eventData.Damage - (eventData.Damage * contactDamageReduction * 0.01f);
        ForceReceiveDamage(finalDamage, false);
    }

    protected virtual void OnDamageSourcePlayerCollide(OnDamageSourcePlayerCollide eventData)
    {
        DamageSource ds = eventData.DamageSource;
        // Only this player's hitbox and enemy-owned sources count. A non-piercing enemy projectile
        // is destroyed only when damage can currently be taken, so during invincibility it passes
        // through.
        if (eventData.PlayerHitbox == hitBox && ds.GetSource() == Source.Enemy)
        {
            if (canReceiveDamage && ds.GetDamage() > 0 && ds.GetDamageType() == DamageType.Projectile)
            {
                // The cast assumes every Projectile-type damage source is a ProjectileBehaviour.
                ProjectileBehaviour projectile = (ProjectileBehaviour)ds;
                if (!projectile.IsPiercing())
                {
                    projectile.Destroy();
                }
            }
            ReceiveDamage(ds);
        }
    }

    protected virtual void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        DamageSource ds = eventData.DamageSource;
        if (eventData.DeflectorCollider == deflect.GetDeflectorTrigger() && ds.gameObject.activeSelf && ds.GetDamageType() == DamageType.Projectile)
        {
            ProjectileBehaviour pj = (ProjectileBehaviour)ds;

            // Each projectile can be deflected by the player only once.
            if (pj.IsDeflectable() && !pj.IsDeflectedByPlayer())
            {
                Vector3 pFireDir = target - transform.position;
                Vector3 bulletPDir = pj.GetPosition() - transform.position;

                Vector3 dirForAim = pFireDir;
                // If the target is farther than the bullet, the shot aims from the bullet to the
                // target. With the target 10 away and the bullet 2 away, it goes bullet to target;
                // otherwise the player-to-target direction is used.
                if (pFireDir.magnitude > bulletPDir.magnitude)
                {
                    dirForAim = target - pj.GetPosition();
                }

                // The enclosing check already requires Projectile, so this is always 2.
                float maxDistance = ds.GetDamageType() == DamageType.Projectile ? 2 : 5;
                Vector3 aimDir = autoAim.GetSphereAutoAimDirection(pj.transform.position, dirForAim, maxDistance, 20f);
                aimDir.y = 0;

                // Modifiable projectiles take the player's deflect damage and the Support
                // mutation; others keep their own damage with a mutation cast from -1.
                float damage = pj.IsModifiableByDeflect() ? GetDeflectDamage() : pj.GetDamage(true);
                MutationFamily mutation = pj.IsModifiableByDeflect() ? MutationFamily.Support : (MutationFamily)(-1);

                // Changing the source to Player before Shoot means the hitbox handler's
                // enemy-source check no longer matches this bullet.
                pj.ChangeSource(Source.Player);
                pj.SetDeflectedByPlayer(true);
                pj.Shoot(pj.transform.position, aimDir, GetCurrentDeflectBulletSpeed(), damage, mutation, true);
                ParryFeedback(pj);
            }
        }
    }

    protected virtual void OnInputMapSwitched(OnInputMapSwitched eventData)
    {
        // The Game map is enabled on every switch. Because C# events keep duplicates, two switches
        // to Game in a row would bind each handler twice.
        inputManager.GetInputMap("Game").Enable();

        if (eventData.NewInputMap == "Game")
        {
            inputManager.GetInputMap("Game").FindAction("Attack").performed += AttemptToAttack;
            inputManager.GetInputMap("Game").FindAction("Deflect").performed += AttemptToDeflect;
            inputManager.GetInputMap("Game").FindAction("Dash").performed += AttemptToDash;
            inputManager.GetInputMap("Game").FindAction("Active").performed += AttemptToUseActive;
        }
        else
        {
            StopMovement();
            inputManager.GetInputMap("Game").FindAction("Attack").performed -= AttemptToAttack;
            inputManager.GetInputMap("Game").FindAction("Deflect").performed -= AttemptToDeflect;
            inputManager.GetInputMap("Game").FindAction("Dash").performed -= AttemptToDash;
            inputManager.GetInputMap("Game").FindAction("Active").performed -= AttemptToUseActive;
        }
    }

    private void OnRoomStarted(OnRoomStarted eventData)
    {
        // Entering any room except the first runs the pet's room entry.
        if (!eventData.FirstRoom)
        {
            RunManager.Instance.EnterRoomWithPet();
        }
    }

    private void OnRoomUnloaded(OnRoomUnloaded eventData)
    {
        // The active is cancelled before deactivation, and deactivation then runs OnDisable.
        if (activeEnabled)
        {
            DisableActive();
        }
        gameObject.SetActive(false);
    }

    private void OnWorldUnloaded(OnWorldUnloaded eventData)
    {
        if (activeEnabled)
        {
            DisableActive();
        }
        gameObject.SetActive(false);
    }

    private void OnCutsceneStarted(OnCutsceneStarted eventData)
    {
        // Cutscenes and dialogs freeze movement and block damage.
        StopMovement();
        SetCanMove(false);
        canReceiveDamage = false;
    }

    private void OnCutsceneFinished(OnCutsceneFinished eventData)
    {
        // Damage is re-enabled without consulting the invincibility counter.
        SetCanMove(true);
        canReceiveDamage = true;
    }

    private void OnDialogTriggered(OnDialogTriggered eventData)
    {
        StopMovement();
        SetCanMove(false);
        canReceiveDamage = false;
    }

    private void OnDialogFinished(OnDialogFinished eventData)
    {
        SetCanMove(true);
        canReceiveDamage = true;
    }

    public void SetCanDeflect(bool newState)
    {
        deflectStats.canDeflect = newState;
    }

    public void SetCanDash(bool newState)
    {
        dashStats.canDash = newState;
    }

    public void SetCanUseActive(bool newState)
    {
        canUseActive = newState;
        // Disabling clears the stored charge, the bar and the active particle; enabling leaves any
        // charge as is.
        if (!newState)
        {
            currActiveCharge = 0;
            UpdateActiveUI(currActiveCharge, MaxActiveCharge);
            RunManager.Instance.GetParticleManager().StopPlayerActiveParticle();
        }
    }
    //SETTERS & GETTERS
    public Transform GetRotationRoot()
    {
        return rotationRoot.transform;
    }

    public PlayerAlteredStates GetAlteredStates()
    {
        return alteredStates;
    }

    public Vector3 GetMovement()
    {
        return movement;
    }

    public bool IsMoving()
    {
        return movement != Vector3.zero;
    }

    public CharacterType GetCharacterType()
    {
        return charType;
    }

    public DeflectStats GetDeflectStats()
    {
        return deflectStats;
    }

    public DashStats GetDashStats()
    {
        return dashStats;
    }

    public PlayerParticles GetParticles()
    {
        return particles;
    }

    public bool IsActiveCharged()
    {
        return currActiveCharge >= MaxActiveCharge; 
    }

    public void SetCanReceiveDamage(bool newState)
    {
        canReceiveDamage = newState;
    }

    public GameObject GetDashFeedbackRoot()
    {
        return dashFeedbackRoot;
    }

    public void IncreaseDeflectDamage(float percent)
    {
        deflectStats.damageIncrement += percent;
    }

    public void IncreaseDeflectBulletSpeed(float percent)
    {
        deflectStats.bulletSpeedIncrement += percent;
    }

    public void ReduceContactDamage(int percent)
    {
        contactDamageReduction += percent;
    }

    public void ReduceDashRegen(int percent)
    {
        dashStats.regenTimeReduction += percent;
    }

    public void IncreaseWeaponDamage(int percent)
    {
        weaponDamagePerc += percent;
    }

    public float GetBaseAttackDamage()
    {
        // Percent increment on base damage: 100 with an increment of 50 gives 150.
        return basicStats.damage + (basicStats.damage * basicStats.damageIncrement * 0.01f);
    }

    public float GetBaseDeflectDamage()
    {
        return deflectStats.damage + (deflectStats.damage * deflectStats.damageIncrement * 0.01f);
    }

    protected float GetDeflectDamage()
    {
        // Scales by deflectDamagePerc: a base of 100 with a 20 percent increment is 120, and at
        // 150 percent that becomes 180.
        return GetBaseDeflectDamage() * deflectDamagePerc * 0.01f;
    }

    public float GetCurrentDeflectBulletSpeed()
    {
        return deflectStats.bulletSpeed + (deflectStats.bulletSpeed * deflectStats.bulletSpeedIncrement * 0.01f);
    }

    protected float GetCurrentDashRegen()
    {
        // 2 s with a 25 percent reduction gives 1.5 s; at 100 percent or more the result is 0 or
        // less and a charge returns on every tick.
        return dashStats.regenTime - (dashStats.regenTime * dashStats.regenTimeReduction * 0.01f);
    }

    public List<DamageSource> GetMainWeapons()
    {
        return mainWeapons;
    }
    public GameObject GetMesh()
    {
        return mesh;
    }

    public bool HasRevive()
    {
        return revive;
    }
    public void SetDashDistance(float newDistance)
    {
        dashStats.distance = newDistance;
    }
    
    public void SetHitInvTime(float newTime)
    {
        hitInvTime = newTime;
    }

    public float GetHitInvTime()
    {
        return hitInvTime;
    }
    public float GetBaseMaxHealth()
    {
        return basicStats.health + (basicStats.health * basicStats.healthIncrement * 0.01f);
    }

    public override float GetMaxHealth()
    {
        // For example, base 100, healthIncrement 20 and healthPerc 150 give round(120 × 1.5) =
        // 180.
        return Mathf.Round(GetBaseMaxHealth() * healthPerc * 0.01f);
    }

    public void IncreaseMaxHealth(float perc, bool modifyCurrentHealth)
    {
        // Max health is measured before and after the change. With modifyCurrentHealth, current
        // health shifts by the difference (80 of 100 becomes 100 of 120 after +20). It is then
        // clamped to the new max, and a result of 0 or less kills the player without revive.
        float prevHealth = GetMaxHealth();
        basicStats.healthIncrement += perc;
        float newHealth = GetMaxHealth();

        if (modifyCurrentHealth)
        {
            basicStats.currentHealth += Mathf.Round(newHealth - prevHealth);
        }

        if (basicStats.currentHealth > GetMaxHealth())
        {
            basicStats.currentHealth = GetMaxHealth();
        }

        if (basicStats.currentHealth <= 0f)
        {
            ForceKillPlayer();
        }
        else
        {
            UpdateHealthBar();
        }
    }

    public bool IsActiveAbilityEnabled()
    {
        return activeEnabled;
    }

    public void IncreaseHealing(int perc)
    {
        healIncrement += perc;
    }

    public void IncreaseActiveCharge(int perc)
    {
        activeChargeIncrement += perc;
    }

    public AreaBehaviour GetDeflect()
    {
        return deflect;
    }
}
