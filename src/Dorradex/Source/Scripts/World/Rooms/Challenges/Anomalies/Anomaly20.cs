/*
 * When an enemy is killed by a damage source, this fires a ring of pooled projectiles from it. The
 * bullets are spaced evenly around the vertical axis, starting from the enemy's fire-point
 * direction. Count, damage and speed come from challenge data and are cast to int.
 */
using UnityEngine;
using Dorradex.Managers;

public class BulletOnDeathHandicap : RoomHandicap
{
    private int numBullets;
    private int bulletDamage;
    private int bulletSpeed;
    private int bulletId;

    [SerializeField] private GameObject bulletDS;

    protected override void Start()
    {
        base.Start();

        numBullets = (int)challengeData[id].variables[0];
        bulletDamage = (int)challengeData[id].variables[1];
        bulletSpeed = (int)challengeData[id].variables[2];

        DamageSource bullet = Instantiate(bulletDS, enemyRoot).GetComponent<DamageSource>();
        bulletId = poolManager.AddDamageSource(bullet.gameObject, 20, true);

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

        // Example: 8 bullets give a 45 degree step, so the shots fly at 0, 45, up to 315 degrees
        // from the fire point's forward.
        float dividedAngle = 360f / numBullets;
        
        for (int i = 0; i < numBullets; i++)
        {
            DamageSource bullet = poolManager.GetDamageSource(bulletId);

            // Pooled items that are null or are not projectiles are skipped, which leaves a gap in
            // the ring.
            if (bullet != null && bullet.GetDamageType() == DamageType.Projectile)
            {
                bullet.gameObject.SetActive(true);

                Vector3 spawnPos = eventData.Enemy.GetPosition();
                // The spawn point uses the enemy's horizontal position at its fire-point height.
                spawnPos.y = eventData.Enemy.GetFirePoint().position.y;

                Vector3 dir = eventData.Enemy.GetFirePoint().forward;
                dir = Quaternion.AngleAxis(dividedAngle * i, Vector3.up) * dir;

                ((ProjectileBehaviour)bullet).Shoot(spawnPos, dir, bulletSpeed, bulletDamage, MutationFamily.None, true);
            }
        }
    }
}
