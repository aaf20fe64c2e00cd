/*
 * Runs a ranged enemy that alternates a spread shot with a tongue hook. chargeTimer drains while
 * the target is spotted. When it has run out at attack time, Charge shows the aim indicator, then
 * plays "Shoot Tongue". ShootTongue reaches back through BloodLeechAnimationEvents and shows the
 * tongue. UpdateTongue then extends it and spherecasts for the player. On contact the player is
 * slowed and barred from dashing until the distance exceeds hookDistance. Afterwards the tongue
 * retracts, ResetTongue rerolls the cooldown and EndAttack runs. Otherwise the base attack leads
 * to Shoot.
 */
using System.Collections;
using UnityEngine;
using Dorradex.Managers;


public class BloodLeech : EnemyBehaviour
{
    [Header("BLOOD LEECH")]
    [SerializeField]
    private LayerMask collisionLayer;
    [SerializeField]
    private SpriteRenderer chargeImage;
    [SerializeField]
    private GameObject tongueGO;
    [SerializeField]
    private GameObject tongueHeadGO;
    [SerializeField]
    private GameObject tongueRoot;

    private int bulletsAmount;
    private float bulletSpeedOffset;
    private float bulletAngle;

    private float hookChargeTime;
    private float hookDistance;
    private float hookWidth;
    private float hookDelay;
    private float hookRateMin;
    private float hookRateMax;
    private int hookSlow;
    private float hookSpeed;
    /// <summary>
    /// True while the tongue is retracting. UpdateTongue then only shrinks it back.
    /// </summary>
    private bool tongueComing = false;
    private Vector3 tongueHeadStartPos;
    private Vector3 tongueInitScale;

    private PlayerBehaviour player;
    private float chargeTimer;
    private bool isConnected;
    /// <summary>
    /// Handle returned by ApplySlow. It is needed to remove exactly this slow when the hook breaks.
    /// </summary>
    private int slowId;

    protected override void Awake()
    {
        base.Awake();
	    // Start pose and scale are cached so ResetTongue can restore them.
	    tongueHeadStartPos = tongueHeadGO.transform.localPosition;
        tongueInitScale = tongueGO.transform.localScale;
        player = RunManager.Instance.GetActivePlayer();
    }

    protected override void GetStatsData()
    {
        base.GetStatsData();
        bulletsAmount = (int)enemyData.variables[0];
        bulletAngle = enemyData.variables[1];
        bulletSpeedOffset = enemyData.variables[2];
        hookChargeTime = enemyData.variables[3];
        hookDistance = enemyData.variables[4];
        hookWidth = enemyData.variables[5];
        hookDelay = enemyData.variables[6];
        hookRateMin = enemyData.variables[7];
        hookRateMax = enemyData.variables[8];
        hookSlow = (int)enemyData.variables[9];
        hookSpeed = enemyData.variables[10];
        // The head size follows hookWidth, which is also the spherecast radius used for the hook.
        tongueHeadGO.transform.localScale = Vector3.one * hookWidth;
    }

    public override void Init()
    {
        base.Init();
		// Hook cooldown is a random float between hookRateMin and hookRateMax.
		chargeTimer = Random.Range(hookRateMin, hookRateMax);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Releases a hooked player so the slow and dash lock don't outlive the leech.
        if (isConnected) {
            player.SetCanDash(true);
            player.GetAlteredStates().RemoveSlow(slowId);
            isConnected = false;
        }
        ResetTongue();
    }

    protected override void UpdateBehaviour()
    {
        SpotTarget();
        if(targetSpotted) chargeTimer -= Time.deltaTime;

        if (!isAttacking) 
        {
            // The && short-circuits, so attackTimer drains only while the target is spotted. When
            // it hasn't expired, the leech follows its path instead.
            if (targetSpotted && (attackTimer -= Time.deltaTime) < 0) AttackTrigger();
            else if (IsPathCompleted()) Move();
        }
        // Rotation stops while the tongue flies free, so it extends straight along the launch
        // facing. Once connected, the leech keeps turning toward the player.
        if (!tongueRoot.activeSelf || isConnected) Rotate();
        UpdateChargeIndicator();
        UpdateTongue();
        CheckConnection();
    }

    protected override void AttackTrigger()
    {
        if(basicStats.canAttack)
        {
            // The tongue takes priority whenever its cooldown is done. Otherwise the base shot
            // attack runs.
            if (chargeTimer <= 0 && !isConnected && !alteredStates.IsFrozen)
            {
                ResetPath();
                StartCoroutine(Charge());
            }
            else base.AttackTrigger();
        }
    }

    public override void Shoot()
    {
        base.Shoot();
        for (int i = 0; i < bulletsAmount; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            if (ds != null && ds.GetDamageType() == DamageType.Projectile)
            {
                ds.gameObject.SetActive(true);
                Vector3 direction = target - transform.position;
                // The spread is uniform around the aim. For example, bulletAngle 30 gives ±15°.
                direction = Quaternion.AngleAxis(Random.Range(bulletAngle * -0.5f, bulletAngle * 0.5f), Vector3.up) * direction;
                float randBullet = Random.Range(-bulletSpeedOffset, bulletSpeedOffset);
                float bulletSpeed = GetCurrentBulletSpeed() + randBullet;

                ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                pb.Shoot(firePoint.position, direction, bulletSpeed, GetCurrentDamage(), MutationFamily.None, true);
                // Only bullets faster than base speed are deflectable. With offset 2, speeds span
                // base ±2 and only those above base can be deflected.
                pb.ChangeDeflectable(randBullet > 0);
            }
        }
        EndAttack();
    }

