using System;

/// <summary>
/// Serializable turret tuning: fire rate, range, bullet speed, damage percent and active time.
/// </summary>
[Serializable]
public struct TurretStats
{
    public float rate, range, bulletSpeed, damagePerc, activeTime;
}
