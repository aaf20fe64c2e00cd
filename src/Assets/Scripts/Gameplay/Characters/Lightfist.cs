using System;
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.SubsystemsImplementation;

/// <summary>
/// Player character that fires two alternating fists. A held deflect marks enemies and knocks them
/// back. Marks are broken by fist hits, each one dealing a percentage of max health as damage.
/// </summary>
public class Lightfist : PlayerBehaviour
{
    // CONSTANT VALUES ------------------------------------------------------------------------------------------------
    
    // Distance from the player where the double fist lands
    private const float DoubleFistDistance = 7f;
    
    // Speed of every fist during the backward movement
    private const float FistBackwardSpeed = 35f;

    // Size multiplier for fist movement
    private const float FistSize = 1f;
    
    // Knock distance during deflect
    private const float KnockDistanceMin = 2f;
    /// <summary>
    /// Knock distance goes from 2 at no charge to 2 + 11 = 13 at full charge.
    /// </summary>
    private const float KnockDistanceInc = 11f;
    
    // PLAYER VALUES --------------------------------------------------------------------------------------------------
    
    // Stats used by fists
    private FistStats fistStats;

    // Time the deflect button has been held down
    private float holdTimer;
    
    // Flag for checking is player is holding deflect button
    private bool isHoldingDeflect;

    // Flag for checking which fist has been used (right or left)
    private bool isRightFist;

    // Fists used for the basic attack
    private FistBehaviour rightFist, leftFist;

    // Call id for double fist attack
    private int doubleFistId;

    // Flag for skipping attacks
    private bool skipAttack;

    // Enemies marked, thery take extra damage when hit by the fist
    private List<LightfistMark> markedEnemies;

    // Call id for particle system
    private int markFistId;
    
    // MOVES VALUES ---------------------------------------------------------------------------------------------------
    
    // MAX time the deflect button needs to be hold down before release
    private float maxHoldTime;

    // Double fist damage percentage
    private float doubleFistDamagePerc;

    // Double fist damage size multiplier
    private float doubleFistSize;

    // Flag to make fist pierce
    private bool fistPierce;
    
    // Distance traveled by the enemies knocked by deflect
    private float knockDistance;
    
    // MUTATIONS ------------------------------------------------------------------------------------------------------
    
    // Percentage of MAX HP damage on mark impact, percentage of deflect damage on knock collision
    private int markDamagePerc, knockDamagePerc;
    
    [Header("LIGHTFIST")]
    
    [SerializeField] private List<GameObject> headAssets;

    [SerializeField] private ParticleSystem chargingFistPS, fistReadyPS, activeFirePS, startActivePS;
    
    [SerializeField] private GameObject doubleFistDS, markPrefab, markFistFX;

    [SerializeField] private List<GameObject> rightFistDS;
    [SerializeField] private List<GameObject> leftFistDS;
    
    [SerializeField] private List<GameObject> rightFistMesh;
    [SerializeField] private List<GameObject> leftFistMesh;

    [SerializeField] private List<GameObject> rightFistAssets;
    [SerializeField] private List<GameObject> leftFistAssets;

