/*
 * Relays the leap animation's events to BloodBomb: SetDistance fixes the leap and Jump starts it.
 */
using UnityEngine;

public class BloodBombAnimationEvents : MonoBehaviour
{
    [SerializeField]
    private BloodBomb owner = null;

	private void JumpEvent()
	{
		owner.Jump();
	}
	private void SetDistanceEvent()
	{
		owner.SetDistance();
	}
}
