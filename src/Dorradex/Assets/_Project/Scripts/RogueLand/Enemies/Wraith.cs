/*
 * Shoots big spike projectiles at random angles around the target direction. When a projectile
 * with the big spike pool id is destroyed, it bursts a ring of smaller bullets from where that
 * projectile was. The burst comes from the OnProjectileDestroy event bus message, subscribed in
 * Awake and removed in OnDestroy. Start also sets the damage aura's size, damage and tick time
 * from the stats.
 */
using Random = UnityEngine.Random;
using Dorradex.Managers;
using UnityEngine;

/// <summary>
/// Main class of the Wraith, a bullet shooting enemy
/// </summary>
public class Wraith : EnemyBehaviour
{
	[Header("WRAITH")]
	[SerializeField] private GameObject spikeBigDS;
	[SerializeField] private AreaBehaviour spikeAuraDS;

	private int numSpikes;
	private int explosionNumBullets;
	private float auraDamageMult;
	private float auraSize;
	private float auraTickTime;
	private int spikeBigId;

	protected override void Awake()
	{
		base.Awake();

		eventBus.Subscribe<OnProjectileDestroy>(OnProjectileDestroy);
	}

	protected override void GetStatsData()
	{
		base.GetStatsData();

		 numSpikes = (int)enemyData.variables[0];
		 explosionNumBullets = (int)enemyData.variables[1];
		 auraDamageMult = enemyData.variables[2];
		 auraSize = enemyData.variables[3];
		 auraTickTime = enemyData.variables[4];
	}

	protected override void Start()
	{
		base.Start();

		// Big spikes are pooled, two of them, only when the prefab is set; otherwise spikeBigId
		// keeps its default 0.
		if (spikeBigDS != null)
		{
			DamageSource ds = Instantiate(spikeBigDS, entityRoot).GetComponent<DamageSource>();
			poolManager.AddDamageSource(ds.gameObject, 2, true);
			spikeBigId = ds.GetId();
		}

		spikeAuraDS.SetSize(auraSize);
		spikeAuraDS.SetDamage(GetCurrentDamage() * auraDamageMult, MutationFamily.None);
		spikeAuraDS.SetTickTime(auraTickTime);
	}

	protected override void RemoveAnyActiveRef()
	{
		base.RemoveAnyActiveRef();

		poolManager.RemoveDamageSource(spikeBigId);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		eventBus.Unsubscribe<OnProjectileDestroy>(OnProjectileDestroy);
	}

	public override void Shoot()
	{
		base.Shoot();

		for (int i = 0; i < numSpikes; i++)
		{
			ShootBigSpike();
		}

		EndAttack();
	}

	/// <summary>
	/// Shoot a big spike projectile that will crash in it's explosion
	/// </summary>
	private void ShootBigSpike()
	{
		Component bullet = RunManager.Instance.GetPoolManager().GetDamageSource(spikeBigId);
		bullet.gameObject.SetActive(true);
		ProjectileBehaviour projectile = (ProjectileBehaviour)bullet;
		Vector3 direction = (target - transform.position).normalized;
		// Integer Random.Range gives a whole-degree turn from -90 to 89 around the target
		// direction.
		direction = Quaternion.AngleAxis(Random.Range(-90, 90), Vector3.up) * direction;
		projectile.Shoot(firePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);
	}

	/// <summary>
	/// Event that calls to shoot the reduced bullets when a big spike projectile is destroyed
	/// </summary>
	private void OnProjectileDestroy(OnProjectileDestroy eventData)
	{
		// A burst fires only while the wave manager reports active enemies.
		if (eventData.Projectile.GetId() == spikeBigId && WorldManager.Instance.GetWaveManager().GetActiveEnemies().Count > 0)
		{
			// Each bullet gets a random angle inside its own equal sector from the
			// Wraith-to-target direction, e.g. 8 bullets give 45 degree sectors and the third
			// lands between 90 and 135. One coin flip sets deflectable for the whole burst.
			float angleInterval = 360.0f / explosionNumBullets;
			bool deflectable = Random.value > 0.5f;
			for (int i = 0; i < explosionNumBullets; i++)
			{
				DamageSource bullet = poolManager.GetDamageSource(damageSourceId);

				if (bullet != null && bullet.GetDamageType() == DamageType.Projectile)
				{
					bullet.gameObject.SetActive(true);
					Vector3 forwardDirection = target - transform.position;
					forwardDirection = Quaternion.AngleAxis(Random.Range(angleInterval * i, angleInterval * (i + 1)), Vector3.up) * forwardDirection;
					ProjectileBehaviour projectile = (ProjectileBehaviour)bullet;
					projectile.Shoot(eventData.Projectile.GetPosition(), forwardDirection, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);
					projectile.ChangeDeflectable(deflectable);
				}
			}
		}
	}
}
