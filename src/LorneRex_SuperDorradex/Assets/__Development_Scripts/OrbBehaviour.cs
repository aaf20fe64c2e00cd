/*
 * Moves an orb thrown by the active Spark player through a state machine. Shoot sends it level
 * along a direction (Going). It turns Idle near its endpoint or on an obstacle. Recall pulls it
 * back toward the owner (Coming) with extra damage, and CatchOrb returns it to Rotating and
 * disables it. FixedUpdate moves it each physics step by state, while TriggerHit reacts to
 * enemies, deflectors and obstacles only when it is not Idle.
 */
using UnityEngine;
using Dorradex.Managers;

public class OrbBehaviour : DamageSource
{
    [Header("ORB")]
    [ColorUsage(true,true)]
    [SerializeField] private Color normalColor;
    [ColorUsage(true,true)]
    [SerializeField] private Color dmgColor;
    [SerializeField] private MeshRenderer meshRenderer;

    private Spark owner;
    private SparkOrbState state;
    private Vector3 targetPosition;
    private bool pierce;
    /// <summary>
    /// Fetched from the owner only in Shoot, so Going and Coming use the speeds in effect at the
    /// last throw.
    /// </summary>
    private SparkOrbStats stats;

    protected override void Awake()
    {
        base.Awake();
        type = DamageType.Orb;
        // The cast requires the run's active player to be a Spark; any other player type makes
        // Awake throw.
        owner = (Spark)RunManager.Instance.GetActivePlayer();
        trigger = GetComponent<Collider>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Each enable restarts the orb in Rotating without pierce, whatever state it was disabled
        // in.
        pierce = false;
        state = SparkOrbState.Rotating;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        UpdatePosition();
    }

    #region Updaters

    private void UpdatePosition()
    {
        if(state == SparkOrbState.Going)
        {
            // Lerp by speed times the physics step closes a set fraction of the remaining gap each
            // step, e.g. forwardSpeed 5 with a 0.02 s step moves 10% closer. The orb slows down
            // and never lands exactly, so the 1-unit threshold below ends the flight.
            transform.position = Vector3.Lerp(transform.position, targetPosition, stats.forwardSpeed * Time.deltaTime);

            if (Vector3.Distance(transform.position, targetPosition) <= 1f)
            {
                state = SparkOrbState.Idle;
                trigger.enabled = false;
            }
        }
        else if(state == SparkOrbState.Coming)
        {
            targetPosition = owner.GetPosition();
            targetPosition.y = owner.GetFirePoint().position.y;

            transform.position = Vector3.MoveTowards(transform.position, targetPosition, stats.backwardSpeed * Time.deltaTime);

            LookAt(Quaternion.LookRotation(targetPosition - transform.position));

            // Caught as soon as it enters the owner's orbit radius, not at the owner's centre.
            if (Vector3.Distance(transform.position, targetPosition) <= owner.GetCurrOrbitRadius())
            {
                CatchOrb();
            }
        }
    }
    #endregion

    public void CatchOrb()
    {
        state = SparkOrbState.Rotating;

        Disable();

        eventBus.Publish(new OnSparkGrabOrb(this));
    }

    public void Recall()
    {
        trigger.enabled = true;

        state = SparkOrbState.Coming;

        // Adds RecalledOrbExtraDamage percent of the current damage: 10 damage at 50 gives 15.
        // Because it builds on the current value, recalls without a Shoot between them compound.
        SetDamage(damage + damage * owner.RecalledOrbExtraDamage * 0.01f, damageFamily);

        eventBus.Publish(new OnSparkRecallOrb(this));
    }

    public void Shoot(Vector3 newPosition, Vector3 newDirection, float newDamage, MutationFamily newDamageFamily)
    {
        stats = owner.GetOrbStats();

        state = SparkOrbState.Going;

        transform.position = newPosition;
        direction = new Vector3(newDirection.x, 0, newDirection.z).normalized;
        LookAt(Quaternion.LookRotation(direction));
        SetEnableTrigger(true);
        SetDamage(newDamage, newDamageFamily);

        // The endpoint is set at throw time, travelDistance along the level direction.
        targetPosition = newPosition + direction * stats.travelDistance;

        eventBus.Publish(new OnSparkShootOrb(this));
    }

    #region Trigger
    protected override void TriggerHit(Collider collider)
    {
        // An Idle orb ignores every collider, including the base damage handling.
        if(state != SparkOrbState.Idle)
        {
            base.TriggerHit(collider);

            if(collider.gameObject.layer == LayerMask.NameToLayer("Enemy Combat") && currSource == Source.Player)
            {
                if(state == SparkOrbState.Going && !pierce)
                {
                    // Without pierce, an enemy hit cuts the remaining flight to 3 units past the
                    // current position.
                    targetPosition = transform.position + direction * 3;
                }
            }
            else if (collider.gameObject.layer == LayerMask.NameToLayer("Deflectors") && state == SparkOrbState.Rotating)
            {
                eventBus.Publish(new OnDamageSourceDeflectorCollide(this, collider));
            }
            else if (collider.gameObject.layer == LayerMask.NameToLayer("Obstacles") && state == SparkOrbState.Going)
            {
                state = SparkOrbState.Idle;
                eventBus.Publish(new OnDamageSourceObstacleCollide(this, collider));
            }
        }
    }

    #endregion

    #region Getters/Setters
    public void SetDamageColor(bool state)
    {
        meshRenderer.material.SetColor("_EmissionColor", state ? dmgColor : normalColor);
    }

    public SparkOrbState GetState()
    {
        return state;
    }

    public void SetPierce(bool newPierce)
    {
        pierce = newPierce;
    }
    #endregion
}
