/*
 * Animation event receiver that forwards the shoot event to the owning larva.
 */
using UnityEngine;

public class LarveAnimationEvents : MonoBehaviour
{
    [SerializeField] private Larve owner;

    private void ShootEvent()
    {
        owner.Shoot();
    }
}
