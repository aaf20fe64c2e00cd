using System;

/// <summary>
/// Serializable boomerang tuning: size, float time, travel distance and both speeds.
/// </summary>
[Serializable]
public struct BoomerangStats
{
    public float size, timeFloating, travelDistance, forwardSpeed, backwardSpeed;
}
