/*
 * Runs an enemy with several hitboxes that works through a list of attacks, and the list changes
 * when a second phase starts. AttackTrigger steps through availableAttacks by index. When the
 * index runs past the end, it reloads the list from the serialized list for the current phase.
 * StartSecondPhase empties the list, so the next trigger loads the second-phase attacks.
 * OnDamageSourceEnemyCollide accepts only player sources that touch one of this boss's hitboxes,
 * and it ignores a repeat hit from the same source for 0.2 seconds. KillEnemy shuts off damage,
 * coroutines, invokes and minions before it announces the death on the event bus.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boss : EnemyBehaviour
{
    [Header("BOSS")]
    [SerializeField] protected float secondPhasePercentage = 50;

    /// <summary>
    /// Starts as an empty list, so the first AttackTrigger loads it. After that it is assigned one
    /// of the two serialized lists directly, not a copy.
    /// </summary>
    protected List<BossAttacks> availableAttacks;

    protected List<ParticleSystem> extraHitPS;
    protected List<ParticleSystem> extraBloodPS;
    /// <summary>
    /// Set by StartSecondPhase; it picks which serialized list AttackTrigger reloads from.
    /// </summary>
    protected bool secondPhase = false;
    protected int currAttack = 0;

    [SerializeField] protected List<BossAttacks> firstPhaseAttacks;
    [SerializeField] protected List<BossAttacks> secondPhaseAttacks;

    /// <summary>
    /// Colliders that count as this boss's body for damage and distance checks. GetClosestHitbox
    /// needs at least one entry.
    /// </summary>
    [SerializeField] protected List<Collider> hitboxes;
    /// <summary>
    /// Damage sources that hit within the last 0.2 seconds, so a source touching several hitboxes
    /// at once deals damage only once.
    /// </summary>
    private List<DamageSource> collidedDS;

    protected override void Awake()
    {
        base.Awake();
        availableAttacks = new List<BossAttacks>();
        collidedDS = new List<DamageSource>();
    }

    public override void Init()
    {
        base.Init();
        Spawn();
        attackTimer = GetCurrentAttackRate();
        WorldManager.Instance.GetWaveManager().AddEnemy(this);
    }

    public override void Spawn()
    {
        base.Spawn();   

        if(anim != null)
        {
            anim.Play("Appear");
        }
    }

    /// <summary>
    /// Makes the boss unable to take damage, sets the spawning flag and plays the phase animation
    /// from its start. Clearing availableAttacks forces the next AttackTrigger to load
    /// secondPhaseAttacks.
    /// </summary>
    protected virtual void StartSecondPhase()
    {
        isSpawning = true;
        canReceiveDamage = false;
        secondPhase = true;
        attackTimer = 0;
        if (anim != null)
        {
            anim.Play("SecondPhase", -1, 0);
        }
        availableAttacks.Clear();
        audioEntity.Play("secondPhase");
    }

    /// <summary>
    /// Example: with a three-attack list and currAttack at 2, the increment gives 3, which reaches
    /// Count. The list is then reloaded, shuffled unless this is a miniboss, and currAttack
    /// restarts at 0. On the very first call the list is empty, so the same reload happens at once.
    /// </summary>
    protected override void AttackTrigger()
    {
        isAttacking = true;
        currAttack++;
        if (currAttack >= availableAttacks.Count)
        {
            availableAttacks = secondPhase ? secondPhaseAttacks : firstPhaseAttacks;
            if (!IsMiniboss()) availableAttacks.Shuffle();
            currAttack = 0;
        }
    }

    protected override void OnDamageSourceEnemyCollide(OnDamageSourceEnemyCollide eventData)
    {
        DamageSource ds = eventData.DamageSource;
        Collider hitbox = eventData.EnemyHitbox;

        // This check runs before the hitbox test, so a source already counted is dropped no matter
        // how many hitboxes it overlaps.
        if(collidedDS.Contains(ds)) return;
        if (!hitboxes.Contains(hitbox)) return;
        
        if (ds.GetSource() == Source.Player)
        {
            // A player hit makes the boss aware again. If it was not already tracking or following
            // a target, ResetPath is called.
            awareTimer = TimeAware;
            if (gameObject.activeSelf && !targetSpotted && !followingTarget) ResetPath();

            // Moves the hit effect to the point on the struck hitbox's bounds nearest the source.
            enemyHitPS.transform.position = hitbox.ClosestPointOnBounds(ds.GetPosition());
            // The coroutine adds the source before its first wait, so hits from other hitboxes in
            // the same frame are already filtered.
            StartCoroutine(AddDSToList(ds));
            ReceiveDamage(ds);
        }
    }

    IEnumerator AddDSToList(DamageSource ds)
    {
        collidedDS.Add(ds);
        yield return new WaitForSeconds(0.2f);
        collidedDS.Remove(ds);
    }

   public override void KillEnemy(DamageSource ds)
    {
        // Damage is shut off and health forced to zero before the health bar refresh, so the bar
        // shows empty. Coroutines and Invoke calls are cancelled before the death event goes out.
        canReceiveDamage = false;
        basicStats.currentHealth = 0;
        if(anim != null)
        {
            anim.Play("Die", -1, 0);
        }
        audioEntity.Play("death");
        StopAllCoroutines();
        CancelInvoke();
        KillAllMinions();
        UpdateHealthBar();
        eventBus.Publish<OnEnemyDeath>(new OnEnemyDeath(this, ds));
    }

    public virtual void KillAllMinions() { }
    public bool IsInSecondPhase() { return secondPhase; }

    public List<Collider> GetHitBoxes() { return hitboxes; }

    public override float GetClosestDistanceToEnemy(Vector3 origin)
    {
        // Stays at 1000 when no ray reaches a hitbox, for example when every hitbox is beyond the
        // 50-unit ray length.
        float closestDistance = 1000;

        for (int i = 0; i < hitboxes.Count; ++i)
        {
            Vector3 dir = hitboxes[i].transform.position - origin;
            // RaycastAll returns every Enemy Combat collider along the ray. Hits on other hitboxes
            // are skipped by the check below rather than blocking this one.
            RaycastHit[] hits = Physics.RaycastAll(origin, dir, 50, 1 << LayerMask.NameToLayer("Enemy Combat"));

            foreach (RaycastHit hit in hits)
            {
                if (hit.collider == hitboxes[i])
                {
                    Vector3 hitPos = hit.point;
                    // Only the hit point's height is zeroed, not origin's. With origin at (0,1,0)
                    // and a hit at (3,2,4), the distance is the length of (3,-1,4), about 5.10.
                    hitPos.y = 0;

                    float distance = (hitPos - origin).magnitude;
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                    }
                }
            }
        }

        return closestDistance;
    }

    public override Collider GetClosestHitbox(Vector3 origin)
    {
        // Starts from the first hitbox, so that hitbox is returned if every hitbox is 1000 or more
        // units away. An empty list throws here. Distances use each transform's position, not the
        // collider surface.
        Collider closestTarget = hitboxes[0];
        float closestDistance = 1000;

        for (int i = 0; i < hitboxes.Count; ++i)
        {
            float dist = (hitboxes[i].transform.position - origin).magnitude;
            if (dist < closestDistance)
            {
                closestDistance = dist;
                closestTarget = hitboxes[i];
            }
        }

        return closestTarget;
    }

    /// <summary>
    /// Attack identifiers are grouped by prefix in blocks of ten. The last group carries on
    /// straight after 92, starting at 93.
    /// </summary>
    protected enum BossAttacks
    {
        b1Ring = 0,
        b1ArmSmash = 1,
        b1SpikeRise = 2,
        b1HeavySmash = 3,

        m1Charge = 10,
        m1Discs = 11,
        m1Snakes = 12,

        b2SpiralTentacles = 20,
        b2IslandDodge = 21,
        b2SpinningTentacles = 22,
        b2BulletWave = 23,

        m2Rings = 30,
        m2GrowCircles = 31,
        m2IslandStrike = 32,

        b3Spinning = 40,
        b3ComboSlash = 41,
        b3RangedHit = 42,
        b3PixelWall = 43,

        b5Rings = 50,
        b5FastRealloc = 51,
        b5Circles = 52,
        b5BouncingBullets = 53,
        b5Spawn = 54,

        b0Wave = 60,
        b0BombSpawn = 61,

        b4HalfWaves = 70,
        b4Circles = 71,
        b4Jump = 72,
        b4TravelingRings = 73,
        b4Chase = 74,
        b4Cobwebs = 75,

        m3Rings = 80,
        m3Corners = 81,
        m3Fireworks = 82,

        m4Jump = 90,
        m4SpikesWave = 91,
        m4Lines = 92,

        b6Dashes = 93,
        b6RainSpread = 94,
        b6Circles = 95
    }
}
