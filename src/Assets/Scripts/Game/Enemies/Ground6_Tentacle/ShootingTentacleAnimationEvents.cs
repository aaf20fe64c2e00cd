/*
 * Relays the tentacle's animation events to its Shoot and DisableEntity methods.
 */
using UnityEngine;

public class ShootingTentacleAnimationEvents : MonoBehaviour
{
    [SerializeField] private ShootingTentacle owner;

    private void ShootEvent() 
    {
        owner.Shoot();
    }

    private void DisableEntityEvent()
    {
        owner.DisableEntity();
    }
}
