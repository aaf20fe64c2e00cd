/*
 * When an enemy projectile hits an obstacle, it may burst into a fan of pooled bullets that fly
 * back the way it came. Start reads damage, bullet count, speed and chance, registers a copy of
 * the bullet prefab with the pool and keeps its id. The collision handler draws bullets by that id
 * and shoots them.
 */
using Dorradex.Managers;
using UnityEngine;

public class VirusStrain07 : VirusStrain
{
    private float damage;
    private int numBullets;
    private float speed;
    private int chance;
    private int bulletId;
    [SerializeField] private GameObject bulletDS;

    private void Start()
    {
        damage = virusData.variables[0];
        numBullets = (int)virusData.variables[1];
        speed = virusData.variables[2];
        chance = (int)virusData.variables[3];

        DamageSource ds = Instantiate(bulletDS, playerRoot).GetComponent<DamageSource>();
        // bulletId marks this strain's own bullets, so their collisions never spawn further
        // bursts.
        bulletId = poolManager.AddDamageSource(ds.gameObject, 10, true);

        eventManager.Subscribe<OnDamageSourceObstacleCollide>(OnDamageSourceObstacleCollide);
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnDamageSourceObstacleCollide>(OnDamageSourceObstacleCollide);
    }

    private void OnDamageSourceObstacleCollide(OnDamageSourceObstacleCollide eventData)
    {
        // Random.Range with integer bounds returns 0 to 99, so a chance of 0 never fires and 100
        // always does.
        if (eventData.DamageSource.GetDamageType() == DamageType.Projectile &&
            eventData.DamageSource.GetSource() == Source.Enemy &&
            eventData.DamageSource.GetId() != bulletId &&
            Random.Range(0, 100) < chance)
        {
            float totalAngle = 180; //Angle to limit the bullets
            float angle = totalAngle / numBullets; //Angle between bullets
            float startAngle = totalAngle * -0.5f;

            for (int i = 0; i < numBullets; i++)
            {
                ProjectileBehaviour bullet = (ProjectileBehaviour)poolManager.GetDamageSource(bulletId);
                bullet.gameObject.SetActive(true);

                // Example with 4 bullets: the angle step is 45 and the start is -90, so bullets
                // turn -90, -45, 0 and 45 degrees about the up axis from the reversed direction.
                Vector3 dir = Quaternion.AngleAxis(startAngle + angle * i, Vector3.up) * -(eventData.DamageSource.GetDirection());
                bullet.Shoot(eventData.DamageSource.GetPosition(),dir, speed, damage, MutationFamily.None, true);
            }
        }
    }

}
