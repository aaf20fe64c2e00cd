/*
 * A hopping enemy that leaps toward the target and fires a burst of projectiles when it lands.
 * Animation events set the order of calls. Jump picks a landing point, places a marker there and
 * sets isJumping. While isJumping is set, each UpdateBehaviour runs CheckJump, which pushes the
 * rigidbody and counts down the remaining distance until the "Land" animation plays. Shoot then
 * fires the burst and calls ResetJump, which puts the blob back into its kinematic, hittable
 * resting state. While airborne the hitbox is off and contact damage is skipped.
 */
using UnityEngine;
using Dorradex.Managers;

public class Blob : EnemyBehaviour
{
    [Header("BLOB")]
    [SerializeField] private ParticleSystem landPS;
    [SerializeField] private GameObject markPrefab;

    private int bulletAmount;
    private float bulletSpeedOffset;
    private float jumpMaxDistance;
    private float jumpDeviation;
    private float jumpSpeed;
    private float landMarkSize;
    private float currDistance;
    private bool isJumping;
    private Vector3 chargeVelocity;
    private ParticleSystem markPS;
    private Vector3 targetPos;

    protected override void Start()
    {
        base.Start();
        // The marker is instantiated with no parent, so it stays at the landing point instead of
        // following the blob. Its scale reads landMarkSize, so the stats must already be loaded.
        markPS = Instantiate(markPrefab).GetComponent<ParticleSystem>();
        markPS.gameObject.transform.localScale = Vector3.one * landMarkSize;
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        // The marker is not a child of the blob, so it has to be destroyed separately here.
        Destroy(markPS.gameObject);
    }

    protected override void GetStatsData()
    {
        base.GetStatsData();
        // The variables slots map in order to bullet count, speed jitter, max jump distance,
        // deviation angle, jump speed and marker size. The cast truncates, so 7.9 bullets becomes
        // 7.
        bulletAmount = (int)enemyData.variables[0];
        bulletSpeedOffset = enemyData.variables[1];
        jumpMaxDistance = enemyData.variables[2];
        jumpDeviation = enemyData.variables[3];
        jumpSpeed = enemyData.variables[4];
        landMarkSize = enemyData.variables[5];
    }

    public override void Init()
    {
        base.Init();
        // Every Init starts grounded, kinematic and hittable.
        ResetJump();
    }

    protected override void UpdateBehaviour()
    {
        base.UpdateBehaviour();
        if (isJumping)
            CheckJump();
    }

    protected override void Rotate()
    {
        if (basicStats.canRotate)
        {
            // While airborne it turns toward the landing point, and otherwise toward destination.
            // Zeroing y keeps the turn to yaw only.
            Vector3 destiny = isJumping ? targetPos - transform.position : destination - transform.position;
            destiny.y = 0;
            // rotationSpeed is in degrees per second, and RotateTowards takes radians. For
            // example, 180°/s at 60 fps is about 0.052 rad per frame.
            float singleStep = rotationSpeed * Mathf.Deg2Rad * Time.deltaTime;
            Vector3 newDirection = Vector3.RotateTowards(rotationRoot.forward, destiny, singleStep, 0.0f);
            rotationRoot.localRotation = Quaternion.LookRotation(newDirection);
        }
    }

    public void Jump() 
    {
        isJumping = true;
         
        Vector3 finalPos = target - transform.position;
        // The aim is rotated about the vertical axis by a random angle in [-jumpDeviation,
        // jumpDeviation] degrees.
        finalPos = Quaternion.AngleAxis(Random.Range(-jumpDeviation, jumpDeviation), Vector3.up) * finalPos;
        // The velocity is taken before the cap, so the blob always travels at jumpSpeed; only the
        // landing point is clamped. For example, a target 30 units away with jumpMaxDistance 12
        // lands 12 units away.
        chargeVelocity = finalPos.normalized * jumpSpeed;
        if (finalPos.magnitude > jumpMaxDistance)
            finalPos = finalPos.normalized * jumpMaxDistance;

        targetPos = transform.position + finalPos;
        // The landing height is fixed at 0.2 for the marker, so currDistance also includes any
        // vertical gap.
        targetPos.y = 0.2f;
        currDistance = Vector3.Distance(targetPos, transform.position);

        markPS.gameObject.transform.position = targetPos;
        markPS.Play();
    }

    private void CheckJump() 
    {
        // When CanMove is false, the body is frozen in place, but the distance countdown below
        // still advances.
        rb.isKinematic = !CanMove();
        rb.velocity = CanMove() ? chargeVelocity : Vector3.zero;
        hitBox.enabled = false;

        // The countdown uses nominal travel, not the real position. For example, with currDistance
        // 10 and jumpSpeed 20, "Land" starts after about 0.45 s and is requested every frame until
        // Shoot clears isJumping.
        currDistance -= Time.deltaTime * jumpSpeed;
        if (currDistance <= 1f)
            anim.Play("Land");
    }

    public override void Shoot()
    {
        base.Shoot();
        isJumping = false;
        // One coin flip per volley decides which half of the circle can be deflected.
        bool lowerHalf = Random.value < 0.5f;

        for (int i = 0; i < bulletAmount; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            // Pool entries that are not projectiles are skipped, so a volley can hold fewer than
            // bulletAmount bullets.
            if (ds != null && ds.GetDamageType() == DamageType.Projectile)
            {
                ds.gameObject.SetActive(true);

                ProjectileBehaviour bullet = (ProjectileBehaviour)ds;

                // Each direction is a random angle off the facing, so the burst is scattered
                // rather than an even ring.
                int randAngle = Random.Range(0, 360);
                Vector3 direction = Quaternion.AngleAxis(randAngle, Vector3.up) * rotationRoot.forward;
                float currBulletSpeed = GetCurrentBulletSpeed() + Random.Range(-bulletSpeedOffset, bulletSpeedOffset);

                bullet.Shoot(firePoint.position, direction, currBulletSpeed, GetCurrentDamage(), MutationFamily.None);
                // For elites, bullets below 180° (or at or above it, per lowerHalf) become
                // deflectable. For example, lowerHalf true with randAngle 90 gives a deflectable
                // bullet. Non-elite bullets are left as the pool gave them.
                if (IsElite())
                    bullet.ChangeDeflectable(lowerHalf ? randAngle < 180 : randAngle >= 180);
            }
        }

        landPS.Play();
        RunManager.Instance.GetEffectManager().ShakeCamera(0.15f, 0.4f, 40f);
        // ResetJump runs before EndAttack so the blob is grounded and hittable when the attack
        // ends.
        ResetJump();
        EndAttack();
    }

    private void ResetJump() 
    {
        isJumping = false;
        isAttacking = false;
        rb.velocity = Vector3.zero;
        rb.isKinematic = true;
        hitBox.enabled = true;
    }

    protected override void ApplyContactDamageToPlayer()
    {
        // Touching a mid-air blob deals no contact damage.
        if (!isJumping)
            base.ApplyContactDamageToPlayer();
    }
}
