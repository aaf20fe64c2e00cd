/*
 * Turns this transform toward a target on the horizontal plane, raised by recoil, then subtracts a
 * fixed Euler offset; GetForward returns the resulting facing.
 */
using UnityEngine;

public class BoneLookAt : MonoBehaviour
{
    public Vector3 forceTarget;
    public Vector3 offset;

    public void LookAtXZ(Vector3 target, float recoil)
    {
        Vector3 currentPos = transform.position;
        Vector3 newPos = new Vector3(target.x, currentPos.y + recoil, target.z);
        transform.LookAt(newPos);
        transform.eulerAngles = transform.eulerAngles - offset;
    }

    public Vector3 GetForward()
    {
        return transform.forward;
    }
}
