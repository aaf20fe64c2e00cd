using Dorradex.Managers;
using UnityEngine;

public class EnemySpawn : MonoBehaviour
{
    [SerializeField] private bool keySpawn;
    [SerializeField] private float radius = 1;
    [SerializeField] private bool onlyPerimter;
    
    public void CreateEnemy(EnemyBehaviour enemy)
    {
        EnemyBehaviour clone = enemy;
        clone.transform.position =
            WorldManager.Instance.GetFloorPoint(transform.position, radius, onlyPerimter, true);
        clone.Init();
    }

    public bool IsKeySpawn()
    {
        return keySpawn;
    }
}
