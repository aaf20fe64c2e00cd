/*
 * Fires one pooled bullet that follows the active player. Elites alternate the bullet's
 * deflectable flag on each shot, starting from a random value chosen in Init.
 */
using Dorradex.Managers;
using UnityEngine;

public class Aidbot : EnemyBehaviour {
	private bool deflectable;

	public override void Init() {
		base.Init();
		deflectable = Random.value < 0.5f;
	}

	public override void Shoot() {
		base.Shoot();
		var d = poolManager.GetDamageSource(damageSourceId);
		// When the pool returns null, nothing is fired, but the attack still ends.
		if (d != null) {
			d.gameObject.SetActive(true);
			var bullet = (ProjectileBehaviour)d;
			bullet.Shoot(firePoint.position, firePoint.forward, GetCurrentBulletSpeed(), GetCurrentDamage(), MutationFamily.None, false);
			var target = RunManager.Instance.GetActivePlayer();
			bullet.Follow(target, target.transform, false);
			if (IsElite()) {
				bullet.ChangeDeflectable(deflectable);
				deflectable = !deflectable;
			}
		}
		EndAttack();
	}
}
