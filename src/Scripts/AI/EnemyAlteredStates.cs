/*
 * Applies, times and reverts the status effects of a single enemy: freeze, weakness, purify,
 * volatile, root, knockback and stun. Init must run first, because it binds the owner, reads the
 * tuning data, spawns a hidden explosion area and subscribes to events. After that,
 * OnDamageSourceApplyEffect turns player hits into the Apply methods. Most Apply methods end a
 * running copy of their effect before starting a coroutine that changes the enemy, waits and then
 * calls the matching End method. Each End method returns early when its flag is clear, so
 * OnDisable can call all of them without undoing a change twice. Knockback movement and purify
 * damage advance per frame in FixedUpdate rather than inside coroutines.
 */
using System.Collections;
using UnityEngine;

public class EnemyAlteredStates : MonoBehaviour
{
    /// <summary>
    /// Set by Init and null until then, which is why FixedUpdate and Update test it.
    /// </summary>
    private EnemyBehaviour enemy;
    /// <summary>
    /// Non-null only when the owner is a boss or miniboss and the cast succeeds; it decides which
    /// hitbox test OnDamageSourceApplyEffect uses.
    /// </summary>
    private Boss boss = null;
    private Dorradex.Managers.EventManager eventManager;
    private AlteredStatesData data;

    #region Allow Effects
    [Header("ALTERED STATES")]
    [SerializeField] private bool allowFreeze;
    [SerializeField] private bool allowWeak;
    [SerializeField] private bool allowPurify;
    [SerializeField] private bool allowVolatile;
    [SerializeField] private bool allowRoot;
    [SerializeField] private bool allowKnock;
    [SerializeField] private bool allowElectrify;
    [SerializeField] private bool allowVulnerable;
    #endregion

    #region Particles
    [Header("PARTICLES")]
    [SerializeField] private ParticleSystem freezeFX;
    [SerializeField] private ParticleSystem weaknessFX;
    [SerializeField] private ParticleSystem purifyFX;
    [SerializeField] private ParticleSystem volatileFX;
    [SerializeField] private GameObject volatileDS;
    [SerializeField] private ParticleSystem rootFX;
    #endregion
    /// <summary>
    /// Every OnDamageSourceApplyEffect call sets this before the chance roll: 1 for single hits,
    /// otherwise the source's tick time. While it is still 0, unforced rolls always fail because no
    /// roll is below 0.
    /// </summary>
    private float tickDamageMultiplier = 0;

    #region Private Attributes
    #region Knockback
    /// <summary>
    /// The target is computed once in Knock; knockDistanceMoved is a counter advanced by
    /// ReceiveKnockback, not a measured distance.
    /// </summary>
    private Vector3 knockTargetPos, knockDirection;
    private float knockDistanceMoved;
    /// <summary>
    /// knockCanMove records the canMove stat before a knock, so EndKnockDelay restores movement
    /// only if the stats allowed it.
    /// </summary>
    private bool applyKnockDamage, knockCanMove;
    private float knockForce;
    private float knockDistance;
    #endregion
    #region Purify/Infect/Vulnerability
    /// <summary>
    /// Collects time between purify damage ticks and is reset whenever a purify starts.
    /// </summary>
    private float purifyTickTimer = 0;
    #endregion
    /// <summary>
    /// A single area per component, reused for every explosion and kept inactive until EndVolatile.
    /// </summary>
    private AreaBehaviour volatileArea;
    /// <summary>
    /// These handles let a running effect be stopped before it is restarted. knockCoroutine holds
    /// EndKnockDelay, not the knock movement.
    /// </summary>
    private Coroutine knockCoroutine = null, rootCoroutine = null, freezeCoroutine = null, purifyCoroutine = null,
        weakCoroutine = null, volatileCoroutine = null, stunCoroutine = null;
    #endregion

    #region Properties
    public bool IsRooted { get; private set; }
    public bool IsFrozen { get; private set; }
    public bool IsPurified { get; private set; }
    public bool IsWeak { get; private set; }
    public bool IsVolatile { get; private set; }
    public bool IsKnocked { get; private set; }
    public bool IsStunned { get; private set; }
    #endregion

