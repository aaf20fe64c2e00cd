/*
 * Runs an enemy that fires an even ring of numBullets bullets around itself and then stuns itself
 * for attackDuration, which the animator shows through isStunned. The burst comes from Shoot,
 * reached through WattTFAnimationEvents.
 */
using UnityEngine;

public class WattTF : EnemyBehaviour
{
    private int numBullets;
    private float circleRadius;
    private float attackDuration;
    
    protected override void GetStatsData()
    {
        base.GetStatsData();
        numBullets = (int)enemyData.variables[0];
        circleRadius = enemyData.variables[1];
        attackDuration = enemyData.variables[2];
    }

    public override void Shoot()
    {
        base.Shoot();
        // Even spacing, e.g. 8 bullets give a 45 degree step.
        float offset = 360f / numBullets;
        for (int i = 0; i < numBullets; i++)
        {
            //Shoot circular formation
            Vector3 forwardDir = Quaternion.AngleAxis(offset * i, Vector3.up) * firePoint.forward;
            // circleRadius only sets the point used for the launch direction; every bullet starts
            // at the fire point.
            Vector3 finalPos = firePoint.position + forwardDir.normalized * circleRadius;
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            if (!ds) continue;
            ds.gameObject.SetActive(true);
            ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)ds;
            // Active time, lifetime and extra movement all use attackDuration, with the movement
            // centred on this enemy.
            projectileBehaviour.SetActiveTime(attackDuration);
            projectileBehaviour.SetLifeTime(attackDuration);
            projectileBehaviour.SetAdditionalMovementDuration(attackDuration);
            projectileBehaviour.SetAdditionalMovementCenter(transform.position);
            projectileBehaviour.Shoot(firePoint.position, finalPos - firePoint.position, 
                GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);
            // Only elites set deflectability here, on the first half of the ring.
            if(IsElite())
                projectileBehaviour.ChangeDeflectable(i < numBullets * 0.5f);
        }
        // The self-stun lasts as long as the bullets, and EndAttack follows at once.
        alteredStates.ApplyStun(attackDuration);
        EndAttack();
    }
    
    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("isStunned", alteredStates.IsStunned);
    }
}
