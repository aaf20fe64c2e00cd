/*
 * Forwards the animation's shoot event to the owning Ermit's Shoot.
 */
using UnityEngine;

public class ErmitAnimationEvents : MonoBehaviour
{
    [SerializeField]
    private Ermit owner;

    private void ShootEvent()
    {
        owner.Shoot();
    }
}
