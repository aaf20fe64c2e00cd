/*
 * Fires a two-part spread toward the target: numAreas pooled area projectiles, then numProj pooled
 * bullets. Each shot is aimed at a random angle inside its own equal slice of the total fan angle.
 * Start creates one area prefab instance and registers it with the pool manager. It keeps the
 * returned id for Shoot and for removal in RemoveAnyActiveRef. All tuning values are read from
 * fixed slots of enemyData.variables.
 */
using UnityEngine;

public class ATRobot : EnemyBehaviour {
	[Header("AT-ROBOT")]
	[SerializeField] private GameObject areaDS;

	private float tickTime;
	private float range;
	private int numAreas;
	private float areaSpeed;
	private float angle;
	private int numProj;
	private int areaId;

	protected override void Start() {
		base.Start();
		var area = Instantiate(areaDS, entityRoot).GetComponent<DamageSource>();
		poolManager.AddDamageSource(area.gameObject, 3);
		areaId = area.GetId();
	}

	protected override void RemoveAnyActiveRef() {
		base.RemoveAnyActiveRef();
		poolManager.RemoveDamageSource(areaId);
	}

	protected override void GetStatsData() {
		base.GetStatsData();
		tickTime = enemyData.variables[0];
		range = enemyData.variables[1];
		// Float slots are truncated to whole counts by the int casts.
		numAreas = (int)enemyData.variables[2];
		areaSpeed = enemyData.variables[3];
		angle = enemyData.variables[4];
		numProj = (int)enemyData.variables[5];
	}

	public override void Shoot() {
		base.Shoot();
		var direction = (target - transform.position).normalized;

		// With angle 90 and numAreas 3, the slices are -45..-15, -15..15 and 15..45 degrees, with
		// one shot in each; a count of zero skips the loop.
		var angle2 = angle / numAreas;
		var minAngle = angle * -0.5f;
		for (var i = 0; i < numAreas; i++) {
			var min = minAngle + angle2 * i;
			var shotDirection = Quaternion.AngleAxis(Random.Range(min, min + angle2), Vector3.up) * direction;

			var area = (ProjectileBehaviour)poolManager.GetDamageSource(areaId);
			area.gameObject.SetActive(true);
			area.SetTickTime(tickTime);
			area.SetSize(range);
			area.Shoot(firePoint.position, shotDirection, areaSpeed, GetCurrentDamage());
		}

		angle2 = angle / numProj;
		minAngle = angle * -0.5f;
		for (var i = 0; i < numProj; i++) {
			var min = minAngle + angle2 * i;
			var shotDirection = Quaternion.AngleAxis(Random.Range(min, min + angle2), Vector3.up) * direction;

			var bullet = (ProjectileBehaviour)poolManager.GetDamageSource(damageSourceId);
			bullet.gameObject.SetActive(true);
			bullet.Shoot(firePoint.position, shotDirection, GetCurrentBulletSpeed(), GetCurrentDamage());
		}

		EndAttack();
	}
}
