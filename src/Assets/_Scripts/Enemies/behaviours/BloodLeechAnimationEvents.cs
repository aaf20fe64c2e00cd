/*
 * Relays animation events to BloodLeech, triggering its shot and tongue launch.
 */
using UnityEngine;

public class BloodLeechAnimationEvents : MonoBehaviour
{
    [SerializeField] private BloodLeech owner;

    private void ShootEvent() 
    {
        owner.Shoot();
    }

    private void ShootTongueEvent()
    {
        owner.ShootTongue();
    }
}
