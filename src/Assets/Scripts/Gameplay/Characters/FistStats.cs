using System;

/// <summary>
/// Serializable fist tuning: travel distance, forward and backward speeds, size.
/// </summary>
[Serializable]
public struct FistStats
{
    public float travelDist, forwardSpeed, backwardSpeed, size;
}