    public override void Initialize()
    {
        base.Initialize();

        // Get max time hold for animation
        maxHoldTime = playerData.variables[0];
        
        // Setup stats for fist
        fistStats.travelDist = playerData.variables[1];
        fistStats.forwardSpeed = playerData.variables[2];
        fistStats.backwardSpeed = FistBackwardSpeed;
        fistStats.size = FistSize;
        
        // Get active skill duration
        activeDuration = playerData.variables[3];

        // Get double fist damage percentage
        doubleFistDamagePerc = playerData.variables[4];

        // Get double fist base size
        doubleFistSize = playerData.variables[5];
        
        // Get damage percentage on mark impact
        markDamagePerc = (int)playerData.variables[6];

        // Get knock damage percentage
        knockDamagePerc = (int)playerData.variables[7];
        
        // Head assets are only shown for skin 0.
        foreach (GameObject item in headAssets)
        {
            item.SetActive(skinId == 0);
        }
        
        // Show both fists mesh
        SetFistMesh(false, true);
        SetFistMesh(true, true);
        
        // Instantiate right fist used for attack
        rightFist = Instantiate(rightFistDS[skinId], entityRoot).GetComponent<FistBehaviour>();
        rightFist.gameObject.SetActive(false);
        // Registered as main weapons so OnEnemyHit and the active generator recognise fist hits.
        mainWeapons.Add(rightFist);
        
        // Instantiate left fist used for attack
        leftFist = Instantiate(leftFistDS[skinId], entityRoot).GetComponent<FistBehaviour>();
        leftFist.gameObject.SetActive(false);
        mainWeapons.Add(leftFist);
        
        // Instantiate the double fist prefab 
        AreaBehaviour doubleFist = Instantiate(doubleFistDS, entityRoot).GetComponent<AreaBehaviour>();
        doubleFist.SetSize(doubleFistSize);
        
        // Setup double fist pool
        doubleFistId = poolManager.AddDamageSource(doubleFist.gameObject, 4);
        foreach (DamageSource entity in poolManager.GetAllDamageSources(doubleFistId))
        {
            mainWeapons.Add(entity);
        }

        markFistId = RunManager.Instance.GetParticleManager().AddParticleSystem(markFistFX, 5, true, entityRoot);
        
        markedEnemies = new List<LightfistMark>();
        
        // Every subscription here is mirrored in OnDestroy.
        eventBus.Subscribe<OnGrabFist>(OnGrabFist);
        eventBus.Subscribe<OnEnemyHit>(OnEnemyHit);
        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Subscribe<OnEnemyKnockedCollide>(OnEnemyKnockedCollide);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventBus.Unsubscribe<OnGrabFist>(OnGrabFist);
        eventBus.Unsubscribe<OnEnemyHit>(OnEnemyHit);
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
        eventBus.Unsubscribe<OnEnemyKnockedCollide>(OnEnemyKnockedCollide);
    }

    private LightfistMark CreateMark()
    {
        LightfistMark mark = Instantiate(markPrefab, entityRoot).GetComponent<LightfistMark>();
        mark.gameObject.SetActive(false);

        markedEnemies.Add(mark);

        return mark;
    }

    protected override void CheckTimers()
    {
        base.CheckTimers();

        CheckHoldingDeflect();
    }

    protected override void AttemptToDeflect(InputAction.CallbackContext context)
    {
        // Deflect charging starts only when off cooldown and not already deflecting.
        if (context.performed && deflectStats.canDeflect && !isDeflecting && deflectCdTimer <= 0)
        {            
            // Start look at target
            lookAtTarget = true;
            
            bulletDeflected = false;

            isHoldingDeflect = true;
            holdTimer = 0f;


            // Reset so a new charge never starts from the previous release's distance.
            knockDistance = KnockDistanceMin;

            // Cancels any attack in progress before the hold animation.
            EndAttack();
            anim.SetTrigger("holdDeflect");
            anim.SetBool("isHoldingDeflect", true);
            
            chargingFistPS.Play();
        }
    }

    protected override void AttemptToAttack(InputAction.CallbackContext context)
    {
        // Perform an attack only if the player is not using other abilities or attacking
        if (context.performed && attackRateTimer <= 0 && !isAttacking && !isHoldingDeflect && !isDeflecting && !isDashing)
        {
            isAttacking = true;
            
            // Make the player look around
            Vector3 direction = target - transform.position;
            direction.y = 0f;
            
            rotationRoot.transform.rotation = Quaternion.LookRotation(direction);

            // Disable look at rotation
            SetCanRotate(false);

            // isRightFist still holds the last fired side, so the other side's animation plays.
            // Attack then toggles it to match.
            anim.Play(activeEnabled ? "DoubleAttack" : !isRightFist ? "AttackRight" : "AttackLeft");
        }
    }

