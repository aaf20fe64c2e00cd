/*
 * Surrounds the player with pooled damage discs that orbit on a root object kept at the player's
 * position. Start reads tuning values from skillData, builds the root and one disc template,
 * registers cap pooled copies, and subscribes to enemy death and hit events. Each qualifying enemy
 * death activates up to currNumDiscsPerDeath discs. Each disc is removed again by its own
 * DisableDisc coroutine after duration seconds, and SetDiscsPosition respaces the current set.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

public class NeutralSkill21 : Skill
{
	[SerializeField]
	private GameObject attackDiscHitFX;
	[SerializeField]
	private GameObject attackDiscDS;
	[SerializeField]
	private GameObject autoRotationRoot;
	private int damagePerc;
	private float rotateRadius;
	private float duration;
	private float size;
	private float maxKillDistance;
	private int cap;
	private int numDiscsPerDeath;
	private int numDiscsPerDeathInc;
	private int currNumDiscsPerDeath;
	/// <summary>
	/// Discs currently active; its count is checked against cap before each spawn and shrinks as
	/// each DisableDisc timer ends.
	/// </summary>
	private List<DamageSource> discs;
	private Transform rotationRoot;
	private int discId;
	private void Start()
	{
		discs = new List<DamageSource>();
		damagePerc = (int)skillData.variables[0];
		rotateRadius = skillData.variables[1];
		duration = skillData.variables[2];
		size = skillData.variables[3];
		maxKillDistance = skillData.variables[4];
		cap = (int)skillData.variables[5];
		numDiscsPerDeath = (int)skillData.variables[6];
		numDiscsPerDeathInc = (int)skillData.variables[7];
		rotationRoot = Object.Instantiate(autoRotationRoot, playerRoot).transform;
		DamageSource disc = Object.Instantiate(attackDiscDS, rotationRoot).GetComponent<DamageSource>();
		disc.SetSize(size);
		// The pool holds cap copies, so the cap checks in OnEnemyDeath keep requests within the
		// pool size.
		discId = poolManager.AddDamageSource(disc.gameObject, cap, ignoreParent: true);
		eventManager.Subscribe<OnEnemyDeath>(OnEnemyDeath);
		eventManager.Subscribe<OnEnemyHit>(OnEnemyHit);
	}

	private void SetDiscsPosition()
	{
		// Slots are spaced by cap: with cap 6 each step is 60 degrees, so disc i sits at 60*i
		// degrees from the root's forward direction, rotateRadius away, at height 1.5.
		float angleStep = 360f / cap;
		for (int i = 0; i < discs.Count; i++)
		{
			Vector3 localPosition = Quaternion.AngleAxis(angleStep * i, Vector3.up) * rotationRoot.transform.forward * rotateRadius;
			localPosition.y = 1.5f;
			discs[i].transform.localPosition = localPosition;
		}
	}

	private void LateUpdate()
	{
		// Runs after Update so the orbit root follows the player's latest position each frame.
		rotationRoot.position = player.GetPosition();
	}

	protected override void StopSkill()
	{
		base.StopSkill();
		poolManager.DisableDamageSource(discId);
		discs.Clear();
	}

	private void OnEnemyDeath(OnEnemyDeath eventData)
	{
		// Ignores deaths once the disc set is full, deaths of minions, and deaths farther than
		// maxKillDistance from the player.
		if (discs.Count >= cap || eventData.Enemy.IsMinion() || (eventData.Enemy.GetPosition() - player.GetPosition()).magnitude > maxKillDistance)
		{
			return;
		}
		// Stops at whichever comes first, the per-death count or cap; while currNumDiscsPerDeath
		// is still 0, before UpdateSkillStackValues runs, nothing spawns.
		for (int i = 0; i < currNumDiscsPerDeath && discs.Count < cap; i++)
		{
			DamageSource damageSource = poolManager.GetDamageSource(discId);
			damageSource.gameObject.SetActive(value: true);
			// Damage is damagePerc percent of base attack, e.g. 50 * 120 * 0.01 = 60.
			damageSource.SetDamage(player.GetBaseAttackDamage() * damagePerc * 0.01f, MutationFamily.Damage);
			damageSource.ChangeEffect(skillObject.alteredState);
			discs.Add(damageSource);
			StartCoroutine(DisableDisc(damageSource));
		}
		SetDiscsPosition();
	}

	private IEnumerator<WaitForSeconds> DisableDisc(DamageSource ds)
	{
		yield return new WaitForSeconds(duration);
		ds.Disable();
		// Dropping the disc from the list frees its slot, so a later death can spawn a
		// replacement.
		discs.Remove(ds);
	}

	private void OnEnemyHit(OnEnemyHit eventData)
	{
		// Only hits from this skill's disc pool spawn the hit effect, placed at the enemy's
		// position.
		if (eventData.DamageSource.GetId() == discId)
		{
			Object.Instantiate(attackDiscHitFX).transform.position = eventData.Enemy.GetPosition();
		}
	}

	public override void UpdateSkillStackValues()
	{
		// Example: numDiscsPerDeath 2, increment 1, tier 3 gives 2 + 2*1 = 4 discs per death.
		currNumDiscsPerDeath = numDiscsPerDeath + (skillObject.tier - 1) * numDiscsPerDeathInc;
	}

	protected override void RemoveAnyActiveRef()
	{
		base.RemoveAnyActiveRef();
		StopSkill();
		poolManager.RemoveDamageSource(discId);
		Object.Destroy(rotationRoot.gameObject);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		eventManager.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
		eventManager.Unsubscribe<OnEnemyHit>(OnEnemyHit);
	}
}
