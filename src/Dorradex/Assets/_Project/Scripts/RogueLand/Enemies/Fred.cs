/*
 * Fires a fan of pooled projectiles at the target when Shoot is called, then ends the attack.
 * Elites read their own bullet count and angle and get half the fan deflectable.
 */
using UnityEngine;

/// <summary>
/// Main class of Fred, a bullet shooting enemy
/// </summary>
public class Fred : EnemyBehaviour
{
	private int bulletAmount;
	private float shootAngle;

	protected override void GetStatsData()
	{
		base.GetStatsData();
		bulletAmount = (int)enemyData.variables[0];
		shootAngle = enemyData.variables[1];

		// Elites overwrite the base values with indexes 2 and 3.
		if (!IsElite()) return;

		bulletAmount = (int)enemyData.variables[2];
		shootAngle = enemyData.variables[3];
	}

	public override void Shoot()
	{
		base.Shoot();

		var deflectable = Random.value < 0.5f;
		// The fan starts at minus half of shootAngle and steps by shootAngle / bulletAmount, e.g.
		// 60 degrees and 5 bullets give -30, -18, -6, 6 and 18.
		var angleInterval = shootAngle / bulletAmount;
		for (int i = 0; i < bulletAmount; i++)
		{
			var bullet = poolManager.GetDamageSource(damageSourceId);

			if(bullet != null && bullet.GetDamageType() == DamageType.Projectile)
			{
				bullet.gameObject.SetActive(true);
				var direction = Quaternion.AngleAxis(shootAngle * (-0.5f) + angleInterval * i, Vector3.up) * (target - transform.position);
				var projectile = ((ProjectileBehaviour)bullet);
				projectile.Shoot(firePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);

				if (IsElite())
				{
					// One coin flip per volley makes either the first half or the second half
					// deflectable.
					projectile.ChangeDeflectable(deflectable ? (i < bulletAmount * 0.5f) : (i >= bulletAmount * 0.5f));
				}
			}
		}

		EndAttack();
	}
}
