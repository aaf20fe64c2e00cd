/*
 * Moves a given enemy to a floor point around this spawn, inside radius or only on its edge,
 * before initializing it; IsKeySpawn exposes a flag.
 */
using Dorradex.Managers;
using UnityEngine;

public class EnemySpawn : MonoBehaviour
{
    [SerializeField] private bool keySpawn;
    [SerializeField] private float radius = 1;
    [SerializeField] private bool onlyPerimter;
    
    public void CreateEnemy(EnemyBehaviour enemy)
    {
        enemy.transform.position =
            WorldManager.Instance.GetFloorPoint(transform.position, radius, onlyPerimter, true);
        enemy.Init();
    }

    public bool IsKeySpawn()
    {
        return keySpawn;
    }
}
