/*
 * Relays a ShootEvent call to the assigned ATRobot's Shoot method.
 */
using UnityEngine;

public class ATRobotAnimationEvents : MonoBehaviour {
	[SerializeField] private ATRobot owner;
	private void ShootEvent() { owner.Shoot(); }
}
