/*
 * Moves a thrown boomerang through a state cycle. Shoot sends it Going toward a point
 * travelDistance ahead, where it floats for a set time; a wall hit skips straight to Coming, which
 * homes on the owner until the boomerang is grabbed. Stats are re-read from the owner on each
 * Shoot, and currCombo counts throws since the last grab. Bus events report wall hits, reaching
 * the far point, deflector hits on the way back and the grab.
 */
using UnityEngine;
using Dorradex.Managers;

public class BoomerangBehaviour : DamageSource
{
    [Header("BOOMERANG")]
    [SerializeField] private GameObject root;
    [SerializeField] private TrailRenderer fastFX;

    private Eradicator owner;
    private BoomerangStats stats;
    private BoomerangState state;
    private Vector3 targetPosition;
    private int currCombo;

    #region Mono Methods
    protected override void Awake()
    {
        base.Awake();
        type = DamageType.Boomerang;
        // The active player must be an Eradicator, because the explicit cast throws otherwise.
        owner = (Eradicator)RunManager.Instance.GetActivePlayer();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Each enable resets to Idle, so a pooled boomerang never resumes an old flight before
        // Shoot.
        state = BoomerangState.Idle;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        UpdatePosition();
    }

    protected void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Obstacles") && state == BoomerangState.Going)
        {
            state = BoomerangState.Coming;
            audioEntity.Play("HitWall");
            eventBus.Publish(new OnDamageSourceObstacleCollide(this, collision.collider));
        }
    }

    #endregion

    private void UpdatePosition()
    {
        if(state == BoomerangState.Floating)
        {
            // The guard schedules the float timeout once per float instead of on every physics
            // step.
            if (!IsInvoking("ChangeToComing"))
            {
                Invoke("ChangeToComing", stats.timeFloating);
            }
            trigger.enabled = true;
        }
        else if(state == BoomerangState.Going)
        {
            // Lerp covers a fraction of the remaining gap each step, so the boomerang slows as it
            // nears; with forwardSpeed 10 and a 0.02 step it moves 20% of the gap. Because it
            // never quite arrives, the 1-unit check ends the leg.
            transform.position = Vector3.Lerp(transform.position, targetPosition, stats.forwardSpeed * Time.deltaTime);
            if (Vector3.Distance(transform.position, targetPosition) <= 1f)
            {
                state = BoomerangState.Floating;
                trigger.enabled = false;
                eventBus.Publish(new OnBoomerangReachedMaxDist(this));
            }
        }
        else if (state == BoomerangState.Coming)
        {
            // The target is recomputed every step so the boomerang follows a moving owner, at
            // fire-point height.
            targetPosition = owner.GetPosition();
            targetPosition.y = owner.GetFirePoint().position.y;
            // Unlike the outbound Lerp, the return runs at a constant backwardSpeed.
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, stats.backwardSpeed * Time.deltaTime);
            LookAt(Quaternion.LookRotation(targetPosition - transform.position));

            if (Vector3.Distance(transform.position, targetPosition) <= 0.2f)
            {
                GrabBoomerang();
            }
        }
    }

    private void ChangeToComing()
    {
        state = BoomerangState.Coming;
    }

    public void GrabBoomerang()
    {
        currCombo = 0;
        Disable();
        state = BoomerangState.Idle;
        eventBus.Publish(new OnGrabBoomerang(this));
    }

    public void Shoot(Vector3 newPosition, Vector3 newDirection, float newDamage, MutationFamily newDamageFamily, bool updateCombo = true)
    {
        // Stats are fetched per throw, so upgrades apply from the next throw.
        stats = owner.GetBoomerangStats();

        if (updateCombo)
        {
            currCombo++;
        }

        // Cancelling first stops a timeout left over from an earlier float from turning this
        // flight back early.
        CancelInvoke("ChangeToComing");
        state = BoomerangState.Going;
        transform.position = newPosition;
        direction = new Vector3(newDirection.x, 0f, newDirection.z).normalized;

        LookAt(Quaternion.LookRotation(direction));
        SetEnableTrigger(true);
        SetDamage(newDamage, newDamageFamily);
        targetPosition = newPosition + direction * stats.travelDistance;

        // The fast trail shows only when forwardSpeed is above 8.
        fastFX.gameObject.SetActive(stats.forwardSpeed > 8);
    }

    protected override void TriggerHit(Collider collider)
    {
        base.TriggerHit(collider);
        if (collider.gameObject.layer == LayerMask.NameToLayer("Enemy Combat") && currSource == Source.Player)
        {
            audioEntity.Play("HitEnemy");
        }
        else if (collider.gameObject.layer == LayerMask.NameToLayer("Deflectors") && state == BoomerangState.Coming && currSource == Source.Player)
        {
            eventBus.Publish(new OnDamageSourceDeflectorCollide(this, collider));
        }
    }

    #region Getters/Setters

    public void SetState(BoomerangState newState)
    {
        state = newState;
    }

    public int GetCurrCombo()
    {
        return currCombo;
    }
    #endregion
}
