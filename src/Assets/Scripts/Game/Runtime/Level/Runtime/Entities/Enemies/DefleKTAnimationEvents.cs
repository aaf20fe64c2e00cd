/*
 * Relays the shoot animation event to DefleKT.Shoot.
 */
using UnityEngine;

public class DefleKTAnimationEvents : MonoBehaviour
{
    [SerializeField] private DefleKT owner;
    
    private void ShootEvent()
    {
        owner.Shoot();
    }
}
