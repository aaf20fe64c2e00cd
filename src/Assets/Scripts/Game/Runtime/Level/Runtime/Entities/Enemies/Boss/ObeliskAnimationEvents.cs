/*
 * Forwards the boss's animation events to the matching Obelisk firing methods, so each shot lands
 * on the frame set in its clip.
 */
using UnityEngine;

public class ObeliskAnimationEvents : MonoBehaviour
{
    [SerializeField] private Obelisk owner;
    
    private void ShootRingEvent()
    {
        owner.ShootRing();
    }
    
    private void ShootFireworksEvent()
    {
        owner.ShootFireworks();
    }
    
    private void ShootCornerEvent()
    {
        owner.ShootCorner();
    }
}
