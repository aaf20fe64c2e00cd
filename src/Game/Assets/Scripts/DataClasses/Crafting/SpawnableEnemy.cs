using System;

/// <summary>
/// Serializable pairing of an id with an enemy prefab.
/// </summary>
[Serializable]
public class SpawnableEnemy
{
    public int id;
    public EnemyBehaviour enemy;
}
