/*
 * Suicide enemy that walks up to the target, charges, then leaps at it and explodes. Animation
 * events call SetDistance to fix the leap's velocity and length, and Jump to release the
 * rigidbody. UpdateBehaviour then drives the leap until its distance runs out and Shoot explodes.
 * Elite bombs survive the blast stunned; others die with it.
 */
using UnityEngine;

public class BloodBomb : EnemyBehaviour
{
	[Header("BLOOD BOMB")]
	[SerializeField]
	private ParticleSystem blinkPS;
	[SerializeField]
	private ParticleSystem readyToJumpPS;
    private float jumpSpeed;
    private float explosionRange;
    private Vector3 chargeVelocity;
    private float jumpDistance;
    private bool isJumping;

    protected override void GetStatsData()
    {
        base.GetStatsData();
        jumpSpeed = enemyData.variables[0];
        explosionRange = enemyData.variables[1];
    }

	public override void Init()
	{
		base.Init();
        isJumping = false;
        isAttacking = false;
        rb.velocity = Vector3.zero;
        // Kinematic between leaps so physics does not move the body; Jump turns this off.
        rb.isKinematic = true;
        blinkPS.Play();
	}

    protected override void UpdateBehaviour()
    {
        if(!isAttacking)
        {
            SpotTarget();

            if(IsPathCompleted()) 
            {
                // The walk sound stops whenever a path ends; Move restarts it if it sets a new
                // path.
                audioEntity.Stop("walk");
                Move();
            }

            if(CheckStopDistance()) AttackTrigger();
        }
        // Runs whether or not the bomb is attacking, so the leap continues while isAttacking is
        // set. Rotation is skipped mid-leap.
        if(isJumping)
        {
            CheckJump();
        }
        else
        {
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
                audioEntity.Play("walk");
            }
            else if((idleTimer -= Time.deltaTime) <= 0)
            {
                UpdatePath(false);
                audioEntity.Play("walk");
                idleTimer = Random.Range(MinIdleTime, MaxIdleTime);
            }
        }
    }

    protected override void AttackTrigger()
    {
        if(basicStats.canAttack)
        {
            ResetPath();
            anim.SetTrigger("isShooting");
            audioEntity.Play("charge");
            isAttacking = true;
        }
    }

    public void Jump()
    {
        isJumping = true;
        rb.isKinematic = false;
    }

    public void SetDistance()
    {
        // The direction includes any height difference, and the speed along it is jumpSpeed.
        chargeVelocity = (target - transform.position).normalized * jumpSpeed;
        // Leap length is capped at 7, so with the target 10 away and jumpSpeed 14 the leap lasts
        // 0.5 s.
        jumpDistance = Mathf.Clamp(Vector3.Distance(target, transform.position), 0f, 7f);
        blinkPS.Stop();
        readyToJumpPS.Play();
    }

    private void CheckJump()
    {
        // Velocity is reapplied on every call so the rigidbody holds a constant leap speed.
        rb.velocity = chargeVelocity;
        jumpDistance -= Time.deltaTime * jumpSpeed;
        if(jumpDistance <= 0)
        {
            Shoot();
        }
    }

    public override void Shoot()
	{
        base.Shoot();
		DamageSource explosion = poolManager.GetDamageSource(damageSourceId);
		if(explosion != null)
		{
			explosion.gameObject.SetActive(true);

			explosion.SetPosition(transform.position);
			explosion.SetDamage(GetCurrentDamage(), MutationFamily.None);
			explosion.SetSize(explosionRange);
		}
        // Elite bombs reset the leap state, stun for 1.5 s and stay alive. Others die with the
        // explosion as the killing source.
        if(IsElite())
        {
            isJumping = false;
            rb.velocity = Vector3.zero;
            rb.isKinematic = true;
            anim.Play("Idle");
            alteredStates.ApplyStun(1.5f);
            EndAttack();
        }
        else
        {
            KillEnemy(explosion);
        }
	}

    protected override void OnDisable()
    {
        base.OnDisable();
        // Stops the looping sounds so they do not keep playing on a disabled object.
        audioEntity.Stop("walk");
        audioEntity.Stop("charge");
    }

    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("isStunned", alteredStates.IsStunned);
    }
}
