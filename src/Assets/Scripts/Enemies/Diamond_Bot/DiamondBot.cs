/*
 * Fires four bullets in a cross around the enemy, then widens each one into a line. A coroutine
 * per bullet spawns mirrored side bullets that copy its direction and deflectability. Tuning
 * values come from enemyData.variables slots 0 to 2.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DiamondBot : EnemyBehaviour
{
    private float timeBtwExpansions;
    private float expansionDistance;
    private int numExpansions;
    private float bulletLifeTime = 5.0f;

    protected override void GetStatsData()
    {
        base.GetStatsData();
        timeBtwExpansions = enemyData.variables[0];
        expansionDistance = enemyData.variables[1];
        numExpansions = (int) enemyData.variables[2];
    }

    public override void Shoot()
	{
        base.Shoot();
		ShootBullet(firePoint.forward, true);
        // Elite bots make the backward and left bullets non-deflectable; the forward and right
        // ones stay deflectable.
        ShootBullet(-firePoint.forward, !IsElite());
        ShootBullet(firePoint.right, true);
        ShootBullet(-firePoint.right, !IsElite());
		EndAttack();
	}

	private void ShootBullet(Vector3 direction, bool deflectable)
	{
		DamageSource ds = poolManager.GetDamageSource(damageSourceId);
		if(ds != null)
		{
			ds.gameObject.SetActive(true);
            ProjectileBehaviour projectile = (ProjectileBehaviour) ds;

            projectile.SetLifeTime(bulletLifeTime);
            projectile.SetActiveTime(bulletLifeTime);
			// Each bullet starts one unit out from particlesRoot along its own direction.
			projectile.Shoot(particlesRoot.position + direction* 1f, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None);
			projectile.ChangeDeflectable(deflectable);
            StartCoroutine(ExpandHorizontally(projectile));
		}
	}

    IEnumerator ExpandHorizontally(ProjectileBehaviour bullet)
    {
        int i = 1;

        // The counter starts at 1, so numExpansions of 3 gives pairs at 1 and 2 times
        // expansionDistance, e.g. ±0.5 then ±1.0, one interval apart. A value of 1 or less spawns
        // no pairs.
        while(i < numExpansions)
        {
            ExpandBullet(bullet, -(expansionDistance * i));
            ExpandBullet(bullet, (expansionDistance * i));
            yield return new WaitForSeconds(timeBtwExpansions);
            i++;
        }
    }

    private void ExpandBullet(ProjectileBehaviour bullet, float offset)
	{
		DamageSource ds = poolManager.GetDamageSource(damageSourceId);
		if(ds != null)
		{
			ds.gameObject.SetActive(true);
            // The offset runs along the parent bullet's right from its current position, so the
            // line stays square to the direction of travel.
            Vector3 position = bullet.GetPosition() + bullet.transform.right * offset;

            ProjectileBehaviour projectile = (ProjectileBehaviour) ds;
            projectile.SetLifeTime(bulletLifeTime);
            projectile.SetActiveTime(bulletLifeTime);
			projectile.Shoot(position, bullet.GetDirection(), GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None);
            projectile.ChangeDeflectable(bullet.IsDeflectable());
		}
	}
}
