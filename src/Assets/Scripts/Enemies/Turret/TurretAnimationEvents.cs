/*
 * Starts the turret-mode firing coroutine on this component when the animation fires its event.
 */
using UnityEngine;

public class TurretAnimationEvents : MonoBehaviour
{
    [SerializeField]
    private Turret owner = null;

	private void ShootEvent()
	{
		StartCoroutine(owner.ShootTurret());
	}
}
