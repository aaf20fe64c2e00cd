/*
 * Raises a protective wall facing the player's movement on each dash and reflects enemy
 * projectiles that hit its shield straight back. Whether the wall is up is read from whether its
 * wall effect is playing. A dash while it plays does nothing, and DisableWall plays the end
 * feedbacks only if it still is. Damage of reflected shots grows with the skill tier through
 * currDamagePerc.
 */
using UnityEngine;

public class NeutralSkill24 : Skill
{
	[SerializeField]
	private ProtectiveWall wall;
	private int damagePerc;
	private float duration;
	private int damagePercInc;
	private int currDamagePerc;

	private void Start()
	{
		damagePerc = (int)skillData.variables[0];
		duration = skillData.variables[1];
		damagePercInc = (int)skillData.variables[2];
		eventManager.Subscribe<OnPlayerDash>(OnPlayerDash);
		eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
	}

	private void OnPlayerDash(OnPlayerDash eventData)
	{
		if (!wall.wallFX.isPlaying)
		{
			// Orients the wall along the movement vector at dash time, with this object's up as
			// the up axis.
			wall.protectiveWall.transform.rotation = Quaternion.LookRotation(player.GetMovement(), base.transform.up);
			wall.protectiveWall.transform.position = player.GetPosition();
			wall.startWall.PlayFeedbacks();
			// Each raise schedules its own end after duration seconds.
			Invoke("DisableWall", duration);
		}
	}

	private void DisableWall()
	{
		if (wall.wallFX.isPlaying)
		{
			wall.endWall.PlayFeedbacks();
		}
	}

	private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
	{
		if (wall.shield == eventData.DeflectorCollider && eventData.DamageSource.GetSource() == Source.Enemy && eventData.DamageSource.GetDamageType() == DamageType.Projectile)
		{
			ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)eventData.DamageSource;
			if (projectileBehaviour.IsDeflectable())
			{
				projectileBehaviour.ChangeSource(Source.Player);
				// Sent back along the reversed incoming direction, with damage currDamagePerc
				// percent of base deflect damage, e.g. 40 * 80 * 0.01 = 32.
				projectileBehaviour.Shoot(projectileBehaviour.transform.position, -projectileBehaviour.GetDirection(), player.GetCurrentDeflectBulletSpeed(), player.GetBaseDeflectDamage() * currDamagePerc * 0.01f, MutationFamily.Deflect, isPlayerShot: true);
				projectileBehaviour.ChangeEffect(skillObject.alteredState);
			}
		}
	}

	protected override void StopSkill()
	{
		base.StopSkill();
		DisableWall();
	}

	public override void UpdateSkillStackValues()
	{
		// Example: damagePerc 80, damagePercInc 20, tier 3 gives 80 + 2*20 = 120.
		currDamagePerc = damagePerc + (skillObject.tier - 1) * damagePercInc;
	}

	protected override void RemoveAnyActiveRef()
	{
		base.RemoveAnyActiveRef();
		StopSkill();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		eventManager.Unsubscribe<OnPlayerDash>(OnPlayerDash);
		eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
	}
}
