/*
 * Animation event receiver that forwards the shoot event to the owning worm.
 */
using UnityEngine;

public class WormAnimationEvents: MonoBehaviour
{
    [SerializeField] private Worm owner;

    private void ShootEvent()
    {
        owner.Shoot();
    }
}
