/*
 * Spawns deflecting turrets at the player after enough parries and sends enemy projectiles that
 * touch them back as player shots. Start builds a pooled turret template with numMaxTurrets copies
 * and records each copy's deflector collider, so collisions can be matched to this skill. Parries
 * are counted at most once between deflect events. When count reaches currNumDeflects and fewer
 * than numMaxTurrets are active, a turret is placed and count resets. ReduceNumActiveTurrets then
 * lowers activeTurrets again after duration seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class NeutralSkill22 : Skill
{
	[SerializeField]
	private GameObject deflectiveTurretDS;
	private int damagePerc;
	private float duration;
	private float size;
	private int numMaxTurrets;
	private int numDeflects;
	private int numDeflectsReduct;
	private List<Collider> deflectors;
	private int activeTurrets;
	private int currNumDeflects;
	private int count;
	/// <summary>
	/// Set by a counted parry and cleared by OnPlayerDeflect, so repeated parry events with no
	/// deflect event between them add only one to count.
	/// </summary>
	private bool alreadyDeflected;
	private int turretId;
	private void Start()
	{
		damagePerc = (int)skillData.variables[0];
		duration = skillData.variables[1];
		size = skillData.variables[2];
		numMaxTurrets = (int)skillData.variables[3];
		numDeflects = (int)skillData.variables[4];
		numDeflectsReduct = (int)skillData.variables[5];
		DamageSource turret = Object.Instantiate(deflectiveTurretDS, playerRoot).GetComponent<DamageSource>();
		// The turret's lifetime matches the delay before activeTurrets is decremented, so the
		// counter follows the live turrets.
		turret.SetLifeTime(duration);
		turret.SetSize(size);
		turretId = poolManager.AddDamageSource(turret.gameObject, numMaxTurrets, ignoreParent: true);
		deflectors = new List<Collider>();
		// Gathered once here, so deflectors holds the colliders of the pooled copies that exist at
		// Start.
		foreach (DamageSource pooledTurret in poolManager.GetAllDamageSources(turretId))
		{
			deflectors.Add(pooledTurret.GetDeflectorTrigger());
		}
		eventManager.Subscribe<OnPlayerDeflect>(OnPlayerDeflect);
		eventManager.Subscribe<OnPlayerParry>(OnPlayerParry);
		eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
	}

	private void OnPlayerDeflect(OnPlayerDeflect eventData)
	{
		alreadyDeflected = false;
	}

	private void OnPlayerParry(OnPlayerParry eventData)
	{
		if (!alreadyDeflected)
		{
			count++;
			alreadyDeflected = true;
			// At the turret limit count is not reset, so the first counted parry after a turret
			// expires spawns one at once.
			if (count >= currNumDeflects && activeTurrets < numMaxTurrets)
			{
				DamageSource damageSource = poolManager.GetDamageSource(turretId);
				damageSource.gameObject.SetActive(value: true);
				Vector3 position = player.GetPosition();
				position.y = 1f;
				damageSource.SetPosition(position);
				count = 0;
				activeTurrets++;
				Invoke("ReduceNumActiveTurrets", duration);
			}
		}
	}

	private void ReduceNumActiveTurrets()
	{
		activeTurrets--;
	}

	protected override void StopSkill()
	{
		base.StopSkill();
		poolManager.DisableDamageSource(turretId);
		activeTurrets = 0;
	}

	private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
	{
		if (eventData.DamageSource.GetDamageType() == DamageType.Projectile && eventData.DamageSource.GetSource() == Source.Enemy && deflectors.Contains(eventData.DeflectorCollider))
		{
			ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)eventData.DamageSource;
			if (projectileBehaviour.IsDeflectable())
			{
				List<EnemyBehaviour> list = FindCloseEnemies(projectileBehaviour.GetPosition(), 50f);
				// With no enemy within 50 units, the projectile goes back along its reversed
				// direction; otherwise it heads toward the first enemy FindCloseEnemies returns.
				Vector3 direction = ((list.Count <= 0) ? (-projectileBehaviour.GetDirection()) : (list[0].GetPosition() - projectileBehaviour.GetPosition()).normalized);
				// Damage is damagePerc percent of base deflect damage, e.g. 40 * 150 * 0.01 = 60.
				projectileBehaviour.Shoot(projectileBehaviour.GetPosition(), direction, player.GetCurrentDeflectBulletSpeed(), player.GetBaseDeflectDamage() * damagePerc * 0.01f, MutationFamily.Deflect, isPlayerShot: true);
				projectileBehaviour.ChangeEffect(skillObject.alteredState);
				// With its source now Player, the shot no longer passes this handler's enemy-only
				// check.
				projectileBehaviour.ChangeSource(Source.Player);
			}
		}
	}

	public override void UpdateSkillStackValues()
	{
		// Falls with tier: numDeflects 5, reduction 1, tier 3 needs 5 - 2 = 3 counted parries.
		currNumDeflects = numDeflects - (skillObject.tier - 1) * numDeflectsReduct;
	}

	protected override void RemoveAnyActiveRef()
	{
		base.RemoveAnyActiveRef();
		StopSkill();
		poolManager.RemoveDamageSource(turretId);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		eventManager.Unsubscribe<OnPlayerDeflect>(OnPlayerDeflect);
		eventManager.Unsubscribe<OnPlayerParry>(OnPlayerParry);
		eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
	}
}
