using System;

/// <summary>
/// Serializable orb tuning: size, travel distance, and forward and backward speeds.
/// </summary>
[Serializable]
public struct SparkOrbStats
{
    public float size, travelDistance, forwardSpeed, backwardSpeed;
}
