/*
 * Forwards the creeper's animation events to its Shoot and ThrowEgg methods.
 */
using UnityEngine;

public class CreeperAnimationEvents : MonoBehaviour
{
    [SerializeField] private Creeper owner = null;

    private void ShootEvent() { owner.Shoot(); }
    private void ThrowEggEvent() { owner.ThrowEgg(); }

}
