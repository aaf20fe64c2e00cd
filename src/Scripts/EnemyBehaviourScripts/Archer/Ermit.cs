/*
 * Ermit switches between fanning out spikes and hiding in its shell. Time spent with the target
 * spotted adds up in timer, and once it reaches timeToHide the next attack trigger hides instead
 * of shooting. Hiding calls ReduceDamageTaken(100), waits timeHidden seconds and then reopens, and
 * reopening undoes that with -100. Taking a hit while hidden drops a pooled poison puddle and
 * reopens at once, and reopening resets timer and ends the attack. Start builds the puddle
 * template from puddleSize and puddleDuration, and RemoveAnyActiveRef removes it from the pool
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

public class Ermit : EnemyBehaviour
{
    [Header("ERMIT")]
    [SerializeField] private ParticleSystem shellPS;
    [SerializeField] private GameObject poisonPuddleDS;
    private int numSpikes;
    private float spikeLifeTime;
    private float arcAngle;
    private float timeToHide;
    private float timeHidden;
    private float puddleSize;
    private float puddleDuration;
    private int puddleId;

    /// <summary>
    /// Guards both StartHiding and StopHiding, so a reopen that runs twice (early on a hit, then
    /// when the Hide coroutine finishes) only does its work once.
    /// </summary>
    private bool isHiding;
    /// <summary>
    /// Seconds the target has been spotted since the last reopen; AttackTrigger compares it with
    /// timeToHide.
    /// </summary>
    private float timer;

    protected override void GetStatsData()
    {
        base.GetStatsData();
        numSpikes = (int)enemyData.variables[0];
        spikeLifeTime = enemyData.variables[1];
        arcAngle = enemyData.variables[2];
        timeToHide = enemyData.variables[3];
        timeHidden = enemyData.variables[4];
        puddleSize = enemyData.variables[5];
        puddleDuration = enemyData.variables[6];
    }

    protected override void Start()
    {
        base.Start();
        DamageSource poisonPuddle = Instantiate(poisonPuddleDS, entityRoot).GetComponent<DamageSource>();
        poisonPuddle.SetSize(puddleSize);
        poisonPuddle.SetLifeTime(puddleDuration);
        puddleId = poolManager.AddDamageSource(poisonPuddle.gameObject, 2, true);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        poolManager.RemoveDamageSource(puddleId);
    }

    protected override void UpdateBehaviour()
    {
        SpotTarget();
        if (!isAttacking)
        {
            // The && short-circuits, so attackTimer only counts down while the target is spotted;
            // otherwise control falls through to the path check.
            if (targetSpotted && (attackTimer -= Time.deltaTime) < 0f)
            {
                AttackTrigger();
            }
            else if(IsPathCompleted())
            {
                Move();
            }
        }
        if(!isHiding)
            Rotate();

        if (targetSpotted)
        {
            timer += Time.deltaTime;
        }
    }
    
    protected override void HitEnemy(DamageSource ds, float damageReceived)
    {
        base.HitEnemy(ds, damageReceived);
        // Only a surviving Ermit outside god mode reacts; the puddle is placed under it at a fixed
        // height of 0.2.
        if (!godMode && basicStats.currentHealth > 0 && isHiding)
        {
            DamageSource puddle = poolManager.GetDamageSource(puddleId);
            puddle.gameObject.SetActive(true);
            Vector3 puddlePos = transform.position;
            puddlePos.y = 0.2f;
            puddle.SetPosition(puddlePos);
            StopHiding();
        }
    }

    protected override void AttackTrigger()
    {
        if (basicStats.canAttack)
        {
            if (timer >= timeToHide)
            {
                ResetPath();
                StartCoroutine(Hide());
            }
            else
            {
                base.AttackTrigger();
            }
        }
    }

    public override void Shoot()
    {
        base.Shoot();
        
        bool deflectable = Random.value < 0.5f;

        // Random.Range with int arguments excludes the maximum, so the centre of the fan is turned
        // off the target by -50 to 49 whole degrees.
        Vector3 targetDir = Quaternion.AngleAxis(Random.Range(-50, 50), Vector3.up) * (target - transform.position);
        float anglePerShot = arcAngle / numSpikes;
        
        for (int i = 0; i < numSpikes; i++)
        {
            DamageSource projectile = poolManager.GetDamageSource(damageSourceId);
            projectile.gameObject.SetActive(true);
            projectile.SetActiveTime(spikeLifeTime);
            projectile.SetLifeTime(spikeLifeTime);
            
            ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)projectile;

            // Angles start at -arcAngle/2 and rise in steps of arcAngle/numSpikes; with arcAngle
            // 90 and numSpikes 4 the spikes go at -45, -22.5, 0 and 22.5 degrees around the turned
            // aim.
            Vector3 direction = Quaternion.AngleAxis(arcAngle * -0.5f + anglePerShot * i, Vector3.up) * targetDir;
            projectileBehaviour.Shoot(firePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);
            projectileBehaviour.SetAdditionalMovementDuration(spikeLifeTime);
            
            if (IsElite())
                projectileBehaviour.ChangeDeflectable(deflectable);
        }
        
        EndAttack();
    }

    private IEnumerator Hide()
    {
        StartHiding();
        yield return new WaitForSeconds(timeHidden);
        StopHiding();
    }

    private void StartHiding()
    {
        if (!isHiding)
        {
            // Setting isAttacking keeps UpdateBehaviour from starting another attack or moving
            // while the shell is closed.
            isAttacking = true;
            isHiding = true;
            shellPS.Play();
            anim.Play("Hide", -1, 0f);
            ReduceDamageTaken(100);
        }
    }

    private void StopHiding()
    {
        if (isHiding)
        {
            isHiding = false;  
            anim.Play("Open", -1, 0f);
            ReduceDamageTaken(-100);
            shellPS.Stop();
            timer = 0;
            EndAttack();
        }
    }

    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("isAttacking", isAttacking);
    }
}
