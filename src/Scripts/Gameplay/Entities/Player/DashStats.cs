/*
 * Serializable dash settings and charge counters, copied by value as a struct.
 */
using System;

[Serializable]
public struct DashStats
{
    public bool canDash;
    public float regenTime, speed, distance;
    public int maxCharges, currCharges, regenTimeReduction;
}
