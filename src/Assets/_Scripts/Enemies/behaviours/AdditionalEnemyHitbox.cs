/*
 * Passes hits on an extra collider to its owning EnemyBehaviour. Every instance receives every
 * OnDamageSourceEnemyCollide event from the app event bus. It acts only when the event names its
 * own collider and the damage came from the player.
 */
using Dorradex.Managers;
using UnityEngine;

public class AdditionalEnemyHitbox : MonoBehaviour
{
    [SerializeField]
    private EnemyBehaviour owner;

    private IEventBus eventBus;
    private Collider hitBox;

    private void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnDamageSourceEnemyCollide>(OnDamageSourceEnemyCollide);
        hitBox = GetComponent<Collider>();
    }

    private void OnDestroy()
    {
        if (eventBus != null)
        {
            eventBus.Unsubscribe<OnDamageSourceEnemyCollide>(OnDamageSourceEnemyCollide);
        }
    }

    protected virtual void OnDamageSourceEnemyCollide(OnDamageSourceEnemyCollide eventData)
    {
        DamageSource ds = eventData.DamageSource;
        if (eventData.EnemyHitbox == hitBox && ds.GetSource() == Source.Player)
        {
            // Damage, hit particles and hit flash all play on the owner, so this object keeps no
            // health of its own.
            owner.ReceiveDamage(ds);
            owner.GetHitParticleSystem().Play();
            owner.GetVisualEffects().ActivateHitEffect();
        }
    }
}
