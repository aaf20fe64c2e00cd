/*
 * A ranged enemy that fires a ring of bullets carried by a spinning projectile and has a shell
 * cycle. When damage would drop it to a health threshold, it clamps its health there and shuts its
 * shell, later opens the shell to take damage, then closes it and refills its health. Shoot fires
 * a pooled carrier toward the target and parents numBullets pooled bullets around the carrier's
 * mesh root, and a parry event unparents a bullet. HitEnemy, ShowWeakPoint, ShellOpened and Revive
 * drive the cycle through isShowingWeakPoint, canReceiveDamage and the basicStats flags. Elites
 * keep moving while open and alternate ring deflectability.
 */
using Dorradex.Managers;
using System.Collections;
using Random = UnityEngine.Random;
using UnityEngine;

public class Flipbug : EnemyBehaviour
{
    /// <summary>
    /// Stop distance used from the moment the shell opens until Revive restores the saved value.
    /// </summary>
    private const float ScapeStopDistance = 25.0f;
    private const float lifeTime = 5f; //5 for ring

    private int numBullets = 0;
	private float timeToShowWeakPoint = 0;
	private float timeToRevive = 0;
    private int lifePerc = 0;
	private float rootRotationSpeed = 0;

    /// <summary>
    /// Health threshold for the shell stage, set in Init.
    /// </summary>
    private float weakPointLife = 0;
    private bool isShowingWeakPoint = false;
    private float initStopDistance = 0;
    private int rotateRootId = 0;

    [Header("FLIPBUG")]
    [SerializeField] private ParticleSystem openPS = null;
    [SerializeField] private GameObject autoRotateRoot = null;

