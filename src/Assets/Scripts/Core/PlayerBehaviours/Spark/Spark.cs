/*
 * Runs a player whose weapon is a ring of orbs circling it plus a pool of orbs it fires.
 * CreateRotatingOrbs builds the ring orbs, EnableRotatingOrbs shows or hides them in counts, and
 * FixedUpdate eases them between a rest radius and an orbit radius. Holding Attack past HoldDelay
 * moves the ring to the orbit radius, speeds its spin and makes it deal damage until release. An
 * orb touching the deflect area is disabled and a pooled orb is fired. A grabbed orb leaves
 * shootOrbs and re-enables one ring orb, and Attack recalls all fired orbs.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class Spark : PlayerBehaviour
{
    [Header("SPARK")]
    [SerializeField] private GameObject orbDS;
    [SerializeField] private CurveRotation rotatingRoot;
    [SerializeField] private AreaBehaviour orbDeflect;
    [SerializeField] private ParticleSystem recallOrbsPS;
    [SerializeField] private ParticleSystem sparkOrbitPS;
    [SerializeField] private AreaBehaviour activeDS;

    /// <summary>
    /// Orbs fired from the pool that have not yet been grabbed back.
    /// </summary>
    private List<OrbBehaviour> shootOrbs;
    /// <summary>
    /// Ring orbs instantiated under rotatingRoot. They are created hidden and are also listed in
    /// mainWeapons.
    /// </summary>
    private List<OrbBehaviour> rotatingOrbs;

    private SparkOrbStats orbStats;
    public int RecalledOrbExtraDamage { get; set; }

    private int numRotateOrbs;
    /// <summary>
    /// Extra ring orbs added by IncreaseNumOrbs on top of numRotateOrbs.
    /// </summary>
    private int numRotateOrbsInc = 0;
    private float rotateDistance;
    private float rotateSpeed;
    private float activeDamagePerc = 0;
    private float orbitDamagePerc = 0;
    private float orbitRotateSpeed;
    private float orbitDistance;
    /// <summary>
    /// Radius the ring eases toward; currRadius holds the radius it has reached so far.
    /// </summary>
    private float goToRadius;
    private float currRadius = 0;

    private int orbId;

    private const float ActiveTickTime = 0.25f;

    private bool holdingAttack;
    /// <summary>
    /// Seconds that Attack must be held before orbit mode starts.
    /// </summary>
    private const float HoldDelay = 0.2f;
    private float holdDelayTimer;

    /// <summary>
    /// Set only once orbit mode has actually started, so releasing a short press skips the
    /// orbit-stop steps.
    /// </summary>
    private bool orbitEnabled = false;

    public override void Initialize()
    {
        base.Initialize();

        shootOrbs = new List<OrbBehaviour>();
        rotatingOrbs = new List<OrbBehaviour>();

        orbStats.size = playerData.variables[0];
        orbStats.travelDistance = playerData.variables[1];
        orbStats.forwardSpeed = playerData.variables[2];
        orbStats.backwardSpeed = playerData.variables[3];

        numRotateOrbs = (int)playerData.variables[4];
        rotateDistance = playerData.variables[5];
        rotateSpeed = playerData.variables[6];
        activeDuration = playerData.variables[7];
        activeDamagePerc = playerData.variables[8];
        orbitDamagePerc = playerData.variables[10];
        orbitRotateSpeed = playerData.variables[11];
        orbitDistance = playerData.variables[12];

        // One orb is instantiated and registered as a pool. Every source the pool returns is added
        // to mainWeapons.
        DamageSource shootingOrbDS = Instantiate(orbDS, entityRoot).GetComponent<DamageSource>();
        orbId = poolManager.AddDamageSource(shootingOrbDS.gameObject, 10, false);
        foreach(DamageSource ds in poolManager.GetAllDamageSources(orbId)) mainWeapons.Add(ds);

        rotatingRoot.SetSpeed(rotateSpeed);
        rotatingRoot.transform.SetParent(entityRoot);
        activeDS.SetTickTime(ActiveTickTime);

        eventBus.Subscribe<OnSparkGrabOrb>(OnSparkGrabOrb);
        eventBus.Subscribe<OnPlayerSpawn>(OnPlayerSpawn);
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        UpdateRadiusPosition();
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
        // rotatingRoot is parented to entityRoot, so only particlesRoot's position is copied each
        // frame. The ring's rotation is left to rotatingRoot, whose speed is set through SetSpeed.
        rotatingRoot.transform.position = particlesRoot.position;
    }

    void OnEnable()
    {
        // Rebuilds the ring each time the object is enabled. It does nothing while the lists have
        // not yet been created by Initialize.
        CreateRotatingOrbs();

    }

    protected override void OnDisable()
    {
        base.OnDisable();

        for (int i = 0; i < shootOrbs.Count; ++i)
        {
            shootOrbs[i].Disable();
        }
        shootOrbs.Clear();
        // Hides every ring orb. OnPlayerSpawn or DisableActive shows them again.
        EnableRotatingOrbs(true, false);

        holdDelayTimer = 0;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventBus.Unsubscribe<OnSparkGrabOrb>(OnSparkGrabOrb);
        eventBus.Unsubscribe<OnPlayerSpawn>(OnPlayerSpawn);
    }

    protected override void AttemptToAttack(InputAction.CallbackContext context)
    {
        // An attack starts only when the aim target is more than 1.5 units from firePoint. The
        // orbs are recalled later by Attack, not here.
        if (context.performed && basicStats.canAttack && !isAttacking && attackRateTimer <= 0)
        {
            if ((target - firePoint.position).magnitude > 1.5f)
            {
                isAttacking = true;
                SetCanRotate(false);

                Vector3 lookDirection = target - transform.position;
                lookDirection.y = 0;
                rotationRoot.transform.rotation = Quaternion.LookRotation(lookDirection);
            }
        }
    }

    protected override void AttemptToDeflect(InputAction.CallbackContext context)
    {
        // Deflect input is ignored while Attack is held.
        if (!holdingAttack) base.AttemptToDeflect(context);
    }

    void CreateRotatingOrbs()
    {
        if (rotatingOrbs == null) return;

        for (int i = 0; i < rotatingOrbs.Count; ++i)
        {
            mainWeapons.Remove(rotatingOrbs[i]);
            Destroy(rotatingOrbs[i].gameObject);
        }
        rotatingOrbs.Clear();

        // Must be above zero, because 360 / 0 throws. Integer division can leave a gap: 7 orbs get
        // 51 degrees each, covering 357.
        int totalOrbs = numRotateOrbs + numRotateOrbsInc;

        int angle = 360 / totalOrbs;
        for (int i = 0; i < totalOrbs; ++i)
        {
            // Orbs are placed at the current radius. UpdateRadiusPosition moves them whenever that
            // radius differs from goToRadius.
            Vector3 pos = Quaternion.AngleAxis(angle * i, Vector3.up) * GetParticlesRoot().forward * currRadius;
            pos.y = 0;

            OrbBehaviour orb = Instantiate(orbDS, rotatingRoot.transform).GetComponent<OrbBehaviour>();
            orb.gameObject.SetActive(false);
            orb.transform.localPosition = pos;
            orb.SetSize(orbStats.size);
            orb.SetDamageColor(false);

            mainWeapons.Add(orb);
            rotatingOrbs.Add(orb);
        }
    }

    /// <summary>
    /// Toggles up to N orbs that are not already in the requested state. N is the full ring size
    /// when all is true and 1 otherwise. Example: with five orbs, two of them hidden,
    /// EnableRotatingOrbs(false, true) shows only the first hidden one.
    /// </summary>
    void EnableRotatingOrbs(bool all, bool state)
    {
        int loops = all ? numRotateOrbs + numRotateOrbsInc : 1;
        for (int i = 0, c = loops; i < rotatingOrbs.Count && c > 0; ++i)
        {
            if (rotatingOrbs[i].gameObject.activeSelf != state)
            {
                rotatingOrbs[i].gameObject.SetActive(state);
                c--;
            }
        }
    }

    protected override void CheckTimers()
    {
        base.CheckTimers();
        CheckHoldDelay();
    }

    /// <summary>
    /// A grabbed orb stops counting as fired and brings back one hidden ring orb.
    /// </summary>
    void OnSparkGrabOrb(OnSparkGrabOrb eventData)
    {
        shootOrbs.Remove(eventData.Orb);
        EnableRotatingOrbs(false, true);
    }

    public override void Attack()
    {
        RecallOrbs(true);
    }

    private void RecallOrbs(bool publishEvent)
    {
        recallOrbsPS.Play();
        audioEntity.Play("recallOrbs");
        for (int i = 0; i < shootOrbs.Count; ++i)
        {
            shootOrbs[i].Recall();
            // Only Attack publishes OnPlayerAttack for recalled orbs; UseActive recalls them
            // without publishing.
            if (publishEvent) eventBus.Publish<OnPlayerAttack>(new OnPlayerAttack(shootOrbs[i]));
        }
    }

    protected override void UseActive()
    {
        base.UseActive();

        // While the active runs, attacking and deflecting are off and all fired orbs are recalled.
        // DisableActive undoes this and shows the whole ring.
        anim.SetBool("activeEnabled", true);
        activeDS.gameObject.SetActive(true);
        activeDS.SetDamage(GetActiveDamage(), MutationFamily.Damage);

        SetLookTarget();

        SetCanAttack(false);
        SetCanDeflect(false);

        RecallOrbs(false);
    }

    public override void DisableActive()
    {
        base.DisableActive();

        anim.SetBool("activeEnabled", false);

        SetCanAttack(true);
        SetCanDeflect(true);
        ResetLookTarget();
        activeDS.gameObject.SetActive(false);

        EnableRotatingOrbs(true, true);
    }

    void ChangeOrbRadius()
    {
        // Orbit mode uses orbitDistance and orbit damage. Otherwise the ring goes back to
        // rotateDistance with zero damage, so resting ring orbs hurt nothing.
        float radius = holdingAttack ? orbitDistance : rotateDistance;
        if (goToRadius != radius) goToRadius = radius;

        for (int i = 0; i < rotatingOrbs.Count; ++i)
        {
            rotatingOrbs[i].SetDamage(holdingAttack ? GetOrbitDamage() : 0, MutationFamily.Damage);
            rotatingOrbs[i].SetDamageColor(holdingAttack);
            // Each ring orb is announced as an attack only when orbit mode begins.
            if (holdingAttack) eventBus.Publish<OnPlayerAttack>(new OnPlayerAttack(rotatingOrbs[i]));
        }
    }

    void UpdateRadiusPosition()
    {
        // Runs only while the radius differs from its target. currRadius is eased inside the loop,
        // so each orb nudges it again. With deltaTime 0.02 the factor is 0.05, so with 4 orbs the
        // radius closes 5% of the remaining gap four times per tick, and later orbs sit slightly
        // further along.
        if (currRadius != goToRadius && rotatingOrbs.Count > 0)
        {
            int angle = 360 / rotatingOrbs.Count;
            for (int i = 0; i < rotatingOrbs.Count; ++i)
            {
                Vector3 pos = Quaternion.AngleAxis(angle * i, Vector3.up) * GetParticlesRoot().forward;
                currRadius = Mathf.Lerp(currRadius, goToRadius, Time.deltaTime * 2.5f);
                pos *= currRadius;
                pos.y = 0;
                rotatingOrbs[i].transform.localPosition = pos;
            }
        }
    }

    protected virtual void ShootOrb()
    {

        DamageSource ds = poolManager.GetDamageSource(orbId);

        // No orb is fired when the pool returns none.
        if(ds != null)
        {
            ds.gameObject.SetActive(true);
            OrbBehaviour orb = (OrbBehaviour)ds;

            // Shots start one rest radius in front of firePoint, are aimed by auto-aim toward the
            // target and are kept level.
            Vector3 originPos = firePoint.position + firePoint.forward * rotateDistance;
            Vector3 lookTarget = target - originPos;
            Vector3 aimDir = autoAim.GetSphereAutoAimDirection(originPos, lookTarget, 2, 20);
            aimDir.y = 0;

            orb.Shoot(originPos, aimDir, GetShootingOrbDamage(), MutationFamily.Deflect);
            orb.SetSize(orbStats.size);
            orb.SetDamageColor(true);
            ParryFeedback(orb);

            shootOrbs.Add(orb);
        }
    }

    private void HoldingAttack(InputAction.CallbackContext context)
    {
        if (context.started && !activeEnabled)
        {
            holdingAttack = true;
        }
    }

    private void CheckHoldDelay()
    {
        // After a hold longer than HoldDelay, the orbit start runs once, because ChangeOrbRadius
        // moves goToRadius off rotateDistance, provided orbitDistance differs from it. The orbit
        // spin speed is reapplied on every check while the button is held.
        if (holdingAttack)
        {
            holdDelayTimer += Time.deltaTime;
            if (holdDelayTimer > HoldDelay)
            {
                if (goToRadius == rotateDistance)
                {
                    orbitEnabled = true;
                    ChangeOrbRadius();
                    sparkOrbitPS.Play();
                    audioEntity.Play("orbit");
                    eventBus.Publish<OnSparkOrbitStarted>(new OnSparkOrbitStarted());
                }
                rotatingRoot.SetSpeed(orbitRotateSpeed);
            }
        }
    }

    private void ReleaseAttack(InputAction.CallbackContext context)
    {
        if (context.canceled && holdingAttack)
        {
            holdingAttack = false;
            // The timer resets on every release. The orbit-stop steps run only if orbit mode had
            // started.
            holdDelayTimer = 0;
            if (orbitEnabled)
            {
                orbitEnabled = false;
                rotatingRoot.SetSpeed(rotateSpeed);
                ChangeOrbRadius();
                sparkOrbitPS.Stop();
                audioEntity.Stop("orbit");

                eventBus.Publish<OnSparkOrbitFinished>(new OnSparkOrbitFinished());
            }
        }
    }

    public override void Deflect()
    {
        base.Deflect();

        SetLookTarget();

        orbDeflect.gameObject.SetActive(true);
        orbDeflect.transform.rotation = rotationRoot.transform.rotation;

        // Keeps facing the target for 1.5 seconds after a deflect, unless a later SetLookTarget
        // call cancels the reset.
        Invoke(nameof(ResetLookTarget), 1.5f);
    }

    private void SetLookTarget()
    {
        // CancelInvoke clears every pending Invoke on this component, including a ResetLookTarget
        // queued by an earlier Deflect, so the look lock is not dropped early.
        CancelInvoke();
        lookAtTarget = true;
    }

    private void ResetLookTarget()
    {
        lookAtTarget = false;
    }

    protected override void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        base.OnDamageSourceDeflectorCollide(eventData);

        // Only an orb touching this deflect trigger is turned into a shot: that orb is disabled
        // and a fresh pooled orb is fired.
        if (eventData.DeflectorCollider == orbDeflect.GetDeflectorTrigger() &&
            eventData.DamageSource.GetDamageType() == DamageType.Orb)
        {
            OrbBehaviour orb = (OrbBehaviour)eventData.DamageSource;
            orb.Disable();
            ShootOrb();
        }
    }

    public void OnPlayerSpawn(OnPlayerSpawn eventData) 
    {
        // On spawn the ring restarts from the centre and is fully shown. ChangeOrbRadius then
        // resets goToRadius and the damage for the current hold state.
        currRadius = 0;
        EnableRotatingOrbs(true, true);
        ChangeOrbRadius();
    }

    protected override void OnInputMapSwitched(OnInputMapSwitched eventData)
    {
        base.OnInputMapSwitched(eventData);
        // The hold and release handlers are attached only while the Game map is active, and they
        // are removed on any other switch.
        if (eventData.NewInputMap == "Game")
        {
            inputManager.GetInputMap("Game").FindAction("Attack").started += HoldingAttack;
            inputManager.GetInputMap("Game").FindAction("Attack").canceled += ReleaseAttack;
        }
        else
        {
            inputManager.GetInputMap("Game").FindAction("Attack").started -= HoldingAttack;
            inputManager.GetInputMap("Game").FindAction("Attack").canceled -= ReleaseAttack;
        }
    }

    public SparkOrbStats GetOrbStats() { return orbStats; }
    /// <summary>
    /// Percent values scale the base damage; for example, a base of 20 with 50 gives 20 * 50 * 0.01
    /// = 10.
    /// </summary>
    float GetShootingOrbDamage() { return GetBaseDeflectDamage() * weaponDamagePerc * 0.01f; }
    float GetOrbitDamage() { return GetBaseAttackDamage() * orbitDamagePerc * 0.01f; }
    float GetActiveDamage() { return GetBaseAttackDamage() * activeDamagePerc * 0.01f; }
    public void IncreaseNumOrbs(int num) 
    { 
        numRotateOrbsInc += num;

        // While the object is inactive only the count changes, and OnEnable rebuilds the ring
        // later.
        if (gameObject.activeSelf)
        {
            CreateRotatingOrbs();
            currRadius = 0;
            EnableRotatingOrbs(true, true);
        }
    }
    public void IncreaseOrbitDamage(int perc) { orbitDamagePerc += perc; }
    public void SetTravelDist(float newTravelDist) { orbStats.travelDistance = newTravelDist; }
    public float GetOrbitSpeed() { return orbitRotateSpeed; }
    public void SetOrbitSpeed(float speed) { orbitRotateSpeed = speed; }
    public void SetOrbSize(float size)
    {
        orbStats.size = size;
        foreach(OrbBehaviour orb in rotatingOrbs) { orb.SetSize(size); }
    }

    public float GetCurrOrbitRadius() { return currRadius; }

    /// <summary>
    /// True when the number of fired orbs equals the number of ring orbs.
    /// </summary>
    public bool IsOrbitEmpty() { return shootOrbs.Count == rotatingOrbs.Count; }

    public AreaBehaviour GetActiveDS() { return activeDS; }

    public void ExtendActiveDuration(float time) 
    { 
        // Clamped to activeDuration: with 3 of 5 seconds left, adding 4 gives 5, not 7.
        activeTimer += time;
        if (activeTimer > activeDuration) activeTimer = activeDuration;
        UpdateActiveUI(activeTimer, activeDuration);    
    }
}
