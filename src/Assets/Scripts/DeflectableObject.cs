/*
 * Base component for objects the player can deflect, holding cooldown, range, damage percent and
 * speed. Start caches the event manager, active player and a new AutoAim, stores the starting
 * cooldown and damage percent, and subscribes to OnDeflectableStatsChanged; OnDestroy
 * unsubscribes. Each stats event recomputes both values from the stored bases, so repeated events
 * replace rather than stack. Subclasses that override Start or OnDestroy must call the base to
 * keep this subscription paired.
 */
using UnityEngine;
using Dorradex.Managers;

public class DeflectableObject : MonoBehaviour
{
    [Header("DEFLECTABLE")]
    [SerializeField] protected GameObject mesh;
    [SerializeField] protected float cooldown = 10;
    [SerializeField] protected float range = 3;
    [SerializeField] protected float damagePerc = 100;
    [SerializeField] protected float speed = 15;

    protected EventManager eventManager;
    protected PlayerBehaviour player;
    protected AutoAim autoAim;
    protected bool ready = true;

    /// <summary>
    /// Inspector values as they were at Start; every stats change scales from these, not from the
    /// current values.
    /// </summary>
    private float baseCooldown;
    private float baseDamagePerc;

    protected virtual void Start()
    {
        eventManager = AppController.Instance.GetEventManager();
        player = RunManager.Instance.GetActivePlayer();
        autoAim = new AutoAim();
        baseCooldown = cooldown;
        baseDamagePerc = damagePerc;
        eventManager.Subscribe<OnDeflectableStatsChanged>(OnDeflectableStatsChanged);
    }

    protected virtual void OnDestroy()
    {
        eventManager.Unsubscribe<OnDeflectableStatsChanged>(OnDeflectableStatsChanged);
    }

    private void OnDeflectableStatsChanged(OnDeflectableStatsChanged eventData)
    {
        // Worked case: base damage 100 with DamageIncPerc 20 gives 100*120*0.01 = 120; base
        // cooldown 10 with CooldownRedPerc 25 gives 10*75*0.01 = 7.5.
        damagePerc = baseDamagePerc * (100 + eventData.DamageIncPerc) * 0.01f;
        cooldown = baseCooldown * (100 - eventData.CooldownRedPerc) * 0.01f;
    }
}
