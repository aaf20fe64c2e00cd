/*
 * Serializable deflect settings; a struct, so assignments copy every field.
 */
using System;

[Serializable]
public struct DeflectStats
{
    public bool canDeflect;
    public float cooldown, duration, damage, bulletSpeed, damageIncrement, bulletSpeedIncrement;
}
