/*
 * Trap damage source whose applied damage is recomputed from a stored base value each time it hits
 * the player, reduced when a specific DNA upgrade is equipped. The base lives in initDamage and is
 * set on first enable or by ChangeInitDamage, so reductions never stack on each other.
 */
using Dorradex.Managers;
using UnityEngine;

public class TrapBehaviour : DamageSource
{
    ProgressionManager progressionManager;
    float initDamage;
    bool initDamageSet;

    protected override void Awake()
    {
        base.Awake();
        progressionManager = AppController.Instance.GetProgressionManager();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        type = DamageType.Trap;
        // On the first enable initDamageSet is false, so the inherited damage becomes the base.
        // Later enables reuse the stored base rather than the possibly reduced current damage.
        ChangeInitDamage(initDamageSet ? initDamage : damage);
        eventBus.Publish(new OnTrapInitialized(this));
    }

    protected override void TriggerHit(Collider collider)
    {
        base.TriggerHit(collider);
        // Only hits on the player combat layer from an enemy-owned trap get the reduction, the
        // tick and the player-hit event.
        if(collider.gameObject.layer == LayerMask.NameToLayer("Player Combat") && currSource == Source.Enemy)
        {
            UpdateDamage();
            if(hitType == HitType.Tick)
            {
                StartCoroutine(EntityStartTick(collider));
            }
            eventBus.Publish(new OnPlayerHitByTrap());
        }
    }

    public void ChangeInitDamage(float newDamage)
    {
        initDamage = newDamage;
        initDamageSet = true;
        SetDamage(initDamage);
    }

    private void UpdateDamage()
    {
        // Example: initDamage 20 with upgrade value 25 gives 20 - 20 * 25 * 0.01 = 15.
        float newDamage = progressionManager.GetDnaUpgrades().IsEquipped(3, true, out var values) ? initDamage - (initDamage * values[0] * 0.01f) : initDamage;
        SetDamage(newDamage);
    }
}
