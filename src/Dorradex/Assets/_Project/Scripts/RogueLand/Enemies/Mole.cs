/*
 * Runs a burrowing shooter that alternates between an outside state and a digging state, each
 * lasting a random time from its stat range. Outside, it turns toward the target and fires single
 * bullets. Surfacing teleports it to a floor point at a random radius around the target, or around
 * itself when no target is spotted. MoleAnimationEvents calls EnableHitbox to hide the mesh and
 * HUD when going under or play pooled spawn particles when coming up, and calls Shoot when a
 * bullet should leave.
 */
using UnityEngine;
using Dorradex.Managers;

/// <summary>
/// Main class of the Mole, a bullet shooting enemy
/// </summary>
public class Mole : EnemyBehaviour
{
	[Header("MOLE")]
	[SerializeField] private GameObject moleSpawnPrefab;

	private float minTimeOutside;
	private float maxTimeOutside;
	private float minTimeDigging;
	private float maxTimeDigging;
	private float minRadius;
	private float maxRadius;
	bool isOutside;
	int moleSpawnId;

	float timerDigging;
	float timerOutside;

	protected override void Start()
	{
		base.Start();

		// Two spawn particle systems are pooled here and cleared again in RemoveAnyActiveRef.
		moleSpawnId = RunManager.Instance.GetParticleManager().AddParticleSystem(moleSpawnPrefab, 2, true, entityRoot);
	}

	protected override void GetStatsData()
	{
		base.GetStatsData();
		minTimeOutside = enemyData.variables[0];
		maxTimeOutside = enemyData.variables[1];
		minTimeDigging = enemyData.variables[2];
		maxTimeDigging = enemyData.variables[3];
		minRadius = enemyData.variables[4];
		maxRadius = enemyData.variables[5];
	}

	public override void Init()
	{
		base.Init();
		// Starts outside with a 0.5 second attack delay.
		attackTimer = 0.5f;
		isOutside = true;
		timerOutside = Random.Range(minTimeOutside, maxTimeOutside);
	}

	protected override void RemoveAnyActiveRef()
	{
		base.RemoveAnyActiveRef();

		RunManager.Instance.GetParticleManager().ClearParticleSystem(moleSpawnId);
	}

	protected override void UpdateBehaviour()
	{
		// State timers advance before targeting; rotation is applied only while outside.
		CheckState();
		SpotTarget();
		if (!isAttacking && targetSpotted)
		{
			attackTimer -= Time.deltaTime;
			if (attackTimer < 0.0f)
			{
				AttackTrigger();
			}
		}

		if (isOutside)
		{
			Rotate();
		}
	}

	/// <summary>
	/// Flips on every elite shot and starts false, so elite shots alternate deflectable, not
	/// deflectable, deflectable.
	/// </summary>
	private bool lastDeflectable;
	public override void Shoot()
	{
		base.Shoot();
		Component bullet = poolManager.GetDamageSource(damageSourceId);
		bullet.gameObject.SetActive(true);
		ProjectileBehaviour pb = (ProjectileBehaviour)bullet;
		Vector3 dir = (target - transform.position).normalized;
		pb.Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);
		if (IsElite())
		{
			pb.ChangeDeflectable(!lastDeflectable);
			lastDeflectable = !lastDeflectable;
		}

		EndAttack();
	}

	/// <summary>
	/// Checks mole current state
	/// </summary>
	private void CheckState()
	{
		if (isOutside)
		{
			timerOutside -= Time.deltaTime;
			if (timerOutside <= 0.0f)
			{
				ChangeDigMode();
			}
		}
		else
		{
			timerDigging -= Time.deltaTime;
			if (timerDigging <= 0.0f)
			{
				ChangeOutsideMode();
			}
		}
	}

	/// <summary>
	/// Enable/Disable hitbox
	/// </summary>
	/// <param name="enable"></param>
	public void EnableHitbox(bool enable)
	{
		// Disabling also hides the mesh and HUD; ChangeOutsideMode turns them back on before
		// Appear plays.
		hitBox.enabled = enable;

		if (!enable)
		{
			mesh.SetActive(false);
			enemyHud.EnableHud(false);
		}
		else
		{
			PlayMoleSpawnPS();
		}
	}

	/// <summary>
	/// Internal behaviour when enabling "dig" behaviour
	/// </summary>
	private void ChangeDigMode()
	{
		isOutside = false;
		anim.Play("Hide");
		// Dig time is rolled on entering the state, as a float between minTimeDigging and
		// maxTimeDigging.
		timerDigging = Random.Range(minTimeDigging, maxTimeDigging);
		audioEntity.Play("dig", transform.position);
	}

	/// <summary>
	/// Internal behaviour when enabling "outside" behaviour
	/// </summary>
	private void ChangeOutsideMode()
	{
		// The radius is rolled between minRadius and maxRadius; GetFloorPoint is given the target
		// when spotted, otherwise the mole's own position.
		float radius = Random.Range(minRadius, maxRadius);
		if (targetSpotted)
		{
			transform.position = WorldManager.Instance.GetFloorPoint(target, radius, true, true);
			Vector3 lookDir = target - transform.position;
			rotationRoot.localRotation = Quaternion.LookRotation(lookDir, rotationRoot.up);
		}
		else
		{
			transform.position = WorldManager.Instance.GetFloorPoint(transform.position, radius, true, true);
		}

		mesh.SetActive(true);
		enemyHud.EnableHud(true);
		// Resets the 0.5 second attack delay, and EndAttack below is also called on every
		// surfacing.
		attackTimer = 0.5f;
		isOutside = true;
		anim.Play("Appear");
		timerOutside = Random.Range(minTimeOutside, maxTimeOutside);
		EndAttack();
		audioEntity.Play("appear", transform.position);
	}

	/// <summary>
	/// Internal method that calls RunManager to play the mole's particle system
	/// </summary>
	private void PlayMoleSpawnPS()
	{
		var ps = RunManager.Instance.GetParticleManager().GetParticleSystem(moleSpawnId);
		if(ps != null)
		{
			// Particles appear 0.2 units above the mole; a null from the pool is skipped.
			ps.transform.position = transform.position + new Vector3(0.0f, 0.2f, 0.0f);
			ps.Play();
		}
	}
}
