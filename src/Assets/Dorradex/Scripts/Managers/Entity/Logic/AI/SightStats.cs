using System;

/// <summary>
/// Serializable sight settings: view angle, radius range, delay and a can-see flag.
/// </summary>
[Serializable]
public struct SightStats
{
    public float angle, maxRadius, minRadius, delay;
    public bool canSee;
}
