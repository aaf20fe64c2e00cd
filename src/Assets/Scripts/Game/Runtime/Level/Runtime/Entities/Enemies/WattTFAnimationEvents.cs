/*
 * Relays the shoot animation event to WattTF.Shoot.
 */
using UnityEngine;

public class WattTFAnimationEvents : MonoBehaviour
{
    [SerializeField] private WattTF owner;
    
    private void ShootEvent()
    {
        owner.Shoot();
    }
}
