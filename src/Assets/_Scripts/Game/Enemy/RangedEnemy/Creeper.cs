/*
 * A ranged enemy that either fires a fan of bullets or throws cobweb eggs at the target.
 * AttackTrigger plays the egg throw once eggTimer has dropped below zero, and the shooting trigger
 * otherwise. The actual firing happens when the animator calls Shoot or ThrowEgg through the event
 * relay. eggTimer only counts down while the creeper is not attacking, starts at a random value in
 * [0, timeBtwEggs), and is reset by ThrowEgg. Elite creepers throw a separate number of eggs and
 * fire half of the fan as non-deflectable.
 */
using Dorradex.Managers;
using System.Collections;
using Random = UnityEngine.Random;
using UnityEngine;

public class Creeper : EnemyBehaviour
{
	//DATA
	private int numBullets = 0;
	private float angle = 0;
	private float bulletDistCenter = 0;
    private int numEggs = 0;
    private float timeBtwEggs = 0;
    private float eggSpawnRadius = 0;
    private float webRange = 0;
    private float eggTimer = 0;

    private int cobwebId = 0;

	[Header("CREEPER")]
    [SerializeField] private GameObject cobwebEggDsPrefab = null;
    [SerializeField] private GameObject eggMesh = null;
    [SerializeField] private ParticleSystem throwEggPS = null;

    protected override void Start()
    {
        base.Start();

        // The egg pool is registered only when a prefab is assigned.
        if (cobwebEggDsPrefab != null)
        {
            DamageSource ds = Instantiate(cobwebEggDsPrefab, entityRoot).GetComponent<DamageSource>();
            cobwebId = poolManager.AddDamageSource(ds.gameObject, 2, true);
        }
    }

    protected override void RemoveAnyActiveRef()
    {
        base.RemoveAnyActiveRef();
        // This removes the egg pool registered in Start.
        poolManager.RemoveDamageSource(cobwebId);
    }

    protected override void GetStatsData()
	{
		base.GetStatsData();
		numBullets = (int)enemyData.variables[0];
		angle = enemyData.variables[1];
		bulletDistCenter = enemyData.variables[2];
        numEggs = (int)enemyData.variables[3];
        timeBtwEggs = enemyData.variables[4];
        eggSpawnRadius = enemyData.variables[5];
        webRange = enemyData.variables[6];

        // Elites read their egg count from index 7 instead.
        if (IsElite()) numEggs = (int)enemyData.variables[7];
    }

    public override void Init()
    {
        base.Init();
        eggTimer = Random.Range(0, timeBtwEggs);
    }

    protected override void UpdateBehaviour()
    {
        base.UpdateBehaviour();
        if(!isAttacking)
        {
            eggTimer -= Time.deltaTime;
        }
    }

    protected override void AttackTrigger()
	{
        // If attacking is blocked, the attack timer restarts at the attack rate instead of firing.
        if (basicStats.canAttack)
        {
            ResetPath();
            isAttacking = true;
            // A timer below zero means an egg throw is due.
            if(eggTimer < 0)
            {
                anim.Play("ThrowEgg");
            }
            else
            {
                anim.SetTrigger("isShooting");
            }
        }
        else
        {
            attackTimer = GetCurrentAttackRate();
        }
	}

	public override void Shoot()
	{
		base.Shoot();
		// Bullets start at -angle/2 and step by angle/numBullets. For example, an angle of 60 with
		// 4 bullets gives -30, -15, 0 and 15. Each bullet spawns bulletDistCenter away along its
		// rotated direction, but every bullet flies along the same unrotated target direction, so
		// they travel as a parallel row.
		float start = angle * 0.5f * -1;
		float diff = angle / numBullets;

		for (int i = 0; i < numBullets; i++)
		{
			DamageSource dmgSource = poolManager.GetDamageSource(damageSourceId);
			// Only pooled sources of the projectile damage type are fired.
			if (dmgSource != null && dmgSource.GetDamageType() == DamageType.Projectile)
			{
				dmgSource.gameObject.SetActive(true);
				float dxAngle = start + diff * i;

                Vector3 direction = (target - transform.position).normalized;
                Vector3 bulletPosition = transform.position + Quaternion.AngleAxis(dxAngle, Vector3.up) * direction * bulletDistCenter;
                bulletPosition.y = firePoint.position.y;

                ProjectileBehaviour projectile = (ProjectileBehaviour)dmgSource;
				projectile.Shoot(bulletPosition, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, true);
                // Non-elite bullets are all deflectable. For elites, only the negative-angle side
                // is; in the 4-bullet example, the -30 and -15 bullets.
                projectile.ChangeDeflectable(!IsElite() || dxAngle < 0);
			}
		}
		EndAttack();
	}

    public void ThrowEgg()
    {
        // This calls base.Shoot directly, because the Creeper's own Shoot would fire the bullet
        // fan.
        base.Shoot();
        throwEggPS.Play();

        eggMesh.SetActive(false);

        for(int i = 0; i < numEggs; i++)
        {
            // Each egg gets its own floor point within eggSpawnRadius of the target.
            Vector3 pos = WorldManager.Instance.GetFloorPoint(target, eggSpawnRadius, true, true);
            CobwebEggBehaviour cobwebEgg = (CobwebEggBehaviour)poolManager.GetDamageSource(cobwebId);
            cobwebEgg.gameObject.SetActive(true);
            cobwebEgg.InitializeEgg(pos, webRange);
        }

        // The egg timer restarts, and the egg mesh stays hidden until RefreshEgg shows it after
        // half of timeBtwEggs.
        eggTimer = timeBtwEggs;
        StartCoroutine(RefreshEgg());
        EndAttack();
    }

    private IEnumerator RefreshEgg()
    {
        yield return new WaitForSeconds(timeBtwEggs * 0.5f);
        eggMesh.SetActive(true);
    }
}
