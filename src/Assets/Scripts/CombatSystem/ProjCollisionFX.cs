/// <summary>
/// Size of the collision effect a projectile plays: Normal or Big.
/// </summary>
public enum ProjCollisionFX
{
    Normal,
    Big
}
