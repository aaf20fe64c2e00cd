/*
 * Forwards the animation's shoot event to the owning Cell's Shoot.
 */
using UnityEngine;

public class CellAnimationEvents : MonoBehaviour
{
    [SerializeField]
    private Cell owner = null;

	private void ShootEvent()
	{
		owner.Shoot();
	}
}
