/*
 * Relays the ShootEvent animation event to the assigned Fred's Shoot.
 */
using UnityEngine;

public class FredAnimationEvents : MonoBehaviour
{
	[SerializeField] private Fred owner;

	private void ShootEvent()
	{
		owner.Shoot();
	}
}
