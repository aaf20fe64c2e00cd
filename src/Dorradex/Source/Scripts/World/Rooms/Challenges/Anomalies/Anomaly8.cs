/*
 * When an enemy is killed by a damage source, a pooled projectile is fired from that enemy's
 * particles root toward the player and set to follow the player, so it homes in. Damage and speed
 * come from challenge data, and OnDestroy removes the subscription.
 */
using Dorradex.Managers;
using UnityEngine;

public class HomingShootsHandicap : RoomHandicap
{
    private float damage;
    private float speed;
    private int followBulletId;

    [SerializeField] private GameObject followBulletDS;

    protected override void Start()
    {
        base.Start();

        damage = challengeData[id].variables[0];
        speed = challengeData[id].variables[1];

        DamageSource followBullet = Instantiate(followBulletDS, enemyRoot).GetComponent<DamageSource>();
        // Registers a pool of five homing bullets.
        followBulletId = poolManager.AddDamageSource(followBullet.gameObject, 5, true);

        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (eventData.DamageSource == null)
        {
            return;
        }

        Component enemyProjectile = poolManager.GetDamageSource(followBulletId);
        enemyProjectile.gameObject.SetActive(true);

        ProjectileBehaviour bullet = enemyProjectile as ProjectileBehaviour;
        // The starting direction is the vector from the enemy's position to the player's position.
        bullet.Shoot(eventData.Enemy.GetParticlesRoot().position, player.GetPosition() - eventData.Enemy.GetPosition(),
            speed, damage, MutationFamily.None);

        bullet.Follow(player,player.transform,false);
    }
}
