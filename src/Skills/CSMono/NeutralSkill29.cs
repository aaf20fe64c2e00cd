/*
 * Once bulletsToDeflect parries build up with no deflect event between them, electrocutes nearby
 * enemies for currDuration seconds. It does this by chaining pooled lasers from the player to up
 * to currCap enemies in range. While electrocution is on, FixedUpdate drops enemies that left
 * range, adds new ones up to currCap and moves each laser; otherwise it releases every laser.
 * activeLasers[i] belongs to enemiesOnRange[i], so both lists are added to and removed from at the
 * same index.
 */
using System.Collections.Generic;
using UnityEngine;

public class NeutralSkill29 : Skill
{
	[SerializeField]
	private GameObject lightningLaserDS;
	[SerializeField]
	private GameObject lightningAuraFX;
	private int damagePerc;
	private float tickTime;
	private float range;
	private int cap;
	private float duration;
	private int bulletsToDeflect;
	private float durationInc;
	private int capInc;
	private float currDuration;
	private int currCap;
	private int counter;
	private bool electrocute;
	private int laserId;
	private GameObject aura;
	private List<LaserBehaviour> activeLasers;
	private List<EnemyBehaviour> enemiesOnRange;
	private void Start()
	{
		activeLasers = new List<LaserBehaviour>();
		enemiesOnRange = new List<EnemyBehaviour>();
		damagePerc = (int)skillData.variables[0];
		tickTime = skillData.variables[1];
		range = skillData.variables[2];
		cap = (int)skillData.variables[3];
		duration = skillData.variables[4];
		bulletsToDeflect = (int)skillData.variables[5];
		durationInc = skillData.variables[6];
		capInc = (int)skillData.variables[7];
		DamageSource laser = Object.Instantiate(lightningLaserDS, playerRoot).GetComponent<DamageSource>();
		laser.SetTickTime(tickTime);
		// Pool size cap + 2*capInc equals currCap at tier 3, e.g. cap 2, capInc 1 gives 4 lasers.
		laserId = poolManager.AddDamageSource(laser.gameObject, cap + capInc * 2, ignoreParent: true);
		aura = Object.Instantiate(lightningAuraFX, player.GetParticlesRoot());
		eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
		eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
	}

	private void FixedUpdate()
	{
		if (electrocute)
		{
			List<EnemyBehaviour> list = FindCloseEnemies(player.GetPosition(), range);
			RemoveEnemiesOutOfRange(list);
			AddEnemiesInRange(list);
			UpdateChasingLaserPositions();
		}
		else
		{
			RemoveEnemiesOutOfRange(null);
		}
	}

	private void RemoveEnemiesOutOfRange(List<EnemyBehaviour> targets)
	{
		// Walks backwards so that removing index i leaves the indexes still to visit unchanged.
		for (int i = enemiesOnRange.Count - 1; i >= 0; i--)
		{
			// A null list releases every laser.
			if (targets == null || (targets != null && !targets.Contains(enemiesOnRange[i])))
			{
				enemiesOnRange.Remove(enemiesOnRange[i]);
				activeLasers[i].Disable();
				activeLasers.Remove(activeLasers[i]);
			}
		}
	}

	private void AddEnemiesInRange(List<EnemyBehaviour> targets)
	{
		for (int i = 0; i < targets.Count; i++)
		{
			// Stops once the cap is met; enemies listed later stay unchained until a slot frees.
			if (enemiesOnRange.Count >= currCap)
			{
				break;
			}
			if (enemiesOnRange.Contains(targets[i]))
			{
				continue;
			}
			DamageSource damageSource = poolManager.GetDamageSource(laserId);
			// A null from the pool skips the enemy and leaves both lists unchanged, so the pairing
			// holds.
			if (damageSource != null)
			{
				damageSource.gameObject.SetActive(value: true);
				damageSource.SetDamage(player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect);
				damageSource.ChangeEffect(skillObject.alteredState);
				activeLasers.Add((LaserBehaviour)damageSource);
				enemiesOnRange.Add(targets[i]);
			}
		}
	}

	private void UpdateChasingLaserPositions()
	{
		for (int i = 0; i < enemiesOnRange.Count; i++)
		{
			// Each laser runs from the player's particles root to the enemy hitbox closest to the
			// player.
			activeLasers[i].SetPositions(player.GetParticlesRoot().transform.position, enemiesOnRange[i].GetClosestHitbox(player.GetPosition()).transform.position);
		}
	}

	private void OnPlayerParry(OnPlayerParry eventData)
	{
		counter++;
		// The counter keeps climbing past bulletsToDeflect, so each further projectile parry
		// before a deflect event restarts electrocution.
		if (counter >= bulletsToDeflect && eventData.DamageSource.GetDamageType() == DamageType.Projectile)
		{
			// Dropping the pending DisableElectrocute lets the new timer run a full currDuration.
			CancelInvoke();
			electrocute = true;
			Invoke("DisableElectrocute", currDuration);
		}
	}

	private void OnPlayerDeflect(OnPlayerDeflect eventData)
	{
		counter = 0;
	}

	private void DisableElectrocute()
	{
		electrocute = false;
	}

	public override void UpdateSkillStackValues()
	{
		currDuration = duration + (skillObject.tier - 1) * durationInc;
		// Example: duration 3, durationInc 1, cap 2, capInc 1, tier 3 gives 5 seconds and 4
		// enemies.
		currCap = cap + (skillObject.tier - 1) * capInc;
	}

	protected override void RemoveAnyActiveRef()
	{
		base.RemoveAnyActiveRef();
		Object.Destroy(aura);
		// Releases all lasers before their pool is removed.
		RemoveEnemiesOutOfRange(null);
		poolManager.RemoveDamageSource(laserId);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
		eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
	}
}
