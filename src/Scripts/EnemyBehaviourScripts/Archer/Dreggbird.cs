/*
 * Dreggbird's attack: Shoot starts four coroutines that each fire a timed line of pooled
 * projectiles, two lines from firePoint and two from firePoint2, each line shifted sideways by its
 * own offset. Each line aims at the target once when it starts, flattened to the ground plane, and
 * fires its bullets 0.1 seconds apart. Rotation is locked while the lines fire, and each line
 * unlocks it and calls EndAttack when it finishes. For elites, one coin flip makes the firePoint
 * lines deflectable and the firePoint2 lines the opposite.
 */
using System.Collections;
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

public class Dreggbird : EnemyBehaviour
{
    [Header("DREGGBIRD")]
    [SerializeField] private Transform firePoint2;
    private float lineNumBullets;
    
    protected override void GetStatsData()
    {
        base.GetStatsData();
        // ShootLine compares an int counter with this float, so a fractional value rounds up: 2.5
        // gives bullets at i = 0, 1 and 2.
        lineNumBullets = enemyData.variables[0];
    }

    public override void Shoot()
    {
        base.Shoot();
        
        bool deflectable = Random.value < 0.5f;
        StartCoroutine(ShootLine(-1, firePoint.position, 1, deflectable));
        StartCoroutine(ShootLine(-1, firePoint.position, 0, deflectable));
        StartCoroutine(ShootLine(1, firePoint2.position, -1, !deflectable));
        StartCoroutine(ShootLine(1, firePoint2.position, 0, !deflectable));
        
        SetCanRotate(false);
    }

    private IEnumerator ShootLine(int dir, Vector3 position, float offset, bool deflectable)
    {
        Vector3 direction = (target - transform.position).normalized;
        
        //POINT THE SHOT
        direction.y = 0;
        
        
        //SHOOT
        for (int i = 0; i < lineNumBullets; i++)
        {
            DamageSource projectile = poolManager.GetDamageSource(damageSourceId);
            
            if (projectile != null)
            {
                projectile.gameObject.SetActive(true);
                ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)projectile;
                Vector3 dirPerpendicular = Vector3.Cross(direction, Vector3.up).normalized;
                
                projectileBehaviour.Shoot(position + (dirPerpendicular * offset), direction, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);
                projectileBehaviour.SetAdditionalMovementCenter(transform.position);
                projectileBehaviour.SetAdditionalInitDirection(dir);
                
                if (IsElite())
                    projectileBehaviour.ChangeDeflectable(deflectable);
            }
            yield return new WaitForSeconds(0.1f);
        }
        
        SetCanRotate(true);
        EndAttack();
    }
}
