/*
 * A ranged enemy that lines up bullets beside its fire point, holds them, then releases them at
 * the target, and that sidesteps with physics-driven dashes between attacks. ShootLine, reached
 * through the Shoot animation event, places numBullets pooled projectiles one per frame and stores
 * them in projectiles. After timeShootDelay, ShootAllBullets fires each one from where it sits and
 * clears the list; KillEnemy releases any held bullets at once. Dash makes the rigidbody dynamic
 * and disables the nav agent for the slide, then restores both. Elites end each dash with a
 * non-deflectable ring of bullets.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using UnityEngine;

public class Fastclaw : EnemyBehaviour
{
	/// <summary>
	/// Held bullets get this as both life and active time, so they last through the wait before
	/// they are released.
	/// </summary>
	private const float BulletLifeTime = 5.0f; //5 for every line

	private int numBullets = 0;
	private float timeShootDelay = 0;
    private float timeBtwDashes = 0;
    private float dashSpeedMult = 0;
    private float dashDistance = 0;
    private int numDashBullets = 0;

    /// <summary>
    /// Counts down only while the target is spotted and the attack timer has not expired.
    /// </summary>
    private float dashTimer = 0;
    private bool isDashing = false;
	private List<ProjectileBehaviour> projectiles;

	[Header("FASTCLAW")]
	[SerializeField] private LayerMask collisionLayer = 0;
    [SerializeField] private ParticleSystem dashPS = null;

    protected override void GetStatsData()
	{
		base.GetStatsData();
		numBullets = (int)enemyData.variables[0];
		timeShootDelay = enemyData.variables[1];
        timeBtwDashes = enemyData.variables[2];
        dashSpeedMult = enemyData.variables[3];
        dashDistance = enemyData.variables[4];
        numDashBullets = (int)enemyData.variables[5];
    }

    public override void Init()
    {
        base.Init();
        dashTimer = timeBtwDashes;
        isDashing = false;
		rb.velocity = Vector3.zero;
		rb.isKinematic = true;
		// The list is recreated on each Init, so a reused enemy starts with no held bullets.
		projectiles = new List<ProjectileBehaviour>();
    }

    protected override void UpdateBehaviour()
    {
        SpotTarget();
        // Priority each frame: attack when the attack timer expires, otherwise dash when the dash
        // timer has expired and movement is allowed, otherwise move. Without a spotted target,
        // neither timer advances and the enemy only moves.
        if (!isAttacking && !isDashing)
        {
            if (targetSpotted)
            {
                attackTimer -= Time.deltaTime;
                if (attackTimer < 0)
                {
                    AttackTrigger();
                }
                else
                {
                    dashTimer -= Time.deltaTime;
                    if (dashTimer < 0 && basicStats.canMove)
                    {
                        StartCoroutine(Dash());
                    }
                    else
                    {
                        if (IsPathCompleted()) Move();
                    }
                }
            }
            else
            {
                if (IsPathCompleted()) Move();
            }
            
        }
        // Rotation pauses while dashing, so the facing set in Dash holds.
        if(!isDashing) Rotate();
    }

    public override void Shoot()
    {
        base.Shoot();
        StartCoroutine(ShootLine());
    }

    private IEnumerator ShootLine()
	{
		// Bullets are spaced over 4 units to the right of the fire point. For example, 5 bullets
		// are 0.8 apart, at offsets 0 to 3.2. initPos is captured once, so the row stays where it
		// started even if the enemy moves.
		float distance = 4.0f / numBullets;

		Vector3 initPos = firePoint.position;
		for(int i = 0; i < numBullets; i++)
		{
			Vector3 nextPos = initPos + (distance * i) * firePoint.right;

			// Elites make the first half deflectable (i < numBullets / 2); with 5 bullets, that is
			// indices 0, 1 and 2.
			bool deflectable = IsElite() ? i < numBullets * 0.5f : true;

			Component dmgSource = poolManager.GetDamageSource(damageSourceId);

            dmgSource.gameObject.SetActive(true);
			ProjectileBehaviour projectile = (ProjectileBehaviour)dmgSource;
            projectile.SetLifeTime(BulletLifeTime);
            projectile.SetActiveTime(BulletLifeTime);
            projectile.SetPosition(nextPos);
			projectile.ChangeDeflectable(deflectable);
			projectiles.Add(projectile);

			// One bullet is placed per frame.
			yield return null;
		}

		// The attack ends as soon as the row is placed, so the enemy can move or dash while the
		// bullets wait.
		StartCoroutine(ShootAllBulletsDelay(timeShootDelay));
		EndAttack();
	}

	private IEnumerator ShootAllBulletsDelay(float duration)
	{
		yield return new WaitForSeconds(duration);
		ShootAllBullets();
	}

	private void ShootAllBullets()
	{
		for (int i = 0; i < projectiles.Count; i++)
		{
			Vector3 origin = projectiles[i].GetPosition();
			// Each bullet aims from its own position at the target's current position.
			Vector3 direction = (target - origin).normalized;
			projectiles[i].Shoot(origin, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);
		}

		projectiles.Clear();
	}

	private IEnumerator Dash()
	{
        isDashing = true;
        anim.Play("Dash");
        dashPS.Play();
        ResetPath();

        rb.isKinematic = false;
		agent.enabled = false;
        // The dash goes 90° left or right of the current facing, each with equal chance.
        float dir = Random.value <= 0.5f ? 90.0f : -90.0f;

        Vector3 direction = Quaternion.AngleAxis(dir, Vector3.up) * rotationRoot.forward;
        rb.velocity = GetCurrentSpeed() * dashSpeedMult * direction;
        LookAtPosition(rb.velocity * dashDistance);
        // The dash length is the distance to the first collisionLayer hit if that is shorter than
        // dashDistance. For example, a wall 3 units away with a dashDistance of 6 gives 3.
        float distance = GetDashDistance(direction);

        //wait until complete dash
        while (distance > 0.1f)
        {
            // The remaining distance drops by the expected travel each frame, not by measured
            // displacement, and the loop stops at 0.1 or less.
            distance -= Time.deltaTime * GetCurrentSpeed() * dashSpeedMult;
            yield return null;
        }

        if (IsElite())
        {
            ShootDashBullets();
        }

        // Physics is stopped and the agent re-enabled before the path is reset, so navigation
        // resumes from the dash end point.
        rb.velocity = Vector3.zero;
        rb.isKinematic = true;
        agent.enabled = true;
        ResetPath();

        dashTimer = timeBtwDashes;
        isDashing = false;
    }

    private float GetDashDistance(Vector3 direction)
    {
        // The ray reaches at most 200 units.
        if (Physics.Raycast(transform.position, direction, out RaycastHit hit, 200, collisionLayer))
        {
            float distance = (hit.point - transform.position).magnitude;
            if (distance < dashDistance) return distance;
        }
        
        return dashDistance;
    }

    private void ShootDashBullets()
    {
        base.Shoot();
        // The ring uses the same sector scheme as the Spider's spikes: numDashBullets equal
        // sectors measured from the target direction, with a random angle in each.
        float angle = 360f / numDashBullets;
        Vector3 pos = transform.position;
        pos.y = firePoint.position.y;

        for (int i = 0; i < numDashBullets; i++)
        {
            Component dmgSource = poolManager.GetDamageSource(damageSourceId);
            dmgSource.gameObject.SetActive(true);
            
            Vector3 dir = target - transform.position;
            dir = Quaternion.AngleAxis(Random.Range(angle * i, angle * (i + 1)), Vector3.up) * dir;
            ProjectileBehaviour projectile = (ProjectileBehaviour)dmgSource;
            projectile.Shoot(pos, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);
            projectile.ChangeDeflectable(false);
        }
    }

    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("isDashing", isDashing);
    }

    public override void KillEnemy(DamageSource ds)
    {
        base.KillEnemy(ds);
        // Bullets still held when the enemy dies are released at once instead of staying in place.
        if (projectiles.Count > 0) ShootAllBullets();
    }


}
