/*
 * Turns a trigger collider into a source of damage and status effects that publishes its hits on
 * the shared event bus instead of applying damage itself. Unity's trigger callbacks feed
 * TriggerHit and ApplyEffect, and these route each contact by layer and by the current Source
 * (Player or Enemy). Per-frame timers in FixedUpdate first switch the trigger off (active time)
 * and later deactivate the object (life time). OnEnable restores the inspector values and
 * OnDisable publishes effect resets, so one instance can be enabled and disabled many times. Tick
 * sources hit each combat collider at most once per tickTime.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DamageSource : MonoBehaviour
{
    #region VARIABLES
    [Header("DAMAGE SOURCE")]

    [SerializeField]
    protected float damage;
    [SerializeField]
    protected HitType hitType;
    [SerializeField]
    protected EffectType effectType;
    [SerializeField]
    protected Effect initialEffect;
    [SerializeField]
    protected Source initialSource;
    [SerializeField]
    protected float activeTime;
    [SerializeField]
    protected float lifeTime;
    [SerializeField]
    protected Collider deflector;

    protected EventManager eventBus;
    protected AudioEntity audioEntity;

    protected int id;
    protected Source currSource;
    protected Effect currEffect;
    protected DamageType type;
    protected float activeTimer;
    protected float lifeTimer;
    /// <summary>
    /// Colliders that received an effect through ApplyEffect. OnDisable publishes resets for them,
    /// and ResetEffect removes them.
    /// </summary>
    protected List<Collider> effectedEntities;
    /// <summary>
    /// Colliders inside their tick cooldown. EntityStartTick adds and removes them. OnEnable clears
    /// the list because coroutines stop when the object is deactivated, so the removal step may
    /// never run.
    /// </summary>
    protected List<Collider> entitiesWithTick;

    protected MutationFamily damageFamily = MutationFamily.None;
    protected Vector3 direction;
    protected int effectId;
    protected Collider trigger;

    [SerializeField]
    protected float tickTime = .5f;

    public bool DestroyOnDisable { get; set; }
    #endregion
    protected virtual void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
        effectedEntities = new List<Collider>();
        entitiesWithTick = new List<Collider>();
        audioEntity = GetComponent<AudioEntity>();
        trigger = GetComponent<Collider>();
    }

    protected virtual void OnEnable()
    {
        currEffect = initialEffect;
        currSource = initialSource;
        activeTimer = activeTime;
        lifeTimer = lifeTime;
        effectId = 0;
        entitiesWithTick.Clear();
        SetEnableTrigger(true);
    }

    protected virtual void FixedUpdate()
    {
        CheckTimers();
    }

    protected virtual void Update()
    {

    }

    private void OnTriggerEnter(Collider collider)
    {
        // Tick sources reach combat layers only through OnTriggerStay and its cooldown. On enter
        // they react to deflectors and obstacles only. Every other hit type triggers on any enter.
        if (collider.gameObject.layer == LayerMask.NameToLayer("Deflectors") || collider.gameObject.layer == LayerMask.NameToLayer("Obstacles") || hitType != HitType.Tick)
        {
            TriggerHit(collider);
        }

        if (effectType == EffectType.OnStay)
        {
            ApplyEffect(collider);
        }
    }

    private void OnTriggerStay(Collider collider)
    {
        if (hitType == HitType.Tick)
        {
            if (collider.gameObject.layer == LayerMask.NameToLayer("Player Combat") || collider.gameObject.layer == LayerMask.NameToLayer("Enemy Combat"))
            {
                // The cooldown gate: a collider is hit again only after EntityStartTick removes
                // it, tickTime seconds later.
                if (!entitiesWithTick.Contains(collider))
                {
                    TriggerHit(collider);
                }
            }
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (effectType == EffectType.OnStay)
        {
            ResetEffect(collider);
        }
    }

    protected virtual void OnDisable()
    {
        // Walks backwards because ResetEffect removes entries from this same list. Destroyed or
        // inactive colliders are skipped and are dropped by the Clear below.
        for (int i = effectedEntities.Count - 1; i >= 0; i--)
        {
            if (effectedEntities[i] != null && effectedEntities[i].gameObject.activeInHierarchy)
            {
                ResetEffect(effectedEntities[i]);
            }
        }
        effectedEntities.Clear();
    }

    public virtual void Disable()
    {
        SetEnableTrigger(false);
        gameObject.SetActive(false);

        if (DestroyOnDisable)
        {
            // Schedules InvokeDestroy by name, two seconds later.
            Invoke("InvokeDestroy", 2);
        }
    }

    private void InvokeDestroy()
    {
        Destroy(gameObject);
    }

    protected virtual void CheckTimers()
    {
        // Time.deltaTime inside FixedUpdate is the fixed step, so both timers count down in
        // physics time.
        if (activeTime != 0)
        {
            activeTimer -= Time.deltaTime;
            if (activeTimer <= 0)
            {
                SetEnableTrigger(false);
            }
        }

        if (lifeTime != 0)
        {
            lifeTimer -= Time.deltaTime;
            if (lifeTimer <= 0)
            {
                Disable();
            }
        }
    }

    protected virtual void TriggerHit(Collider collider)
    {
        if (effectType == EffectType.OnHit)
        {
            ApplyEffect(collider);
        }

        // A collider counts as hit only when its combat layer belongs to the side opposite the
        // current source. Same-side contacts publish nothing, but an OnHit effect has already been
        // applied above.
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player Combat") && currSource == Source.Enemy)
        {
            if (hitType == HitType.Tick)
            {
                // Starts the per-collider cooldown that OnTriggerStay and the laser's sweep both
                // check.
                StartCoroutine(EntityStartTick(collider));
            }

            eventBus.Publish(new OnDamageSourcePlayerCollide(this, collider));
        }
        else if (collider.gameObject.layer == LayerMask.NameToLayer("Enemy Combat") && currSource == Source.Player)
        {
            if (hitType == HitType.Tick)
            {
                StartCoroutine(EntityStartTick(collider));
            }

            eventBus.Publish(new OnDamageSourceEnemyCollide(this, collider));
        }
    }

    /// <summary>
    /// Keeps the collider in entitiesWithTick for tickTime seconds. If tickTime is 0 or less, the
    /// collider is removed on the coroutine's next step.
    /// </summary>
    protected IEnumerator EntityStartTick(Collider collider)
    {
        entitiesWithTick.Add(collider);
        if (tickTime > 0)
        {
            yield return new WaitForSeconds(tickTime);
        }
        entitiesWithTick.Remove(collider);
    }

    public void ApplyEffect(Collider collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player Combat") || collider.gameObject.layer == LayerMask.NameToLayer("Enemy Combat"))
        {
            // The effect is published and recorded only when one is set. Colliders on any other
            // layer are ignored.
            if (currEffect != Effect.None)
            {
                eventBus.Publish(new OnDamageSourceApplyEffect(this, collider));
                effectedEntities.Add(collider);
            }
        }
    }

    protected virtual void ResetEffect(Collider collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player Combat") || collider.gameObject.layer == LayerMask.NameToLayer("Enemy Combat"))
        {
            eventBus.Publish(new OnDamageSourceResetEffect(this, collider));
            effectedEntities.Remove(collider);
        }
    }

    protected virtual void SetEnableTrigger(bool state)
    {
        if (trigger != null)
        {
            trigger.enabled = state;
        }

        if (deflector != null)
        {
            deflector.enabled = state;
        }
    }

    public int GetId()
    {
        return id;
    }

    public void SetId(int newId)
    {
        id = newId;
    }

    public void SetDamageType(DamageType type)
    {
        this.type = type;
    }

    public DamageType GetDamageType()
    {
        return type;
    }

    public Source GetSource()
    {
        return currSource;
    }

    public Source GetInitialSource()
    {
        return initialSource;
    }

    public void SetInitialSource(Source newSource)
    {
        // Sets both values, so the new side also survives the reset in OnEnable.
        initialSource = currSource = newSource;
    }

    public virtual void ChangeSource(Source newSource)
    {
        currSource = newSource;
    }

    public HitType GetHitType()
    {
        return hitType;
    }

    public Vector3 GetDirection()
    {
        return direction;
    }

    public virtual float GetDamage(bool perSecond = false)
    {
        // Tick sources deal damage * tickTime per hit unless per-second damage is asked for.
        // Example: damage 10 with tickTime 0.5 gives 5 per tick, or 10 with perSecond set.
        var finalDamage = hitType == HitType.Tick && !perSecond ? damage * tickTime : damage;
        if (finalDamage == 0)
        {
            return finalDamage;
        }
        else if (Mathf.Round(finalDamage) == 0)
        {
            return 1;
        }
        return finalDamage;
    }

    public void SetTickTime(float newTickTime)
    {
        tickTime = newTickTime;
        // Setting a tick time also turns the source into a Tick hit type.
        hitType = HitType.Tick;
    }

    public float GetTickTime()
    {
        return tickTime;
    }

    public virtual void SetDamage(float newDamage, MutationFamily newDamageFamily = MutationFamily.None)
    {
        damage = newDamage;
        damageFamily = newDamageFamily;
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public void SetPosition(Vector3 newPosition)
    {
        transform.position = newPosition;
    }

    public void SetLocalPosition(Vector3 newPosition)
    {
        transform.localPosition = newPosition;
    }

    public void LookAt(Quaternion newRotation)
    {
        transform.rotation = newRotation;
    }

    public void SetActiveTime(float newTime)
    {
        activeTime = newTime;
    }

    public float GetLifeTime()
    {
        return lifeTime;
    }

    public void SetLifeTime(float newLifeTime)
    {
        // Sets both the configured life and the running countdown, so the new value takes effect
        // immediately.
        lifeTime = lifeTimer = newLifeTime;
    }

    public void ChangeEffect(Effect newEffect)
    {
        currEffect = newEffect;
    }

    public Effect GetEffect()
    {
        return currEffect;
    }

    public virtual void SetSize(float size)
    {
        transform.localScale = Vector3.one * size;
    }

    public virtual void SetSize(Vector3 size)
    {
        transform.localScale = size;
    }

    public EffectType GetEffectType()
    {
        return effectType;
    }

    public int GetEffectId()
    {
        return effectId;
    }

    public void SetEffectId(int newEffectId)
    {
        effectId = newEffectId;
    }

    public Collider GetDeflectorTrigger()
    {
        return deflector;
    }

    public float GetCurrentLifeTime()
    {
        // Elapsed life in seconds. Example: lifeTime 3 with 1.2 remaining returns 1.8.
        return lifeTime - lifeTimer;
    }

    public MutationFamily GetDamageFamily()
    {
        return damageFamily;
    }
}
