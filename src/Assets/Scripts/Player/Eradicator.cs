/*
 * Drives the boomerang-throwing player character. At startup it builds a pool of boomerang damage
 * sources. Normally one fewer boomerang than currBoomerangs may fly, and all of them may fly while
 * the active ability is on. It shows or hides the in-hand mesh and turns a movement speed boost on
 * or off as boomerangs leave and return. Attack throws a pooled boomerang at target and
 * OnGrabBoomerang handles a catch. Deflector hits collect boomerangs into deflectedBoomerangs, and
 * a coroutine relaunches the whole batch at the end of the frame. The number in flight is
 * recounted from the pooled objects' active state each time it is needed rather than stored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class Eradicator : PlayerBehaviour
{
    // configs
    #region Stats

    private BoomerangStats boomerangStats;
    #endregion

    /// <summary>
    /// Every pooled boomerang, filled once in Initialize; the in-flight count is derived from which
    /// of these are active in the hierarchy.
    /// </summary>
    private List<BoomerangBehaviour> boomerangs;
    /// <summary>
    /// Boomerangs caught by this player's deflector and waiting for DeflectMultipleBoomerangs to
    /// relaunch them; emptied after each relaunch.
    /// </summary>
    private List<BoomerangBehaviour> deflectedBoomerangs;
    /// <summary>
    /// Angle in degrees between deflected boomerangs in the fan built by DeflectMultipleBoomerangs.
    /// </summary>
    private float boomerangDeviation;
    /// <summary>
    /// Percentage passed to IncreaseSpeed while the boost is on, read from playerData in
    /// Initialize.
    /// </summary>
    private int speedBoostPerc;

    /// <summary>
    /// Set while DeflectMultipleBoomerangs is waiting, so deflections in the same frame join one
    /// batch instead of starting more coroutines.
    /// </summary>
    private bool coroutineRunning;
    /// <summary>
    /// Records whether speedBoostPerc is currently applied, so ApplySpeedBoost adds and removes it
    /// at most once each.
    /// </summary>
    private bool speedBoost;

    // ATTRIBUTES
    private int currBoomerangs = 2;
    [Header("ERADICATOR")]
    [SerializeField] private ParticleSystem startActive;
    [SerializeField] private ParticleSystem activeLoop;
    [SerializeField] List<GameObject> boomerangDS = default;
    [SerializeField] List<GameObject> boomerangMeshes = default;

    /// <summary>
    /// Pool id read back from the boomerang damage source, used to fetch boomerangs from
    /// poolManager.
    /// </summary>
    private int boomerangId;

    // ***** GENERIC METHODS ***** //

    #region Generic Methods

    public override void Initialize()
    {
        base.Initialize();

        // Renovamos la lista de antes de entrar
        deflectedBoomerangs = new List<BoomerangBehaviour>();
        boomerangs = new List<BoomerangBehaviour>();

        // playerData.variables is read by position, indices 0 to 7 feeding the fields below, so
        // the data asset must keep this order.
        boomerangStats.size = playerData.variables[0];
        boomerangStats.timeFloating = playerData.variables[1];
        boomerangStats.travelDistance = playerData.variables[2];
        boomerangStats.forwardSpeed = playerData.variables[3];
        boomerangStats.backwardSpeed = playerData.variables[4];
        boomerangDeviation = playerData.variables[5];
        activeDuration = playerData.variables[6];
        speedBoostPerc = (int) playerData.variables[7];

        // The prefab is chosen by skinId and sized before it is registered with the pool, and its
        // id is read after registration.
        DamageSource damageSource = Instantiate(boomerangDS[skinId], entityRoot).GetComponent<DamageSource>();
        damageSource.SetSize(boomerangStats.size);
        poolManager.AddDamageSource(damageSource.gameObject, 3, false);
        boomerangId = damageSource.GetId();

        // The foreach casts each pooled DamageSource to BoomerangBehaviour, so every entry in this
        // pool must be one; each also counts as a main weapon for the base class.
        foreach (BoomerangBehaviour boomerangBehaviour in poolManager.GetAllDamageSources(boomerangId))
        {
            boomerangs.Add(boomerangBehaviour);
            mainWeapons.Add(boomerangBehaviour);
        }

        // Unsubscribed again in OnDestroy.
        eventBus.Subscribe<OnGrabBoomerang>(OnGrabBoomerang);
    }

    #endregion

    #region Monobehaviour's Methods

    protected override void OnDisable()
    {
        base.OnDisable();
        // Removes any boost and shows the in-hand mesh so the character comes back in its default
        // state when re-enabled.
        ApplySpeedBoost(false);
        EnableBoomerangMesh(true);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Eliminamos las referencias
        eventBus.Unsubscribe<OnGrabBoomerang>(OnGrabBoomerang);
    }

    #endregion

    #region Weapon Methods

    private void UpdateBoomerangMeshes()
    {
        // The held mesh is shown exactly when HasBoomerang allows another throw.
        if (HasBoomerang())
        {
            EnableBoomerangMesh(true);
        }
        else
        {
            EnableBoomerangMesh(false);
        }
    }

    // ATAQUE

    // Metodo que llama todo lo del ataque
    protected override void AttemptToAttack(InputAction.CallbackContext context)
    {
        // Throws are capped by boomerangAllowed: with currBoomerangs at 2, one boomerang may be
        // out normally and two while the active is on; base.AttemptToAttack runs only below that
        // cap.
        int boomerangAllowed = activeEnabled ? currBoomerangs : (currBoomerangs - 1);
        if (GetCurrBoomerangsActive() < boomerangAllowed) base.AttemptToAttack(context);
    }

    public override void Attack()
    {
        // Same cap as AttemptToAttack, checked again at the moment of the throw.
        int boomerangAllowed = activeEnabled ? currBoomerangs : (currBoomerangs - 1);

        if (GetCurrBoomerangsActive() < boomerangAllowed)
        {
            // Outside the active the boost lasts while a boomerang is out and OnGrabBoomerang
            // removes it on catch; during the active UseActive has already applied it.
            if (!activeEnabled) ApplySpeedBoost(true);

            Vector3 direction = target - firePoint.position;

            DamageSource damageSource = poolManager.GetDamageSource(boomerangId);
            if (damageSource != null)
            {
                damageSource.gameObject.SetActive(true);
                (damageSource as BoomerangBehaviour).Shoot(firePoint.position, direction, GetBoomerangDamage(), MutationFamily.Damage, false);
            }

            // The held mesh is hidden after the throw; EndAttack then re-evaluates it through
            // UpdateBoomerangMeshes.
            EnableBoomerangMesh(false);
            audioEntity.Play("throwBoomerang");

            eventBus.Publish<OnPlayerAttack>(new OnPlayerAttack(damageSource));
        }
    }

    public override void EndAttack()
    {
        base.EndAttack();
        UpdateBoomerangMeshes();
    }

    public override void EndDeflect()
    {
        base.EndDeflect();
        // Deflect has no cooldown while more than one boomerang is in flight; with one or none the
        // full deflectStats.cooldown applies.
        deflectCdTimer = GetCurrBoomerangsActive() > 1 ? 0 : deflectStats.cooldown;
    }

    protected override void UseActive()
    {
        base.UseActive();

        // The boost stays on for the whole active; DisableActive removes it only if no boomerang
        // is out.
        ApplySpeedBoost(true);

        startActive.Play();
        activeLoop.Play();

        UpdateBoomerangMeshes();
    }

    public override void DisableActive()
    {
        base.DisableActive();
        startActive.Stop();
        activeLoop.Stop();

        // With a boomerang still out the boost stays on, and OnGrabBoomerang removes it on catch.
        if (GetCurrBoomerangsActive() == 0) ApplySpeedBoost(false);
        // When every boomerang is out, the one at index currBoomerangs - 1 is disabled and set
        // Idle, bringing the count back toward the out-of-active allowance.
        if (GetCurrBoomerangsActive() == currBoomerangs)
        {
            boomerangs[currBoomerangs - 1].Disable();
            boomerangs[currBoomerangs - 1].SetState(BoomerangState.Idle);
        }

        UpdateBoomerangMeshes();
    }

    private IEnumerator DeflectMultipleBoomerangs()
    {
        coroutineRunning = true;
        // Waiting for the end of the frame lets every deflector collision from the same frame add
        // its boomerang before the batch is relaunched.
        yield return new WaitForEndOfFrame();

        // A single boomerang goes straight at target with the deflect flag set.
        if (deflectedBoomerangs.Count == 1)
        {
            deflectedBoomerangs[0].Shoot(firePoint.position, target - firePoint.position, GetBoomerangDamage(), MutationFamily.Damage, true);
            ParryFeedback(deflectedBoomerangs[0]);
        }
        else
        {
            // Offsets alternate sides and widen every second boomerang: rotation runs -1, 1, -2,
            // 2, -3, so with boomerangDeviation 10 the angles are -10, 10, -20, 20, -30 degrees
            // about Vector3.up.
            int rotation = 1;
            for (int i = 0; i < deflectedBoomerangs.Count; i++)
            {
                rotation *= -1;
                Vector3 inputDirection = Quaternion.AngleAxis(boomerangDeviation * rotation, Vector3.up) * (target - firePoint.position);
                deflectedBoomerangs[i].Shoot(firePoint.position, inputDirection, GetBoomerangDamage(), MutationFamily.Damage, true);
                ParryFeedback(deflectedBoomerangs[i]);
                if (i % 2 != 0) rotation++;
            }
        }
        coroutineRunning = false;
        // The batch is emptied so the next deflection starts a fresh one.
        deflectedBoomerangs.Clear();
    }

    #endregion

    #region Animator Methods

    protected override void PlayerDeath(DamageSource damageSource)
    {
        base.PlayerDeath(damageSource);
        EnableBoomerangMesh(false);
    }

    public void EnableBoomerangMesh(bool state)
    {
        // Compares first so SetActive is called only on a real change; boomerangMeshes needs an
        // entry for skinId.
        if (boomerangMeshes[skinId].activeSelf != state) boomerangMeshes[skinId].SetActive(state);
    }

    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        // Drives the animator's held-boomerang state from the same cap that allows throws.
        anim.SetBool("hasBoomerang", HasBoomerang());
    }
    #endregion

    #region Multiple Boomerangs

    /// <summary>
    /// The speedBoost flag makes repeated calls with the same value do nothing, so with
    /// speedBoostPerc 20 the speed changes by +20 once and -20 once, never stacking.
    /// </summary>
    private void ApplySpeedBoost(bool apply)
    {
        if (apply && !speedBoost)
        {
            IncreaseSpeed(speedBoostPerc);
            speedBoost = true;
        }

        if (!apply && speedBoost)
        {
            IncreaseSpeed(-speedBoostPerc);
            speedBoost = false;
        }
    }

    #endregion

    #region Event Methods

    protected override void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        base.OnDamageSourceDeflectorCollide(eventData);
        DamageSource damageSource = eventData.DamageSource;

        // Only boomerangs hitting this player's own deflector trigger are caught; other damage
        // types and other deflectors get only the base handling.
        if (eventData.DeflectorCollider == this.deflect.GetDeflectorTrigger() &&
            damageSource.GetDamageType() == DamageType.Boomerang)
        {
            BoomerangBehaviour boomerang = damageSource as BoomerangBehaviour;
            // Set Idle before queueing; DeflectMultipleBoomerangs relaunches it through Shoot with
            // the deflect flag true.
            boomerang.SetState(BoomerangState.Idle);
            deflectedBoomerangs.Add(boomerang);
            // One coroutine per batch; later hits in the same frame only append to the list.
            if (!coroutineRunning) StartCoroutine(DeflectMultipleBoomerangs());
        }
    }

    private void OnGrabBoomerang(OnGrabBoomerang eventData)
    {
        // During the active the boost is kept; outside it a catch ends the boost.
        if (!activeEnabled) ApplySpeedBoost(false);
        UpdateBoomerangMeshes();
        // Resets the attack rate timer to the full current rate, so a throw cannot follow a catch
        // at once.
        attackRateTimer = GetCurrentAttackRate();
        audioEntity.Play("recoverBoomerang");
    }

    #endregion
    #region Set and Get

    public List<BoomerangBehaviour> GetBoomerangs() { return boomerangs; }

    public int GetCurrBoomerangsActive()
    {
        int count = 0;

        // A boomerang counts as out when its pooled object is active in the hierarchy.
        foreach (BoomerangBehaviour boomerang in boomerangs)
        {
            if (boomerang.gameObject.activeInHierarchy) count++;
        }

        return count;
    }

    public bool HasBoomerang()
    {
        int boomerangAllowed = activeEnabled ? currBoomerangs : (currBoomerangs - 1);
        return GetCurrBoomerangsActive() < boomerangAllowed;
    }

    /// <summary>
    /// True only when all currBoomerangs are out, which the cap in Attack permits only while the
    /// active is on.
    /// </summary>
    public bool ActiveBoomerangUsed() { return GetCurrBoomerangsActive() == currBoomerangs; }

    // Stats Setters and Getters
    public BoomerangStats GetBoomerangStats() { return boomerangStats; }
    /// <summary>
    /// DisableActive indexes boomerangs with currBoomerangs - 1, so this must not exceed the number
    /// of pooled boomerangs.
    /// </summary>
    public void SetNumBoomerangs(int num) { currBoomerangs = num; }

    public void SetBoomerangFwdSpeed(float speed) { boomerangStats.forwardSpeed = speed; }

    public void SetBoomerangTravelDist(float distance) { boomerangStats.travelDistance = distance; }

    /// <summary>
    /// Scales base damage by weaponDamagePerc as a percentage: base 10 with 150 gives 15.
    /// </summary>
    private float GetBoomerangDamage() { return GetBaseAttackDamage() * weaponDamagePerc * 0.01f; }
    #endregion
}
