/*
 * Relays a ShootEvent call to the assigned Aidbot's Shoot method.
 */
using UnityEngine;

public class AidbotAnimationEvents : MonoBehaviour {
	[SerializeField] private Aidbot owner;
	private void ShootEvent() { owner.Shoot(); }
}
