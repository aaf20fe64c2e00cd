/*
 * Base component for moving, damageable game characters. Awake pulls the event bus and pool
 * manager from the app and run singletons, caches the Rigidbody and, if present, sets up an
 * AudioEntity. Health, speed, bullet speed and attack rate live in the serialized BasicStats. The
 * increase methods add integer percentages that the derived getters apply later. LateUpdate calls
 * the UpdateAnimatorValues hook, and subclasses override that hook together with Start,
 * UpdateHealthBar and GetMaxHealth.
 */
using System;
using Dorradex.Managers;
using UnityEngine;

public class Entity : MonoBehaviour
{
    protected Transform entityRoot;
    protected IEventBus eventBus;
    protected PoolManager poolManager;
    protected AudioEntity audioEntity;

    protected Rigidbody rb;
    protected Animator anim;
    protected Vector3 target;
    protected bool isSpawning;

    /// <summary>
    /// Sum of percentages added by ReduceDamageTaken; negative calls take back earlier reductions,
    /// as CloseCombatHandicap does when an enemy comes back in range.
    /// </summary>
    protected int damageReduction;
    protected bool canReceiveDamage;
    protected bool godMode;

    protected int id;

    [Header("ENTITY")]
    [SerializeField] protected Collider hitBox;
    [SerializeField] protected Transform firePoint;
    [SerializeField] protected Transform particlesRoot;
    [SerializeField] protected BasicStats basicStats;

    /// <summary>
    /// Both singletons must exist before any entity awakes. The Rigidbody cached here is what
    /// StopMovement writes to.
    /// </summary>
    protected virtual void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
        poolManager = RunManager.Instance.GetPoolManager();
        rb = GetComponent<Rigidbody>();
        if (TryGetComponent(out AudioEntity audio))
        {
            audioEntity = audio;
            audioEntity.InitializeEntityAudioPackage();
        }
    }

    protected virtual void Start() { }

    protected virtual void LateUpdate()
    {
        // anim is not assigned in this class, so the hook only runs after a subclass sets it and
        // its GameObject is active.
        if (anim != null && anim.gameObject.activeSelf)
        {
            UpdateAnimatorValues();
        }
    }

    public virtual void StopMovement()
    {
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
    }

    public virtual void DisableEntity()
    {
        // Pending Invoke calls and running coroutines are cleared before the object is switched
        // off.
        CancelInvoke();
        StopAllCoroutines();
        gameObject.SetActive(false);
    }

    protected virtual void UpdateAnimatorValues() { }

    public virtual void UpdateHealthBar() { }

    public virtual void Heal(float healthToAdd, bool revived = false)
    {
        // The fraction is dropped first, then at most the missing health is added. Example: max
        // 100, current 95, heal 12.9 gives 12, missing 5, so 5 is added and current ends at 100.
        // If current is above max, missing is negative, and that negative value is the one chosen.
        healthToAdd = (float)Math.Truncate(healthToAdd);

        float missingHealth = GetMaxHealth() - basicStats.currentHealth;
        basicStats.currentHealth += healthToAdd < missingHealth ? healthToAdd : missingHealth;
        UpdateHealthBar();
    }

    /// <summary>
    /// These increments are integer percents; GetCurrentSpeed, GetCurrentBulletSpeed and
    /// GetCurrentAttackRate turn them into values.
    /// </summary>
    public void IncreaseAttackRate(int percent) => basicStats.attackRateIncrement += percent;
    public void IncreaseSpeed(int percent) => basicStats.speedIncrement += percent;
    public void IncreaseBulletSpeed(int percent) => basicStats.bulletSpeedIncrement += percent;
    public void IncreaseAttackDamage(int percent) => basicStats.damageIncrement += percent;
    public void ReduceDamageTaken(int percent) => damageReduction += percent;
    public void SetGodMode(bool state) => godMode = state;
    public bool CanReceiveDamage() => canReceiveDamage;

    public virtual Vector3 GetPosition() => transform.position;
    public void SetPosition(Vector3 newPosition) => transform.position = newPosition;

    public Vector3 GetTarget() => target;
    public Collider GetHitBox() => hitBox;
    public Animator GetAnimator() => anim;
    public Transform GetParticlesRoot() => particlesRoot;
    public Transform GetFirePoint() => firePoint;
    public BasicStats GetBasicStats() => basicStats;

    public bool CanMove() => basicStats.canMove;
    public void SetCanMove(bool canMove) => basicStats.canMove = canMove;
    public void SetCanRotate(bool canRotate) => basicStats.canRotate = canRotate;
    public bool CanAttack() => basicStats.canAttack;
    public void SetCanAttack(bool newState) => basicStats.canAttack = newState;
    public virtual float GetMaxHealth() => basicStats.health;
    public float GetCurrentHealth() => basicStats.currentHealth;
    /// <summary>
    /// Example: speed 10, increment 25 gives 10 + 10 * 25 * 0.01 = 12.5.
    /// </summary>
    protected float GetCurrentSpeed() => basicStats.speed + (basicStats.speed * basicStats.speedIncrement * 0.01f);
    public float GetCurrentBulletSpeed() => basicStats.bulletSpeed + (basicStats.bulletSpeed * basicStats.bulletSpeedIncrement * 0.01f);
    /// <summary>
    /// Attack rate goes down as the increment grows: rate 1.0 with increment 20 gives 0.8, and an
    /// increment of 100 gives 0.
    /// </summary>
    protected float GetCurrentAttackRate() => basicStats.attackRate - (basicStats.attackRate * basicStats.attackRateIncrement * 0.01f);
}