    IEnumerator Charge()
    {
        isAttacking = true;
        chargeImage.enabled = true;
        audioEntity.Play("chargeTongue");
        yield return new WaitForSeconds(hookChargeTime);
        anim.Play("Shoot Tongue");
    }

    public void ShootTongue()
    {
        tongueRoot.SetActive(true);
        chargeImage.enabled = false;
        audioEntity.Play("shootTongue");
    }

    private void CheckConnection()
    {
        if (isConnected)
        {
            player.SetCanDash(false);
            // Breaks the hook once the target is farther than hookDistance. The slow and dash lock
            // are lifted, and the tongue starts retracting.
            if (Vector3.Distance(target, transform.position) > hookDistance)
            {
                player.SetCanDash(true);
                player.GetAlteredStates().RemoveSlow(slowId);
                isConnected = false;
                tongueComing = true;
            }
        }
    }

    private void UpdateTongue()
    {
        if(tongueRoot.activeSelf)
        {
            float hitOffset = 0.7f;
            // The tongue follows the body's facing. When connected, LookAt overrides this to aim
            // at the player.
            tongueRoot.transform.rotation = rotationRoot.rotation;
            if (isConnected)
            {
				float distance = Vector3.Distance(transform.position, player.transform.position);
				// Stretches the tongue to the player, minus 0.5 units.
				tongueGO.transform.localScale = new Vector3(2f, 2f, distance - 0.5f);
                tongueRoot.transform.LookAt(player.transform.position + new Vector3(0, hitOffset, 0));
                tongueHeadGO.transform.localPosition = tongueRoot.transform.InverseTransformPoint(player.transform.position) + new Vector3(0, hitOffset, 0);
            }
            else if (!tongueComing)
            {
                // Lerp with a frame-scaled factor approaches hookDistance without ever reaching it
                // exactly, which is why the check below stops at hookDistance - 1.
                tongueGO.transform.localScale = Vector3.Lerp(tongueGO.transform.localScale, new Vector3(hookWidth, hookWidth, hookDistance), Time.deltaTime * hookSpeed);
                tongueHeadGO.transform.localPosition = Vector3.Lerp(tongueHeadGO.transform.localPosition, new Vector3(tongueHeadGO.transform.localPosition.x, tongueHeadGO.transform.localPosition.y, hookDistance), Time.deltaTime * hookSpeed);

				// The cast reaches only the current tongue length minus half the width, so hits
				// count only within the extended part.
				if (Physics.SphereCast(transform.position, hookWidth, rotationRoot.forward, out RaycastHit hit, tongueGO.transform.localScale.z - hookWidth * 0.5f, collisionLayer))
				{
					// Connects only to a "Player Combat" collider whose transform lies beyond the
					// current tongue length and only while the player can take damage. Any other
					// hit starts the retraction.
					if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Player Combat") && Vector3.Distance(hit.collider.gameObject.transform.position, transform.position) > tongueGO.transform.localScale.z && player.CanReceiveDamage())
					{
						isAttacking = false;
						isConnected = true;
						slowId = player.GetAlteredStates().ApplySlow(hookSlow);
					}
					else tongueComing = true;
				}

				// For example, with hookDistance 10, retraction starts once the length reaches 9.
				if (tongueGO.transform.localScale.z >= hookDistance - 1) tongueComing = true;
			}
            else
            {
                // Retracts at a fixed rate of 8 and finishes once the length is at most 1.
                tongueGO.transform.localScale = Vector3.Lerp(tongueGO.transform.localScale, new Vector3(2f, 2f, 0), Time.deltaTime * 8);
                tongueHeadGO.transform.localPosition = Vector3.Lerp(tongueHeadGO.transform.localPosition, tongueHeadStartPos, Time.deltaTime * 8);
                if (tongueGO.transform.localScale.z <= 1)
                {
                    ResetTongue();
                    EndAttack();
                }
            }
        }
    }

    private void UpdateChargeIndicator()
    {
        if(chargeImage.enabled)
        {
            float maxDistance = hookDistance;
            chargeImage.enabled = true;

            // The indicator is clipped only by the "Obstacles" layer, not by collisionLayer, and
            // is capped at hookDistance.
            if (Physics.SphereCast(transform.position, hookWidth, rotationRoot.forward, out RaycastHit hit, hookDistance - hookWidth * 0.5f, 1 << LayerMask.NameToLayer("Obstacles")))
            {
                maxDistance = Vector3.Magnitude(hit.point - transform.position);
            }
            chargeImage.size = new Vector2(chargeImage.size.x, maxDistance);
        }

    }

    public override void EndAttack()
    {
        // Replaces the base EndAttack entirely. It resets the attack timer and, unless hooked,
        // resumes moving after 0.3 s via Invoke.
        idleTimer = 0;
        isAttacking = false;
        attackTimer = GetCurrentAttackRate();
        anim.ResetTrigger("isHit");
        if(!isConnected) Invoke("Move", 0.3f);
    }

    private void ResetTongue()
    {
        tongueComing = false;
        tongueRoot.SetActive(false);
        tongueGO.transform.localScale = tongueInitScale;
        tongueHeadGO.transform.localPosition = tongueHeadStartPos;
        // Each reset also rerolls the hook cooldown, so the next hook waits a fresh random
        // interval.
        chargeTimer = Random.Range(hookRateMin, hookRateMax);
    }
}
