/*
 * Forwards three parameterless calls to the TentacleEssence in owner: firing a bullet, applying
 * the splash, and disabling.
 */
using UnityEngine;

public class TentacleEssenceAnimationEvents : MonoBehaviour
{
    [SerializeField] private TentacleEssence owner;

    private void ShootEvent()
    {
        owner.ShootBullet();
    }


    private void SplashEvent()
    {
        owner.SplashArea();
    }

    private void DisableEvent()
    {
        owner.Disable();
    }
}
