/*
 * Gives a chance to call a pooled lightning strike onto an enemy hit by a projectile the player
 * deflected. It applies only to hits at least minHitDistance from the player. Damage is damagePerc
 * percent of base deflect damage, and the chance grows with tier.
 */
using UnityEngine;

public class NeutralSkill27 : Skill
{
	[SerializeField]
	private GameObject lightningStrikeDS;
	private int damagePerc;
	private float minHitDistance;
	private int initChance;
	private int chanceInc;
	private int currChance;
	private int lightningStrikeId;
	private void Start()
	{
		damagePerc = (int)skillData.variables[0];
		minHitDistance = skillData.variables[1];
		initChance = (int)skillData.variables[2];
		chanceInc = (int)skillData.variables[3];
		lightningStrikeId = poolManager.AddDamageSource(Object.Instantiate(lightningStrikeDS, playerRoot).GetComponent<DamageSource>().gameObject, 3, ignoreParent: true);
		eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
	}

	private void OnEnemyHit(OnEnemyHit eventData)
	{
		// Hits nearer than minHitDistance to the player never trigger, and no roll is made for
		// them.
		if (eventData.Enemy.GetClosestDistanceToEnemy(player.GetPosition()) < minHitDistance)
		{
			return;
		}
		// Integer Random.Range excludes its upper bound, giving 0 to 99, so currChance 25 succeeds
		// on 25 of 100 values.
		if (eventData.DamageSource.GetDamageType() == DamageType.Projectile && Random.Range(0, 100) < currChance)
		{
			ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)eventData.DamageSource;
			if (projectileBehaviour.IsDeflectedByPlayer())
			{
				DamageSource damageSource = poolManager.GetDamageSource(lightningStrikeId);
				damageSource.gameObject.SetActive(value: true);
				// The strike lands where the enemy was last hit.
				damageSource.SetPosition(eventData.Enemy.GetLastHitPosition(true));
				damageSource.SetDamage(player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect);
				damageSource.ChangeEffect(skillObject.alteredState);
			}
		}
	}

	public override void UpdateSkillStackValues()
	{
		// Example: initChance 10, chanceInc 5, tier 3 gives 20 percent.
		currChance = initChance + (skillObject.tier - 1) * chanceInc;
	}

	protected override void RemoveAnyActiveRef()
	{
		base.RemoveAnyActiveRef();
		poolManager.RemoveDamageSource(lightningStrikeId);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
	}
}
