/*
 * Drains blood from a nearby target. CheckSuckBlood runs every update: it shows a beam, sound and
 * particles and grows the body over suckMaxTime, then bursts into randomly aimed bullets and
 * restarts. Taking a hit resets the drain timer, and death triggers the same burst. The beam is
 * created in Awake and destroyed along with the enemy's active references, while disabling only
 * hides it.
 */
using Dorradex.Managers;
using UnityEngine;

public class Lamprea : EnemyBehaviour {
	[Header("LAMPREA")]
	[SerializeField] private ParticleSystem suckBloodPS;
	[SerializeField] private GameObject suckBloodDS;

	private float suckRadius;
	private float suckMaxTime;
	private float scaleInc;
	private int explosionNumBullets = 0;

	private LaserBehaviour suckBlood;
	private float suckTimer;
	private Vector3 initScale;

	protected override void Awake() {
		base.Awake();
		suckBlood = Instantiate(suckBloodDS, entityRoot).GetComponent<LaserBehaviour>();
	}

	protected override void RemoveAnyActiveRef() {
		base.RemoveAnyActiveRef();
		Destroy(suckBlood.gameObject);
	}

	protected override void OnDisable() {
		base.OnDisable();
		suckBlood.gameObject.SetActive(false);
		audioEntity.Stop("suck");
		suckBloodPS.Stop();
	}

	protected override void GetStatsData() {
		base.GetStatsData();
		suckRadius = enemyData.variables[0];
		suckMaxTime = enemyData.variables[1];
		scaleInc = enemyData.variables[2];
		explosionNumBullets = (int)enemyData.variables[3];
	}

	public override void Init() {
		base.Init();
		// Growth during a drain is added on top of the scale captured here.
		initScale = rotationRoot.localScale;
		suckTimer = 0;
	}

	protected override void UpdateBehaviour() {
		SpotTarget();
		if (IsPathCompleted()) Move();
		Rotate();
		CheckSuckBlood();
	}

	protected override void Move() {
		if (basicStats.canMove) {
			if (targetSpotted || followingTarget) {
				UpdatePath(true);
			} else if ((idleTimer -= Time.deltaTime) <= 0) {
				UpdatePath();
				idleTimer = Random.Range(MinIdleTime, MaxIdleTime);
			}
		}
	}

	protected override void HitEnemy(DamageSource ds, float damageReceived) {
		base.HitEnemy(ds, damageReceived);
		// A hit restarts the drain, which delays the burst and shrinks the growth on the next
		// drain frame.
		suckTimer = 0;
	}

	public override void KillEnemy(DamageSource ds) {
		base.KillEnemy(ds);
		Explode();
	}

	private void Explode() {
		base.Shoot();
		for (int i = 0; i < explosionNumBullets; i++) {
			var b = poolManager.GetDamageSource(damageSourceId);
			if (b != null) {
				b.gameObject.SetActive(true);
				// The int overload gives a whole degree from 0 to 359, so the elite check below
				// makes about half the bullets non-deflectable.
				var angle = Random.Range(0, 360);
				var rot = Quaternion.AngleAxis(angle, Vector3.up);
				var direction = rot * firePoint.forward;
				var bullet = (ProjectileBehaviour)b;
				bullet.Shoot(firePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage());
				if (IsElite() && angle < 180) bullet.ChangeDeflectable(false);
			}
		}
	}

	private void CheckSuckBlood() {
		// All three conditions must hold: target spotted, timer below the limit, and within
		// suckRadius. Otherwise the beam, sound and particles are shut off once.
		if (targetSpotted && suckTimer < suckMaxTime && Vector3.Distance(transform.position, target) < suckRadius) {
			if (!suckBlood.gameObject.activeSelf) {
				suckBlood.gameObject.SetActive(true);
				audioEntity.Play("suck");
				suckBloodPS.Play();
			}
			if (suckBlood.gameObject.activeSelf) {
				suckBlood.SetPositions(RunManager.Instance.GetActivePlayer().GetParticlesRoot().position, firePoint.position);
			}
			// Past suckMaxTime, the timer resets and the burst fires; the grown scale is left as
			// it is here.
			if ((suckTimer += Time.deltaTime) > suckMaxTime) {
				suckTimer = 0;
				Explode();
			} else {
				// With scaleInc 0.5 and half of suckMaxTime elapsed, each axis grows by 0.25 over
				// initScale.
				rotationRoot.localScale = initScale + Vector3.one * scaleInc * (suckTimer / suckMaxTime);
			}
		} else if (suckBlood.gameObject.activeSelf) {
			suckBlood.gameObject.SetActive(false);
			audioEntity.Stop("suck");
			suckBloodPS.Stop();
		}
	}
}
