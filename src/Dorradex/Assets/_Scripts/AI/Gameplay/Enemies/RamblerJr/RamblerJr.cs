/*
 * Spider minion that wanders or chases its target until its attack timer expires, then stops,
 * waits half a second and explodes. The explosion is a pooled damage source placed at the particle
 * root and sized from enemy data. After placing it, the spider kills itself with a forced damage
 * source, so each spider attacks once.
 */
using Dorradex.Managers;
using UnityEngine;

public class RamblerJr : EnemyBehaviour
{
    #region STATS
    // -----------------------
    // VARIABLES
    // -----------------------

    // DATA
    // Root explosion size
    private float rootExplosionSize;

    // RUNTIME

    // -----------------------
    // CONFIG
    // -----------------------
    #endregion

    #region UNITY_EVENTS
    // -----------------------
    // UNITY EVENTS
    // -----------------------

    #endregion

    #region ENEMY_BEHAVIOUR
    // -----------------------
    // ENEMY BEHAVIOUR
    // -----------------------

    // Cache spider stats
    protected override void GetStatsData()
    {
        base.GetStatsData();
        rootExplosionSize = enemyData.variables[0];

        MinTravelDist = 2;
        // Sets the wander travel distance range to 2 to 4.
        MaxTravelDist = 4;
    }

    public override void Init()
    {
        base.Init();
        // A full attack-rate interval passes before the explosion, and an idle timer of 0 lets the
        // first Move pick a path straight away.
        attackTimer = GetCurrentAttackRate();
        idleTimer = 0;
    }

    // Enemy behaviours
    protected override void UpdateBehaviour()
    {
        if (!isAttacking)
        {
            SpotTarget();

            if (IsPathCompleted())
            {
                Move();
            }

            // Attack trigger
            if ((attackTimer -= Time.deltaTime) < 0)
            {
                ResetPath();
                // isAttacking stops later updates from rescheduling Explode during the half-second
                // wait.
                isAttacking = true;

                // Wait to attack animation to trigger ability
                Invoke("Explode", 0.5f);
            }

            Rotate();
        }
    }

    protected override void Move()
    {
        if (basicStats.canMove)
        {
            // A spotted or followed target takes priority and repaths toward it on every call,
            // skipping the idle wait.
            if (targetSpotted || followingTarget)
            {
                UpdatePath(true, false);
                return;
            }

            if ((idleTimer -= Time.deltaTime) <= 0)
            {
                UpdatePath(false, false);
                idleTimer = Random.Range(MinIdleTime, MaxIdleTime);
            }
        }
    }

    private void Explode()
    {
        DamageSource ds = poolManager.GetDamageSource(damageSourceId);
        ds.gameObject.SetActive(true);
        ds.SetPosition(particlesRoot.position);
        ds.SetSize(rootExplosionSize);

        KillEnemy(RunManager.Instance.GetForcedDS(Source.None));
    }
    #endregion
}