    /// <summary>
    /// Must run before any Apply call, since those methods use enemy, data and eventManager.
    /// </summary>
    public void Init(EnemyBehaviour owner)
    {
        enemy = owner;
        if (owner.IsBoss() || enemy.IsMiniboss())
            boss = enemy as Boss;

        eventManager = Dorradex.Managers.AppController.Instance.GetEventManager();
        data = Dorradex.Managers.RunManager.Instance.GetDnaBoardManager().GetAlteredStatesManager().AlteredStatesData;
        // The area is parented under the world's enemy root, not under this enemy, so OnDestroy
        // handles its lifetime separately.
        volatileArea = Object.Instantiate(volatileDS, Dorradex.Managers.WorldManager.Instance.GetEnemyRoot()).GetComponent<AreaBehaviour>();
        volatileArea.gameObject.SetActive(false);

        //Subscriptions
        eventManager.Subscribe<OnProjectileShot>(OnProjectileShot);
        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventManager.Subscribe<OnDamageSourceApplyEffect>(OnDamageSourceApplyEffect);
    }

    /// <summary>
    /// Under FixedUpdate, Time.deltaTime returns the fixed step, so knock movement and purify ticks
    /// advance by physics steps.
    /// </summary>
    private void FixedUpdate()
    {
        if (enemy != null && enemy.gameObject.activeSelf)
        {
            if (IsKnocked)
                ReceiveKnockback();

            if (IsPurified)
                ReceivePurify();
        }
    }

    private void Update()
    {
        if (enemy != null && enemy.gameObject.activeSelf)
        {
            if (IsKnocked)
                CheckKnockCollision();
        }
    }

    #region Init & Destroy
    /// <summary>
    /// Only the flags are cleared here. The stat changes are undone by the End calls in OnDisable,
    /// which runs before any re-enable.
    /// </summary>
    private void OnEnable()
    {
        IsFrozen = false;
        IsWeak = false;
        IsPurified = false;
        IsRooted = false;
        IsVolatile = false;
        IsKnocked = false;
        IsStunned = false;
    }

    /// <summary>
    /// Stopping the coroutines first keeps a pending coroutine from calling End later. If the enemy
    /// is still volatile, EndVolatile also makes it explode here.
    /// </summary>
    private void OnDisable()
    {
        StopAllCoroutines();
        EndVolatile();
        EndWeakness();
        EndPurify();
        EndFreeze();
        EndKnock();
        EndStun();
        EndRoot();
    }

    private void OnDestroy()
    {
        // An active area is still mid-explosion, so it is flagged to destroy itself when it
        // disables instead of being destroyed now.
        if (volatileArea != null)
        {
            if (volatileArea.gameObject.activeSelf)
                volatileArea.DestroyOnDisable = true;
            else
                Destroy(volatileArea.gameObject);
        }

        if (eventManager != null)
        {
            eventManager.Unsubscribe<OnProjectileShot>(OnProjectileShot);
            eventManager.Unsubscribe<OnDamageSourceApplyEffect>(OnDamageSourceApplyEffect);
            eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        }
    }
    #endregion

    #region Effects
    #region Freeze
    /// <summary>
    /// force skips the chance roll. Re-applying ends the current freeze first, so the speed cuts
    /// never stack and the duration starts over.
    /// </summary>
    public void ApplyFreeze(bool force = false)
    {
        if (!enemy.gameObject.activeSelf || !allowFreeze)
            return;

        // The cast to int drops any fraction of the configured chance.
        if (!force && !ApplyBasedOnChance((int)data.eFreezeChance))
            return;

        if (IsFrozen)
        {
            StopCoroutine(freezeCoroutine);
            EndFreeze();
        }

        freezeCoroutine = StartCoroutine(Freeze());
        eventManager.Publish(new OnEnemyAlteredStateApplied(enemy, Effect.Freeze));
    }

