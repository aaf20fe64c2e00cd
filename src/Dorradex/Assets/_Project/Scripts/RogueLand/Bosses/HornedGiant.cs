/*
 * Runs a boss that never walks and picks each attack from availableAttacks: spike rise, arm smash,
 * heavy smash or a bullet ring. A second phase adds two walls and keeps firing rotating bullet
 * walls until health reaches zero. GetStatsData reads the tuning values, and Start uses them to
 * build pooled damage sources and particles. Arm smash runs a coroutine directly; the other
 * attacks only play an animation, and HornedGiantAnimationEvents calls back into the public
 * methods here to spawn hazards. Facing follows currLookAtPos, which heavy smash moves and then
 * resets to the center.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Main class of the HornedGiant boss
/// </summary>
public class HornedGiant : Boss
{
	[Header("HORNED GIANT")]
	[SerializeField] private float roomInsideRadius;	// Radius of the circle that makes the wall
	[SerializeField] private float roomOutsideRadius;	// Radius of the hole in the middle of the wall
	/// <summary>
	/// Area damage source enabled on each heavy smash landing; its damage is set once in Start.
	/// </summary>
	[SerializeField] private AreaBehaviour heavySmashDS;
	[SerializeField] private GameObject spikeRiseMarkerFX;
	[SerializeField] private GameObject spikeRiseDS;
	[SerializeField] private GameObject bulletRingDS;
	[SerializeField] private GameObject rotatingBulletDS;
	[SerializeField] private GameObject wallPrefab;
	[SerializeField] private ParticleSystem shootPS;
	[SerializeField] private ParticleSystem redLeftMarkerPS;
	[SerializeField] private ParticleSystem yellowLeftMarkerPS;
	[SerializeField] private ParticleSystem redRightMarkerPS;
	[SerializeField] private ParticleSystem yellowRightMarkerPS;
	[SerializeField] private List<ParticleSystem> heavyMarksPS;

	/// <summary>
	/// Timing and count values below are filled from enemyData.variables in GetStatsData; the index
	/// map is there.
	/// </summary>
	float timeBtwSmashes;
	int numHeavySmashes;
	float timeBtwHeavyMarks;
	float timeBtwHeavySmashes;
	float timeBtwWallMin;
	float timeBtwWallMax;
	/// <summary>
	/// Angle in degrees that each second-phase wall is turned, left and right, from the
	/// boss-to-center direction; ShootWall uses 7 degrees less.
	/// </summary>
	private float wallAngle = 55;

	int smashBulletNum;
	float smashBulletSpeedVariation;
	float heavySmashDamageMult;

	private int numSpikes;
	private float spikeDelay;
	private float spikeDuration;
	private float spikeDamageMult;
	private float spikeSize;

	private int ringNumBullets;
	private int ringLoops;
	private float ringDuration;
	private float ringSpeedMult;
	private int ringNumDoors;
	private int ringDoorNumBullets;

	private int wallNumBullets;
	private int wallDoorNumBullets;
	private float wallBulletSpeedMult;
	/// <summary>
	/// Fixed point taken from the first heavy mark in Start; currLookAtPos is the live point that
	/// Rotate turns toward.
	/// </summary>
	private Vector3 centerLookPos;
	private Vector3 currLookAtPos;

	/// <summary>
	/// Per-arm deflect flags rolled by ArmBulletMarker and read by the next ArmBulletSmash.
	/// </summary>
	private bool rightDeflectable;
	private bool leftDeflectable;

	/// <summary>
	/// Ids returned when Start registers each damage source or particle system with its pool;
	/// attacks fetch instances by these ids.
	/// </summary>
	int spikeRiseId;
	int spikeRiseMarkId;
	int rotatingBulletId;
	int bulletRingId;

	protected override void GetStatsData()
	{
		// Indexes are fixed per attack: 0-6 arm and heavy smash, 7-11 spike rise, 12-17 ring,
		// 18-22 second-phase walls. Integer stats are truncated by the cast, so 4.9 becomes 4.
		base.GetStatsData();
		// 0
		smashBulletNum = (int)enemyData.variables[0];
		smashBulletSpeedVariation = enemyData.variables[1];
		timeBtwSmashes = enemyData.variables[2];
		heavySmashDamageMult = enemyData.variables[3];
		numHeavySmashes = (int)enemyData.variables[4];
		timeBtwHeavyMarks = enemyData.variables[5];
		timeBtwHeavySmashes = enemyData.variables[6];
		// 7
		numSpikes = (int)enemyData.variables[7];
		spikeDelay = enemyData.variables[8];
		spikeDuration = enemyData.variables[9];
		spikeDamageMult = enemyData.variables[10];
		spikeSize = enemyData.variables[11];
		// 12
		ringNumBullets = (int)enemyData.variables[12];
		ringLoops = (int)enemyData.variables[13];
		ringDuration = enemyData.variables[14];
		ringSpeedMult = enemyData.variables[15];
		ringNumDoors = (int)enemyData.variables[16];
		ringDoorNumBullets = (int)enemyData.variables[17];
		// 18
		wallNumBullets = (int)enemyData.variables[18];
		wallDoorNumBullets = (int)enemyData.variables[19];
		wallBulletSpeedMult = enemyData.variables[20];
		timeBtwWallMin = enemyData.variables[21];
        timeBtwWallMax = enemyData.variables[22];
	}

	/// <summary>
	/// Start up logic, prepare heavy smash, prepare spike rise pool and prepare ring bullets pool
	/// </summary>
	protected override void Start()
	{
		base.Start();

		// Hazard damage is computed once here as GetCurrentDamage times each multiplier; nothing
		// in this class sets it again.
		heavySmashDS.SetDamage(GetCurrentDamage() * heavySmashDamageMult, MutationFamily.None);

		// Each prefab is instantiated once as a template, configured, and registered with the pool
		// manager along with a count (numSpikes here); the id it returns is what the attack
		// methods fetch by.
		DamageSource ds = Instantiate(spikeRiseDS, entityRoot).GetComponent<DamageSource>();
		ds.SetDamage(GetCurrentDamage() * spikeDamageMult, MutationFamily.None);
		ds.SetSize(spikeSize);
		RunManager.Instance.GetPoolManager().AddDamageSource(ds.gameObject, numSpikes, true);
		spikeRiseId = ds.GetId();

		spikeRiseMarkId = RunManager.Instance.GetParticleManager().AddParticleSystem(spikeRiseMarkerFX, numSpikes, true, entityRoot);

		ds = Instantiate(bulletRingDS, entityRoot).GetComponent<DamageSource>();
		// Ring bullets are active and alive for exactly ringDuration, the same wait ShootRings
		// uses before EndAttack.
		ds.SetActiveTime(ringDuration);
		ds.SetLifeTime(ringDuration);
		RunManager.Instance.GetPoolManager().AddDamageSource(ds.gameObject, ringNumBullets, true);
		bulletRingId = ds.GetId();

		ds = Instantiate(rotatingBulletDS, entityRoot).GetComponent<DamageSource>();
		// Rotating wall bullets get a fixed 6 second life and a pool count of 15; ShootWall skips
		// any bullet the pool returns as null.
		ds.SetActiveTime(6.0f);
		ds.SetLifeTime(6.0f);
		RunManager.Instance.GetPoolManager().AddDamageSource(ds.gameObject, 15, true);
		rotatingBulletId = ds.GetId();

		// Needs heavyMarksPS to have at least one entry; its first mark is taken as the arena
		// center and the initial facing target.
		centerLookPos = heavyMarksPS[0].transform.position;
		currLookAtPos = centerLookPos;
	}

	public override void Init()
	{
		base.Init();
		// Facing is changed only through Rotate.
		basicStats.canMove = false;
	}

	protected override void Rotate()
	{
		if (basicStats.canRotate)
		{
			// The direction is flattened to the ground plane, then RotateTowards limits the turn
			// per frame. rotationSpeed is in degrees per second and is converted to radians, so 90
			// at 60 fps allows 1.5 degrees, about 0.026 rad, per frame.
			Vector3 dir = (currLookAtPos - transform.position).normalized;
			dir.y = 0.0f;
			float maxDegree = rotationSpeed * Mathf.Deg2Rad * Time.deltaTime;
			dir = Vector3.RotateTowards(rotationRoot.forward, dir, maxDegree, 0.0f);
			rotationRoot.localRotation = Quaternion.LookRotation(dir);
		}
	}

	protected override void UpdateBehaviour()
	{
		SpotTarget();
		if (!isAttacking)
		{
			// Phase two threshold, e.g. 1000 max health at 50 percent gives 500. It is only
			// checked between attacks, and the frame that starts phase two does not tick the
			// attack timer.
			float healthLimit = basicStats.health * (secondPhasePercentage / 100.0f);
			if (!secondPhase && basicStats.currentHealth <= healthLimit)
			{
				StartSecondPhase();
			}
			else
			{
				attackTimer -= Time.deltaTime;
				if (attackTimer <= 0.0f)
				{
					AttackTrigger();
				}
			}
		}

        // Rotation runs every frame, attacking or not, so heavy smash can swing the boss toward
        // each mark.
        Rotate();
	}

	protected override void UpdateAnimatorValues()
	{
		anim.SetBool("isAttacking", isAttacking);
	}

	/// <summary>
	/// Trigger a new attack
	/// </summary>
	protected override void AttackTrigger()
	{
		base.AttackTrigger();

		// After the base trigger, an empty attack list means no attack starts.
		if (availableAttacks.Count <= 0)
		{
			return;
		}

		// Arm smash starts its coroutine here; spike rise, heavy smash and ring only play an
		// animation, and HornedGiantAnimationEvents then calls SpikeRise, HeavySmashHold or
		// SpawnRing.
		switch (availableAttacks[currAttack])
		{
			case BossAttacks.b1SpikeRise:
				anim.Play("SpikeRise");
				break;
			case BossAttacks.b1ArmSmash:
				StartCoroutine(ArmSmash());
				break;
			case BossAttacks.b1HeavySmash:
				anim.Play("HoldHeavySmash");
				break;
			case BossAttacks.b1Ring:
				anim.Play("StartBulletRing");
				break;
		}
	}

	protected override void StartSecondPhase()
	{
		base.StartSecondPhase();
		// The wall firing loop is started once here and runs until health reaches zero.
		StartCoroutine(ShootWallBullets());
		CreateShootingWalls();
	}

	/// <summary>
	/// Start spike rise corrutine
	/// </summary>
	public void SpikeRise()
	{
		StartCoroutine(SpawnSpikes());
	}

	/// <summary>
	/// Corrutine that spawn spikes around the player taking into account the number of spikes and the delay
	/// </summary>
	IEnumerator SpawnSpikes()
	{
		// Spikes are spread evenly over spikeDuration, e.g. 3 seconds and 6 spikes gives one every
		// 0.5 seconds. With zero spikes the loop is skipped and the attack ends at once.
		float timeBetweenSpikes = spikeDuration / numSpikes;
		audioEntity.Play("spikeStorm");
		for (int i = 0; i < numSpikes; i++)
		{
			// Each spike uses a floor point taken around the player's position at that moment with
			// a 3.0 radius argument, then is set just above the floor.
			Vector3 pos = WorldManager.Instance.GetFloorPoint(RunManager.Instance.GetActivePlayer().GetPosition(), 3.0f, false, false);
			pos.y = 0.1f;
			StartCoroutine(SpawnSpikeRiseMark(pos));
			yield return new WaitForSeconds(timeBetweenSpikes);
		}

		// EndAttack runs once the last mark has started, not after its spike rises, so the last
		// spike still appears spikeDelay later.
		EndAttack();
	}

	/// <summary>
	/// Corrutine that spawn the "danger marks" and then spawn the spike on that position
	/// </summary>
	/// <param name="position">Position to spawn the spike</param>
	IEnumerator SpawnSpikeRiseMark(Vector3 position)
	{
		// The warning particle is scaled by the same spikeSize set on the spike damage source,
		// shown for spikeDelay, then replaced by a pooled spike at the same spot.
		ParticleSystem telegraph = RunManager.Instance.GetParticleManager().GetParticleSystem(spikeRiseMarkId);
		telegraph.transform.position = position;
		telegraph.transform.localScale = Vector3.one * spikeSize;
		telegraph.Play();
		yield return new WaitForSeconds(spikeDelay);
		telegraph.Stop();
		DamageSource spikeRiseDS = RunManager.Instance.GetPoolManager().GetDamageSource(spikeRiseId);
		spikeRiseDS.gameObject.SetActive(true);
		spikeRiseDS.SetPosition(position);
		audioEntity.Play("spikeRise", position);
	}

	/// <summary>
	/// Corrutine that handles the smash attack
	/// </summary>
	public IEnumerator ArmSmash()
	{
		// Phase two doubles the smashes. The attack ends after numSmashes times timeBtwSmashes,
		// e.g. 2 smashes of 1.5 seconds end it after 3 seconds.
		int numSmashes = IsInSecondPhase() ? 2 : 1;
		for (int i = 0; i < numSmashes; i++)
		{
			anim.Play("ArmSmash");
			yield return new WaitForSeconds(timeBtwSmashes);
		}

		EndAttack();
	}

	/// <summary>
	/// Call on set the arm smash balls can be deflected
	/// </summary>
	public void ArmBulletMarker()
	{
		// Each arm rolls independently: red marker means that arm's bullets will be deflectable,
		// yellow means they will not. The flags persist until the next roll, so ArmBulletSmash
		// uses whatever was last rolled.
		rightDeflectable = Random.value < 0.5f;
		leftDeflectable = Random.value < 0.5f;
		if (rightDeflectable)
		{
			redRightMarkerPS.Play();
		}
		else
		{
			yellowRightMarkerPS.Play();
		}

		if (leftDeflectable)
		{
			redLeftMarkerPS.Play();
		}
		else
		{
			yellowLeftMarkerPS.Play();
		}
	}

	/// <summary>
	/// Shoot the balls of an arm smash
	/// </summary>
	/// <param name="rightArm">Shoot the balls of the right arm or the left arm</param>
	public void ArmBulletSmash(bool rightArm)
	{
		// The origin is the chosen arm's red marker position whichever color played, set to fire
		// point height.
		Vector3 bulletPosition = rightArm ? redRightMarkerPS.transform.position : redLeftMarkerPS.transform.position;
		bulletPosition.y = firePoint.position.y;
		audioEntity.Play("bulletSmash", bulletPosition);
		// Bullets fan a full circle starting from firePoint.forward, e.g. 8 bullets sit 45 degrees
		// apart. Each gets its own random speed between speed minus variation and speed plus
		// variation.
		float pieAngle = 360.0f / smashBulletNum;
		for (int i = 0; i < smashBulletNum; i++)
		{
			DamageSource ds = RunManager.Instance.GetPoolManager().GetDamageSource(damageSourceId);
			// A null from the pool skips only that bullet.
			if (ds != null)
			{
				ds.gameObject.SetActive(true);
				float minSpeed = GetCurrentBulletSpeed() - smashBulletSpeedVariation;
				float maxSpeed = GetCurrentBulletSpeed() + smashBulletSpeedVariation;
				ProjectileBehaviour pb = (ProjectileBehaviour) ds;
				Vector3 dir = Quaternion.AngleAxis(pieAngle * i, Vector3.up) * firePoint.forward;
				pb.Shoot(bulletPosition, dir, Random.Range(minSpeed, maxSpeed), GetCurrentDamage(), MutationFamily.None, true);
				pb.ChangeDeflectable(rightArm ? rightDeflectable : leftDeflectable);
			}
		}
	}

	/// <summary>
	/// Prepare heavy smash attack
	/// </summary>
	public void HeavySmashHold()
	{
		StartCoroutine(HeavySmashHoldCoroutine());
	}

	/// <summary>
	/// Corrutine that handles the behaviour of the heavy smash
	/// </summary>
	IEnumerator HeavySmashHoldCoroutine()
	{
		audioEntity.Play("heavySmashCharge");
		List<ParticleSystem> positions = new List<ParticleSystem>();
		// Picks numHeavySmashes marks from a shuffled list. When the index reaches the last mark,
		// the list is reshuffled and scanning restarts, so the count can exceed the number of
		// marks and marks may repeat.
		heavyMarksPS.Shuffle();
		for (int hitCounter = 0, i = 0; i < heavyMarksPS.Count && hitCounter < numHeavySmashes; i++)
		{
			positions.Add(heavyMarksPS[i]);
			hitCounter++;
			if (i == heavyMarksPS.Count - 1)
			{
				i = 0;
				heavyMarksPS.Shuffle();
			}
		}

		// Every chosen mark lights up in order, timeBtwHeavyMarks apart, before any strike; the
		// strikes then follow the same order.
		for (int i = 0; i < positions.Count; i++)
		{
			positions[i].Play();
			yield return new WaitForSeconds(timeBtwHeavyMarks);
		}

		for (int i = 0; i < positions.Count; i++)
		{
			// Moving the look target makes Rotate turn the boss toward this mark. Animations
			// restart at time 0 so repeated strikes replay from the start; the first strike uses
			// FinishHeavySmash and later ones HeavySmash.
			currLookAtPos = positions[i].transform.position;
			if (i == 0)
			{
				anim.Play("FinishHeavySmash", -1, 0.0f);
			}
			else
			{
				anim.Play("HeavySmash", -1, 0.0f);
			}

			yield return new WaitForSeconds(timeBtwHeavySmashes);
		}

		// Facing returns to the arena center before the attack ends; with numHeavySmashes at 0
		// nothing is marked and the attack ends right away.
		currLookAtPos = centerLookPos;
		EndAttack();
	}

	/// <summary>
	/// Call on attack land
	/// </summary>
	public void HeavySmashCollision()
	{
		 heavySmashDS.gameObject.SetActive(true);
		 audioEntity.Play("heavySmash", heavySmashDS.GetPosition());
	}

	/// <summary>
	/// Call when a new bullet ring has to be spawned
	/// </summary>
	public void SpawnRing()
	{
		StartCoroutine(ShootRings());
	}

	/// <summary>
	/// Corrutine that spawns bullet rings taking into account the duration
	/// </summary>
	IEnumerator ShootRings()
	{
		// One ring is fired; ringLoops only divides ringDuration into the duration passed to
		// SetAdditionalMovementDuration, e.g. 6 seconds and 3 loops gives 2. The wait equals the
		// bullets' ringDuration life.
		ShootRing(ringDuration / ringLoops);
		yield return new WaitForSeconds(ringDuration);
		EndAttack();
	}

	/// <summary>
	/// Shoot the bullets of the ring bullet attack
	/// </summary>
	private void ShootRing(float loopDuration)
	{
		// Bullets start 12 units out from the boss at fire point height, move outward along their
		// angle, and use the boss center as their additional movement center.
		float ringRadius = 12.0f;
		int doorCounter = 0;
		float angle = 360.0f / ringNumBullets;
		float doorAngle = 360.0f / ringNumDoors;
		audioEntity.Play("ring");
		for (int i = 0; i < ringNumBullets; i++)
		{
			DamageSource ds = poolManager.GetDamageSource(bulletRingId);
			if (ds != null)
			{
				ds.gameObject.SetActive(true);
				ProjectileBehaviour pb = (ProjectileBehaviour)ds;
				Vector3 firePointCenter = transform.position;
				firePointCenter.y = firePoint.position.y;
				Vector3 dir = Quaternion.AngleAxis(angle * i, Vector3.up) * firePoint.forward;
				pb.Shoot(firePointCenter + dir * ringRadius, dir, GetCurrentBulletSpeed() * ringSpeedMult, GetCurrentDamage(), MutationFamily.None, false);
				pb.SetAdditionalMovementCenter(firePointCenter);
				pb.SetAdditionalMovementDuration(loopDuration);
				// Each door starts at a multiple of doorAngle and covers ringDoorNumBullets
				// deflectable bullets. With 36 bullets (10 degrees), 4 doors (90) and 3 door
				// bullets, 0, 10 and 20 are deflectable. 30 advances doorCounter and its flag is
				// not set here. 40 to 80 are not deflectable, and 90 to 110 form the next door.
				if (angle * i >= doorAngle * doorCounter)
				{
					if (angle * i < doorAngle * doorCounter + angle * ringDoorNumBullets)
					{
						pb.ChangeDeflectable(true);
					}
					else
					{
						doorCounter++;
					}
				}
				else
				{
					pb.ChangeDeflectable(false);
				}
			}
		}
	}

	/// <summary>
	/// Spawn the walls of the second phase
	/// </summary>
	private void CreateShootingWalls()
	{
		// Two walls are turned +wallAngle and -wallAngle from the boss-to-center direction. Each
		// sits at the midpoint of the two radii, e.g. 10 and 20 give 15 units, and faces outward
		// along that direction.
		for (int i = 0; i < 2; i++)
		{
			GameObject obj = Instantiate(wallPrefab, entityRoot);
			Vector3 dir = (centerLookPos - transform.position).normalized;
			dir.y = 0.0f;
			int multiplier = i % 2 == 0 ? 1 : -1;
			dir = Quaternion.AngleAxis(wallAngle * multiplier, Vector3.up) * dir;
			Vector3 pos = transform.position + ((roomInsideRadius + roomOutsideRadius) * 0.5f) * dir;
			obj.transform.SetPositionAndRotation(pos, Quaternion.LookRotation(dir, Vector3.up));
		}
	}

	/// <summary>
	/// Corrutine that shoot the wall bullets. Check that the boss has health to innstantiate more
	/// </summary>
	public IEnumerator ShootWallBullets()
	{
		while (GetCurrentHealth() > 0)
		{
			float waitTime = Random.Range(timeBtwWallMin, timeBtwWallMax);
			yield return new WaitForSeconds(waitTime);

			// decide runs from 0 to 4: 0 or 1 fires only the right wall, 2 or 3 only the left, and
			// 4 fires both.
			int decide = Random.Range(0, 5);

			if (decide < 2 || decide == 4)
			{
				ShootWall(true);
			}

			if (decide >= 2)
			{
				ShootWall(false);
			}
		}
	}

	/// <summary>
	/// Shoots the bullets that spawn around the arena
	/// </summary>
	/// <param name="isRightDir">Used to decide the rotation direction of the bullet wall</param>
	private void ShootWall(bool isRightDir)
	{
		// Bullets step from roomInsideRadius toward roomOutsideRadius in wallNumBullets equal
		// steps, e.g. radii 10 and 20 with 10 bullets put them at 10, 11, up to 19.
		float space = (roomOutsideRadius - roomInsideRadius) / wallNumBullets;
		// The door start is drawn from 0 up to but not including wallNumBullets minus
		// wallDoorNumBullets, e.g. 10 and 3 give starts 0 to 6, so the deflectable run ends by
		// index 8.
		int doorIndex = Random.Range(0, wallNumBullets - wallDoorNumBullets);
		for (int i = 0; i < wallNumBullets; i++)
		{
			DamageSource ds = poolManager.GetDamageSource(rotatingBulletId);
			if (ds != null)
			{
				ds.gameObject.SetActive(true);
				ProjectileBehaviour pb = (ProjectileBehaviour)ds;
				Vector3 pos = transform.position;
				pos.y = firePoint.position.y;
				Vector3 dir = (centerLookPos - transform.position).normalized;
				dir.y = 0.0f;
				// The line is turned wallAngle minus 7 degrees to the chosen side, and the right
				// side gets a negative speed.
				dir = Quaternion.AngleAxis((wallAngle - 7.0f) * (isRightDir ? 1 : -1), Vector3.up) * dir;
				pos += dir * (roomInsideRadius + space * i);
				pb.Shoot(pos, dir, GetCurrentBulletSpeed() * wallBulletSpeedMult * (isRightDir ? -1 : 1), GetCurrentDamage(), MutationFamily.None, false);
				pb.ChangeDeflectable(i >= doorIndex && i < doorIndex + wallDoorNumBullets);
			}
		}
	}
}
