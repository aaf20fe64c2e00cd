/*
 * Forwards the Fastclaw's shoot animation event to its Shoot method.
 */
using UnityEngine;

public class FastclawAnimationEvents : MonoBehaviour
{
    [SerializeField] private Fastclaw owner = null;

    private void ShootEvent() { owner.Shoot(); }
}
