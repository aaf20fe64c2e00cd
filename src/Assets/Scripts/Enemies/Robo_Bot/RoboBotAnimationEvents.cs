/*
 * Animation event relays for RoboBot. Each method calls the matching owner method, so clip timing
 * decides when rolling, attack choice, shots and spawns happen.
 */
using UnityEngine;

public class RoboBotAnimationEvents : MonoBehaviour
{
    [SerializeField]
    private RoboBot owner = null;

	public void StartMoveEvent()
	{
		owner.StartMove();
	}

	public void ChooseAttackEvent()
	{
		owner.ChooseAttack();
	}

	public void ShootEvent()
	{
		owner.Shoot();
	}

    public void BombSpawnEvent()
    {
        owner.BombSpawn();
    }

    public void SpawnEffectEvent()
    {
        owner.SpawnEffect();
    }
}