    protected override void Awake()
    {
        base.Awake();
        eventBus.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    public override void Init()
    {
        base.Init();
        // Saved so Revive can restore it after the shell stage.
        initStopDistance = stopDistance;
        // lifePerc is a percentage of max health; for example, health 200 and lifePerc 30 give a
        // threshold of 60.
        weakPointLife = basicStats.health * lifePerc * 0.01f;
        isShowingWeakPoint = false;
    }

    protected override void GetStatsData()
	{
		base.GetStatsData();
		numBullets = (int)enemyData.variables[0];
		timeToShowWeakPoint = enemyData.variables[1];
		timeToRevive = enemyData.variables[2];
        lifePerc = (int)enemyData.variables[3];
        rootRotationSpeed = enemyData.variables[4];
	}

    protected override void Start()
    {
        base.Start();
        DamageSource rotateRoot = Instantiate(autoRotateRoot, entityRoot).GetComponent<DamageSource>();
        rotateRoot.SetActiveTime(lifeTime);
        rotateRoot.SetLifeTime(lifeTime);
        // Three carriers are pooled.
        rotateRootId = poolManager.AddDamageSource(rotateRoot.gameObject, 3, true);
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        poolManager.RemoveDamageSource(rotateRootId);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventBus.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }

    protected override void Move()
    {
        // Non-elites stay still while the weak point is showing; elites fall through and can move.
        if (isShowingWeakPoint && !IsElite()) return;
        if (!basicStats.canMove) return;

        idleTimer -= Time.deltaTime;
        // idleTimer adds a pause between path updates. A new pause is set after chasing a spotted
        // target only while the shell is closed, and always after wandering.
        if (idleTimer > 0) return;

        if (targetSpotted || followingTarget)
        {
            UpdatePath(true, true);
            if (!isShowingWeakPoint && targetSpotted) idleTimer = Random.Range(MinIdleTime, MaxIdleTime);
        }
        else
        {
            UpdatePath(false, true);
            idleTimer = Random.Range(MinIdleTime, MaxIdleTime);
        }
    }

    public override void Shoot()
	{
		base.Shoot();
        // Random starting value for the elite deflectability alternation.
        bool dir = Random.value < .5f ? true : false;

        float angle = 360f / numBullets;

        ProjectileBehaviour autoRotateRoot = (ProjectileBehaviour)poolManager.GetDamageSource(rotateRootId);
        autoRotateRoot.gameObject.SetActive(true);
        // The carrier is fired with 0 damage; it only moves and spins the ring.
        autoRotateRoot.Shoot(firePoint.position, (target - transform.position).normalized, GetCurrentBulletSpeed(), 0, MutationFamily.None, true);
        autoRotateRoot.gameObject.GetComponent<CFX_AutoRotate>().rotation = new Vector3(0, rootRotationSpeed, 0);

        for (int i  =0; i < numBullets; i++)
        {
            DamageSource dmgSource = poolManager.GetDamageSource(damageSourceId);
            dmgSource.gameObject.SetActive(true);
            dmgSource.SetActiveTime(lifeTime);
            dmgSource.SetLifeTime(lifeTime);

            ProjectileBehaviour projectile = (ProjectileBehaviour)dmgSource;
            // Each bullet becomes a child of the carrier's mesh root, 0.75 units from its centre,
            // at angle × i from the flipbug's right. For example, 6 bullets sit 60° apart.
            projectile.transform.SetParent(autoRotateRoot.GetMeshRoot().transform);
            Vector3 direction = Quaternion.AngleAxis(angle * i, Vector3.up) * transform.right;
            projectile.transform.localPosition = direction * .75f;
            // Ring bullets are not shot themselves; they get damage only and move as children of
            // the carrier.
            projectile.SetDamage(GetCurrentDamage(), MutationFamily.None);


            if (IsElite())
            {
                // Elites alternate deflectability around the ring.
                projectile.ChangeDeflectable(dir);
                dir = !dir;
            }
        }
		EndAttack();
	}

	private void OnPlayerParry(OnPlayerParry eventData)
	{
		// A parried ring bullet is moved back under entityRoot, so it no longer follows the
		// carrier.
		if(eventData.DamageSource.GetId() == damageSourceId)
		{
            eventData.DamageSource.gameObject.transform.SetParent(entityRoot);
		}
	}

	#region HITENEMY
	protected override void HitEnemy(DamageSource ds, float damageReceived)
	{
		if (!godMode)
		{
			if (basicStats.currentHealth > 0)
			{
                // Damage is truncated to an integer before it is subtracted.
                basicStats.currentHealth -= (int)damageReceived;

                // The first time health reaches the threshold, it is clamped there, so one large
                // hit cannot skip the shell stage. For example, threshold 60, health 80 and a hit
                // of 50 leave 60, not 30. A frozen flipbug skips the clamp and can drop straight
                // through.
                if(!isShowingWeakPoint && basicStats.currentHealth <= weakPointLife && !alteredStates.IsFrozen)
                {
                    basicStats.currentHealth = weakPointLife;
                    StartCoroutine(ShowWeakPoint());
                }

			    UpdateHud(damageReceived, ds.GetDamageFamily());
			}
			// The death check sits outside the health guard, so a clamped health above zero does
			// not kill.
			if (basicStats.currentHealth <= 0)
			{
				KillEnemy(ds);
			}
		}
	}

	/// <summary>
	/// Timeline: on entry it stops the path, ends any attack and locks damage, attacks, movement
	/// and rotation. After timeToShowWeakPoint the shell opens, and damage is accepted 0.5 s later.
	/// After a further timeToRevive, health refills 0.5 s after that. This leaves about
	/// timeToRevive seconds to finish it from the threshold.
	/// </summary>
	IEnumerator ShowWeakPoint()
	{
		ResetPath();
		EndAttack();
        isShowingWeakPoint = true;
        canReceiveDamage = false;
        basicStats.canAttack = false;
        basicStats.canMove = false;
        basicStats.canRotate = false;
        yield return new WaitForSeconds(timeToShowWeakPoint);		
		StartCoroutine(ShellOpened());
        stopDistance = ScapeStopDistance;
        yield return new WaitForSeconds(timeToRevive);
        StartCoroutine(Revive());
	}

	public IEnumerator ShellOpened()
	{
		// Elites regain movement and rotation once the shell is open.
		anim.SetTrigger("openShell");
        yield return new WaitForSeconds(.5f);
		openPS.Play();
		canReceiveDamage = true;
        if (IsElite())
        {
            basicStats.canMove = true;
            basicStats.canRotate = true;
        }
    }

	public IEnumerator Revive()
	{
		anim.SetTrigger("closeShell");
        yield return new WaitForSeconds(.5f);
		// Health refills to max, and clearing isShowingWeakPoint lets the threshold trigger again
		// on a later hit.
		basicStats.currentHealth = basicStats.health;
		UpdateHealthBar();
		openPS.Stop();
		basicStats.canMove = true;
        basicStats.canAttack = true;
        basicStats.canMove = true;
        basicStats.canRotate = true;
		isShowingWeakPoint = false;
		stopDistance = initStopDistance;
        // The attack timer restarts, so the flipbug does not fire immediately after closing.
        attackTimer = GetCurrentAttackRate();
    }
	#endregion

	protected override void UpdateAnimatorValues()
	{
		base.UpdateAnimatorValues();
		anim.SetBool("isShowingWeakPoint", isShowingWeakPoint);
        anim.SetBool("isHard", IsElite());
    }
}
