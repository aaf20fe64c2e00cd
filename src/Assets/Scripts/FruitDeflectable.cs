/*
 * Makes a deflectable pickup fire a fruit projectile when the player's deflector trigger touches
 * it, then turns that projectile into a damaging explosion area. The shot starts at the mesh
 * position and follows the player's horizontal aim, corrected by auto-aim. An obstacle hit, an
 * enemy hit or a destruction event naming this projectile each call Explode. Explode destroys the
 * projectile, places and scales the area, sets its damage and schedules Ready after cooldown.
 * Enemy deaths credited to the explosion are republished as a deflectable kill.
 */
using UnityEngine;
using Dorradex.Managers;

public class FruitDeflectable : DeflectableObject
{

    [Header("FRUIT")]
    [SerializeField] private ProjectileBehaviour fruitProj;
    [SerializeField] private AreaBehaviour explosion;


    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
        eventManager.Subscribe<OnProjectileDestroy>(OnProjectileDestroy);
        eventManager.Subscribe<OnDamageSourceObstacleCollide>(OnDamageSourceObstacleCollide);
        eventManager.Subscribe<OnDamageSourceEnemyCollide>(OnDamageSourceEnemyCollide);
        eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnProjectileDestroy>(OnProjectileDestroy);
        eventManager.Unsubscribe<OnDamageSourceObstacleCollide>(OnDamageSourceObstacleCollide);
        eventManager.Unsubscribe<OnDamageSourceEnemyCollide>(OnDamageSourceEnemyCollide);
        eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }


    void OnTriggerEnter(Collider collider)
    {
        if (!ready) return;

        if (collider == player.GetDeflect().GetDeflectorTrigger())
        {
            mesh.SetActive(false);
            ready = false;

            fruitProj.gameObject.SetActive(true);

            Vector3 origin = mesh.transform.position;
            // The direction runs from the fire point to the player's target and is flattened with
            // y = 0, so only the horizontal aim counts.
            Vector3 direction = player.GetTarget() - player.GetFirePoint().position;
            direction.y = 0;

            // The values 4 and 20 are passed to auto-aim as they stand. Its result is flattened
            // again so the launch stays in the horizontal plane.
            Vector3 targetDirection = autoAim.GetSphereAutoAimDirection(origin,direction,4,20);
            targetDirection.y = 0;

            fruitProj.Shoot(origin, targetDirection, speed, 0, MutationFamily.None, true);
        }
    }

    void OnDamageSourceObstacleCollide(OnDamageSourceObstacleCollide eventData)
    {
        if (eventData.DamageSource == fruitProj)
        {
            Explode(eventData.DamageSource.GetPosition());
        }
    }

    void OnDamageSourceEnemyCollide(OnDamageSourceEnemyCollide eventData)
    {
        if (eventData.DamageSource == fruitProj)
        {
            Explode(eventData.DamageSource.GetPosition());
        }
    }

    void OnProjectileDestroy(OnProjectileDestroy eventData)
    {
        if (eventData.Projectile == fruitProj)
        {
            Explode(eventData.Projectile.GetPosition());
        }
    }

    void Explode(Vector3 position)
    {
        fruitProj.Destroy();
        explosion.gameObject.SetActive(true);
        explosion.SetPosition(position);
        explosion.SetSize(range);
        // damagePerc is a percentage of the player's base deflect damage. For example, 50 with a
        // base of 40 gives 50 * 40 * 0.01 = 20.
        explosion.SetDamage((damagePerc * player.GetBaseDeflectDamage())*0.01f, MutationFamily.Deflect);
        // ready stays false from the trigger until this cooldown ends, so another shot cannot
        // start while the fruit is in flight.
        Invoke("Ready", cooldown);
    }

    void Ready()
    {
        mesh.SetActive(true);
        ready = true;
    }

    void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (eventData.DamageSource == explosion)
        {
            eventManager.Publish(new OnDeflectableEnemyKill());
        }
    }
}
