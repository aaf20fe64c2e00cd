/*
 * Stationary spawner enemy that, each time its attack timer runs out, plays an attack whose
 * animation event calls Shoot to place one larva on a nearby floor point. Spawned larvae are
 * registered with the wave manager as minions and kept in a list. A death-event subscription
 * removes them again, so the list size is the live count checked against the cap read from enemy
 * data. An elite hive produces elite larvae.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class Hive : EnemyBehaviour
{
    #region STATS
    // -----------------------
    // VARIABLES
    // -----------------------

    // DATA
    private int maxLarves;

    // RUNTIME
    private List<EnemyBehaviour> larves;

    // -----------------------
    // CONFIG
    // -----------------------

    [Header("HIVE")]
    [SerializeField] private GameObject larvePrefab; 
    #endregion

    #region UNITY_EVENTS
    // -----------------------
    // UNITY EVENTS
    // -----------------------

    protected override void Awake()
    {
        base.Awake();
        // Created in Awake so the list exists before Init subscribes to deaths or Shoot adds to
        // it.
        larves = new List<EnemyBehaviour>();
    }

    public override void Init()
    {
        base.Init();
        // Locks movement and rotation so the hive stays where it was placed and only its attack
        // timer drives it.
        basicStats.canMove = false;
        basicStats.canRotate = false;


        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }
    #endregion

    #region ENEMY_BEHAVIOUR
    // -----------------------
    // ENEMY BEHAVIOUR
    // -----------------------
    // Cache enemy stats
    protected override void GetStatsData()
    {
        base.GetStatsData();

        maxLarves = (int)enemyData.variables[0];
    }

    // Enemy behaviour
    protected override void UpdateBehaviour()
    {
        if (!isAttacking)
        {
            if ((attackTimer -= Time.deltaTime) < 0)
            {
                AttackTrigger();
            }
        }
    }

    public override void Shoot()
    {

        base.Shoot();
        if (larves.Count < maxLarves)
        {

            Vector3 randomPoint = WorldManager.Instance.GetFloorPoint(transform.position, 5, true, true);

            GameObject g = Instantiate(larvePrefab, entityRoot);
            EnemyBehaviour nE = g.GetComponent<EnemyBehaviour>();
            nE.transform.position = randomPoint;
            // Difficulty is set before Init, because Larve.Init checks IsElite to start its blink
            // effect.
            nE.SetDifficulty(IsElite() ? EnemyDifficulty.Elite : EnemyDifficulty.Basic);
            nE.Init();
            nE.SetMinion();
            WorldManager.Instance.GetWaveManager().AddEnemy(nE);
            larves.Add(nE);
        }

        // EndAttack runs even at the cap, so the hive keeps cycling attacks without spawning.
        EndAttack();
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (larves.Contains(eventData.Enemy))
        {
            larves.Remove(eventData.Enemy);
        }
    }
    #endregion
}
