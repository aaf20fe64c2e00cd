using System;

/// <summary>
/// Serializable altered state: id, percent and duration.
/// </summary>
[Serializable]
public struct AlteredState
{
    public int id, percent;
    public float duration;
}
