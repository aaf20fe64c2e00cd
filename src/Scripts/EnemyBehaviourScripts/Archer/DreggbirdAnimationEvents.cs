/*
 * Forwards the animation's shoot event to the owning Dreggbird's Shoot.
 */
using UnityEngine;

public class DreggbirdAnimationEvents : MonoBehaviour
{
    [SerializeField] private Dreggbird owner;

    private void ShootEvent()
    {
        owner.Shoot();
    }
}