    private IEnumerator Freeze()
    {
        IsFrozen = true;
        freezeFX.Play();
        SetAlteredStateIcon(Effect.Freeze, true);

        // Negative increases are used here; EndFreeze adds the same amounts back.
        enemy.IncreaseSpeed(-data.eFreezeSpeedRed);
        enemy.IncreaseBulletSpeed(-data.eFreezeBulletSpeedRed);

        yield return new WaitForSeconds(data.eFreezeDuration);
        EndFreeze();
    }

    private void EndFreeze()
    {
        if (!IsFrozen)
            return;

        enemy.IncreaseBulletSpeed(data.eFreezeBulletSpeedRed);
        enemy.IncreaseSpeed(data.eFreezeSpeedRed);
        SetAlteredStateIcon(Effect.Freeze, false);

        freezeFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        IsFrozen = false;
    }
    #endregion

    #region Weakness
    public void ApplyWeakness(bool force = false)
    {
        if (!enemy.gameObject.activeSelf || !allowWeak)
            return;

        if (!force && !ApplyBasedOnChance((int)data.eWeakChance))
            return;

        if (IsWeak)
        {
            StopCoroutine(weakCoroutine);
            EndWeakness();
        }

        weakCoroutine = StartCoroutine(Weakness());
        eventManager.Publish(new OnEnemyAlteredStateApplied(enemy, Effect.Weakness));
    }

    private IEnumerator Weakness()
    {
        IsWeak = true;
        SetAlteredStateIcon(Effect.Weakness, true);
        // eWeakPerc is treated as a percentage, as the 0.01 factor in GetWeaknessValue shows.
        enemy.IncreaseAttackDamage(-data.eWeakPerc);

        weaknessFX.Play();

        yield return new WaitForSeconds(data.eWeakDuration);
        EndWeakness();
    }

    private void EndWeakness()
    {
        if (!IsWeak)
            return;

        weaknessFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        enemy.IncreaseAttackDamage(data.eWeakPerc);

        SetAlteredStateIcon(Effect.Weakness, false);
        IsWeak = false;
    }

    #region Weakness Effects On Hit
    /// <summary>
    /// While weak, projectiles whose id matches this enemy's damage source become deflectable,
    /// except for bosses and minibosses.
    /// </summary>
    private void OnProjectileShot(OnProjectileShot eventData)
    {
        if (IsWeak && enemy.GetDamageSourceId() == eventData.Projectile.GetId())
        {
            if (enemy.IsMiniboss() || enemy.IsBoss())
                return;

            eventData.Projectile.ChangeDeflectable(true);
        }
    }

    /// <summary>
    /// For example, contact damage 40 with eWeakPerc 25 gives 40 * 25 * 0.01 = 10. The result is 0
    /// when the enemy is not weak.
    /// </summary>
    public float GetWeaknessValue(float contactDamage)
    {
        if (!IsWeak)
            return 0;

        return contactDamage * data.eWeakPerc * 0.01f;
    }
    #endregion
    #endregion

    #region Purify/Infect/Vulnerability
    public void ApplyPurify(bool force = false)
    {
        if (!enemy.gameObject.activeSelf || !allowPurify)
            return;

        if (!force && !ApplyBasedOnChance((int)data.ePurifyChance))
            return;

        if (IsPurified)
        {
            StopCoroutine(purifyCoroutine);
            EndPurify();
        }

        purifyCoroutine = StartCoroutine(Purify());
        eventManager.Publish(new OnEnemyAlteredStateApplied(enemy, Effect.Purify));
    }

    private IEnumerator Purify()
    {
        IsPurified = true;
        purifyFX.Play();
        purifyTickTimer = 0;
        SetAlteredStateIcon(Effect.Purify, true);

        yield return new WaitForSeconds(data.ePurifyDuration);
        EndPurify();
    }

    private void EndPurify()
    {
        if (!IsPurified)
            return;

        SetAlteredStateIcon(Effect.Purify, false);
        purifyFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        IsPurified = false;
    }

