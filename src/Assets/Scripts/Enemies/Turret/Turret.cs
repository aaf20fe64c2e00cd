/*
 * Enemy that alternates between two modes. In walking mode it aims single shots at the target; in
 * turret mode it stands still, cannot be knocked back and sprays bullets from a spinning fire
 * point. Mode durations are random ranges from enemyData. In turret mode, a coroutine started by
 * the animation event fires at an increased rate, and elite turrets flip bullet deflectability
 * every numDoor turret shots.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Turret : EnemyBehaviour
{
    private bool isTurretMode;
    private float timerTurret;
    private float timerMoving;
    private float rateIncrease;
    private float timeMovingMin;
    private float timeMovingMax;
    private float timeTurretMin;
    private float timeTurretMax;
    private float rotationSecond;
	private int numDoor;
	/// <summary>
	/// Shared by aimed and turret shots. Only elite turret firing changes it, and Init resets it to
	/// true.
	/// </summary>
	bool currDeflectable;

	protected override void GetStatsData()
    {
        base.GetStatsData();
        rateIncrease = enemyData.variables[0];
        timeMovingMin = enemyData.variables[1];
        timeMovingMax = enemyData.variables[2];
        timeTurretMin = enemyData.variables[3];
        timeTurretMax = enemyData.variables[4];
        rotationSecond = enemyData.variables[5];
		numDoor = (int) enemyData.variables[6];
    }

	public override void Init()
	{
		base.Init();
		ChangeToNormalMode();
		currDeflectable = true;
	}

	protected override void UpdateBehaviour()
    {
        SpotTarget();
        // The walking timer ticks only while the target is seen; the turret timer ticks on every
        // update.
        if(isTurretMode || targetSpotted)
        {
            CheckState();
        }

        if(!isTurretMode)
        {
            // The attack countdown ticks only while the target is spotted; otherwise the turret
            // moves once its path is done.
            if(targetSpotted && (attackTimer -= Time.deltaTime) < 0)
            {
                AttackTrigger();
            }
           else if(IsPathCompleted()) Move();
        }
        Rotate();  
    }

    protected override void Rotate()
    {
        if(isTurretMode)
        {
            // rotationSecond is in degrees per second, so 90 spins the fire point once every 4
            // seconds.
            firePoint.Rotate(0, rotationSecond * Time.deltaTime, 0);
        }
        else
        {
            base.Rotate();
        }
    }

    protected override void AttackTrigger()
    {
        if(basicStats.canAttack)
        {
            ResetPath();
            isAttacking = true;
            Shoot();
        }
    }
    
    public IEnumerator ShootTurret()
    {
		int count = 0;
		// The condition is checked only after each wait and shot. Leaving turret mode therefore
		// still lets the pending wait finish and its shot fire before EndAttack.
		while(isTurretMode)
        {
			// With an attack rate of 2 and rateIncrease of 4, turret shots come every 0.5 s.
			yield return new WaitForSeconds(GetCurrentAttackRate() / rateIncrease);    
			if(CanAttack())
			{
				Shoot();
				if(IsElite())
				{
					count++;
					if(count == numDoor)
					{
						currDeflectable = !currDeflectable;
						count = 0;
					}
				}
			}      
        }        
		EndAttack();
	}

	public override void Shoot()
	{
		base.Shoot();

		DamageSource ds = poolManager.GetDamageSource(damageSourceId);
		if(ds != null && ds.GetDamageType() == DamageType.Projectile)
		{
			ds.gameObject.SetActive(true);			

			Vector3 dir;
            if(isTurretMode)
            {
                // Turret shots follow the spinning fire point; walking shots aim at the target.
                dir = firePoint.forward;
            }
            else
            {
                dir = target - transform.position;
            }

            ProjectileBehaviour projectile = (ProjectileBehaviour) ds;
			projectile.Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None);
			projectile.ChangeDeflectable(currDeflectable);
		}
		// In turret mode the coroutine ends the attack instead.
		if(!isTurretMode)
        {
            EndAttack();
        }
	}

    public void CheckState()
    {
        if(isTurretMode)
        {
            timerTurret -= Time.deltaTime;
            if(timerTurret <= 0)
            {
                ChangeToNormalMode();
            }
        }
        else
        {
            timerMoving -= Time.deltaTime;
            if(timerMoving <= 0)
            {
                ChangeToTurretMode();
            }
        }
    }

    protected virtual void ChangeToTurretMode()
    {
        ResetPath();
        isTurretMode = true;
        alteredStates.CanBeKnocked(false);
        timerTurret = Random.Range(timeTurretMin, timeTurretMax);
    }

    private void ChangeToNormalMode()
    {
        isTurretMode = false;
        alteredStates.CanBeKnocked(true);
        // Restarts the aimed-shot countdown so the turret does not fire the moment it leaves
        // turret mode.
        attackTimer = GetCurrentAttackRate();
        timerMoving = Random.Range(timeMovingMin, timeMovingMax);        
    }

    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("turretMode", isTurretMode);
    }
}
