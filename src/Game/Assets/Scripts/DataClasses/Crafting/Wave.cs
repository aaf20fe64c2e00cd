/*
 * Holds the enemies chosen for one wave as id and instance pairs. WaveManager fills it through
 * AddEnemy while building a wave and empties it between waves, so one list is reused rather than
 * replaced.
 */
using System.Collections.Generic;

public class Wave
{
        [UnityEngine.HideInInspector]
        public List<SpawnableEnemy> spawnableEnemies;

        public Wave()
        {
                spawnableEnemies = new List<SpawnableEnemy>();
        }

        public void AddEnemy(int newId, EnemyBehaviour enemy)
        {
                SpawnableEnemy spawnableEnemy = new SpawnableEnemy();
                spawnableEnemy.id = newId;
                spawnableEnemy.enemy = enemy;
                spawnableEnemies.Add(spawnableEnemy);
        }

        public void ClearSpawnableEnemies()
        {
                spawnableEnemies.Clear();
        }
}
