/*
 * Shoots a line of pooled bullets one at a time along a fixed direction toward the target, 0.1
 * seconds apart. Elites use their own bullet count and make the first half deflectable.
 */
using Dorradex.Managers;
using System.Collections;
using UnityEngine;

/// <summary>
/// Main class of the Goreslug, a bullet shooting enemy
/// </summary>
public class Goreslug : EnemyBehaviour
{
	int numBullets;

	protected override void GetStatsData()
	{
		base.GetStatsData();
		numBullets = (int)enemyData.variables[0];

		if (!IsElite()) return;

		numBullets = (int)enemyData.variables[1];
	}

	public override void Shoot()
	{
		base.Shoot();

		StartCoroutine(ShootSnake());

		// The attack is ended here right after the coroutine starts, and the coroutine calls
		// EndAttack again after its last bullet.
		EndAttack();
	}

	/// <summary>
	/// Corrutine taht shoots the bullet snake
	/// </summary>
	IEnumerator ShootSnake()
	{
		// The direction is taken once, so the whole snake heads where the target was at the first
		// bullet; the last of 10 bullets leaves 0.9 seconds after the first.
		Vector3 direction = (target - transform.position).normalized;

		for (int i = 0; i < numBullets; i++)
		{
			DamageSource bullet = RunManager.Instance.GetPoolManager().GetDamageSource(damageSourceId);
			if (bullet != null)
			{
				bullet.gameObject.SetActive(true);
				ProjectileBehaviour projectile = ((ProjectileBehaviour)bullet);
				projectile.Shoot(firePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);

				if (IsElite())
				{
					projectile.ChangeDeflectable(i < numBullets * 0.5f);
				}
			}

			yield return new WaitForSeconds(0.1f);
		}

		EndAttack();
	}
}
