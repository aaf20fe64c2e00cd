/*
 * Event carrying a fired projectile, with a helper that compares its source to Source.Enemy, so
 * Projectile must be set before calling it.
 */
using Dorradex.Managers;
using UnityEngine;
public class OnProjectileShot : Dorradex.Managers.Event
{
    public ProjectileBehaviour Projectile;

    public OnProjectileShot(ProjectileBehaviour projectile)
    {
        Projectile = projectile;
    }

    public bool IsFromEnemy()
    {
        return (Projectile.GetSource() == Source.Enemy);
    }
}
