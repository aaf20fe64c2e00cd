/*
 * Turns an aim direction toward the first "Enemy Combat" collider that a sphere cast hits; if
 * nothing is hit, the direction comes back unchanged.
 */
using UnityEngine;

public class AutoAim
{
    public Vector3 GetSphereAutoAimDirection(Vector3 position, Vector3 direction, float radius = 2f, float distance = 20)
    {
        if (Physics.SphereCast(position, radius, direction, out RaycastHit hit, distance, 1 << LayerMask.NameToLayer("Enemy Combat")))
        {
            // Not normalized: this is the full vector from the position to the hit point.
            direction = hit.point - position;
        }
        return direction;
    }
}
