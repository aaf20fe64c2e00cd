/*
 * Relays the Serpent animation clips' events to the boss's circle volley, splash, strike volley
 * and EndSpawn methods.
 */
using UnityEngine;

public class SerpentAnimationEvents : MonoBehaviour
{
    [SerializeField] private Serpent owner;

    private void ShootCirclesEvent()
    {
        owner.ShootCircles();
    }

    private void SplashEvent()
    {
        owner.PlaySplash();
    }

    private void StrikeShootEvent() 
    {
        owner.ShootStrike();
    }

    private void EndSecondPhaseEvent()
    {
        owner.EndSpawn();
    }
}
