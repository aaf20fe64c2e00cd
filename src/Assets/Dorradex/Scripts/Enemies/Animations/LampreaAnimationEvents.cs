/*
 * Relays a ShootEvent call to the assigned Lamprea's Shoot method.
 */
using UnityEngine;

public class LampreaAnimationEvents : MonoBehaviour {
	[SerializeField] private Lamprea owner;
	private void ShootEvent() { owner.Shoot(); }
}
