/*
 * Relays animation events to the assigned Mole, for shooting and for turning its hitbox on or off.
 */
using UnityEngine;

public class MoleAnimationEvents : MonoBehaviour
{
	[SerializeField] private Mole owner;

	private void ShootEvent()
	{
		owner.Shoot();
	}

	private void EnableHitbox()
	{
		owner.EnableHitbox(true);
	}

	private void DisableHitbox()
	{
		owner.EnableHitbox(false);
	}
}
