/*
 * Enemies farther than the radius from the player take reduced damage. Reductions are first
 * applied at wave start, then rechecked every 0.2 seconds in FixedUpdate. farEnemies records which
 * enemies currently carry the reduction, so it is added once and removed once by adding the
 * negative percent.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class CloseCombatHandicap : RoomHandicap
{
    private float radius;
    private int damageRedPerc;
    /// <summary>
    /// Seconds between distance rechecks.
    /// </summary>
    private const float UpdateTime = 0.2f;
    private float timer;

    private List<EnemyBehaviour> farEnemies;
    private List<EnemyBehaviour> enemies;

    protected override void Start()
    {
        base.Start();

        radius = challengeData[id].variables[0];
        damageRedPerc = (int)challengeData[id].variables[1];

        timer = UpdateTime;

        enemies = WorldManager.Instance.GetWaveManager().GetActiveEnemies();
        eventBus.Subscribe<OnWaveStarted>(OnWaveStarted);
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnWaveStarted>(OnWaveStarted);
    }

    private void OnWaveStarted(OnWaveStarted eventData)
    {
        enemies = WorldManager.Instance.GetWaveManager().GetActiveEnemies();

        farEnemies = new List<EnemyBehaviour>();

        foreach (EnemyBehaviour enemy in enemies)
        {
            if ((enemy.GetPosition() - player.GetPosition()).magnitude > radius)
            {
                enemy.ReduceDamageTaken(damageRedPerc);
                farEnemies.Add(enemy);
            }
        }
    }

    private void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the timer counts physics
        // time.
        timer -= Time.deltaTime;

        if (timer < 0)
        {
            foreach (EnemyBehaviour enemy in enemies)
            {
                // Inactive enemies are skipped, and any reduction they carry stays recorded.
                if (enemy.gameObject.activeSelf)
                {
                    if (!farEnemies.Contains(enemy))
                    {
                        // Strictly greater here and strictly less below: an enemy at exactly the
                        // radius keeps whatever state it had.
                        if ((enemy.GetPosition() - player.GetPosition()).magnitude > radius)
                        {
                            enemy.ReduceDamageTaken(damageRedPerc);
                            farEnemies.Add(enemy);
                            // Continue skips the removal check, so an enemy just added cannot be
                            // removed in the same pass.
                            continue;
                        }
                    }

                    if (farEnemies.Contains(enemy))
                    {
                        if ((enemy.GetPosition() - player.GetPosition()).magnitude < radius)
                        {
                            // Adding the negative percent cancels the earlier addition: 30 then
                            // -30 leaves a net 0.
                            enemy.ReduceDamageTaken(-damageRedPerc);
                            farEnemies.Remove(enemy);
                            continue;
                        }
                    }
                }
            }

            timer = UpdateTime;
        }
    }
}