    // Shoot the fist
    public override void Attack()
    {
        // Skipping leaves the fist side untoggled, so the next attack uses the same side.
        if (skipAttack)
        {
            eventBus.Publish(new OnPlayerSkipAttack());
            return;
        }

        isRightFist = !isRightFist;
        
        // Enable the fist to shoot
        FistBehaviour fist = isRightFist ? rightFist : leftFist;
        fist.gameObject.SetActive(true);
        
        // Get normal direction from player to target
        Vector3 playerToTarget = (target - firePoint.position).normalized;
        // y is zeroed after normalizing, so when the target is above or below, the flat vector is
        // shorter than 1.
        playerToTarget.y = 0f;
        
        // Calculate offset from player (+ = clockwise; - = counterclockwise)
        Vector3 normalOffset = new Vector3
        (
            playerToTarget.z * (isRightFist ? 1 : -1), 
            playerToTarget.y, 
            playerToTarget.x * (isRightFist ? -1 : 1)
        );
        
        // Get up-to-date player-to-target direction after the normal offset
        Vector3 posToTarget = (target - (firePoint.position + normalOffset)).normalized;
        posToTarget.y = 0f;
        
        // Get auto-aim direction from fist position with normal offset
        Vector3 fistDir = autoAim.GetSphereAutoAimDirection(firePoint.position + normalOffset,
            posToTarget, 2f, 20f);
        fistDir.y = 0f;
        
        // Initialize fist shoot
        fist.Shoot(firePoint.position, fistDir, GetFistDamage(), MutationFamily.Damage, normalOffset);
        fist.SetSize(fistStats.size);
        // Must come after SetActive(true), because OnEnable resets pierce to false.
        fist.SetPierce(fistPierce);

        // Hide current used fist mesh
        SetFistMesh(isRightFist, false);
        
        audioEntity.Play("shootFist");
        
        eventBus.Publish(new OnPlayerAttack(fist));
    }

    public void DoubleFistImpact()
    {
        // Get a new double fist from the pool manager
        AreaBehaviour doubleFist = (AreaBehaviour)poolManager.GetDamageSource(doubleFistId);

        // When the pool yields nothing, the impact is skipped.
        if (doubleFist != null)
        {
            doubleFist.gameObject.SetActive(true);

            Vector3 playerToTarget = target - transform.position;
            playerToTarget.y = 0f;

            // Set double fist position by using normalized direction between player and target multiplied by
            // the double fist distance
            doubleFist.SetPosition(transform.position + playerToTarget.normalized * DoubleFistDistance +
                new Vector3(0, 0.2f, 0));
            
            // Set double fist damage
            doubleFist.SetDamage(GetDoubleFistDamage(), MutationFamily.Damage);
        }
    }

    protected override void UseActive()
    {
        base.UseActive();

        // Mark all the enemies on the map
        List<EnemyBehaviour> activeEnemies = WorldManager.Instance.GetWaveManager().GetActiveEnemies();
        foreach (EnemyBehaviour enemy in activeEnemies)
        {
            MarkEnemy(enemy);
        }
        
        activeFirePS.Play();
        startActivePS.Play();

        // Using the active cancels an ongoing deflect.
        if (isDeflecting)
        {
            EndDeflect();
        }
    }

    public override void DisableActive()
    {
        base.DisableActive();

        activeFirePS.Stop();
    }

    private void CheckHoldingDeflect()
    {
        // holdTimer is clamped exactly to maxHoldTime, so the inequality stops accumulation and
        // the ready effects play only once.
        if (isHoldingDeflect && holdTimer != maxHoldTime)
        {
            holdTimer += Time.deltaTime;

            if (holdTimer > maxHoldTime)
            {
                holdTimer = maxHoldTime;
                
                chargingFistPS.Stop();
                fistReadyPS.Play();
                audioEntity.Play("maxCharge");
            }
        }
    }
    
