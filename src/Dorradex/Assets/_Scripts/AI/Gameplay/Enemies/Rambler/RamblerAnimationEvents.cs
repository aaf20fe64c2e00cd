/*
 * Animation event receiver that forwards the shoot event to the owning rambler.
 */
using UnityEngine;

public class RamblerAnimationEvents : MonoBehaviour
{
    [SerializeField] private Rambler owner;

    private void ShootEvent()
    {
        owner.Shoot();
    }
}
