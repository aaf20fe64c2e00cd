/*
 * Deals extra damage when a boomerang hits an enemy from behind. A hit counts as from behind when
 * the angle between the enemy's facing and the enemy-to-boomerang vector exceeds 90 degrees.
 */
using UnityEngine;

public class Proficiency03 : Proficiency
{
    private int damagePerc;

    private void Start()
    {
        damagePerc = (int)proficiencyData.variables[0];
        eventManager.Subscribe<OnEnemyHit>(this.OnEnemyHit);
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnEnemyHit>(this.OnEnemyHit);
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Boomerang)
        {
            Vector3 direction = eventData.DamageSource.GetPosition() - eventData.Enemy.GetPosition();
            float angle = Vector3.Angle(eventData.Enemy.GetRotationRoot().forward, direction);
            if (angle > 90 || angle < -90)
            {
                // The bonus is a percentage of base attack damage, so base 20 with damagePerc 50
                // adds 10.
                eventData.Enemy.ForceReceiveDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
            }
        }
    }
}
