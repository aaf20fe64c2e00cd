/*
 * Animation event receiver that forwards the shoot event to the owning hive.
 */
using UnityEngine;

public class HiveAnimationEvents : MonoBehaviour
{
    [SerializeField] private Hive owner;

    private void ShootEvent()
    {
        owner.Shoot();
    }
}
