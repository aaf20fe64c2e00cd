/*
 * Relays the animation's shoot event to the owning Spiky's Shoot.
 */
using UnityEngine;

public class SpikyAnimationEvents : MonoBehaviour
{
    [SerializeField]
    private Spiky owner = null;

	private void ShootEvent()
	{
		owner.Shoot();
	}
}
