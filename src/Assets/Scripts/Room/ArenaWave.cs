using System;

/// <summary>
/// Serializable wave settings: hard percentage, points percentage and champion count.
/// </summary>
[Serializable]
public class ArenaWave
{
    public float hardPercentage;
    public int pointsPercentage, champions;
}
