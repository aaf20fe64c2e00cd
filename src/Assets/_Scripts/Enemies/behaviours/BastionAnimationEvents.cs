/*
 * Relays the Animator's animation events, which Unity invokes by name on this object, to the
 * Bastion owner. Clip frames can then start its charge run, disc waves, single waves, snake rings,
 * snake bursts and ground-break effect.
 */
using UnityEngine;

public class BastionAnimationEvents : MonoBehaviour
{
    [SerializeField] private Bastion owner;

    private void ChargeEvent()
    {
        owner.Charge();
    }

    private void ShootDiscsEvent()
    {
        owner.ShootDiscsCoroutine();
    }

    private void ShootDiscEvent()
    {
        owner.ShootWave();
    }

    private void ShootRingsEvent()
    {
        owner.ShootRingsCoroutine();
    }

    private void ShootSnakesEvent()
    {
        owner.ShootSnakes();
    }

    private void BreakGroundEvent()
    {
        owner.BreakGround();
    }
}
