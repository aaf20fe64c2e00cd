/// <summary>
/// Kinds of damage source, from projectiles through traps.
/// </summary>
public enum DamageType
{
    Projectile,
    Area,
    Laser,
    Boomerang,
    Orb,
    Fist,
    Trap
}
