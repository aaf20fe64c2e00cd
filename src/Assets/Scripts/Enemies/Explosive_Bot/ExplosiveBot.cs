/*
 * Explosive enemy that walks to the target, charges with a beeping effect for explosionDelay
 * seconds, then explodes and dies. It owns a private explosion damage source, added to the pool in
 * Start and removed in RemoveAnyActiveRef. Shoot places the explosion on the bot and scatters
 * bullets in random directions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExplosiveBot : EnemyBehaviour
{
	[Header("EXPLOSIVE BOT")]
	[SerializeField]
	private GameObject explosionDS;
	[SerializeField]
	private ParticleSystem explosionPS;
    private float explosionDelay;
    private float explosionRange;
    private float explosionNumBullets;
    private int explosionId;

	protected override void Start()
	{
		base.Start();
		DamageSource ds = Instantiate(explosionDS, entityRoot).GetComponent<DamageSource>();
		poolManager.AddDamageSource(ds.gameObject, 1, true);
		// Keeps the pool id so that Shoot and RemoveAnyActiveRef address this bot's explosion
		// rather than the shared bullet source.
		explosionId = ds.GetId();
	}
    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        poolManager.RemoveDamageSource(explosionId);
    }

    protected override void GetStatsData()
    {
        base.GetStatsData();
        explosionRange = enemyData.variables[0];
        explosionDelay = enemyData.variables[1];
        // The value is stored in a float field, so the cast only drops the fraction.
        explosionNumBullets = (int) enemyData.variables[2];
    }

	protected override void UpdateBehaviour()
	{
		if(!isAttacking)
		{
			SpotTarget();

			// Move runs only after the current path is done, so its idle countdown ticks only
			// between paths.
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
			StartCoroutine(ShootWithDelay());            
		}
	}

	IEnumerator ShootWithDelay()
	{
		explosionPS.Play();
		audioEntity.Play("bip");
		// The bot stays in attack state through the delay, and the isShooting trigger is set only
		// afterwards.
		yield return new WaitForSeconds(explosionDelay);

		explosionPS.Stop();
		anim.SetTrigger("isShooting");
	}

	public override void Shoot()
	{
        base.Shoot();
		DamageSource explosion = poolManager.GetDamageSource(explosionId);
		if(explosion != null)
		{
			explosion.gameObject.SetActive(true);

			explosion.SetPosition(transform.position);
			explosion.SetDamage(GetCurrentDamage(), MutationFamily.None);
            explosion.SetSize(explosionRange);

			for (int i = 0; i < explosionNumBullets; i++)
			{
				DamageSource ds = poolManager.GetDamageSource(damageSourceId);
				if(ds != null)
				{
					ds.gameObject.SetActive(true);
					// Random.Range with ints excludes 360, so each bullet gets a whole-degree yaw
					// from 0 to 359 around firePoint.forward.
					Vector3 dir = Quaternion.AngleAxis((Random.Range(0,360)), Vector3.up) * firePoint.forward;	

					ProjectileBehaviour projectile = (ProjectileBehaviour) ds;
					projectile.Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None);
					projectile.ChangeDeflectable(!IsElite());
				}
			}
		}		

		audioEntity.Play("explode");
		// Runs whether or not the explosion was obtained, and passes it as the killing source.
		KillEnemy(explosion);
	}
}
