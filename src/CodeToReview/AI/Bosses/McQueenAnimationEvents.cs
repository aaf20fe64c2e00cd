/*
 * Forwards Animator clip events to the McQueen methods of the same action, so these private
 * methods are reached by event name; the right slash passes true and the left false, making only
 * right-slash bullets deflectable.
 */
using UnityEngine;

public class McQueenAnimationEvents : MonoBehaviour
{
    [SerializeField] private McQueen owner;

    private void StartSpinEvent()
    {
        owner.StartSpin();
    }

    private void RightSlashEvent()
    {
        owner.Slash(true);
    }

    private void LeftSlashEvent()
    {
        owner.Slash(false);
    }

    private void StabEvent()
    {
        owner.ShootArrow();
    }

    private void RangeHitEvent()
    {
        owner.RangeHit();
    }

    private void PixelWallEvent()
    {
        owner.PixelWall();
    }

    private void LandEvent()
    {
        owner.Land();
    }

    private void ShootBounceBallEvent()
    {
        owner.ShootBouncingBall();
    }

    private void SpawnSmashEvent()
    {
        owner.PlaySpawnSmash();
    }
}
