/*
 * Relays the shoot animation event to Volt.Shoot.
 */
using UnityEngine;

public class VoltAnimationEvents : MonoBehaviour
{
    [SerializeField] private Volt owner;
    
    private void ShootEvent()
    {
        owner.Shoot();
    }
}