    /// <summary>
    /// Each tick deals ePurifyDamage * ePurifyTickTime, so ePurifyDamage acts as a per-second rate:
    /// damage 10 with tick 0.5 deals 5 per tick, twice a second. Resetting the timer to 0 discards
    /// any overshoot.
    /// </summary>
    private void ReceivePurify()
    {
        purifyTickTimer += Time.deltaTime;

        if (purifyTickTimer >= data.ePurifyTickTime)
        {
            enemy.ForceReceiveDamage(data.ePurifyDamage * data.ePurifyTickTime, MutationFamily.None);
            purifyTickTimer = 0;
        }
    }
    #endregion

    #region Volatile
    /// <summary>
    /// Unlike the other effects, an enemy that is already volatile returns at once, so the duration
    /// is not refreshed.
    /// </summary>
    public void ApplyVolatile(bool force = false)
    {
        if (!enemy.gameObject.activeSelf || !allowVolatile || IsVolatile)
            return;

        if (!force && !ApplyBasedOnChance((int)data.eVolatileChance))
            return;

        if (!IsVolatile)
        {
            volatileCoroutine = StartCoroutine(Volatile());
            eventManager.Publish(new OnEnemyAlteredStateApplied(enemy, Effect.Volatile));
        }
    }

    private IEnumerator Volatile()
    {
        IsVolatile = true;
        volatileFX.Play();
        SetAlteredStateIcon(Effect.Volatile, true);

        yield return new WaitForSeconds(data.eVolatileDuration);
        EndVolatile();
    }

    /// <summary>
    /// The explosion fires whenever the state ends: when the timer runs out, on death or on
    /// disable. It places the shared area at the particles root, then sizes it and sets its damage.
    /// </summary>
    public void EndVolatile()
    {
        if (!IsVolatile)
            return;

        volatileArea.gameObject.SetActive(true);
        volatileArea.SetPosition(enemy.GetParticlesRoot().position);
        volatileArea.SetSize(data.eVolatileRange);
        volatileArea.SetDamage(data.eVolatileDamage, MutationFamily.None);
        eventManager.Publish(new OnVolatileExplode(volatileArea));

        volatileFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        SetAlteredStateIcon(Effect.Volatile, false);
        IsVolatile = false;
    }

