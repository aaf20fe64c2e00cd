/*
 * Grage has two volleys, and animation events start both after AttackTrigger sets the isShooting
 * trigger. Shoot fires one deflectable bullet from each fire point and ends the attack.
 * ShootGatling fires one faster bullet per event, alternating hands, and ends the attack after
 * gatlingNumBullets shots. Grage also listens on the event bus for on-stay poison effects on its
 * own hitbox: touching poison starts a charge sound, particles and the touchingPoison animator
 * flag, and leaving it clears them after a two-second delay. Awake makes the subscriptions and
 * OnDestroy removes them.
 */
using Dorradex.Managers;
using UnityEngine;

public class Grage : EnemyBehaviour
{
    [Header("GRAGE")]
    [SerializeField] private Transform firePoint2;
    [SerializeField] private ParticleSystem poisonedPS;
    private int gatlingNumBullets;
    private float gatlingDuration;
    private float gatlingBulletSpeedMult;
    /// <summary>
    /// Set while an on-stay poison touches the hitbox and for two seconds after it stops.
    /// </summary>
    private bool isTouchingPoison;
    private bool isRightHand;
    private int currGatlingBullets;

    protected override void Awake()
    {
        base.Awake();
        eventBus.Subscribe<OnDamageSourceApplyEffect>(OnDamageSourceApplyEffect);
        eventBus.Subscribe<OnDamageSourceResetEffect>(OnDamageSourceResetEffect);
    }
    
    protected override void GetStatsData()
    {
        base.GetStatsData();
        gatlingNumBullets = (int)enemyData.variables[0];
        gatlingDuration = enemyData.variables[1];
        gatlingBulletSpeedMult = enemyData.variables[2];
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventBus.Unsubscribe<OnDamageSourceApplyEffect>(OnDamageSourceApplyEffect);
        eventBus.Unsubscribe<OnDamageSourceResetEffect>(OnDamageSourceResetEffect);
    }

    protected override void AttackTrigger()
    {
        if (basicStats.canAttack)
        {
            ResetPath();
            isAttacking = true;
            anim.SetTrigger("isShooting");
        }
    }

    public void ShootGatling()
    {
        // isRightHand flips after every gatling bullet, so shots go firePoint, firePoint2,
        // firePoint and so on; it resets with the counter when the burst ends, so the next burst
        // starts on firePoint.
        Transform fp = isRightHand ? firePoint2 : firePoint;
        // Non-elites always fire deflectable gatling bullets, elites only for the first half: with
        // gatlingNumBullets 10, bullets 0 to 4 are deflectable and 5 to 9 are not.
        ShootBullet(fp.position, fp.forward, GetCurrentBulletSpeed() * gatlingBulletSpeedMult, !IsElite() || currGatlingBullets < gatlingNumBullets * 0.5f);
        currGatlingBullets++;
        isRightHand = !isRightHand;
        
        if (currGatlingBullets == gatlingNumBullets)
        {
            EndAttack();
            currGatlingBullets = 0;
            isRightHand = false;
        }
    }
    
    public override void Shoot()
    {
        ShootBullet(firePoint.position, firePoint.forward, GetCurrentBulletSpeed(), true);
        ShootBullet(firePoint2.position, firePoint2.forward, GetCurrentBulletSpeed(), true);
        EndAttack();
    }

    private void ShootBullet(Vector3 position, Vector3 direction, float speed, bool deflectable)
    {
        // base.Shoot is called per bullet: twice for a Shoot volley and once per gatling shot.
        base.Shoot();
        Component projectile = poolManager.GetDamageSource(damageSourceId);
        projectile.gameObject.SetActive(true);
        ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)projectile;
        projectileBehaviour.Shoot(position, direction, speed, GetCurrentDamage(), MutationFamily.None, true);
        projectileBehaviour.ChangeDeflectable(deflectable);
    }

    #region EVENTS
    private void OnDamageSourceApplyEffect(OnDamageSourceApplyEffect eventData)
    {
        if(eventData.Hitbox == hitBox)
        {
            if (eventData.DamageSource.GetEffect() == Effect.Poison && eventData.DamageSource.GetEffectType() == EffectType.OnStay)
            {
                // CancelInvoke drops any pending ResetPoison, so leaving and re-entering poison
                // within two seconds keeps the effect going without restarting the sound.
                CancelInvoke();
                if (!isTouchingPoison)
                {
                    isTouchingPoison = true;
                    audioEntity.Play("charge");
                    poisonedPS.Play();
                }
            }
        }
    }

    private void OnDamageSourceResetEffect(OnDamageSourceResetEffect eventData)
    {
        if(eventData.Hitbox == hitBox)
        {
            if (eventData.DamageSource.GetEffect() == Effect.Poison && eventData.DamageSource.GetEffectType() == EffectType.OnStay)
            {
                Invoke("ResetPoison", 2f);
            }
        }
    }

    private void ResetPoison()
    {
        isTouchingPoison = false;
        audioEntity.Stop("charge");
        poisonedPS.Stop();
    }
    #endregion

    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("touchingPoison", isTouchingPoison);
        anim.SetBool("isAttacking", isAttacking);
    }
}
