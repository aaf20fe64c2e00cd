/*
 * Drives one thrown fist of the Lightfist character through Idle, Going and Coming states. Shoot
 * sets it Going toward a point ahead, and each FixedUpdate step moves it. It turns to Coming when
 * it nears that point or hits an enemy or a wall. While Coming it flies back beside the owner and
 * ignores triggers. On arrival it goes Idle, disables itself and publishes OnGrabFist so the owner
 * shows its fist mesh again.
 */
using UnityEngine;

public class FistBehaviour : DamageSource
{
    private Lightfist owner;

    private FistState state; // Current state

    private Vector3 targetPosition;

    private Vector3 offset;

    private bool pierce;
    
    [Header("FIST")]
    
    [SerializeField] private TrailRenderer trail;
    
    [SerializeField] private ParticleSystem fistTrail;

    protected override void Awake()
    {
        base.Awake();

        type = DamageType.Fist;

        // Assumes the active player is a Lightfist, whose stats and position are read on every
        // step.
        owner = (Lightfist)Dorradex.Managers.RunManager.Instance.GetActivePlayer();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Runs when the owner activates the fist, before it calls Shoot and SetPierce, so pierce
        // from an earlier throw never carries over.
        state = FistState.Idle;
        pierce = false;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        UpdatePosition();
    }

    private void UpdatePosition()
    {
        FistStats fistStats = owner.GetFistStats();

        if (state == FistState.Going)
        {
            // Lerp by speed times deltaTime covers a fixed fraction of the remaining gap each step
            // (speed 10 at 0.02 s covers 20%), so the fist slows and never lands exactly; the
            // 1-unit check ends the outward leg.
            transform.position = Vector3.Lerp(transform.position, targetPosition, 
                fistStats.forwardSpeed * Time.deltaTime);

            if (Vector3.Distance(transform.position, targetPosition) <= 1f)
            {
                ReturnFist();
            }
        }
        else if (state == FistState.Coming)
        {
            // Recomputed every step so the fist chases the moving owner, held at the fire point's
            // height.
            targetPosition = owner.GetPosition() + offset;
            targetPosition.y = owner.GetFirePoint().position.y;
            
            transform.position = Vector3.MoveTowards(transform.position, targetPosition,
                fistStats.backwardSpeed * Time.deltaTime);

            // Points from the target toward the fist, so it keeps facing outward while flying
            // back.
            LookAt(Quaternion.LookRotation(transform.position - targetPosition));

            if (Vector3.Distance(transform.position, targetPosition) <= 0.2f)
            {
                GrabFist();
            }
        }
    }

    private void ReturnFist()
    {
        state = FistState.Coming;
        
        fistTrail.Stop();
        trail.emitting = false;
        // Clearing drops the points drawn on the way out; GrabFist turns emitting back on for the
        // next throw.
        trail.Clear();
    }

    public void GrabFist()
    {
        state = FistState.Idle;
        
        trail.emitting = true;

        Disable();
        
        eventBus.Publish(new OnGrabFist(this));
    }

    public void Shoot(Vector3 newPosition, Vector3 newDirection, float newDamage,
        MutationFamily newDamageFamily, Vector3 newOffset)
    {
        FistStats fistStats = owner.GetFistStats();
        
        // Enable trigger to receive hits
        state = FistState.Going;
        fistTrail.Play();
        
        offset = newOffset;
        
        // Get position and add initial offset
        transform.position = newPosition + offset;
        
        // Set initial direction without vertical offset to prevent breaking the target lock
        direction = new Vector3(newDirection.x, 0, newDirection.z).normalized;
        LookAt(Quaternion.LookRotation(direction));
        
        SetEnableTrigger(true);
        
        // Set basic attack damage
        SetDamage(newDamage, newDamageFamily);
        
        // With travelDist 8, the target lies 8 units ahead of the offset start along the flattened
        // direction.
        targetPosition = transform.position + direction * fistStats.travelDist;
        
        SetSize(fistStats.size);
    }

    protected override void TriggerHit(Collider collider)
    {
        // A returning fist deals no damage.
        if (state == FistState.Coming)
        {
            return;
        }
        
        base.TriggerHit(collider);
        
        // Check if target is enemy
        if (collider.gameObject.layer == LayerMask.NameToLayer("Enemy Combat") && currSource == Source.Player)
        {
            // A piercing fist keeps flying through enemies to its target point.
            if (!pierce)
            {
                ReturnFist();
            }

            audioEntity.Play("HitEnemy");
        }
        else
        {
            // Check if fist hits walls
            if (collider.gameObject.layer == LayerMask.NameToLayer("Obstacles") && state == FistState.Going)
            {
                ReturnFist();
                
                audioEntity.Play("HitWall");
                
                eventBus.Publish(new OnDamageSourceObstacleCollide(this, collider));
            }
        }
    }

    public void SetPierce(bool state)
    {
        pierce = state;
    }
}