    /// <summary>
    /// Every instance receives every enemy death, so the handler filters for its own owner and
    /// explodes at once.
    /// </summary>
    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (eventData.Enemy == enemy && IsVolatile)
        {
            StopCoroutine(volatileCoroutine);
            EndVolatile();
        }
    }

    public AreaBehaviour GetVolatileDS() => volatileArea;
    #endregion

    #region Root
    /// <summary>
    /// Takes no chance roll and no force flag, so root always applies while allowed.
    /// </summary>
    public void ApplyRoot()
    {
        if (!enemy.gameObject.activeSelf || !allowRoot)
            return;

        if (IsRooted)
        {
            StopCoroutine(rootCoroutine);
            EndRoot();
        }

        rootCoroutine = StartCoroutine(Root());
        eventManager.Publish(new OnEnemyAlteredStateApplied(enemy, Effect.Root));
    }

    private IEnumerator Root()
    {
        IsRooted = true;
        enemy.ResetPath();
        enemy.SetCanMove(false);
        // Stopping before Play restarts the effect from the beginning when root is reapplied.
        rootFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        rootFX.Play();
        // Root sets the enemy's own icon directly, even for bosses, instead of going through
        // SetAlteredStateIcon.
        enemy.SetHudAlteredIcon(Effect.Root, true);

        yield return new WaitForSeconds(data.eRootDuration);
        EndRoot();
    }

    private void EndRoot()
    {
        if (!IsRooted)
            return;

        enemy.SetHudAlteredIcon(Effect.Root, false);
        rootFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        enemy.SetCanMove(true);
        IsRooted = false;
    }
    #endregion

    #region Knockback
    /// <summary>
    /// The direction is flattened to the horizontal plane. If an end delay from an earlier knock
    /// was started, it is stopped and EndKnock resets the state before the new knock.
    /// </summary>
    public void ApplyKnock(Vector3 newKnockDirection, float distance = 1, bool applyDamage = false)
    {
        if (!enemy.gameObject.activeSelf || !allowKnock)
            return;

        if (knockCoroutine != null)
        {
            StopCoroutine(knockCoroutine);
            EndKnock();
        }

        // Resets the force to full because ReceiveKnockback halves it near the end of the previous
        // knock.
        knockForce = data.eKnockForce;

        knockDirection = newKnockDirection;
        knockDirection.y = 0;
        applyKnockDamage = applyDamage;
        knockDistance = distance;
        Knock();
    }

    private void Knock()
    {
        IsKnocked = true;
        enemy.ResetPath();

        knockCanMove = enemy.GetBasicStats().canMove;
        enemy.SetCanMove(false);

        // For example, from (0,0,0) with direction (3,0,4) and distance 2, the normalized
        // direction (0.6,0,0.8) gives a target of (1.2,0,1.6).
        knockTargetPos = enemy.transform.position + knockDirection.normalized * knockDistance;

        if (knockDistance > 2)
            enemy.GetAnimator().speed = 0;

        knockDistanceMoved = 0;
    }

    /// <summary>
    /// Setting the counter to full stops ReceiveKnockback and CheckKnockCollision, while IsKnocked
    /// stays true for 0.1 s before movement is restored according to the recorded stat.
    /// </summary>
    private IEnumerator EndKnockDelay()
    {
        enemy.GetAnimator().speed = 1;
        knockDistanceMoved = knockDistance;
        yield return new WaitForSeconds(.1f);
        IsKnocked = false;
        if (knockCanMove)
            enemy.SetCanMove(true);
        knockCanMove = false;
    }

    /// <summary>
    /// Resets at once and turns movement back on whatever the recorded stat was.
    /// </summary>
    private void EndKnock()
    {
        if (!IsKnocked)
            return;

        knockCanMove = false;
        IsKnocked = false;
        enemy.GetAnimator().speed = 1;
        enemy.SetCanMove(true);
    }

    /// <summary>
    /// The counter grows by deltaTime * force, while Lerp moves that fraction of the remaining gap.
    /// With eKnockForce 10 and a 0.02 s step, it adds 0.2 per step and moves 20% of the gap, then
    /// 0.1 and 10% once within 2 units of the end.
    /// </summary>
    private void ReceiveKnockback()
    {
        if (knockDistanceMoved < knockDistance)
        {
            if (knockDistance - knockDistanceMoved <= 2)
                knockForce = data.eKnockForce * .5f;
            knockDistanceMoved += Time.deltaTime * knockForce;
            enemy.transform.position = Vector3.Lerp(enemy.transform.position, knockTargetPos, Time.deltaTime * knockForce);
            if (knockDistanceMoved >= knockDistance)
            {
                knockCoroutine = StartCoroutine(EndKnockDelay());
            }
        }
    }

    /// <summary>
    /// Sphere-casts from this transform along the knock direction, with radius 1.5 and range 1.5,
    /// against the two obstacle layers. On a hit it optionally publishes the collision and starts
    /// the end delay, which sets the counter and stops further casts.
    /// </summary>
    private void CheckKnockCollision()
    {
        if (knockDistanceMoved >= knockDistance)
            return;
        RaycastHit hit;
        if (Physics.SphereCast(transform.position, 1.5f, knockDirection.normalized, out hit, 1.5f, ((1 << LayerMask.NameToLayer("Obstacles")) | (1 << LayerMask.NameToLayer("Invisible Obstacles")))))
        {
            if (applyKnockDamage)
                eventManager.Publish(new OnEnemyKnockedCollide(enemy));
            knockCoroutine = StartCoroutine(EndKnockDelay());
        }
    }

    public void CanBeKnocked(bool state) => allowKnock = state;
    #endregion

    #region Stun
    /// <summary>
    /// Has no allow flag and no chance roll, and publishes no event. Reapplying replaces the
    /// remaining duration.
    /// </summary>
    public void ApplyStun(float duration = 1.5f)
    {
        if (!enemy.gameObject.activeSelf)
            return;

        if (IsStunned)
        {
            StopCoroutine(stunCoroutine);
            EndStun();
        }

        stunCoroutine = StartCoroutine(Stun(duration));

    }

    private IEnumerator Stun(float duration)
    {
        enemy.ResetPath();
        IsStunned = true;
        enemy.SetCanAttack(false);
        enemy.SetCanMove(false);
        enemy.SetCanRotate(false);

        yield return new WaitForSeconds(duration);
        EndStun();
    }

    /// <summary>
    /// Turns attack, movement and rotation back on whatever they were before the stun.
    /// </summary>
    private void EndStun()
    {
        if (!IsStunned)
            return;

        enemy.SetCanAttack(true);
        enemy.SetCanMove(true);
        enemy.SetCanRotate(true);
        IsStunned = false;
    }
    #endregion
    #endregion

    /// <summary>
    /// Bosses and minibosses show effects on the main HUD; other enemies use their own icon.
    /// </summary>
    private void SetAlteredStateIcon(Effect effect, bool state)
    {
        if (enemy.IsBoss() || enemy.IsMiniboss())
        {
            Dorradex.Managers.RunManager.Instance.GetUIManager().GetHudUI().SetAlteredState(effect, state);
        }
        else
        {
            enemy.SetHudAlteredIcon(effect, state);
        }
    }

    /// <summary>
    /// Every instance receives every event and keeps only hits on its own hitboxes. The multiplier
    /// is set before those checks, even when the hit is rejected.
    /// </summary>
    private void OnDamageSourceApplyEffect(OnDamageSourceApplyEffect eventData)
    {
        DamageSource damageSource = eventData.DamageSource;
        Collider hitbox = eventData.Hitbox;
        if (damageSource.GetHitType() == HitType.Once)
        {
            tickDamageMultiplier = 1;
        }
        else
        {
            tickDamageMultiplier = damageSource.GetTickTime();
        }
        if (enemy != null && enemy.gameObject.activeSelf)
        {
            if (boss != null && !boss.GetHitBoxes().Contains(hitbox))
                return;

            if (boss == null && hitbox != enemy.GetHitBox())
                return;

            // Only player sources apply effects. Root has no chance roll, Electrify and
            // Vulnerability do nothing, and other effects are ignored.
            if (damageSource.GetSource() == Source.Player)
            {
                switch (damageSource.GetEffect())
                {
                    case Effect.Freeze:
                        ApplyFreeze();
                        break;
                    case Effect.Root:
                        ApplyRoot();
                        break;
                    case Effect.Weakness:
                        ApplyWeakness();
                        break;
                    case Effect.Purify:
                        ApplyPurify();
                        break;
                    case Effect.Volatile:
                        ApplyVolatile();
                        break;
                    case Effect.Electrify:
                        break;
                    case Effect.Vulnerability:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Upgrade 26, when equipped, adds its first modifier value. For example, chance 30 with tick
    /// time 0.25 gives 7.5; rolls 0 to 7 pass, which is 8 of the 100 values.
    /// </summary>
    private bool ApplyBasedOnChance(int chance)
    {
        if (Dorradex.Managers.AppController.Instance.GetProgressionManager().GetDnaUpgrades().IsEquipped(26, true, out var upgradeModifierValues))
        {
            chance += upgradeModifierValues[0];
        }
        return Random.Range(0, 100) < chance * tickDamageMultiplier;
    }

    /// <summary>
    /// Counts only freeze, purify, weakness and volatile; root, knock and stun are not included.
    /// </summary>
    public int GetNumActive()
    {
        int activeCount = 0;
        if (IsFrozen) activeCount++;
        if (IsPurified) activeCount++;
        if (IsWeak) activeCount++;
        if (IsVolatile) activeCount++;

        return activeCount;
    }
}
