/*
 * Relays the ShootEvent animation event to the assigned Goreslug's Shoot.
 */
using UnityEngine;

public class GoreslugAnimationEvents : MonoBehaviour
{
	[SerializeField] private Goreslug owner;

	private void ShootEvent()
	{
		owner.Shoot();
	}
}
