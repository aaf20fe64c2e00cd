/*
 * Relays the animation's shoot event to the owner's Shoot.
 */
using UnityEngine;

public class DummyBotAnimationEvents : MonoBehaviour
{
    [SerializeField]
    private EnemyBehaviour owner = null;

	private void ShootEvent()
	{
		owner.Shoot();
	}
}
