/*
 * A stationary tentacle that turns toward the target and fires single projectiles on a timer. Its
 * stats come from the EnemyData given through SetEnemyData, without calling the base stat load:
 * health uses slot 20 and attack rate slot 21. Hide and Drown make it immune and set drowned,
 * which stops its updates until Appear clears the flag. All three do nothing once health reaches
 * zero. SetDodgeMode makes later bullets non-deflectable and raises bullet speed and attack rate
 * through the increase methods.
 */
using UnityEngine;

public class ShootingTentacle : EnemyBehaviour
{
    [Header("SHOOTING TENTACLE")]
    [SerializeField] private ParticleSystem hidePS;
    private bool dodgeMode;
    private bool drowned;

    public override void Init()
    {
        base.Init();
        basicStats.canMove = false;
        dodgeMode = false;
        drowned = false;
        // Each Init clears both increments together with dodgeMode.
        basicStats.bulletSpeedIncrement = 0;
        basicStats.attackRateIncrement = 0;
        audioEntity.Play("spawn");
    }

    protected override void GetStatsData()
    {
        // The object is activated before the stats are read.
        gameObject.SetActive(true);
        basicStats.bulletSpeed = enemyData.bulletSpeed;
        basicStats.damage = enemyData.damage;
        basicStats.health = basicStats.currentHealth = enemyData.variables[20];
        basicStats.attackRate = enemyData.variables[21];
        rotationSpeed = enemyData.rotationSpeed;

        sightStats.minRadius = enemyData.sightMinDistance;
        sightStats.maxRadius = enemyData.sightMaxDistance;
    }

    protected override void UpdateBehaviour()
    {
        // A hidden or drowned tentacle neither turns nor counts down its attack timer.
        if (drowned)
            return;

        SpotTarget();
        Rotate();

        if (!isAttacking)
        {
            if ((attackTimer -= Time.deltaTime) < 0)
            {
                AttackTrigger();
            }
        }
    }

	public override void Shoot()
    {
        DamageSource ds = poolManager.GetDamageSource(damageSourceId);
        if (ds != null)
        {
            ds.gameObject.SetActive(true);

            Vector3 direction = target - rotationRoot.position;
			// The aim is spread by a random -30..29 degrees around the vertical.
			direction = Quaternion.AngleAxis(Random.Range(-30, 30), Vector3.up) * direction;
            ProjectileBehaviour bullet = (ProjectileBehaviour)ds;
            bullet.Shoot(firePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None);
            // Bullets fired in normal mode are deflectable; bullets fired in dodge mode are not.
            bullet.ChangeDeflectable(!dodgeMode);
        }

		base.Shoot();

        EndAttack();
    }

    /// <summary>
    /// This override skips the base version. It clears idle and attack state, restarts the timer
    /// from the current rate and drops a pending "isHit" trigger.
    /// </summary>
    public override void EndAttack()
    {
        idleTimer = 0;
        isAttacking = false;
        attackTimer = GetCurrentAttackRate();
        anim.ResetTrigger("isHit");
    }

    public void SetDodgeMode(int bulletSpeedInc, int attackRateInc) 
    {
        dodgeMode = true;
        IncreaseBulletSpeed(bulletSpeedInc);
        IncreaseAttackRate(attackRateInc);
    }

    /// <summary>
    /// Death does not call the base version. It zeroes health, plays "Hide", refreshes the bar and
    /// publishes OnEnemyDeath.
    /// </summary>
    public override void KillEnemy(DamageSource ds)
    {
        ResetAllAnimTriggers();
        basicStats.currentHealth = 0;
        anim.Play("Hide", -1, 0);
        audioEntity.Play("death");
        UpdateHealthBar();
        eventBus.Publish(new OnEnemyDeath(this, ds));
    }

    public void Appear()
    {
        if (basicStats.currentHealth <= 0)
            return;

        canReceiveDamage = true;
        hidePS.Stop();
        anim.Play("Spawn", -1, 0);
        audioEntity.Play("spawn");
        drowned = false;
    }

    public void Hide()
    {
        if (basicStats.currentHealth <= 0)
            return;

        canReceiveDamage = false;
        ResetAllAnimTriggers();
        anim.Play("Hide", -1, 0);
        audioEntity.Play("death");
        drowned = true;
    }

    public void Drown() 
    {
        if (basicStats.currentHealth <= 0)
            return;

        canReceiveDamage = false;
        hidePS.Play();
        anim.Play("Drown", -1, 0);
        audioEntity.Play("hide");
        drowned = true;
    }

	public void SetEnemyData(EnemyData data)
    {
        enemyData = data;
    }
}
