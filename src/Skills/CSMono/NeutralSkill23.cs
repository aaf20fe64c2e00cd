/*
 * Drops a decoy at the player when the player takes damage and makes it the enemies' target for
 * currDuration seconds. The decoy's deflector trigger turns enemy projectiles into player shots
 * whose damage scales with the player's max health. Only one decoy exists and it is reused by
 * toggling its active state. DisableDecoy restores the player as the target, whether the timer or
 * StopSkill calls it.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class NeutralSkill23 : Skill
{
	[SerializeField]
	private GameObject decoyDS;
	private int damagePerc;
	private float deflectRadius;
	private float initDuration;
	private float durationInc;
	private float currDuration;
	private DamageSource decoy;
	private void Start()
	{
		damagePerc = (int)skillData.variables[0];
		deflectRadius = skillData.variables[1];
		initDuration = skillData.variables[2];
		durationInc = skillData.variables[3];
		decoy = Object.Instantiate(decoyDS, playerRoot).GetComponent<DamageSource>();
		// Scaling the trigger by deflectRadius sets how far from the decoy projectiles are caught,
		// e.g. 3 gives a local scale of (3, 3, 3).
		decoy.GetDeflectorTrigger().transform.localScale = Vector3.one * deflectRadius;
		decoy.gameObject.SetActive(value: false);
		eventManager.Subscribe<OnPlayerDamageReceived>(OnPlayerDamageReceived);
		eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
	}

	private void OnPlayerDamageReceived(OnPlayerDamageReceived eventData)
	{
		// While the decoy is active, further damage neither moves it nor extends its timer.
		if (!decoy.gameObject.activeSelf)
		{
			decoy.gameObject.SetActive(value: true);
			decoy.transform.position = player.GetPosition();
			RunManager.Instance.SetEnemyTarget(decoy.gameObject);
			Invoke("DisableDecoy", currDuration);
		}
	}

	private void DisableDecoy()
	{
		decoy.gameObject.SetActive(value: false);
		RunManager.Instance.SetEnemyTarget(player.gameObject);
	}

	private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
	{
		// Only the decoy's own trigger matches, so events from other deflectors are ignored here.
		if (eventData.DamageSource.GetDamageType() == DamageType.Projectile && eventData.DamageSource.GetSource() == Source.Enemy && decoy.GetDeflectorTrigger() == eventData.DeflectorCollider)
		{
			ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)eventData.DamageSource;
			if (projectileBehaviour.IsDeflectable())
			{
				List<EnemyBehaviour> list = FindCloseEnemies(projectileBehaviour.GetPosition(), 50f);
				Vector3 direction = ((list.Count <= 0) ? (-projectileBehaviour.GetDirection()) : (list[0].GetPosition() - projectileBehaviour.GetPosition()).normalized);
				// Damage is damagePerc percent of base max health, e.g. 200 * 10 * 0.01 = 20.
				projectileBehaviour.Shoot(projectileBehaviour.GetPosition(), direction, player.GetCurrentDeflectBulletSpeed(), player.GetBaseMaxHealth() * damagePerc * 0.01f, MutationFamily.Support, isPlayerShot: true);
				projectileBehaviour.ChangeEffect(skillObject.alteredState);
				projectileBehaviour.ChangeSource(Source.Player);
			}
		}
	}

	protected override void StopSkill()
	{
		base.StopSkill();
		DisableDecoy();
	}

	public override void UpdateSkillStackValues()
	{
		// Example: initDuration 4, durationInc 1, tier 2 gives 5 seconds.
		currDuration = initDuration + (skillObject.tier - 1) * durationInc;
	}

	protected override void RemoveAnyActiveRef()
	{
		base.RemoveAnyActiveRef();
		StopSkill();
		Object.Destroy(decoy.gameObject);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		eventManager.Unsubscribe<OnPlayerDamageReceived>(OnPlayerDamageReceived);
		eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
	}
}
