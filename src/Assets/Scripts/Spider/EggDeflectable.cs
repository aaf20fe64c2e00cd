/*
 * Deflectable egg that, when hit by the player's deflector, launches an egg projectile dealing
 * deflect damage. Hitting an obstacle, hitting an enemy or the projectile's destroy event triggers
 * Explode. Explode removes the projectile, drops a cobweb area of size range at that point and
 * schedules Ready after the cooldown. Enemy deaths caused by the egg projectile are reported as
 * deflectable kills.
 */
using UnityEngine;

public class EggDeflectable : DeflectableObject
{
    [SerializeField][Header ("EGG")]
    private ProjectileBehaviour eggProj;
    [SerializeField]
    private AreaBehaviour cobweb;

    protected override void Start()
    {
        base.Start();
        eventManager.Subscribe<OnProjectileDestroy>(this.OnProjectileDestroy);
        eventManager.Subscribe<OnDamageSourceObstacleCollide>(this.OnDamageSourceObstacleCollide);
        eventManager.Subscribe<OnDamageSourceEnemyCollide>(this.OnDamageSourceEnemyCollide);
        eventManager.Subscribe<OnEnemyDeath>(this.OnEnemyDeath);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventManager.Unsubscribe<OnProjectileDestroy>(this.OnProjectileDestroy);
        eventManager.Unsubscribe<OnDamageSourceObstacleCollide>(this.OnDamageSourceObstacleCollide);
        eventManager.Unsubscribe<OnDamageSourceEnemyCollide>(this.OnDamageSourceEnemyCollide);
        eventManager.Unsubscribe<OnEnemyDeath>(this.OnEnemyDeath);
    }

    private void OnTriggerEnter(Collider collider)
    {
        // Contacts during cooldown are ignored, so one deflect launches only one egg.
        if (!ready)
            return;

        if (collider == player.GetDeflect().GetDeflectorTrigger())
        {
            mesh.SetActive(false);
            ready = false;
            eggProj.gameObject.SetActive(true);

            // The launch point is raised half a unit above the mesh. The aim uses the vector from
            // the player's fire point to the target, flattened to the ground plane.
            Vector3 origin = mesh.transform.position + Vector3.up * 0.5f;
            Vector3 direction = player.GetTarget() - player.GetFirePoint().position;
            direction.y = 0;

            Vector3 finalDir = autoAim.GetSphereAutoAimDirection(origin, direction, 4, 20);
            finalDir.y = 0;

            // Damage is a percentage of base deflect damage, so damagePerc 150 with base 10 gives
            // 15.
            eggProj.Shoot(origin, finalDir, speed, damagePerc * player.GetBaseDeflectDamage() * 0.01f, MutationFamily.Deflect, true);
        }
    }

    private void OnDamageSourceObstacleCollide(OnDamageSourceObstacleCollide eventData)
    {
        if (eventData.DamageSource == eggProj)
        {
            Explode(eventData.DamageSource.GetPosition());
        }
    }

    private void OnDamageSourceEnemyCollide(OnDamageSourceEnemyCollide eventData)
    {
        if (eventData.DamageSource == eggProj)
        {
            Explode(eventData.DamageSource.GetPosition());
        }
    }

    private void OnProjectileDestroy(OnProjectileDestroy eventData)
    {
        if(eventData.Projectile == eggProj)
        {
            Explode(eventData.Projectile.GetPosition());
        }
    }

    private void Explode(Vector3 position)
    {
        eggProj.Destroy();
        cobweb.gameObject.SetActive(true); 
        cobweb.SetPosition(position);
        cobweb.SetSize(range);
        // Ready is invoked by name, so renaming it breaks the re-arm.
        Invoke("Ready", cooldown);
    }

    private void Ready()
    {
        mesh.SetActive(true);
        ready = true;
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (eventData.DamageSource == eggProj)
        {
            eventManager.Publish(new OnDeflectableEnemyKill());
        }
    }
}
