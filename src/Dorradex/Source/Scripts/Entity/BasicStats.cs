using System;

/// <summary>
/// Serializable entity stats: health values, speed, damage, attack rate, bullet speed, their
/// increments, and move, rotate and attack flags.
/// </summary>
[Serializable]
public struct BasicStats
{
    public float health, currentHealth, speed, damage, attackRate, bulletSpeed;
    public float healthIncrement;
    public int speedIncrement, damageIncrement, attackRateIncrement, bulletSpeedIncrement;
    public bool canMove, canRotate, canAttack;
}
