/*
 * At the start of the first wave, shields the player with a force field for currDuration seconds.
 * If the field still holds just before it ends, a damaging circle wave is released around the
 * player. The wave object is created once and reused, and its deflector trigger destroys enemy
 * projectiles that touch it. Wave damage is damagePerc percent of base max health.
 */
using System.Collections;
using UnityEngine;

public class NeutralSkill28 : Skill
{
	[SerializeField]
	private GameObject healthCircleWaveDS;
	private int damagePerc;
	private float initDuration;
	private float waveSize;
	private float durationInc;
	private float currDuration;
	private AreaBehaviour wave;
	private void Start()
	{
		damagePerc = (int)skillData.variables[0];
		initDuration = skillData.variables[1];
		waveSize = skillData.variables[2];
		durationInc = skillData.variables[3];
		wave = Object.Instantiate(healthCircleWaveDS, playerRoot).GetComponent<AreaBehaviour>();
		wave.SetSize(waveSize);
		wave.gameObject.SetActive(value: false);
		eventManager.Subscribe<OnWaveStarted>(OnWaveStarted);
		eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
	}

	private void OnWaveStarted(OnWaveStarted eventData)
	{
		// Only wave numbers of 0 or below trigger the effect.
		if (eventData.CurrentWave <= 0)
		{
			player.GetAlteredStates().ApplyForceField(currDuration);
			StartCoroutine(ReleaseWave());
		}
	}

	private IEnumerator ReleaseWave()
	{
		// Fires 0.1 seconds before the field ends, e.g. after 4.9 s for a 5 s field, so
		// HasForceField is still true unless the field was lost earlier.
		yield return new WaitForSeconds(currDuration - 0.1f);
		if (player.GetAlteredStates().HasForceField)
		{
			wave.gameObject.SetActive(value: true);
			// Placed one unit above the player.
			wave.SetPosition(player.GetPosition() + Vector3.up);
			wave.SetDamage(player.GetBaseMaxHealth() * damagePerc * 0.01f, MutationFamily.Support);
			wave.ChangeEffect(skillObject.alteredState);
		}
	}

	protected virtual void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
	{
		DamageSource damageSource = eventData.DamageSource;
		if (eventData.DeflectorCollider == wave.GetDeflectorTrigger() && damageSource.GetDamageType() == DamageType.Projectile && damageSource.GetSource() == Source.Enemy)
		{
			((ProjectileBehaviour)damageSource).Destroy();
		}
	}

	public override void UpdateSkillStackValues()
	{
		// Example: initDuration 3, durationInc 1, tier 2 gives 4 seconds.
		currDuration = initDuration + (skillObject.tier - 1) * durationInc;
	}

	protected override void RemoveAnyActiveRef()
	{
		base.RemoveAnyActiveRef();
		Object.Destroy(wave.gameObject);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		eventManager.Unsubscribe<OnWaveStarted>(OnWaveStarted);
		eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
	}
}
