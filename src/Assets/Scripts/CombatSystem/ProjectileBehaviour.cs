/*
 * A pooled projectile built on DamageSource. Shoot places it and gives it a horizontal direction
 * and speed, and each FixedUpdate runs the timers and then moves it, steering toward a followed
 * target when one is set. The overridden TriggerHit adds projectile rules on top of the base
 * events: enemy-to-enemy bounces, piercing, deflector and wall-bounce counting, and obstacle
 * impacts. Ending goes through Destroy, which hides the mesh and trails at once, publishes
 * OnProjectileDestroy, and deactivates the object after collisionDelay. A DestroyAllBullets event
 * on the bus sends every live instance down that same path.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class ProjectileBehaviour : DamageSource
{
    #region VARIABLES
    [Header("PROJECTILE")]

    [SerializeField]
    private GameObject meshRoot;
    [SerializeField]
    private float collisionDelay;
    [SerializeField]
    private ProjCollisionFX collisionFX;

    [Header("Deflectable")]

    [SerializeField]
    private bool initialDeflectable;
    [SerializeField]
    private Renderer meshRenderer;
    [SerializeField]
    private DeflectModification deflectModification;

    [Header("Pierce")]

    [SerializeField]
    private bool initialPierce;
    [SerializeField]
    private bool canModifyPierce;
    [SerializeField]
    private GameObject pierceTrail;
    [SerializeField]
    private List<TrailRenderer> visualTrails;

    [Header("Collision")]
    [SerializeField]
    private bool collideWithObstacles = true;

    /// <summary>
    /// All ProjectileAdditionalMovement components on this object, collected once in Awake.
    /// </summary>
    private ProjectileAdditionalMovement[] movements;

    private Entity entityToFollow;
    private Transform targetToFollow;
    private bool collisionWithObstacles;
    private bool deflectedByPlayer;
    private bool bounceWithWalls;
    /// <summary>
    /// Remaining enemy-to-enemy bounces. Each player-sourced enemy hit uses one before the
    /// projectile can be destroyed.
    /// </summary>
    private int enemyBouncesLeft;
    private int currWallBounces;
    /// <summary>
    /// Homing strength. It starts at 0 on enable and eases toward MaxFollowForce, so turning ramps
    /// up over time.
    /// </summary>
    private float followForce;
    private bool deflectable;
    private bool isMoving;
    private float speed;
    private bool pierce;
    private bool stop;
    private const float MaxFollowForce = 5f;
    private const float FollowLerpSpeed = 1.75f;

    private bool canBeAbsorbed = true;
    #endregion
    protected override void Awake()
    {
        base.Awake();
        type = DamageType.Projectile;
        movements = GetComponents<ProjectileAdditionalMovement>();
        trigger = GetComponent<Collider>();
        // Subscribed once for the object's lifetime, since Awake runs once. The matching
        // Unsubscribe is in OnDestroy, so pooled re-enables do not add handlers.
        eventBus.Subscribe<DestroyAllBullets>(DestroyAllBullets);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        meshRoot.SetActive(true);
        ChangeDeflectable(initialDeflectable);
        // Forced so the reset is applied even when canModifyPierce is false.
        ChangePierce(initialPierce, true);
        enemyBouncesLeft = 0;
        currWallBounces = 0;
        isMoving = false;
        deflectedByPlayer = false;
        // Runtime copy of the inspector flag. ChangeObstacleCollision can change it for a single
        // flight.
        collisionWithObstacles = collideWithObstacles;
        bounceWithWalls = false;
        targetToFollow = null;
        entityToFollow = null;
        followForce = 0;
        stop = false;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // Runs after the base timers, so a projectile destroyed this step has isMoving cleared and
        // does not advance.
        UpdatePosition();
    }

    protected void OnCollisionEnter(Collision collision)
    {

        // Non-trigger physics contact with an obstacle ends a moving projectile whatever
        // collisionWithObstacles says.
        if (collision.gameObject.layer == LayerMask.NameToLayer("Obstacles") && isMoving)
        {
            Destroy();
        }

    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<DestroyAllBullets>(DestroyAllBullets);
    }

    /// <summary>
    /// Same countdown as the base, but expiry goes through Destroy. The projectile therefore hides,
    /// publishes its destroy event and is deactivated after collisionDelay.
    /// </summary>
    protected override void CheckTimers()
    {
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
                Destroy();
            }
        }
    }

    protected override void TriggerHit(Collider collider)
    {
        // Base events and effects run first, so listeners see the hit before any bounce or destroy
        // below.
        base.TriggerHit(collider);
        if (collider.gameObject.layer == LayerMask.NameToLayer("Enemy Combat") && currSource == Source.Player)
        {
            if (enemyBouncesLeft > 0)
            {
                BounceToNearEnemy();
            }
            else
            {
                // With no bounces left, a non-piercing projectile ends on this enemy. A piercing
                // one keeps flying.
                if (pierce == false)
                {
                    if (audioEntity != null)
                    {
                        audioEntity.Play("hit");
                    }

                    Destroy();
                }
            }
        }
        else if (collider.gameObject.layer == LayerMask.NameToLayer("Deflectors"))
        {
            // Only counts wall bounces. The OnDamageSourceDeflectorCollide event below is
            // published in either case.
            if (bounceWithWalls)
            {
                currWallBounces++;
            }

            eventBus.Publish(new OnDamageSourceDeflectorCollide(this, collider));
        }
        else if (collider.gameObject.layer == LayerMask.NameToLayer("Obstacles") && collisionWithObstacles)
        {
            if (audioEntity != null)
            {
                audioEntity.Play("hit");
            }

            Destroy();
            eventBus.Publish(new OnDamageSourceObstacleCollide(this, collider));
        }
    }

    private void UpdatePosition()
    {
        if (targetToFollow != null)
        {
            // The target is taken at the projectile's own height and y is zeroed, so homing stays
            // in the horizontal plane.
            var targetDirection = (new Vector3(targetToFollow.position.x, transform.position.y, targetToFollow.position.z) - transform.position).normalized;
            targetDirection.y = 0;
            // Example with a 0.02 s step: followForce goes from 0 to lerp(0, 5, 0.035) = 0.175,
            // and direction moves 0.0035 of the way toward the target. Turning sharpens as
            // followForce nears 5.
            followForce = Mathf.Lerp(followForce, MaxFollowForce, Time.deltaTime * FollowLerpSpeed);
            direction = Vector3.Lerp(direction, targetDirection, Time.deltaTime * followForce).normalized;
            LookAt(Quaternion.LookRotation(direction, transform.up));
        }

        if (isMoving)
        {
            transform.position += (speed * Time.deltaTime) * direction;
        }

        // A stationary projectile told to stop on arrival slides straight onto the target at speed
        // units per second, without overshooting.
        if (targetToFollow != null && !isMoving)
        {
            if (stop)
            {
                var targetPos = new Vector3(targetToFollow.position.x, transform.position.y, targetToFollow.position.z);
                transform.position = Vector3.MoveTowards(transform.position, targetPos, speed * Time.deltaTime);
            }
        }
    }

    public void Shoot(Vector3 newPosition, Vector3 newDirection, float bulletSpeed, float newDamage, MutationFamily newDamageFamily = MutationFamily.None, bool move = true, bool isPlayerShot = false, bool autoRaycast = false)
    {
        SetDamage(newDamage, newDamageFamily);
        // Player shots start marked as deflected by the player. ChangeSource to Enemy clears that
        // mark.
        if (isPlayerShot) SetDeflectedByPlayer(true);
        if (autoRaycast) newDirection = new AutoAim().GetSphereAutoAimDirection(newPosition, newDirection);

        // Restarts both timers from the current settings, because these may have changed after
        // OnEnable ran.
        activeTimer = activeTime;
        lifeTimer = lifeTime;
        transform.position = newPosition;
        direction = newDirection.normalized;
        direction.y = 0;
        speed = bulletSpeed;
        LookAt(Quaternion.LookRotation(direction, transform.up));
        // With move false the projectile stays where it is placed. Only the timers and any
        // follow-with-stop movement act on it.
        isMoving = move;
        eventBus.Publish(new OnProjectileShot(this));
    }

    public void Follow(Entity entity, Transform transform, bool stopWhenArrived = false)
    {
        entityToFollow = entity;
        targetToFollow = transform;
        stop = stopWhenArrived;
    }

    public void UpdateMaterialColor()
    {
        // Only enemy projectiles are recolored. Player-sourced ones keep their current material
        // color.
        if (currSource != Source.Enemy)
        {
            return;
        }

        if (meshRenderer != null)
        {
            if (!deflectable)
            {
                // Renderer.material returns this renderer's own material instance, so the tint
                // does not change other projectiles.
                meshRenderer.material.color = RunManager.Instance.GetEffectManager().GetNonDeflectableBulletColor();
                meshRenderer.material.SetColor("_EmissionColor", RunManager.Instance.GetEffectManager().GetNonDeflectableBulletEmissive());
            }
            else
            {
                meshRenderer.material.color = RunManager.Instance.GetEffectManager().GetDeflectableBulletColor();
                meshRenderer.material.SetColor("_EmissionColor", RunManager.Instance.GetEffectManager().GetDeflectableBulletEmissive());
            }
        }
    }

    private void BounceToNearEnemy()
    {
        enemyBouncesLeft--;
        // The second closest entry becomes the new target. If fewer than two are returned, a
        // non-piercing projectile is destroyed and a piercing one keeps its heading.
        var enemies = WorldManager.Instance.GetWaveManager().GetClosestEnemies(transform.position, 10);
        if (enemies.Count > 1)
        {
            direction = (enemies[1].GetPosition() - transform.position).normalized;
            direction.y = 0;
        }
        else if (pierce == false)
        {
            Destroy();
        }
    }

    public virtual void Destroy()
    {
        // Clear hides meshRoot, so any later call does nothing. One projectile publishes at most
        // one destroy event per flight.
        if (meshRoot.activeInHierarchy)
        {
            Clear();
            Invoke("DisableProjectile", collisionDelay);
            eventBus.Publish(new OnProjectileDestroy(this, GetPosition()));
        }
    }

    private void Clear()
    {
        isMoving = false;
        SetEnableTrigger(false);
        meshRoot.SetActive(false);

        if (pierceTrail != null)
        {
            pierceTrail.SetActive(false);
        }

        if (visualTrails.Count > 0)
        {
            foreach (var trail in visualTrails)
            {
                trail.Clear();
            }
        }
    }

    /// <summary>
    /// Immediate shutdown with no delay and no OnProjectileDestroy event, unlike Destroy.
    /// </summary>
    public override void Disable()
    {
        Clear();
        DisableProjectile();
    }

    /// <summary>
    /// Named target for Invoke in Destroy. It calls base.Disable directly so it does not run the
    /// Clear step again through the override.
    /// </summary>
    private void DisableProjectile()
    {
        base.Disable();
    }

    private void DestroyAllBullets(DestroyAllBullets eventData)
    {
        Destroy();
    }

    public void SetInitialPierce(bool newPierce)
    {
        initialPierce = newPierce;
    }

    public void ChangePierce(bool state, bool force = false)
    {
        // Outside of a forced reset, pierce changes only when the inspector allows it.
        if (canModifyPierce || force)
        {
            pierce = state;

            if (pierceTrail != null)
            {
                pierceTrail.SetActive(state);
            }
        }
    }

    public void SetInitialDeflectable(bool newDeflectable)
    {
        initialDeflectable = newDeflectable;
    }

    public void ChangeDeflectable(bool newDeflectable)
    {
        deflectable = newDeflectable;
        UpdateMaterialColor();
    }

    public void ChangeObstacleCollision(bool state)
    {
        collisionWithObstacles = state;
    }

    public bool IsPiercing()
    {
        return pierce;
    }

    public bool IsDeflectable()
    {
        return deflectable;
    }

    public ProjCollisionFX GetProjectileType()
    {
        return collisionFX;
    }

    public float GetSpeed()
    {
        return speed;
    }

    public void SetSpeed(float newSpeed)
    {
        speed = newSpeed;
    }

    public bool IsModifiableByDeflect()
    {
        return deflectModification == DeflectModification.Modify;
    }

    public void SetAdditionalMovementCenter(Vector3 newCenter)
    {
        foreach (var movemet in movements)
        {
            if (movemet.GetMovementType() == AdditionalMovement.Rotation)
            {
                // Only Rotation movements use a center. Translation movements ignore this call.
                movemet.SetCenter(newCenter);
            }
        }
    }

    public void SetAdditionalMovementDuration(float newDuration)
    {
        foreach (var movemet in movements)
        {
            movemet.SetDuration(newDuration);
        }
    }

    public void SetAdditionalInitDirection(int newDirection)
    {
        foreach (var movemet in movements)
        {
            movemet.SetInitDir(newDirection);
        }
    }

    public void SetEnemyBounces(int bounces)
    {
        enemyBouncesLeft = bounces;
    }

    public void SetBounceWithWalls(bool newState)
    {
        bounceWithWalls = newState;
    }

    public bool IsBouncingWithWalls()
    {
        return bounceWithWalls;
    }

    public int GetWallBounces()
    {
        return currWallBounces;
    }

    public override void ChangeSource(Source newSource)
    {
        base.ChangeSource(newSource);

        // A projectile that switches to the player side stops homing on its old target.
        if (currSource == Source.Player)
        {
            targetToFollow = null;
        }

        if (currSource == Source.Enemy)
        {
            deflectedByPlayer = false;
        }
    }

    public virtual void SetDeflectedByPlayer(bool state)
    {
        deflectedByPlayer = state;
    }

    public GameObject GetMeshRoot()
    {
        return meshRoot;
    }

    public bool IsDeflectedByPlayer()
    {
        return deflectedByPlayer;
    }

    public Entity GetFollowEntity()
    {
        return entityToFollow;
    }

    public bool CanBeAbsorbed()
    {
        return canBeAbsorbed;
    }

    public void SetCanBeAbsorbed(bool state)
    {
        canBeAbsorbed = state;
    }
}
