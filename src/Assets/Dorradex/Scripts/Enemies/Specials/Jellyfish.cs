/*
 * Splits jellyfish behaviour by size. A Big one spawns Medium copies on a timer, up to maxSpawned,
 * and frees a slot when one of them dies. A Medium one spawns two Small ones on death, and Medium
 * and Small ones carry a damage area. Init scales health down and speed up by the size index times
 * the configured percentages. The death subscription is made in Awake and removed in OnDestroy.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

public class Jellyfish : EnemyBehaviour {
	[Header("JELLYFISH")]
	[SerializeField] private JellySize size;
	[SerializeField] private GameObject mediumJellyPrefab;
	[SerializeField] private GameObject smallJellyPrefab;
	[SerializeField] private GameObject spawnPS;
	[SerializeField] private AreaBehaviour area;

	private float areaSize = 0;
	private int speedIncPerc;
	private int healthRedPerc = 0;
	private float spwanTime;
	private int maxSpawned;
	private List<EnemyBehaviour> jellySpawned;
	private float timer;

	public enum JellySize { Big, Medium, Small };

	protected override void Awake() {
		base.Awake();
		eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
	}

	protected override void GetStatsData() {
		base.GetStatsData();
		// The list is rebuilt each time stats are read, so tracking of spawned jellies starts
		// empty.
		jellySpawned = new List<EnemyBehaviour>();

		areaSize = enemyData.variables[0];
		speedIncPerc = (int)enemyData.variables[1];
		healthRedPerc = (int)enemyData.variables[3];
		spwanTime = enemyData.variables[4];
		maxSpawned = (int)enemyData.variables[5];
		area.SetTickTime(0);
		area.SetSize(areaSize);
	}

	public override void Init() {
		base.Init();
		UpdateValues();
	}

	protected override void UpdateBehaviour() {
		SpotTarget();
		if (size == JellySize.Big) {
			// The timer keeps counting at the cap, but a tracked jelly's death resets it, so the
			// next spawn waits a full spwanTime.
			if ((timer += Time.deltaTime) > spwanTime &&  jellySpawned.Count < maxSpawned) {
				var jelly = Instantiate(mediumJellyPrefab, entityRoot).GetComponent<EnemyBehaviour>();
				// The new jelly is placed at a WorldManager floor point near this one,
				// initialised, then registered with the wave manager.
				jelly.transform.position = WorldManager.Instance.GetFloorPoint(transform.position, 3f, true);
				jelly.Init();
				WorldManager.Instance.GetWaveManager().AddEnemy(jelly);
				jellySpawned.Add(jelly);

				timer = 0;
			}
		}
		if (IsPathCompleted()) Move();
		Rotate();
	}

	protected override void Move() {
		if (basicStats.canMove) {
			if (targetSpotted || followingTarget) {
				UpdatePath(true, false);
			} else if ((idleTimer -= Time.deltaTime) <= 0) {
				UpdatePath();
				idleTimer = Random.Range(MinIdleTime, MaxIdleTime);
			}
		}
	}

	private void OnEnemyDeath(OnEnemyDeath eventData) {
		if (eventData.Enemy.GetEnemyType() == EnemyType.Jellyfish) {
			// The cast relies on every enemy reporting the Jellyfish type being a Jellyfish.
			var jelly = (Jellyfish)eventData.Enemy;
			// Every jelly receives each event, but only a Big one frees a slot, and only for
			// jellies in its own list.
			if (size == JellySize.Big && jellySpawned.Contains(jelly)) {
				jellySpawned.Remove(jelly);
				timer = 0;
			}
		}
	}

	public override void KillEnemy(DamageSource ds) {
		base.KillEnemy(ds);
		if (size == JellySize.Medium) {
			for (int i = 0; i < 2; i++) {
				var jelly = Instantiate(smallJellyPrefab, entityRoot).GetComponent<EnemyBehaviour>();
				jelly.transform.position = WorldManager.Instance.GetFloorPoint(transform.position, 3f, true);
				jelly.Init();
				WorldManager.Instance.GetWaveManager().AddEnemy(jelly);
			}
		}
	}

	private void UpdateValues() {
		// Health
		basicStats.health -= basicStats.health * (healthRedPerc * (int)size) * 0.01f;
		basicStats.currentHealth = basicStats.health;
		// Speed
		IncreaseSpeed(speedIncPerc * (int)size);
		// Area
		area.gameObject.SetActive(size != JellySize.Big);
		spawnPS.SetActive(size != JellySize.Small);
		// Bar Hud
		enemyHud.InitEnemyBar(this);
	}

	public JellySize GetSize() {
		return size;
	}
}
