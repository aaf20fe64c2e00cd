/*
 * Runs a melee player with four moves: a right slash, left slash and stab combo; a charged sword
 * throw on held attack; a radial slash on deflect; and an active skill that strikes nearby enemies
 * with pooled energy clones. Pressing attack only picks the animation, and the animation event
 * relay calls Attack, which places the hit area and advances the combo. A main-weapon hit builds
 * rage at most once per swing. Rage scales sword and radial damage, and ResetRage cuts it after
 * those are used. Hold handlers are attached to the Attack action whenever the Game input map
 * becomes active.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using Dorradex.Managers;

public class Slasher : PlayerBehaviour
{
    /// <summary>
    /// Seconds without a new swing before the combo falls back to the first slash.
    /// </summary>
    private const float ResetComboTime = 1;
    private const float ActiveInvTime = 1;
    /// <summary>
    /// Seconds the attack button must stay held before the sword throw is charged.
    /// </summary>
    private const float HoldDelay = 0.3f;
    private const float MaxRage = 100;

    [Header("SLASHER")]

    [SerializeField] private ParticleSystem activeStartFX;
    [SerializeField] private ParticleSystem activeEndFX;
    [SerializeField] private ParticleSystem chargeVFX;
    [SerializeField] private GameObject energyCloneDS;

    [SerializeField] private AreaBehaviour stab;
    [SerializeField] private AreaBehaviour slashRight;
    [SerializeField] private AreaBehaviour slashLeft;
    [SerializeField] private AreaBehaviour slashRadial;
    [SerializeField] private SpriteRenderer rageMarker;
    [SerializeField] private List<ProjectileBehaviour> swords;
    [SerializeField] private List<GameObject> swordMeshes;

    private int swordDamagePerc;
    private float swordSpeed;
    private ProjectileBehaviour sword;
    private int radialDamagePerc;

    private SlasherComboState currCombo;

    private bool isHolding;
    private float delayTimer;
    private bool holdCharged;
    private float resetTimer;

    private float attackRange;
    private float radialRange;

    private int thirdHitPerc;

    private int activeDamagePerc;
    private int activeHits;
    private float activeRadius;
    private int energyCloneId;
    private int activeDamageRedPerc;

    private float rage;
    private float currRage;
    private int rageIncrement;
    private int rageResetValuePerc;

    private bool skipAttack;
    private bool rageAdded;
    private int activeHitOnKillInc;

    #region Initializers

    public override void Initialize()
    {
        base.Initialize();

        // Tuning values are read by position from playerData.variables, so their order in the data
        // must match these reads.
        attackRange = playerData.variables[0];

        activeDamagePerc = (int)playerData.variables[1];
        activeHits = (int)playerData.variables[2];
        activeRadius = playerData.variables[3];
        activeDamageRedPerc = (int)playerData.variables[4];

        thirdHitPerc = (int)playerData.variables[5];

        swordDamagePerc = (int)playerData.variables[6];
        swordSpeed = playerData.variables[7];

        radialRange = playerData.variables[8];
        radialDamagePerc = (int)playerData.variables[9];

        rage = playerData.variables[10];

        // Hits from these three areas grant rage and a light knockback in OnEnemyHit.
        mainWeapons.Add(slashRight);
        mainWeapons.Add(slashLeft);
        mainWeapons.Add(stab);

        slashRadial.SetSize(radialRange);

        // The thrown sword and the visible mesh are both picked by skinId, so both lists need an
        // entry for every skin.
        sword = swords[skinId];
        sword.transform.parent = entityRoot;

        for (int i = 0; i < swordMeshes.Count; i++)
        {
            swordMeshes[i].SetActive(i == skinId);
        }

        DamageSource newEnergyClone;
        newEnergyClone = Instantiate(energyCloneDS, entityRoot).GetComponent<DamageSource>();
        // ActiveAnimation uses this id to fetch clone damage sources from the pool.
        energyCloneId = poolManager.AddDamageSource(newEnergyClone.gameObject, 10, true);

        eventBus.Subscribe<OnEnemyHit>(OnEnemyHit);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        resetTimer = 0f;
        delayTimer = 0f;
        isHolding = false;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (AppController.Instance == null) return;
        
        eventBus.Unsubscribe<OnEnemyHit>(OnEnemyHit);

        inputManager.GetInputMap("Game").FindAction("Attack").started -= StartHold;
        inputManager.GetInputMap("Game").FindAction("Attack").canceled -= ReleaseHold;
    }

    #endregion

    #region Basic Attack

    protected override void AttemptToAttack(InputAction.CallbackContext context)
    {
        if (context.performed && basicStats.canAttack && !isDeflecting && !isAttacking && attackRateTimer <= 0)
        {
            // A target within 1.5 units of the fire point starts no swing.
            if ((target - firePoint.position).magnitude > 1.5f)
            {
                // Clearing rageAdded lets this swing grant rage once, and resetting resetTimer
                // keeps the combo alive.
                rageAdded = false;
                resetTimer = 0;
                isAttacking = true;
                SetCanRotate(false);

                Vector3 targetDirection = target - transform.position;
                targetDirection.y = 0;

                rotationRoot.transform.rotation = Quaternion.LookRotation(targetDirection);

                ChooseAttackAnim();
            }
        }
    }

    private void ChooseAttackAnim()
    {
        if (currCombo == SlasherComboState.One)
        {
            anim.Play("Slash Right", -1, 0);
            audioEntity.Play("slash");
        }
        else if (currCombo == SlasherComboState.Two)
        {
            anim.Play("Slash Left", -1, 0);
            audioEntity.Play("slash");
        }
        else if (currCombo == SlasherComboState.Three)
        {
            anim.Play("Stab", -1, 0);
            audioEntity.Play("thurst");
        }
    }

    public override void Attack()
    {
        if (currCombo == SlasherComboState.One)
        {
            // Slashes appear 0.7 units ahead of the character; the stab is centred on it.
            ActivateAttack(slashRight, GetSlashesDamage(), 0.7f);
        }
        else if (currCombo == SlasherComboState.Two)
        {
            ActivateAttack(slashLeft, GetSlashesDamage(), 0.7f);
        }
        else if(currCombo == SlasherComboState.Three)
        {
            // With skipAttack set, the third step deals no hit and only publishes an event.
            if (!skipAttack) 
            {
                ActivateAttack(stab, GetStabDamage());
            }
            else
            {
                eventBus.Publish(new OnPlayerSkipAttack());
            }
        }

        // Advances even when the stab was skipped, so the next swing opens a new combo.
        IncreaseCombo();
    }

    #endregion

    #region Deflect
    protected override void AttemptToDeflect(InputAction.CallbackContext context)
    {
        if (context.performed && 
            deflectStats.canDeflect && 
            !isDeflecting && 
            deflectCdTimer <= 0)
        {
            slashRadial.gameObject.SetActive(true);
            // Damage is set before any rage reset, so it uses the full current rage. EndDeflect
            // and EndAttack follow at once.
            slashRadial.SetDamage(GetRadialDamage(), MutationFamily.Deflect);
            slashRadial.SetSize(radialRange);
            audioEntity.Play("deflect");

            anim.Play("Throw Sword", -1, 0);

            eventBus.Publish(new OnSlasherUseRage(slashRadial, currRage));
            eventBus.Publish(new OnPlayerDeflect());

            EndDeflect();
            EndAttack();
        }
    }

    #endregion

    #region Attacks
    private void ActivateAttack(AreaBehaviour attack, float damage, float distance = 0)
    {
        Vector3 characterPosition = transform.position;
        characterPosition.y = firePoint.position.y;

        Vector3 direction = (target - characterPosition).normalized;
        direction.y = 0;

        attack.gameObject.SetActive(true);
        attack.LookAt(Quaternion.LookRotation(direction));
        attack.SetPosition(characterPosition + (direction * distance));
        attack.SetDamage(damage, MutationFamily.Damage);
        attack.SetSize(attackRange);

        eventBus.Publish(new OnPlayerAttack(attack));
    }
    #endregion

    #region Combos
    private void IncreaseCombo()
    {
        // Relies on One, Two and Three being consecutive enum values; stepping past Three wraps to
        // One.
        currCombo += 1;
        if (currCombo > SlasherComboState.Three)
        {
            currCombo = SlasherComboState.One;
        }
    }
    #endregion

    #region Timers
    protected override void CheckTimers()
    {
        base.CheckTimers();
        CheckResetAttack();
        CheckHold();
    }

    private void CheckResetAttack()
    {
        // Grows on every CheckTimers call and only AttemptToAttack clears it, so a pause of over
        // one second restarts the combo.
        if ((resetTimer += Time.deltaTime) > ResetComboTime)
        {
            currCombo = SlasherComboState.One;
        }
    }

    #endregion

    #region Active Skill

    protected override void UseActive()
    {
        List<EnemyBehaviour> closeEnemies = WorldManager.Instance.GetWaveManager().GetClosestEnemies(transform.position, activeRadius);

        // With no enemy inside activeRadius the skill does nothing and base.UseActive is not
        // called.
        if(closeEnemies.Count > 0)
        {
            base.UseActive();

            StartCoroutine(ActiveAnimation(closeEnemies));
        }
    }

    private IEnumerator ActiveAnimation(List<EnemyBehaviour> closeEnemies)
    {
        float timeBetweenTicks = DashInvTime;

        // While the skill runs, the player is hidden, stopped, made invincible, dropped as enemy
        // target and cut off from input. All but invincibility are restored when the loop ends.
        mesh.SetActive(false);

        StopMovement();
        ApplyInvencibility(0f);

        RunManager.Instance.SetEnemyTarget(null);
        activeStartFX.Play();

        AppController.Instance.GetInputManager().SwitchInputMap("None", true);

        List<EnemyBehaviour> hitEnemies = new List<EnemyBehaviour>();

        int i = 0;
        int numHits = 0;
        int currHits = activeHits;

        // Walks the enemy list round robin until the hit budget is spent or no living enemy
        // remains. With fewer enemies than hits, the same enemy is struck again.
        while(closeEnemies.Count > 0 && numHits < currHits)
        {
            if(i >= closeEnemies.Count)
            {
                i = 0;
            }

            // Null or dead entries are removed without advancing i, because RemoveAt shifts the
            // next enemy into this slot.
            if (closeEnemies[i] != null && closeEnemies[i].GetCurrentHealth() > 0)
            {
                float dmg = GetActiveDamage();

                EnemyBehaviour enemy = closeEnemies[i];

                foreach(EnemyBehaviour e in hitEnemies)
                {
                    if(e == enemy)
                    {
                        // Each earlier hit on this enemy cuts the damage again: 100 with a 20%
                        // reduction becomes 80 on the second hit and 64 on the third.
                        dmg -= dmg * activeDamageRedPerc * 0.01f;
                    }
                }

                DamageSource ds = poolManager.GetDamageSource(energyCloneId);
                ds.gameObject.SetActive(true);

                Vector3 pos = enemy.transform.position;
                pos.y = 1;
                ds.SetPosition(pos);
                ds.SetDamage(dmg, MutationFamily.Damage);

                hitEnemies.Add(enemy);
                enemy.ReceiveDamage(ds);
                PlayCloneSound();

                if (enemy.GetCurrentHealth() <= 0)
                {
                    // A kill enlarges the hit budget by activeHitOnKillInc, so kills can lengthen
                    // the skill.
                    currHits += activeHitOnKillInc;
                    eventBus.Publish(new OnSlasherCloneKill(enemy));
                }

                numHits++;
                i++;
                // Hits are spaced by DashInvTime; removing dead entries takes no wait.
                yield return new WaitForSeconds(timeBetweenTicks);
            }
            else
            {
                closeEnemies.RemoveAt(i);
            }
        }

        hitEnemies.Clear();

        mesh.SetActive(true);

        RunManager.Instance.SetEnemyTarget(gameObject);
        activeEndFX.Play();

        AppController.Instance.GetInputManager().SwitchInputMap("Game", true);

        DisableActive();
        EndDeflect();
        EndAttack();

        yield return new WaitForSeconds(ActiveInvTime);

        // Invincibility outlasts the skill by ActiveInvTime and is released as the counterpart of
        // ApplyInvencibility above.
        RemoveOneInvincibility();
    }

    #endregion

    #region Hold

    private void StartHold(InputAction.CallbackContext context)
    {
        if (basicStats.canAttack && context.started)
        {
            isHolding = true;
        }
    }

    private void CheckHold()
    {
        if (isHolding)
        {
            // Once the held time passes HoldDelay the charge starts, and holdCharged keeps it from
            // restarting.
            if ((delayTimer += Time.fixedDeltaTime) > HoldDelay && !holdCharged)
            {
                holdCharged = true;
                anim.SetBool("isCharging", true);
                chargeVFX.Play();
            }
        }
    }

    private void ReleaseHold(InputAction.CallbackContext context)
    {
        if (context.canceled && isHolding)
        {
            if(holdCharged)
            {
                // Switching the object off and on restarts it even if an earlier throw is still in
                // flight.
                sword.gameObject.SetActive(false);
                sword.gameObject.SetActive(true);
                Vector3 targetDirection = target - transform.position;
                targetDirection.y = 0;

                rotationRoot.transform.rotation = Quaternion.LookRotation(targetDirection);
                // Damage is read before ResetRage below, so the throw and the published event both
                // use the full rage.
                sword.Shoot(firePoint.position, targetDirection, swordSpeed, GetSwordDamage(), MutationFamily.Damage, true);
                
                anim.Play("Throw Sword", -1, 0);
                audioEntity.Play("throwSword");

                eventBus.Publish(new OnSlasherUseRage(sword, currRage));

                ResetRage();

                EndAttack();
                chargeVFX.Stop();
                anim.SetBool("isCharging", false);
                holdCharged = false;
            }

            // A release before charging only clears the hold; the swing itself comes from
            // AttemptToAttack.
            delayTimer = 0;
            isHolding = false;
        }
    }
    #endregion

    #region Rage
    private void AddRage()
    {
        if (rageAdded) return;
        rageAdded = true;

        //Base
        float increment = rage + rage * rageIncrement * 0.01f;

        currRage = Mathf.Clamp(currRage + increment, 0, MaxRage);
        UpdateRageUI();
    }

    private void ResetRage()
    {
        // Keeps rageResetValuePerc percent of the rage: 80 at 25 leaves 20, and at the default 0
        // it empties.
        currRage = currRage * rageResetValuePerc * 0.01f;
        UpdateRageUI();
    }

    private void UpdateRageUI()
    {
        // Maps 0 rage to 180 degrees and full rage to 0, e.g. 50 rage turns the marker's z
        // rotation to -90.
        float angle = 180 - (currRage / MaxRage) * 180;
        rageMarker.transform.localEulerAngles = new Vector3(0, 0, -angle);
    }
    #endregion

    #region Events

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        if(mainWeapons.Contains(eventData.DamageSource))
        {
            if(currRage < MaxRage)
            {
                AddRage();
            }

            Vector3 knockDir = eventData.Enemy.GetPosition() - transform.position;
            eventData.Enemy.GetAlteredStates().ApplyKnock(knockDir.normalized, 1);
        }
        
        if(eventData.DamageSource == slashRadial)
        {
            Vector3 knockDir = eventData.Enemy.GetPosition() - transform.position;
            eventData.Enemy.GetAlteredStates().ApplyKnock(knockDir.normalized, 2);

            // Several enemies hit by one radial slash schedule a single ResetRage, DashInvTime
            // after the first hit.
            if (!IsInvoking(nameof(ResetRage))) this.Invoke(nameof(ResetRage), DashInvTime);
        }

        if(eventData.DamageSource == sword)
        {
            // Knockback from a sword hit points away from the sword, not the player.
            Vector3 knockDir = eventData.Enemy.GetPosition() - sword.GetPosition();
            eventData.Enemy.GetAlteredStates().ApplyKnock(knockDir.normalized, 2);
        }
    }

    protected override void OnInputMapSwitched(OnInputMapSwitched eventData)
    {
        base.OnInputMapSwitched(eventData);

        if(eventData.NewInputMap == "Game")
        {
            // Hold handlers exist only while the Game map is active, so charging works in no other
            // map.
            inputManager.GetInputMap("Game").FindAction("Attack").started += StartHold;
            inputManager.GetInputMap("Game").FindAction("Attack").canceled += ReleaseHold;
        }
        else
        {
            inputManager.GetInputMap("Game").FindAction("Attack").started -= StartHold;
            inputManager.GetInputMap("Game").FindAction("Attack").canceled -= ReleaseHold;
        }
    }
    #endregion

    #region Getters/Setters

    public void PlayCloneSound()
    {
        audioEntity.Play("multiHit");
    }

    public ProjectileBehaviour GetSword()
    {
        return sword;
    }

    public AreaBehaviour GetRadialSlash()
    {
        return slashRadial;
    }

    private float GetSlashesDamage()
    {
        return GetBaseAttackDamage() * weaponDamagePerc * 0.01f;
    }

    private float GetSwordDamage()
    {
        // Scales with rage: base 20, swordDamagePerc 150 and 50 rage give 20 × 1.5 × 0.5 = 15, and
        // zero rage gives zero.
        return GetBaseAttackDamage() * swordDamagePerc * 0.01f * currRage / MaxRage;
    }

    private float GetRadialDamage()
    {
        return GetBaseDeflectDamage() * radialDamagePerc * 0.01f * currRage / MaxRage;
    }

    private float GetStabDamage()
    {
        return GetBaseAttackDamage() * thirdHitPerc * 0.01f;
    }

    private float GetActiveDamage()
    {
        return GetBaseAttackDamage() * activeDamagePerc * 0.01f;
    }

    public void SetRageResetValuePerc(int perc)
    {
        rageResetValuePerc = perc;
    }

    public float GetMaxRage()
    {
        return MaxRage;
    }

    public void SetSkipAttack(bool state)
    {
        skipAttack = state;
    }

    public void IncreaseRage(int perc)
    {
        rageIncrement += perc;
    }

    public void IncreaseStabDamage(int perc)
    {
        thirdHitPerc += perc;
    }

    public void IncreaseActiveHitOnKill(int num)
    {
        // Replaces the bonus rather than adding to it, unlike IncreaseRage.
        activeHitOnKillInc = num;
    }

    public float GetCurrentRage()
    {
        return currRage;
    }

    #endregion
}
