/*
 * Pre-creates a fixed number of inactive larves under enemyRoot. When a non-minion enemy that is
 * not one of them is killed by a damage source, the first free larve is placed at its ground
 * position, made an elite minion, initialized and added to the wave manager. If every larve is in
 * use, no larve appears.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class Anomaly23 : RoomHandicap
{
    private List<EnemyBehaviour> larves;
    [SerializeField] private Larve larvePrefab;
    [SerializeField] private int larveInstances;

    protected override void Start()
    {
        base.Start();

        larves = new List<EnemyBehaviour>();

        for (int i = 0; i < larveInstances; i++)
        {
            EnemyBehaviour larve = Instantiate(larvePrefab, enemyRoot).GetComponent<EnemyBehaviour>();
            larve.gameObject.SetActive(false);
            larves.Add(larve);
        }

        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (eventData.DamageSource == null || eventData.Enemy.IsMinion())
        {
            // Skips deaths that come without a damage source, and skips minions as well.
            return;
        }

        if (!larves.Contains(eventData.Enemy))
        {
            Vector3 pos = eventData.Enemy.GetPosition();
            // Y is set to 0 so the larve starts on the ground.
            pos.y = 0;
            CreateLarve(pos);
        }
    }

    private void CreateLarve(Vector3 position)
    {       
        for (int i = 0; i < larveInstances; i++)
        {
            // A larve counts as free while its object is inactive in the hierarchy.
            if (!larves[i].gameObject.activeInHierarchy)
            {
                larves[i].transform.position = position;
                larves[i].SetDifficulty(EnemyDifficulty.Elite);
                larves[i].SetMinion();
                larves[i].Init();
                WorldManager.Instance.GetWaveManager().AddEnemy(larves[i]);
                // Return stops the loop, so each death uses at most one larve.
                return;
            }
        }
    }
}
