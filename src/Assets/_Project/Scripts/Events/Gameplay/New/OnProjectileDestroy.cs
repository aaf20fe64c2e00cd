/*
 * Event carrying the projectile being destroyed and the world position where it was destroyed.
 */
using Dorradex.Managers;
using UnityEngine;
public class OnProjectileDestroy : Dorradex.Managers.Event
{
    public ProjectileBehaviour Projectile;
    public Vector3 DestroyPos;

    public OnProjectileDestroy(ProjectileBehaviour projectile, Vector3 destroyPos)
    {
        Projectile = projectile;
        DestroyPos = destroyPos;
    }
}
