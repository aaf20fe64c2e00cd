/*
 * Tracks slow, poison, force-field and root states on the player, each as a list of AlteredState
 * entries tagged with an id from a per-kind counter. Init must run first: it creates the lists,
 * loads tuning data, spawns a hidden poison trap and subscribes to events. Enemy damage sources
 * reach the player through these events and add entries, keeping the returned id so a later reset
 * event can remove the same entry. Adding or removing an entry calls UpdateAlteredStates, which
 * recomputes that kind's effect. Poison also advances every FixedUpdate to fill or drain a HUD
 * bar.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;
using MoreMountains.Feedbacks;

public class PlayerAlteredStates : MonoBehaviour
{
    private PlayerBehaviour player;
    private EventManager eventManager;
    private EffectManager effectManager;
    private UIManager uiManager;

    private AlteredStatesData data;
    private int slowId;
    /// <summary>
    /// Slow percent currently taken off the player's speed, kept so the next recompute can give it
    /// back before applying the new value.
    /// </summary>
    private int prevPercentSlow;
    private List<AlteredState> slows;

    private int poisonId;
    /// <summary>
    /// Poison bar fill, from 0 to 100.
    /// </summary>
    private float poisonTimer;
    private float poisonDecDelayTimer;
    private float poisonIncDelayTimer;
    private List<AlteredState> poisons;

    private int forceFieldId; 
    private List<AlteredState> forceFields;

    private int rootId;
    private List<AlteredState> roots;

    private TrapBehaviour poison;
    public bool IsSlowed { get; private set; }
    public bool IsPoisoned { get; private set; }
    public bool HasForceField { get; private set; }

    [SerializeField] private MMFeedbacks startForceField;
    [SerializeField] private MMFeedbacks endForceField;
    [SerializeField] private ParticleSystem rootFX;
    [SerializeField] private GameObject worldPoisonDS;

    private void Awake()
    {
        player = GetComponent<PlayerBehaviour>();
    }

    /// <summary>
    /// Must run before any Apply call, OnDisable or OnDestroy, since the lists and managers used
    /// there are only assigned here.
    /// </summary>
    public void Init()
    {
        eventManager = AppController.Instance.GetEventManager();
        effectManager = RunManager.Instance.GetEffectManager();
        uiManager = RunManager.Instance.GetUIManager();

        slows = new List<AlteredState>();
        poisons = new List<AlteredState>();
        forceFields = new List<AlteredState>();
        roots = new List<AlteredState>();

        data = AppController.Instance.GetStatsManager().GetGeneralLibrary().alteredStates;

        // Only one poison trap is spawned here; each time the bar fills it is reactivated and
        // moved rather than spawned again.
        poison = Instantiate(worldPoisonDS, RunManager.Instance.GetPlayerRoot()).GetComponent<TrapBehaviour>();
        poison.ChangeInitDamage(data.pPoisonDamage);
        poison.gameObject.SetActive(false);

        eventManager.Subscribe<OnDamageSourceApplyEffect>(OnDamageSourceApplyEffect);
        eventManager.Subscribe<OnDamageSourceResetEffect>(OnDamageSourceResetEffect);
        eventManager.Subscribe<OnWavesFinished>(OnWavesFinished);
    }

    void FixedUpdate()
    {
        UpdatePoison();
    }

    private void OnDisable()
    {
        ResetAll();
    }

    private void OnDestroy()
    {
        StopAllCoroutines();

        eventManager.Unsubscribe<OnDamageSourceApplyEffect>(OnDamageSourceApplyEffect);
        eventManager.Unsubscribe<OnDamageSourceResetEffect>(OnDamageSourceResetEffect);
        eventManager.Unsubscribe<OnWavesFinished>(OnWavesFinished);
    }

    /// <summary>
    /// A duration of zero or less schedules no removal, so such an entry stays until a Remove call,
    /// ResetAll or, for force fields, RemoveAllForceFields.
    /// </summary>
    private void CreateAlteredState(List<AlteredState> list, int id, int percent, float duration)
    {
        AlteredState state;
        state.id = id;
        state.percent = percent;
        state.duration = duration;
        list.Add(state);

        UpdateAlteredStates(list);

        if(duration > 0)
        {
            StartCoroutine(RemoveDelay(list, id, duration));
        }
    }

    /// <summary>
    /// Removes the entry with the given id after the wait, then recomputes that kind. A wait of 0
    /// still goes through the coroutine, so removal is deferred rather than immediate.
    /// </summary>
    private IEnumerator RemoveDelay(List<AlteredState> list, int id, float duration = 0)
    {
        yield return new WaitForSeconds(duration);

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].id == id)
            {
                list.Remove(list[i]);

                UpdateAlteredStates(list);
            }
        }
    }

    /// <summary>
    /// The list is matched by reference to pick the recompute. Roots have no branch, so a root
    /// expiring only changes what IsRooted reports.
    /// </summary>
    private void UpdateAlteredStates(List<AlteredState> list)
    {
        if (list == this.slows)
        {
            UpdateSlow();
        }
        else if (list == this.poisons)
        {
            UpdatePoison();
            
        }
        else if(list == this.forceFields)
        {
            UpdateForceField();
        }
    }

    /// <summary>
    /// Gives back the current slow penalty before zeroing it, so speed returns to its unslowed
    /// value. Id counters restart at 0.
    /// </summary>
    public void ResetAll()
    {
        player.IncreaseSpeed(prevPercentSlow);

        prevPercentSlow = 0;
        slowId = 0;
        slows.Clear();
        IsSlowed = false;

        poisonId = 0;
        poisons.Clear();
        poisonTimer = 0;
        poisonIncDelayTimer = 0;
        poisonDecDelayTimer = 0;
        DisablePoisonBar();
        IsPoisoned = false;
        if(effectManager != null) effectManager.StopFeedbackByName("EnterPoison");

        rootId = 0;
        roots.Clear();

        ResetForceFields();
    }

    /// <summary>
    /// -1 for either argument means use the default from the tuning data. The returned id is the
    /// one stored before the counter advances.
    /// </summary>
    public int ApplySlow(int percent, float duration = 0)
    {
        if(percent == -1)
        {
            percent = data.pSlowRedPerc;
        }
        if (duration == -1)
        {
            duration = data.pSlowDuration;
        }
        CreateAlteredState(slows, slowId, percent, duration);
        return slowId++;
    }

    public void RemoveSlow(int id)
    {
        // Coroutines cannot be started on an inactive object, so removal is skipped when the
        // player is inactive.
        if(player != null && player.gameObject.activeInHierarchy)
        {
            StartCoroutine(RemoveDelay(slows, id, 0));
        }
    }

    /// <summary>
    /// Slows do not stack: only the strongest applies. With entries of 20 and 35, newSlow is 35,
    /// the old penalty is added back and 35 is taken off.
    /// </summary>
    private void UpdateSlow()
    {
        int newSlow = 0;
        IsSlowed = false;
        for (int i = 0; i < slows.Count; i++)
        {
            IsSlowed = true;
            if (slows[i].percent > newSlow)
            {
                newSlow = slows[i].percent;
            }
        }
        player.IncreaseSpeed(prevPercentSlow);
        player.IncreaseSpeed(-newSlow);
        prevPercentSlow = newSlow;

    }

    public int ApplyForceField(float duration)
    {
        CreateAlteredState(forceFields, forceFieldId, 0, duration);
        return forceFieldId++;
    }

    public void RemoveAllForceFields()
    {
        forceFields.Clear();
        forceFieldId = 0;
        UpdateForceField();
    }

    /// <summary>
    /// Only entries with a non-zero duration are removed. Zero-duration fields survive a ResetAll.
    /// The reverse loop keeps RemoveAt from shifting entries that have not been visited yet.
    /// </summary>
    private void ResetForceFields()
    {
        for (int i = forceFields.Count - 1; i >= 0; i--)
        {
            if (forceFields[i].duration != 0)
            {
                forceFields.RemoveAt(i);
            }
        }

        UpdateForceField();
    }

    /// <summary>
    /// Feedbacks play only on a change between having and not having a field. Stopping first
    /// restarts a feedback that may still be running.
    /// </summary>
    private void UpdateForceField()
    {
        bool hadForceField = HasForceField;
        HasForceField = forceFields.Count > 0;

        if(hadForceField != HasForceField)
        {
            if(HasForceField)
            {
                startForceField.StopFeedbacks();
                startForceField.PlayFeedbacks();
            }
            else
            {
                endForceField.StopFeedbacks();
                endForceField.PlayFeedbacks();
            }
        }
    }

    public int ApplyPoison(float duration)
    {
        CreateAlteredState(poisons, poisonId, 0, duration);
        return poisonId++;
    }

    public void RemovePoison(int id)
    {
        if (player != null && player.gameObject.activeInHierarchy)
        {
            StartCoroutine(RemoveDelay(poisons, id, 0));
        }
    }

    /// <summary>
    /// Also called when the poison list changes, which adds an extra timer step outside
    /// FixedUpdate. Poison entries count only while the player can take damage, so the bar drains
    /// while the player cannot.
    /// </summary>
    private void UpdatePoison()
    {
        bool isPoisoned = poisons.Count > 0 && player.CanReceiveDamage();
        if(isPoisoned != IsPoisoned)
        {
            if (isPoisoned)
            {
                if (effectManager != null) effectManager.PlayFeedbackByName("EnterPoison");
            }
            else
            {
                if (effectManager != null) effectManager.StopFeedbackByName("EnterPoison");
            }
        }
        IsPoisoned = isPoisoned;

        if (IsPoisoned)
        {
            poisonDecDelayTimer = 0;
            // In FixedUpdate, Time.deltaTime returns the fixed step, so the timers advance in
            // seconds.
            poisonIncDelayTimer += Time.deltaTime;
            if(poisonIncDelayTimer > data.pPoisonIncDelay)
            {
                var progression = AppController.Instance.GetProgressionManager();
                var dnaUpgrades = progression.GetDnaUpgrades();

                // The bar gains pPoisonBarInc per second once the increase delay has passed. For
                // example, at 50 per second it passes 100 about two seconds after the delay.
                poisonTimer += Time.deltaTime * data.pPoisonBarInc;
                if(poisonTimer > 100)
                {
                    // A full bar activates the trap at the player's particle root and starts the
                    // bar over from zero.
                    poison.gameObject.SetActive(true);
                    poison.SetPosition(player.GetParticlesRoot().position);
                    poisonTimer = 0;
                }
                UpdatePoisonBar();

            }
        }
        else
        {
            poisonIncDelayTimer = 0;
            poisonDecDelayTimer += Time.deltaTime;
            // Draining starts only after the decrease delay, and only while the bar is above zero.
            if(poisonDecDelayTimer > data.pPoisonDecDelay && poisonTimer > 0)
            {
                poisonTimer -= Time.deltaTime * data.pPoisonBarDec;
                if (poisonTimer < 0)
                {
                    poisonTimer = 0;
                    // The bar is clamped at zero and hidden shortly afterwards through Invoke,
                    // which looks the method up by its name string.
                    Invoke("DisablePoisonBar", 0.2f);
                }
                UpdatePoisonBar();
            }
        }
    }

    private void UpdatePoisonBar()
    {
        if (uiManager != null)
        {
            uiManager.GetHudUI().UpdatePoisonBar(poisonTimer, 100);
        }
    }

    private void DisablePoisonBar()
    {
        if (uiManager != null)
        {
            uiManager.GetHudUI().DisablePoisonBar();
        }
    }

    /// <summary>
    /// Roots last pRootDuration and cannot be removed by a reset event. They stop current movement
    /// and play the root effect.
    /// </summary>
    public int ApplyRoot()
    {
        CreateAlteredState(roots, rootId, 0, data.pRootDuration);
        player.StopMovement();
        rootFX.Play();
        return rootId++;
    }

    private void OnDamageSourceApplyEffect(OnDamageSourceApplyEffect eventData)
    {
        DamageSource damageSource = eventData.DamageSource;
        Collider hitbox = eventData.Hitbox;
        // OnStay sources give duration 0, so the effect lasts until the matching reset event.
        // Other sources give -1, which takes the default duration.
        int duration = damageSource.GetEffectType() == EffectType.OnStay ? 0 : -1;
        // Only enemy sources that hit this player's own hitbox apply effects.
        if (hitbox == player.GetHitBox() && damageSource.GetSource() == Source.Enemy)
        {
            switch (damageSource.GetEffect())
            {
                case Effect.Slow:
                    damageSource.SetEffectId(ApplySlow(-1, duration));
                    break;
                case Effect.Poison:
                    damageSource.SetEffectId(ApplyPoison(duration));
                    break;
                case Effect.Root:
                    damageSource.SetEffectId(ApplyRoot());
                    break;
            }
        }
    }

    /// <summary>
    /// Only slow and poison are undone here, using the id the apply handler stored on the damage
    /// source.
    /// </summary>
    private void OnDamageSourceResetEffect(OnDamageSourceResetEffect eventData)
    {
        DamageSource damageSource = eventData.DamageSource;
        if (eventData.Hitbox == player.GetHitBox() && damageSource.GetSource() == Source.Enemy)
        {
            switch (damageSource.GetEffect())
            {
                case Effect.Slow:
                    RemoveSlow(damageSource.GetEffectId());
                    break;
                case Effect.Poison:
                    RemovePoison(damageSource.GetEffectId());
                    break;
            }
        }
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        ResetAll();
    }

    public bool IsRooted()
    {
        return roots.Count > 0;
    }
}
