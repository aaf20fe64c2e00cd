/*
 * Deflectable orb that, when struck by the player's deflector, launches an orb projectile that
 * chains lightning lasers to the nearest enemies in range. Start builds a fixed pool of lasers,
 * and Update retargets them each frame while the orb flies. The projectile's destroy event shuts
 * the lasers off and schedules Ready after the cooldown, which shows the mesh and re-arms the
 * trigger. Kills made by these lasers are reported as deflectable kills.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class OrbDeflectable : DeflectableObject
{
    [SerializeField] [Header ("ORB")]
    private int numTargets = 3;
    [SerializeField] 
    private float tickTime = 0.2f;
    private List<LaserBehaviour> lasers;
    [SerializeField]
    private ProjectileBehaviour orbProj;
    [SerializeField]
    private GameObject lightningLaserDS;

    protected override void Start()
    {
        base.Start();
        lasers = new List<LaserBehaviour>();

        // Lasers start disabled and are only enabled by Update while the orb projectile is active.
        for (int i = 0; i < numTargets; i++)
        {
            LaserBehaviour lb = Instantiate(lightningLaserDS, WorldManager.Instance.GetEnemyRoot()).GetComponent<LaserBehaviour>();
            lb.SetTickTime(tickTime);
            lasers.Add(lb);
            lb.Disable();
        }

        eventManager.Subscribe<OnProjectileDestroy>(this.OnProjectileDestroy);
        eventManager.Subscribe<OnEnemyDeath>(this.OnEnemyDeath);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventManager.Unsubscribe<OnProjectileDestroy>(this.OnProjectileDestroy);
        eventManager.Unsubscribe<OnEnemyDeath>(this.OnEnemyDeath);
    }

    private void OnProjectileDestroy(OnProjectileDestroy eventData)
    {
        if (eventData.Projectile == orbProj)
        {
            for (int i = 0; i < lasers.Count; i++)
            {
                lasers[i].Disable();
            }

            // Ready is invoked by name, so renaming it breaks the re-arm without any build-time
            // error.
            Invoke("Ready", cooldown);
        }
    }

    private void Update()
    {
        if (orbProj.gameObject.activeSelf)
        {
            List<EnemyBehaviour> enemies = WorldManager.Instance.GetWaveManager().GetClosestEnemies(orbProj.GetPosition(), range);

            for (int i = 0; i < lasers.Count; i++)
            {
                // With 3 lasers and 2 enemies found, lasers 0 and 1 link to those enemies and
                // laser 2 is disabled.
                if (i < enemies.Count)
                {
                    lasers[i].gameObject.SetActive(true);
                    // Damage is read again every frame, so changes to base deflect damage take
                    // effect while the orb flies.
                    lasers[i].SetDamage(damagePerc * player.GetBaseDeflectDamage() * 0.01f, MutationFamily.Deflect);
                    lasers[i].SetPositions(orbProj.transform.position, enemies[i].GetParticlesRoot().position);
                }

                else
                {
                    lasers[i].Disable();
                }
            }
        }
    }

    private void OnTriggerEnter(Collider collider) 
    {
        if (!ready)
            return;

        if (collider == player.GetDeflect().GetDeflectorTrigger())
        {
            mesh.SetActive(false);
            ready = false;
            orbProj.gameObject.SetActive(true);

            Vector3 origin = mesh.transform.position;
            Vector3 direction = player.GetTarget() - origin;
            direction.y = 0;

            Vector3 finalDir = autoAim.GetSphereAutoAimDirection(origin, direction, 2, 20);
            finalDir.y = 0;

            // The orb itself is shot with zero damage; only its lasers deal damage.
            orbProj.Shoot(origin, finalDir, speed, 0, MutationFamily.None, true);
        }
    }

    private void Ready()
    {
        mesh.SetActive(true);
        ready = true;
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (eventData.DamageSource.GetDamageType() == DamageType.Laser)
        {
            LaserBehaviour lb = (LaserBehaviour)eventData.DamageSource;
            if (lasers.Contains(lb))
            {
                eventManager.Publish(new OnDeflectableEnemyKill());
            }
        }
    }
}
