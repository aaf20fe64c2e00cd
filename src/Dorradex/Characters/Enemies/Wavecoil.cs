/*
 * Runs an enemy that walks toward a spotted target, then winds up and dashes in a straight line.
 * During the wind-up, CheckCharge raycasts ahead each frame to find the stopping point and
 * stretches a translucent lane sprite to it. Charge then fixes a velocity along the facing and the
 * distance to travel. CheckCharge drives the rigidbody and counts that distance down until
 * EndCharge stops the dash, fires a ring of bullets and stuns the enemy for 1.5 s. Contact during
 * the dash deals multiplied damage.
 */
using Dorradex.Managers;
using System.Collections;
using UnityEngine;

public class Wavecoil : EnemyBehaviour
{
    private int numDiscBullets;
    private float discRadius;
    private float chargeSpeedIncrease;
    private float chargeDuration;
    private float chargeDamageMult;

    /// <summary>
    /// Both are fixed when the dash starts: the velocity and the remaining distance.
    /// </summary>
    private Vector3 chargeVelocity;
    private float chargeDistance;
    /// <summary>
    /// isCharging covers the wind-up and hasCharged covers the dash. EndCharge clears both.
    /// </summary>
    private bool isCharging;
    private bool hasCharged;

    [Header("WAVECOIL"), SerializeField] private SpriteRenderer chargeImage;
    [SerializeField] private ParticleSystem chargeSparksPS;
    [SerializeField] private LayerMask collisionLayer;

    protected override void GetStatsData()
    {
        base.GetStatsData();

        numDiscBullets = (int)enemyData.variables[0];
        discRadius = enemyData.variables[1];
        chargeSpeedIncrease = enemyData.variables[2];
        chargeDuration = enemyData.variables[3];
        chargeDamageMult = enemyData.variables[4];
    }

    protected override void UpdateBehaviour()
    {
        if (!isAttacking)
        {
            SpotTarget();
            // A new path is requested only after the current one completes.
            if (IsPathCompleted())
            {
                Move();
            }
            if (targetSpotted)
            {
                attackTimer -= Time.deltaTime;
                if (attackTimer < 0) { AttackTrigger(); }
            }
        }

        // Rotation freezes during the dash, keeping the visual aligned with the fixed velocity.
        if (!hasCharged)
        {
            Rotate();
        }

        CheckCharge();
    }

    protected override void Move()
    {
        if (basicStats.canMove)
        {
            if (targetSpotted || followingTarget)
            {
                UpdatePath(true);
            }
            else
            {
                idleTimer -= Time.deltaTime;
                if (idleTimer <= 0)
                {
                    UpdatePath(false);
                    idleTimer = Random.Range(MinIdleTime, MaxIdleTime);
                }
            }
        }
    }

    protected override void AttackTrigger()
    {
        if (basicStats.canAttack)
        {
            // The path is cleared before the attack starts, so the enemy stands still during the
            // wind-up.
            ResetPath();
            isAttacking = true;
            StartCoroutine(Charging());
        }
    }

    private IEnumerator Charging()
    {
        // Doubled for the wind-up and halved in EndCharge, so the two must stay paired.
        rotationSpeed *= 2;

        anim.Play("Charging", -1, 0f);

        audioEntity.Play("startCharge");

        isCharging = true;
        chargeImage.enabled = true;
        Color auxColor = chargeImage.color;
        // Alpha 0.3 marks the wind-up. Charge raises it to 1 for the dash.
        auxColor.a = 0.3f;
        chargeImage.color = auxColor;

        yield return new WaitForSeconds(chargeDuration);

        Charge();
    }

    public void Charge()
    {
        isCharging = false;
        hasCharged = true;

        // For example, speed 4 with chargeSpeedIncrease 3 gives 12 units/s. The distance comes
        // from the destination set by CheckCharge's raycasts.
        chargeVelocity = basicStats.speed * chargeSpeedIncrease * rotationRoot.forward;
        chargeDistance = (destination - transform.position).magnitude;
        Color auxColor = chargeImage.color;
        auxColor.a = 1f;
        chargeImage.color = auxColor;

        chargeSparksPS.Play();
        audioEntity.Play("charging");
    }

    private void ShootChargeRun()
    {
        Shoot();

        // Places numDiscBullets evenly around firePoint.forward at discRadius. Only elites get a
        // randomly chosen deflectable half.
        float angle = 360f / numDiscBullets;
        bool isRight = Random.value < 0.5;

        for (int i = 0; i < numDiscBullets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);

            if (ds != null)
            {
                ds.gameObject.SetActive(true);

                Vector3 aux = Quaternion.AngleAxis(angle * i, Vector3.up) * firePoint.forward;
                Vector3 disp = firePoint.position + aux * discRadius;
                ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                pb.Shoot(disp, aux,
                    GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);

                if (IsElite())
                {
                    pb.ChangeDeflectable(isRight ? angle * i < 180 : angle * i >= 180);
                }
            }
        }
    }

    private void EndCharge()
    {
        // Order matters: the rigidbody stops before the bullets fire, and the stun is applied
        // after EndAttack.
        rotationSpeed /= 2;

        chargeDistance = 0;
        hasCharged = false;
        isCharging = false;
        rb.velocity = Vector3.zero;
        rb.isKinematic = true;
        chargeImage.enabled = false;

        ShootChargeRun();

        chargeSparksPS.Stop();
        audioEntity.Stop("charging");
        audioEntity.Play("collide");

        EndAttack();
        alteredStates.ApplyStun(1.5f);
    }

    private void CheckCharge()
    {
        if (isAttacking)
        {
            float auxLength = chargeImage.size.x;

            if (isCharging)
            {
                // Three rays are cast at height 1, offset −10%, 0 and +10% of the sprite width
                // (width 2 gives −0.2, 0, 0.2). The last ray that hits sets destination; with no
                // hits, destination stays unchanged.
                for (int i = 0; i < 3; i++)
                {
                    Vector3 aux = transform.position;
                    aux.y = 1;
                    float displacement = -auxLength * 0.1f + auxLength * 0.1f * i;

                    if (Physics.Raycast(aux + rotationRoot.right * displacement, rotationRoot.forward,
                        out RaycastHit hit, 200, collisionLayer))
                    {
                        destination = hit.point;
                    }
                }

                chargeImage.size = new Vector2(auxLength, (destination - transform.position).magnitude);
            }
            else
            {
                if (hasCharged)
                {
                    rb.isKinematic = !CanMove();
                    rb.velocity = CanMove() ? chargeVelocity : Vector3.zero;
                    // Counts down at the same rate as the velocity, even while movement is
                    // blocked. The dash ends within 1 unit of the destination.
                    chargeDistance -= Time.deltaTime * basicStats.speed * chargeSpeedIncrease;

                    if (chargeDistance <= 1)
                    {
                        EndCharge();
                    }

                    chargeImage.size = new Vector2(auxLength, chargeDistance);
                }
            }

        }
    }

    protected override void ApplyContactDamageToPlayer()
    {
        // Full contact damage times chargeDamageMult goes straight to the player during the dash.
        // Otherwise the normal collision event is published.
        if (hasCharged)
        {
            RunManager.Instance.GetActivePlayer().ForceReceiveDamage(GetCurrentDamage() * chargeDamageMult, false);
        }
        else
        {
            eventBus.Publish(new OnEnemyPlayerCollide(contactDamage));
        }
    }

    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("isCharging", isCharging);
        anim.SetBool("hasCharged", hasCharged);
        anim.SetBool("isStunned", alteredStates.IsStunned);
    }
}
