/*
 * Relays the turret's animation events to its ring and firework shots, its disabling and its
 * connection effect.
 */
using UnityEngine;

public class ObeliskTurretAnimationEvents : MonoBehaviour
{
    [SerializeField] private ObeliskTurret owner;
    
    private void ShootRingEvent()
    {
        owner.ShootRing();
    }

    private void ShootFireworksEvent()
    {
        owner.ShootFireworks();
    }
    
    private void DisableEntityEvent()
    {
        owner.DisableEntity();
    }
    
    private void ConnectEvent()
    {
        owner.Connect();
    }
}
