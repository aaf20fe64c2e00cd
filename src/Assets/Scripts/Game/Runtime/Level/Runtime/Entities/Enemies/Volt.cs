/*
 * Runs an enemy whose shot, triggered through VoltAnimationEvents, fires one deflectable bullet at
 * the target, or for elites two bullets bulletDeviation degrees to either side with exactly one
 * deflectable.
 */
using Dorradex.Managers;
using UnityEngine;

public class Volt : EnemyBehaviour
{
    private float bulletDeviation;
    
    protected override void GetStatsData()
    {
        base.GetStatsData();
        bulletDeviation = enemyData.variables[0];
    }

    public override void Shoot()
    {
        base.Shoot();
        if (IsElite())
        {
            // A coin flip picks which side is deflectable, and the other side gets the opposite.
            bool deflectable = Random.value < 0.5f;
            ShootBullet(bulletDeviation, deflectable);
            ShootBullet(-bulletDeviation, !deflectable);
        }
        else
        {
            ShootBullet(0, true);
        }
        // The attack ends right after firing.
        EndAttack();
    }
    
    private DamageSource ShootBullet(float angle, bool deflectable)
    {
        DamageSource ds = poolManager.GetDamageSource(damageSourceId);
        // An empty pool fires nothing and returns null; Shoot ignores the result.
        if (ds)
        {
            ds.gameObject.SetActive(true);
            Vector3 dir = target - transform.position;
            // The angle turns the direction to the target about the vertical axis.
            dir = Quaternion.AngleAxis(angle, Vector3.up) * dir;
            ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)ds;
            projectileBehaviour.Shoot(firePoint.position, dir, 
                GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);
            projectileBehaviour.ChangeDeflectable(deflectable);
        }
        return ds;
    }

}
