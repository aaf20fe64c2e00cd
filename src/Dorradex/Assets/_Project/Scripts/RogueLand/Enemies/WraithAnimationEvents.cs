/*
 * Relays the ShootEvent animation event to the assigned Wraith's Shoot.
 */
using UnityEngine;

public class WraithAnimationEvents : MonoBehaviour
{
	[SerializeField] private Wraith owner;

	private void ShootEvent()
	{
		owner.Shoot();
	}
}
