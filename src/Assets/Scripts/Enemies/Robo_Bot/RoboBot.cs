/*
 * Boss that alternates rolling pursuit with attacks chosen through animation events: a ring wave
 * of bullets that circle a centre, or spawning minion bots. Start builds a fixed set of inactive
 * minions, which are then reused. Timed steps are chained with Invoke by method name, so those
 * strings must match the method names.
 */
using System.Collections.Generic;
using System.Linq;
using Dorradex.Managers;
using UnityEngine;

public class RoboBot : Boss
{
    [Header("ROBOBOT")]
    [SerializeField]
    private ParticleSystem rollPS;
    [SerializeField]
    private ParticleSystem spawnPS;
    [SerializeField]
    private ParticleSystem shootPS;
    [SerializeField]
    private GameObject botPrefab;
    private int waveNumBullets;
    private float waveDuration;
    private float rateOffset;
    private bool canRoll;
    private float updateFollowTimer;
    /// <summary>
    /// Number of attempts per BombSpawn; each attempt places at most one bot.
    /// </summary>
    private int numBotsSpawn = 5;
    private int spawnRadius = 5;
    private List<EnemyBehaviour> bots;
    /// <summary>
    /// Size of the minion set built in Start; BombSpawn also derives its active-enemy cap from it.
    /// </summary>
    private int maxBots = 10;

    protected override void Start()
    {
        base.Start();
        bots = new List<EnemyBehaviour>();
        for (int i = 0; i < maxBots; i++)
        {
            // Bots become children of entityRoot and start inactive; BombSpawn reuses the first
            // inactive one.
            EnemyBehaviour bot = Instantiate(botPrefab, entityRoot).GetComponent<EnemyBehaviour>();
            bot.gameObject.SetActive(false);
            bots.Add(bot);
        }
    }

    protected override void GetStatsData()
    {
        base.GetStatsData();
        waveNumBullets = (int)enemyData.variables[0];
        waveDuration = enemyData.variables[1];
        rateOffset = enemyData.variables[2];
    }

    public override void KillAllMinions()
    {
        base.KillAllMinions();
        foreach(EnemyBehaviour bot in bots)
        {
            if(bot.gameObject.activeSelf)
            {
                bot.KillEnemy(RunManager.Instance.GetForcedDS(Source.None));
            }
        }
    }

    protected override void UpdateBehaviour()
    {
        // Movement and facing run only between StartMove and EndMove.
        if(canRoll)
        {
            SpotTarget();
            Move();
            Rotate();
            
        }
    }

    private void HideLegs()
    {
        anim.Play("HideLegs");
    }

    public void StartMove()
    {
        canRoll = true;
        anim.SetBool("canRoll", true);
        audioEntity.Play("roll");
        rollPS.Play();
        // With an attack rate of 4 and an offset of 1, rolling lasts between 3 and 5 seconds.
        Invoke("EndMove", GetCurrentAttackRate() + Random.Range(-rateOffset, rateOffset));
    }

    private void EndMove()
    {
        ResetPath();
        canRoll = false;
        rollPS.Stop();
        anim.SetBool("canRoll", false);
        audioEntity.Stop("roll");
    }

    protected override void Move()
    {
        if(basicStats.canMove)
        {
                // Repaths at most every 0.15 s; the timer starts at 0, so the first call repaths
                // at once.
                if((updateFollowTimer -= Time.deltaTime) <= 0)
                {
                    UpdatePath(true, false);
                    updateFollowTimer = 0.15f;
                }
        }
    }

    public void ChooseAttack()
    {
        AttackTrigger();  
    }

    protected override void AttackTrigger()
    {
        base.AttackTrigger();
        // Runs the Boss base first. With no available attacks nothing plays, and attacks other
        // than the two cases play no animation.
        if(availableAttacks.Count <= 0) return;
        ResetPath();
        switch (availableAttacks[currAttack])
        {
            case BossAttacks.b0Wave:
                anim.Play("ShootWaveStart");
                break;

            case BossAttacks.b0BombSpawn:
                anim.Play("BombSpawn");
                break;
        }
    }

    public override void Shoot()
    {
        base.Shoot();
        // With 8 bullets the ring spacing is 45 degrees, starting from the aim at the target. With
        // 0 bullets the division gives infinity, but the loop does not run.
        float angleIncrement = 360f / waveNumBullets;
        shootPS.Play();
        for (int i = 0; i < waveNumBullets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            if (ds != null && ds.GetDamageType() == DamageType.Projectile)
            {
                ds.SetActiveTime(waveDuration);
                ds.SetLifeTime(waveDuration);
                ds.gameObject.SetActive(true);
                Vector3 center = transform.position;
                // The centre is the boss position raised to fire-point height; the projectile's
                // extra movement uses it for the wave duration.
                center.y = firePoint.position.y;
                Vector3 dir = Quaternion.AngleAxis(angleIncrement * i, Vector3.up) * (target - transform.position);

                ProjectileBehaviour projectile = (ProjectileBehaviour)ds;
                projectile.Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);
                projectile.SetAdditionalMovementCenter(center);
                projectile.SetAdditionalMovementDuration(waveDuration);
            }
        }

        // The wave takes waveDuration in total: half until the end animation plays, and the other
        // half until EndAttack.
        Invoke("ShootWaveEnd", waveDuration * 0.5f);
    }

    public void ShootWaveEnd()
    {
        anim.Play("ShootWaveEnd");
        Invoke("EndAttack", waveDuration * 0.5f);
    }

    public override void EndAttack()
    {
        base.EndAttack();
        // Every attack end also plays HideLegs.
        HideLegs();
    }

    public override void KillEnemy(DamageSource ds)
    {
        base.KillEnemy(ds);
        agent.ResetPath();
        DisableEntity();
        audioEntity.Play("explode");
    }

    public void SpawnEffect()
    {
        audioEntity.Play("explode");
        spawnPS.Play();
    }

    public void BombSpawn()
    {
        for (int i = 0; i < numBotsSpawn; i++)
        {
            // Caps active enemies at maxBots plus one, i.e. 11. Once the cap is reached, the
            // remaining attempts do nothing.
            if(WorldManager.Instance.GetWaveManager().GetActiveEnemies().Count < maxBots  + 1)
            {
                for (int j = 0; j < bots.Count; j++)
                {
                    if(!bots[j].gameObject.activeSelf)
                    {
                        // Placed on the floor within spawnRadius of the boss, initialised, then
                        // registered with the wave manager.
                        bots[j].transform.position = WorldManager.Instance.GetFloorPoint(transform.position, spawnRadius);
                        bots[j].Init();
                        WorldManager.Instance.GetWaveManager().AddEnemy(bots[j]);
                        break;
                    }
                }                
            }
        }
        // The attack ends even when no bot was spawned.
        EndAttack();
    }
}
