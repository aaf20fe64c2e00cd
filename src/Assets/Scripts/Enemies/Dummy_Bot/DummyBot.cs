/*
 * Same fire pattern as Cell: elite bots fire an offset pair of one deflectable and one
 * non-deflectable bullet, and others fire one centred deflectable bullet. The attack then ends.
 */
using UnityEngine;

public class DummyBot : EnemyBehaviour
{
	public override void Shoot()
	{
        base.Shoot();
		if(IsElite())
		{
			ShootBullet(-1, true);
			ShootBullet(1, false);
		}
		else
		{
			ShootBullet(0, true);
		}
		EndAttack();
	}

	private void ShootBullet(float offset, bool deflectable)
	{
		DamageSource ds = poolManager.GetDamageSource(damageSourceId);
		if(ds != null && ds.GetDamageType() == DamageType.Projectile)
		{
			ds.gameObject.SetActive(true);
			Vector3 dir = target - transform.position;
            // Normalized so the offset is in world units. A target straight above makes the cross
            // product zero, which puts both bullets on the fire point.
            Vector3 sideDir = Vector3.Cross(dir, Vector3.up).normalized;
            Vector3 pos = firePoint.position + sideDir * offset;

            ProjectileBehaviour projectile = (ProjectileBehaviour) ds;
			projectile.Shoot(pos, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None);
			projectile.ChangeDeflectable(deflectable);
		}
	}
}
