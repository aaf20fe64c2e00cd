using System;

/// <summary>
/// Serializable wave entry: enemy id, points and champion count.
/// </summary>
[Serializable]
public class WaveEnemyInfo
{
    public int id;
    public float points;
    public int champion;
}
