/*
 * Spiked enemy that walks up to the target, charges for secondsCharging, then bursts spikes in all
 * directions and stuns itself for 1.5 seconds. Elite spikes alternate deflectability in runs of
 * numDoor; other spikes keep the projectile's own setting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Spiky : EnemyBehaviour
{
    [Header("SPIKY")]
    [SerializeField]
    private ParticleSystem explosionPS;
    [SerializeField]
    private ParticleSystem chargePS;
    private float numSpikes;
    private float secondsCharging;
    private int numDoor;

    protected override void GetStatsData()
    {
        base.GetStatsData();
        // numSpikes stays a float and serves as both the loop bound and the sector size divisor.
        numSpikes = enemyData.variables[0];
        secondsCharging = enemyData.variables[1];
        numDoor = (int) enemyData.variables[2];
    }

    protected override void UpdateBehaviour()
    {
        if(!isAttacking)
        {
            SpotTarget();

            if(IsPathCompleted()) Move();

            if(CheckStopDistance()) AttackTrigger();
            Rotate();
        }
    }

    protected override void Move()
    {
        if(basicStats.canMove)
        {
            if(targetSpotted || followingTarget) 
            {
                UpdatePath(true);
            }
            else if((idleTimer -= Time.deltaTime) <= 0)
            {
                UpdatePath(false);
                idleTimer = Random.Range(MinIdleTime, MaxIdleTime);
            }
        }
    }

    protected override void AttackTrigger()
    {
        if(basicStats.canAttack)
        {
            ResetPath();
            isAttacking = true;
            // isAttacking stays true through the charge, so UpdateBehaviour stops spotting, moving
            // and rotating.
            StartCoroutine(ShootWithCharge());
        }
    }

    IEnumerator ShootWithCharge()
    {
        chargePS.Play();        
        yield return new WaitForSeconds(secondsCharging);

        chargePS.Stop();
        anim.SetTrigger("isShooting");
    }

    public override void Shoot()
	{
        base.Shoot();
		int count = 0;
		bool currDeflectable = true;
		float angleIncrement = 360f / numSpikes;

		for(int i = 0; i < numSpikes; i++)
		{
			DamageSource ds = poolManager.GetDamageSource(damageSourceId);
			if(ds != null && ds.GetDamageType() == DamageType.Projectile)
			{
				ds.gameObject.SetActive(true);
				Vector3 dir = target - transform.position;
				// The circle is split into numSpikes equal sectors starting from the aim, and each
				// spike takes a random angle inside its own sector. With 8 spikes, spike 2 falls
				// between 90 and 135 degrees.
				dir = Quaternion.AngleAxis(Random.Range(angleIncrement * i, angleIncrement * (i +1)), Vector3.up) * dir;

				ProjectileBehaviour projectile = (ProjectileBehaviour) ds;
				projectile.Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);
				if(IsElite())
				{
					projectile.ChangeDeflectable(currDeflectable);
					count++;
					// With numDoor 2, elite spikes go deflectable, deflectable, not, not, and so
					// on. A numDoor of 0 never matches, so all stay deflectable. Only obtained
					// projectiles are counted.
					if(count == numDoor)
					{
						currDeflectable = !currDeflectable;
						count = 0;
					}
				}
			}
		}
		explosionPS.Play();
		// Self-stun after the burst; UpdateAnimatorValues exposes it through isStunned.
		alteredStates.ApplyStun(1.5f);
		EndAttack();
	}

	protected override void UpdateAnimatorValues()
	{
		base.UpdateAnimatorValues();
		anim.SetBool("isAttacking", isAttacking);
		anim.SetBool("isStunned", alteredStates.IsStunned);
	}
}
