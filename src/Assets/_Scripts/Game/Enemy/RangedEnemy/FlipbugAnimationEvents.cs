/*
 * Forwards the Flipbug's shoot animation event to its Shoot method.
 */
using UnityEngine;

public class FlipbugAnimationEvents : MonoBehaviour
{
    [SerializeField] private Flipbug owner = null;

    private void ShootEvent() { owner.Shoot(); }

}
