/*
 * Turns a deflectable pickup into a temporary shield. When the player's deflector trigger touches
 * it, the mesh hides and the bubble collider appears at a scale of range. Two independent timers
 * then run: Ready restores the pickup after cooldown, and EndBubble hides the shield after
 * duration. While the shield is active, the deflector-collide event lets it destroy enemy
 * projectiles that hit it.
 */
using UnityEngine;
using Dorradex.Managers;

public class BubbleDeflectable : DeflectableObject
{
    [Header("BUBBLE")]
    [SerializeField] private float duration = 5;
    [SerializeField] private Collider bubbleShield;

    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
        // Subscribed here and removed in OnDestroy, so the handler does not outlive this object.
        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }


    void OnTriggerEnter(Collider collider)
    {
        if (!ready) return;

        if (collider == player.GetDeflect().GetDeflectorTrigger())
        {
            mesh.SetActive(false);
            ready = false;

            bubbleShield.gameObject.SetActive(true);
            // A range of 3 gives the shield a uniform local scale of (3, 3, 3).
            bubbleShield.transform.localScale = Vector3.one * range;

            Invoke("Ready", cooldown);
            Invoke("EndBubble", duration);
        }
    }

    void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        if (eventData.DeflectorCollider == bubbleShield)
        {
            if (eventData.DamageSource.GetSource() == Source.Enemy)
            {
                if (eventData.DamageSource.GetDamageType() == DamageType.Projectile) ((ProjectileBehaviour)eventData.DamageSource).Destroy();
            }
        }
    }

    void EndBubble()
    {
        bubbleShield.gameObject.SetActive(false);
    }

    void Ready()
    {
        mesh.SetActive(true);
        ready = true;
    }


}