    private void ReleaseDeflect(InputAction.CallbackContext context)
    {
        if (context.canceled && isHoldingDeflect)
        {
            anim.SetBool("isHoldingDeflect", false);
            
            chargingFistPS.Stop();

            isHoldingDeflect = false;
            
            // Calculate knock distance
            knockDistance = KnockDistanceMin + (holdTimer / maxHoldTime) * KnockDistanceInc;

            isDeflecting = true;

            // Make the player look around
            Vector3 direction = target - transform.position;
            direction.y = 0f;
            
            rotationRoot.transform.rotation = Quaternion.LookRotation(direction);

            // Disable look at rotation
            SetCanRotate(false);
                
            // Deflect target
            Deflect();

            // True only if the hold reached the clamp.
            eventBus.Publish(new OnLightfistReleaseDeflect(holdTimer >= maxHoldTime));

            lookAtTarget = false;
        }
    }

    // Break the fist's mark on an enemy (lower number of marks)
    public void BreakMarks(EnemyBehaviour enemy, int amount, bool publishEvent = true)
    {
        foreach (LightfistMark m in markedEnemies)
        {  
            // If mark matches enemy and has mark/s on it
            if (m.GetEnemy() == enemy && m.GetCurrMarks() > 0)
            {
                // Limit break amount to the current marks amount
                if (amount > m.GetCurrMarks())
                {
                    amount = m.GetCurrMarks();
                }
                
                // Deal damage and set mark count to the current - amount
                m.GetEnemy().ForceReceiveDamage(GetMarkDamage() * amount, MutationFamily.Support);
                m.BreakMarks(amount);
                
                // Play FX
                ParticleSystem fx = RunManager.Instance.GetParticleManager()
                    .GetParticleSystem(markFistId);
                
                fx.transform.position = enemy.GetParticlesRoot().position;
                fx.Play();
                
                // If no marks were left, remove it from list and destroy the instance
                if (m.GetCurrMarks() == 0)
                {
                    // Removing while iterating is only valid because the loop always breaks right
                    // after.
                    markedEnemies.Remove(m);
                    // Destroys the mark component, whose OnDestroy removes the visuals parented to
                    // the enemy. Unity defers the destruction, so m is still readable below.
                    Destroy(m);
                }

                // Prevent multiple events if another one is higher in the call stack
                if (!publishEvent)
                {
                    break;
                }
                
                // Reports the marks broken and the marks remaining after the break.
                eventBus.Publish(new OnLightfistMarkBreak(amount, m.GetCurrMarks(), m.GetEnemy()));
                break;
            }
        }
    }

    // Called in relation with last hit animation
    public override void EndDeflect()
    {
        base.EndDeflect();

        // End attack to allow shoot after deflect release
        EndAttack();
        // Enable look at rotation
        SetCanRotate(true);
    }

    private void OnGrabFist(OnGrabFist eventData)
    {
        // Show fist mesh returned
        SetFistMesh(eventData.Fist == rightFist, true);
    }

    private void OnEnemyKnockedCollide(OnEnemyKnockedCollide eventData)
    {
        // Deal damage to enemy
        eventData.Enemy.ForceReceiveDamage(GetBaseDeflectDamage() * knockDamagePerc * 0.01f, MutationFamily.Deflect);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // If the damage comes from deflection
        if (eventData.DamageSource == deflect)
        {
            // Mark enemy
            MarkEnemy(eventData.Enemy);
            
            // Knock enemy
            eventData.Enemy.GetAlteredStates().ApplyKnock(eventData.DamageSource.transform.forward,
                knockDistance, knockDistance >= KnockDistanceMin + KnockDistanceInc);
        }

        // If the damage is deflect by the player on an enemy shot with a projectile
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile &&
            ((ProjectileBehaviour)eventData.DamageSource).IsDeflectedByPlayer())
        {
            // Mark enemy
            MarkEnemy(eventData.Enemy);
        }
        
