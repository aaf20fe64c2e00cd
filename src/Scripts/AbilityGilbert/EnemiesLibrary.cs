/*
 * Holds enemy prefabs in one list per world as a ScriptableObject asset and looks up a prefab by
 * its enemy type id.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;
using System.Linq;

[CreateAssetMenu(fileName = "EnemiesLibrary", menuName = "Deflector/EnemiesLibrary", order = 2)]
public class EnemiesLibrary : ScriptableObject
{
    public List<EnemyBehaviour> bloodWorldEnemies;
    public List<EnemyBehaviour> poisonWorldEnemies;
    public List<EnemyBehaviour> laserWorldEnemies;
    public List<EnemyBehaviour> nestWorldEnemies;
    public List<EnemyBehaviour> trainingWorldEnemies;

    /// <summary>
    /// Any world value not listed searches the union of all five lists, where Union drops repeated
    /// references. The first prefab whose type cast to int equals id is returned. With no match, a
    /// warning is logged and the first entry is returned, which throws if the chosen list is empty.
    /// </summary>
    public EnemyBehaviour ReturnEnemyBasedOnWorldAndId(int id, World world)
    {
        List<EnemyBehaviour> list;
        if (world == World.Blood)
        {
            list = bloodWorldEnemies;
        }
        else if (world == World.Poison)
        {
            list = poisonWorldEnemies;
        }
        else if (world == World.Laser)
        {
            list = laserWorldEnemies;
        }
        else if (world == World.Nest)
        {
            list = nestWorldEnemies;
        }
        else if (world == World.Training)
        {
            list = trainingWorldEnemies;
        }
        else
        {
            list = bloodWorldEnemies.Union(poisonWorldEnemies).Union(laserWorldEnemies).Union(nestWorldEnemies).Union(trainingWorldEnemies).ToList();
        }

        for (int i = 0; i < list.Count; i++)
        {
            if ((int)list[i].GetEnemyType() == id)
            {
                return list[i];
            }
        }

        Debug.LogWarning("Error returning enemy with ID: " + id + " from library. First enemy of the library returned instead.");
        return list[0];
    }
}
