/*
 * Forwards the animation's two shoot events to the owning Grage.
 */
using UnityEngine;

public class GrageAnimationEvents : MonoBehaviour
{
    [SerializeField] 
    private Grage owner;
    
    private void ShootEvent()
    {
        owner.Shoot();
    }

    private void ShootGatlingEvent()
    {
        owner.ShootGatling();
    }
}
