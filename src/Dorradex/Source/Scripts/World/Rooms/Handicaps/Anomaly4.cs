/*
 * Pre-creates a fixed number of inactive blood bombs under enemyRoot. When any enemy that is not
 * itself a blood bomb is killed by a damage source, the first free blood bomb is moved to its
 * ground position, initialized and added to the wave manager. Unlike the larve handicap, this adds
 * no minion check and no difficulty change, and a death with every bomb in use spawns nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class BloodbombHandicap : RoomHandicap
{
    private List<EnemyBehaviour> bloodBombs;
    [SerializeField] private BloodBomb bloodbombPrefab;
    [SerializeField] private int bloodBombInstances;

    protected override void Start()
    {
        base.Start();

        bloodBombs = new List<EnemyBehaviour>();

        for (int i = 0; i < bloodBombInstances; i++)
        {
            EnemyBehaviour bloodbomb = Instantiate(bloodbombPrefab, enemyRoot).GetComponent<EnemyBehaviour>();
            bloodbomb.gameObject.SetActive(false);
            bloodBombs.Add(bloodbomb);
        }

        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnDestroy()
    {
        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }

    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        if (eventData.DamageSource == null)
        {
            return;
        }

        // Excluding blood bombs keeps a bomb's own death from spawning another one.
        if (!bloodBombs.Contains(eventData.Enemy))
        {
            Vector3 pos = eventData.Enemy.GetPosition();
            pos.y = 0;
            CreateBloodBomb(pos);
        }
    }

    private void CreateBloodBomb(Vector3 position)
    {
        for (int i = 0; i < bloodBombInstances; i++)
        {
            // The first bomb whose object is inactive is reused; return limits each death to one
            // bomb.
            if (!bloodBombs[i].gameObject.activeInHierarchy)
            {
                bloodBombs[i].transform.position = position;
                bloodBombs[i].Init();
                WorldManager.Instance.GetWaveManager().AddEnemy(bloodBombs[i]);                
                return;
            }
        }
    }
}
