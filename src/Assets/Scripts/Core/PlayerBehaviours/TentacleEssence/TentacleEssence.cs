/*
 * Controls a player-side object that either fires pooled bullets at nearby enemies or damages an
 * area with a splash. Shoot and Splash store the damage settings and start an animation.
 * ShootBullet, SplashArea and Disable are reached through TentacleEssenceAnimationEvents. While
 * shooting, Update faces the first enemy within sightRange and sets the shoot trigger once per
 * rate interval.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class TentacleEssence : MonoBehaviour
{
    [SerializeField] private GameObject bulletDS;
    [SerializeField] private AreaBehaviour splashDS;
    [SerializeField] private Transform firePoint;
    [SerializeField] private Animator anim;

    private float damage;
    private float bulletSpeed;
    private float sightRange;
    private float rate;
    private MutationFamily damageFamily;

    private int bulletId;

    private bool isShooting;
    private EnemyBehaviour target;
    private float rateTimer;

    private void Awake()
    {
        // Each instance registers its own bullet pool from a copy placed under the player root and
        // marked as a player source.
        DamageSource ds = Instantiate(bulletDS, RunManager.Instance.GetPlayerRoot()).GetComponent<DamageSource>();
        ds.SetInitialSource(Source.Player);
        bulletId = RunManager.Instance.GetPoolManager().AddDamageSource(ds.gameObject, 5, true);
    }

    private void Update()
    {
        if (isShooting)
        {
            List<EnemyBehaviour> enemies = WorldManager.Instance.GetWaveManager().GetClosestEnemies(transform.position, sightRange);
            if (enemies.Count > 0)
            {
                // Takes the first entry that GetClosestEnemies returns and turns to face it, which
                // also sets the direction ShootBullet fires along.
                target = enemies[0];
                transform.LookAt(target.transform);
            }
            else
                target = null;

            rateTimer += Time.deltaTime;
            // The timer resets even when there is no target, so a skipped shot waits a full
            // interval.
            if (rateTimer > rate)
            {
                if (target != null) anim.SetTrigger("shoot");
                rateTimer = 0;
            }
        }
    }

    public void Splash(float newDamage, MutationFamily newDamageFamily)
    {
        isShooting = false;
        damage = newDamage;
        damageFamily = newDamageFamily;
        anim.Play("Splash");
    }

    public void Shoot(float newDamage, MutationFamily newDamageFamily, float newBulletSpeed, float newSightRange, float newRate)
    {
        isShooting = true;
        damage = newDamage;
        bulletSpeed = newBulletSpeed;
        sightRange = newSightRange;
        rate = newRate;
        // Starts the timer at a random point in the interval, so the first shot comes after
        // between 0 and rate seconds.
        rateTimer = Random.Range(0, rate);
        damageFamily = newDamageFamily;
        anim.Play("Shoot");
    }

    public void SplashArea()
    {
        if(splashDS != null)
        {
            splashDS.gameObject.SetActive(true);
            splashDS.SetDamage(damage, damageFamily);
        }
    }

    public void ShootBullet()
    {
        DamageSource ds = RunManager.Instance.GetPoolManager().GetDamageSource(bulletId);

        if (ds != null)
        {
            ds.gameObject.SetActive(true);
            ProjectileBehaviour pb = (ProjectileBehaviour)ds;
            // Fires along the current facing set by LookAt in Update.
            pb.Shoot(firePoint.position, transform.forward, bulletSpeed, damage, damageFamily, true);
        }
    }

    public void Disable()
    {
        gameObject.SetActive(false);
        if(splashDS != null) splashDS.gameObject.SetActive(false);
        // Clears any queued shoot trigger so it does not fire when the object is reused.
        anim.ResetTrigger("shoot");
    }

    public DamageSource GetSplashDS() { return splashDS; }
}