        // If the damage comes from double fist
        if (eventData.DamageSource.GetId() == doubleFistId)
        {
            // Break all marks
            BreakMarks(eventData.Enemy, 3);
        }
        else
        {
            // If the damage comes from normal attack
            if (mainWeapons.Contains(eventData.DamageSource))
            {
                // Knock enemy
                eventData.Enemy.GetAlteredStates().ApplyKnock(eventData.DamageSource.transform.forward,
                    1f, false);
                
                // Break first mark
                BreakMarks(eventData.Enemy, 1);
            }
        }
    }

    public void MarkEnemy(EnemyBehaviour enemy, bool publishEvent = true)
    {
        // Add up to three marks
        int marks = 3;
        
        // Add mark to existing enemy
        foreach (LightfistMark m in markedEnemies)
        {
            if (m.GetEnemy() == enemy)
            {
                m.AddMarks(marks);
                return;
            }
        }

        // Create new mark for enemy
        LightfistMark newMark = CreateMark();
        newMark.gameObject.SetActive(true);
        newMark.InitMarks(enemy, marks);
            
        // Publish mark added event to trigger extra effects
        if (publishEvent)
        {
            eventBus.Publish(new OnLightfistMarkAdded(marks, enemy));   
        }
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // Break all marks in case there are any are active on this enemy
        foreach (LightfistMark mark in markedEnemies)
        {
            if (mark.GetEnemy() == eventData.Enemy)
            {
                BreakMarks(mark.GetEnemy(), 3);
                break;
            }
        }
    }
    
    protected override void OnInputMapSwitched(OnInputMapSwitched eventData)
    {
        base.OnInputMapSwitched(eventData);
        
        // ReleaseDeflect is only attached while the Game map is active. Every other map detaches
        // it.
        if (eventData.NewInputMap == "Game")
        {
            inputManager.GetInputMap("Game").FindAction("Deflect")
                .canceled += ReleaseDeflect;
        }
        else
        {
            inputManager.GetInputMap("Game").FindAction("Deflect")
                .canceled -= ReleaseDeflect;
        }
    }
    
    public void SetFistMesh(bool isRight, bool state)
    {
        if (isRight)
        {
            rightFistMesh[skinId].SetActive(state);
            foreach (GameObject item in rightFistAssets)
            {
                // Extra fist assets exist only for skin 0 and follow the fist's visibility.
                item.SetActive(skinId == 0 & state);
            }
        }
        else
        {
            leftFistMesh[skinId].SetActive(state);
            foreach (GameObject item in leftFistAssets)
            {
                item.SetActive(skinId == 0 & state);
            }
        }
    }

    private float GetFistDamage()
    {
        // Percentages are whole numbers. For example, base 20 with 150 gives 20 × 150 × 0.01 = 30.
        return GetBaseAttackDamage() * weaponDamagePerc * 0.01f;
    }

    private float GetDoubleFistDamage()
    {
        return GetBaseAttackDamage() * doubleFistDamagePerc * 0.01f;
    }

    public float GetMarkDamage()
    {
        // Based on the player's base max health. For example, 100 with 5% gives 5 per broken mark.
        return GetBaseMaxHealth() * markDamagePerc * 0.01f;
    }

    public FistStats GetFistStats()
    {
        return fistStats;
    }

    public void SetSkipAttack(bool state)
    {
        skipAttack = state;
    }

    public float GetDoubleFistDistance()
    {
        return DoubleFistDistance;
    }

    public int GetDoubleFistId()
    {
        return doubleFistId;
    }

    public void IncreaseFistTravelDist(int percent)
    {
        // Compounds on the current value: 10 plus 20% is 12, and plus 20% again is 14.4.
        fistStats.travelDist += fistStats.travelDist * percent * 0.01f;
    }

    public void SetFistPierce(bool state)
    {
        fistPierce = state;
    }

    public int GetMarkedEnemiesLeft()
    {
        // Emptied marks are removed, so this counts enemies still holding at least one mark.
        return markedEnemies.Count;
    }

    public List<LightfistMark> GetMarkedEnemies()
    {
        return markedEnemies;
    }

    public void IncreaseKnockDamage(int perc)
    {
        knockDamagePerc += perc;
    }

    public void IncreaseMarkDamage(int perc)
    {
        markDamagePerc += perc;
    }
}
