/*
 * Drops pooled flying projectiles onto nearby enemies, one per enemy up to currProj. This happens
 * only on attacks made while the player is actively charged, and only once cooldown seconds have
 * passed since the last such volley. Update accumulates the time since the last volley in timer.
 */
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill26 : Skill
{
	[SerializeField]
	private GameObject flyingProjectileDS;
	private int damagePerc;
	private float range;
	private float cooldown;
	private int initProj;
	private int projInc;
	private float timer;
	private int currProj;
	private int flyingProjectileId;
	private void Start()
	{
		damagePerc = (int)skillData.variables[0];
		range = skillData.variables[1];
		cooldown = skillData.variables[2];
		initProj = (int)skillData.variables[3];
		projInc = (int)skillData.variables[4];
		// The pool holds three copies, whatever currProj is.
		flyingProjectileId = poolManager.AddDamageSource(Object.Instantiate(flyingProjectileDS, playerRoot).GetComponent<DamageSource>().gameObject, 3, ignoreParent: true);
		eventManager.Subscribe<OnPlayerAttack>(OnPlayerAttack);
	}

	private void Update()
	{
		timer += Time.deltaTime;
	}

	private void OnPlayerAttack(OnPlayerAttack eventData)
	{
		if (player.IsActiveCharged() && timer > cooldown)
		{
			List<EnemyBehaviour> list = FindCloseEnemies(player.GetPosition(), range);
			// One projectile per listed enemy: currProj 4 with 2 enemies in range fires 2.
			for (int i = 0; i < currProj; i++)
			{
				if (list.Count > 0 && i < list.Count)
				{
					DamageSource damageSource = poolManager.GetDamageSource(flyingProjectileId);
					damageSource.gameObject.SetActive(value: true);
					// Each projectile starts at its target enemy's particles root.
					damageSource.SetPosition(list[i].GetParticlesRoot().position);
					damageSource.SetDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
					damageSource.ChangeEffect(skillObject.alteredState);
				}
			}
			// Reset even when no enemy was in range, so the cooldown restarts after any qualifying
			// attack.
			timer = 0f;
		}
	}

	public override void UpdateSkillStackValues()
	{
		currProj = initProj + (skillObject.tier - 1) * projInc;
	}

	protected override void RemoveAnyActiveRef()
	{
		base.RemoveAnyActiveRef();
		poolManager.RemoveDamageSource(flyingProjectileId);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		eventManager.Unsubscribe<OnPlayerAttack>(OnPlayerAttack);
	}
}
