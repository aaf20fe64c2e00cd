using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dorradex.Managers;
using DorradexExample;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;
using Scene = Dorradex.Managers.Scene;

public class EnemyTests {
	// A standard run from the start, into a world (World1 unless named) as its selector does; the player stands in the initial room.
	static PlayerBehaviour EnterWorld (Scene world = Scene.World1) {
		StartRun(GameMode.Standard);
		PressAnyKey(); // past the RunHub's first dialog
		RunManager.Instance.LoadWorld(world, 0.1f);
		Host.Frames(2f);
		return RunManager.Instance.GetActivePlayer();
	}

	// A new game from the start, a run of the mode launched.
	static void StartRun (GameMode mode) {
		Game.StartNew();
		Host.Frames(4f);
		Host.App.GetInputManager().SwitchInputMap("None");
		Host.App.SetGameMode(mode);
		Host.App.Load(Scene.Run);
		Host.Frames(4f);
	}

	// Into the world's boss or miniboss room; the player walks into its cutscene trigger and the battle starts.
	static BossRoomController EnterBossRoom (PlayerBehaviour player, RoomType type) {
		WorldManager.Instance.TeleportToRoom(WorldManager.Instance.GetRandomRoom(type), RewardItemType.None);
		Host.Frames(2f);
		BossRoomController room = (BossRoomController)WorldManager.Instance.GetActiveRoom();
		WalkIn(player, room);
		Host.Frames(5f);
		return room;
	}

	// The player walks into the boss room's cutscene trigger (the start's contacts meet them).
	static void WalkIn (PlayerBehaviour player, BossRoomController room) {
		player.SetPosition(((Collider)Host.Get(room, "cutsceneTrigger")).transform.position);
		Host.Frames(0.1f);
	}

	// Frames with the player standing still at the room's centre.
	static void Frames (PlayerBehaviour player, float seconds) {
		for (float t = 0; t < seconds; t += 1 / 60f) {
			player.transform.position = Vector3.zero;
			Host.Frames(1 / 60f);
		}
	}

	// As the wave manager does: pooled from the library, placed by an enemy spawn, added to the wave.
	static EnemyBehaviour Spawn (EnemyType type, Vector3 position, EnemyDifficulty difficulty = EnemyDifficulty.Normal) {
		EnemyBehaviour enemy = Object.Instantiate(Host.EnemyPrefabs[(int)type], WorldManager.Instance.GetEnemyRoot()).GetComponent<EnemyBehaviour>();
		enemy.DisableEntity();
		enemy.SetDifficulty(difficulty);
		GameObject spawn = new GameObject("EnemySpawn");
		spawn.transform.position = position;
		spawn.AddComponent<EnemySpawn>().CreateEnemy(enemy);
		WorldManager.Instance.GetWaveManager().AddEnemy(enemy);
		return enemy;
	}

	// The host's physics: a damage source's trigger meets a collider.
	static void Hit (DamageSource ds, Collider hitbox) =>
		typeof(DamageSource).GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ds, new object[] { hitbox });

	static BoomerangBehaviour Boomerang (PlayerBehaviour player) {
		Eradicator eradicator = (Eradicator)player;
		if (!eradicator.GetBoomerangs().Any(b => b.gameObject.activeInHierarchy)) eradicator.Attack();
		return eradicator.GetBoomerangs().First(b => b.gameObject.activeInHierarchy);
	}

	static bool Spotted (EnemyBehaviour enemy) => (bool)Host.Get(enemy, "targetSpotted");

	[Fact]
	public void RegularEnemiesSeeActThroughTheirAnimationEventsTakeThePlayersDamageAndDie () {
		PlayerBehaviour player = EnterWorld();
		EventManager bus = Host.App.GetEventManager();
		var shots = new List<int>();
		var deaths = new List<EnemyBehaviour>();
		bus.Subscribe<OnProjectileShot>(e => shots.Add(e.Projectile.GetId()));
		bus.Subscribe<OnEnemyDeath>(e => deaths.Add(e.Enemy));

		EnemyBehaviour fred = Spawn(EnemyType.Fred, new Vector3(0, 0, 9));
		EnemyBehaviour spiky = Spawn(EnemyType.Spiky, new Vector3(4, 0, 4));
		EnemyBehaviour hive = Spawn(EnemyType.Hive, new Vector3(-7, 0, 7));
		EnemyBehaviour bomb = Spawn(EnemyType.ExplosiveBot, new Vector3(0, 0, -5));
		Frames(player, 2f);
		Assert.True(Spotted(fred) && Spotted(spiky));
		Frames(player, 9f);

		Assert.Contains(fred.GetDamageSourceId(), shots);
		Assert.Contains(spiky.GetDamageSourceId(), shots);
		Assert.Contains(WorldManager.Instance.GetWaveManager().GetActiveEnemies(), e => e.GetEnemyType() == EnemyType.Larve && e.IsMinion());
		Assert.Contains(bomb, deaths);
		Assert.False(bomb.gameObject.activeSelf);

		Hit(Boomerang(player), hive.GetHitBox());
		Host.Frames(0.5f);
		float damage = hive.GetMaxHealth() - hive.GetCurrentHealth();
		Assert.True(damage > 0);
		EnemyHud hud = (EnemyHud)Host.Get(hive, "enemyHud");
		Assert.Equal(hive.GetCurrentHealth() / hive.GetMaxHealth(), ((Image)Host.Get(hud, "healthBar")).fillAmount, 3);
		Assert.Contains(Object.FindObjectsOfType<DamageNumber>(), n => n.gameObject.activeSelf && ((TMPro.TextMeshPro)Host.Get(n, "damageNum")).text == ((int)damage).ToString());

		for (int i = 0; i < 50 && hive.GetCurrentHealth() > 0; i++) {
			Hit(Boomerang(player), hive.GetHitBox());
			Host.Frames(0.3f);
		}
		Host.Frames(0.1f);
		Assert.Contains(hive, deaths);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void BossRoomTriggerStartsTheBattleTheBarFollowsItsHealthAndItsDeathFinishesItWithRewards () {
		PlayerBehaviour player = EnterWorld();
		EventManager bus = Host.App.GetEventManager();
		var events = new List<string>();
		bus.Subscribe<OnBossBattleStarted>(e => events.Add("started " + e.Boss.GetEnemyType()));
		bus.Subscribe<OnBossBattleFinished>(e => events.Add("finished " + e.Boss.GetEnemyType()));
		WorldManager world = WorldManager.Instance;
		world.TeleportToRoom(world.GetRandomRoom(RoomType.Miniboss), RewardItemType.Attribute);
		Frames(player, 2f);
		BossRoomController room = (BossRoomController)world.GetActiveRoom();
		List<Boss> bosses = (List<Boss>)Host.Get(room, "bosses");
		Assert.All(bosses, b => Assert.False(b.gameObject.activeSelf));

		WalkIn(player, room);
		Frames(player, 4f);
		Assert.Equal(new[] { "started Bastion" }, events);
		Assert.All(bosses, b => Assert.True(b.gameObject.activeSelf && b.CanReceiveDamage()));
		MoreMountains.Tools.MMProgressBar bar = (MoreMountains.Tools.MMProgressBar)Host.Get(RunManager.Instance.GetUIManager().GetHudUI(), "bossHealthBar");
		Assert.Equal(1f, bar.BarProgress);

		Hit(Boomerang(player), bosses[0].GetHitBox());
		Frames(player, 0.2f);
		float total = bosses.Sum(b => b.GetMaxHealth());
		Assert.True(bosses[0].GetCurrentHealth() < bosses[0].GetMaxHealth());
		Assert.Equal(bosses.Sum(b => b.GetCurrentHealth()) / total, bar.BarProgress, 3);

		Defeat(player, () => events.Contains("finished Bastion"));
		Frames(player, 1f);
		Assert.Equal(new[] { "started Bastion", "finished Bastion" }, events);
		Assert.Contains(Object.FindObjectsOfType<RewardOrb>(), o => o.gameObject.activeInHierarchy);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void McQueenAndRoboBotAttackThroughTheirClipEvents () {
		PlayerBehaviour player = EnterWorld();
		var shots = new List<int>();
		Host.App.GetEventManager().Subscribe<OnProjectileShot>(e => shots.Add(e.Projectile.GetId()));
		foreach (EnemyType type in new[] { EnemyType.McQueen, EnemyType.RoboBoss }) {
			RoomController prefab = Object.Instantiate(Host.Room(type)).GetComponent<RoomController>();
			prefab.Clear();
			prefab.SetRoomType(RoomType.Boss);
			WorldManager.Instance.TeleportToRoom(prefab, RewardItemType.None);
			Frames(player, 1f);
			BossRoomController room = (BossRoomController)WorldManager.Instance.GetActiveRoom();
			WalkIn(player, room);
			Boss boss = ((List<Boss>)Host.Get(room, "bosses"))[0];
			System.Func<bool> attacked = () => shots.Contains(boss.GetDamageSourceId())
				&& (type == EnemyType.McQueen || WorldManager.Instance.GetWaveManager().GetActiveEnemies().Any(e => e.GetEnemyType() == EnemyType.ExplosiveBot));
			for (int i = 0; i < 50 && !attacked(); i++) Frames(player, 0.5f);
			Assert.True(attacked());
		}
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void FreezeFromThePlayersHitSlowsTheEnemyShowsItsIconAndWearsOff () {
		PlayerBehaviour player = EnterWorld();
		var applied = new List<Effect>();
		Host.App.GetEventManager().Subscribe<OnEnemyAlteredStateApplied>(e => applied.Add(e.AlteredState));
		EnemyBehaviour dummy = Spawn(EnemyType.DummyBot, new Vector3(0, 0, 8));
		Frames(player, 1.5f);
		EnemyAlteredStates states = dummy.GetAlteredStates();
		GameObject icon = ((List<AlteredStateInfo>)Host.Get(Host.Get(dummy, "enemyHud"), "alteredStates")).First(i => i.effect == Effect.Freeze).gameObject;

		for (int i = 0; i < 100 && !states.IsFrozen; i++) {
			BoomerangBehaviour boomerang = Boomerang(player);
			boomerang.ChangeEffect(Effect.Freeze);
			Hit(boomerang, dummy.GetHitBox());
			Host.Frames(0.05f);
		}
		Assert.True(states.IsFrozen);
		Assert.Equal(new[] { Effect.Freeze }, applied);
		Assert.Equal(-50, dummy.GetBasicStats().speedIncrement);
		Assert.Equal(-30, dummy.GetBasicStats().bulletSpeedIncrement);
		Assert.True(icon.activeSelf);

		Frames(player, 2.2f);
		Assert.False(states.IsFrozen);
		Assert.Equal(0, dummy.GetBasicStats().speedIncrement);
		Assert.False(icon.activeSelf);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void EnemiesSeeTheTargetInTheirConeAndRangeAfterTheDelayUnlessAnObstacleStandsBetween () {
		PlayerBehaviour player = EnterWorld();
		EnemyBehaviour fred = Spawn(EnemyType.Fred, new Vector3(0, 0, 8));
		Frames(player, 1.1f);
		fred.SetCanMove(false);
		fred.SetCanRotate(false);
		GameObject wall = new GameObject("Wall", typeof(BoxCollider)) { layer = LayerMask.NameToLayer("Obstacles") };
		wall.transform.position = fred.transform.position * 0.5f;
		Frames(player, 1f);
		Assert.False(Spotted(fred));

		wall.SetActive(false);
		Frames(player, 0.3f);
		Assert.False(Spotted(fred));
		Frames(player, 0.4f);
		Assert.True(Spotted(fred));

		fred.GetRotationRoot().localRotation = Quaternion.LookRotation(fred.transform.position);
		Frames(player, 0.1f);
		Assert.False(Spotted(fred));
		fred.GetRotationRoot().localRotation = Quaternion.LookRotation(-fred.transform.position);
		fred.transform.position *= 2.5f;
		Frames(player, 1f);
		Assert.False(Spotted(fred));
	}

	[Fact]
	public void EnemiesTakeOnlyThePlayersDamageOnceSpawnedAndDieOnce () {
		PlayerBehaviour player = EnterWorld();
		var deaths = new List<EnemyBehaviour>();
		Host.App.GetEventManager().Subscribe<OnEnemyDeath>(e => deaths.Add(e.Enemy));
		EnemyBehaviour fred = Spawn(EnemyType.Fred, new Vector3(0, 0, 8));
		Frames(player, 0.5f);
		Hit(Boomerang(player), fred.GetHitBox());
		Frames(player, 0.8f);
		Assert.Equal(fred.GetMaxHealth(), fred.GetCurrentHealth());

		ProjectileBehaviour bullet = (ProjectileBehaviour)RunManager.Instance.GetPoolManager().GetDamageSource(fred.GetDamageSourceId());
		bullet.gameObject.SetActive(true);
		bullet.Shoot(Vector3.zero, Vector3.forward, 1, 50);
		Hit(bullet, fred.GetHitBox());
		Frames(player, 0.1f);
		Assert.Equal(fred.GetMaxHealth(), fred.GetCurrentHealth());

		fred.ReduceDamageTaken(50);
		fred.ForceReceiveDamage(101);
		Assert.Equal(fred.GetMaxHealth() - 50, fred.GetCurrentHealth());
		fred.ForceReceiveDamage(fred.GetMaxHealth() * 2);
		fred.ForceReceiveDamage(10);
		Frames(player, 0.1f);
		Assert.Equal(0, fred.GetCurrentHealth());
		Assert.Equal(new[] { fred }, deaths);
	}

	[Fact]
	public void ElitesVirusStrainsAndWorldsCompletedRaiseTheStatsOfRegularEnemiesOnly () {
		PlayerBehaviour player = EnterWorld();
		EnemyBehaviour normal = Spawn(EnemyType.Fred, new Vector3(-4, 0, 8));
		EnemyBehaviour elite = Spawn(EnemyType.Fred, new Vector3(4, 0, 8), EnemyDifficulty.Elite);
		Assert.Equal(300, normal.GetMaxHealth());
		Assert.Equal(450, elite.GetMaxHealth());
		EnemyHud hud = (EnemyHud)Host.Get(elite, "enemyHud");
		Assert.Equal((Color)Host.Get(hud, "eliteColor"), ((Image)Host.Get(hud, "healthBarColor")).color);

		Host.App.SetVirusStrainLvl(2);
		RunManager.Instance.SetWorldsCompleted(1);
		EnemyBehaviour strained = Spawn(EnemyType.Fred, new Vector3(0, 0, 8));
		Assert.Equal(300 * 1.2f * 1.2f, strained.GetMaxHealth(), 3);
		Assert.Equal(10 * 1.15f * 1.2f, strained.GetBasicStats().damage, 3);
		Assert.Equal(8 * 1.05f, strained.GetBasicStats().bulletSpeed, 3);
		Frames(player, 0.1f);
		Assert.Empty(EngineHost.Exceptions);
	}

	// Kills what the player can hit, one at a time, until the battle finishes (the Crystal Shell hides while its eyes live).
	static void Defeat (PlayerBehaviour player, System.Func<bool> finished) {
		for (int i = 0; i < 60 && !finished(); i++) {
			EnemyBehaviour enemy = WorldManager.Instance.GetWaveManager().GetActiveEnemies().FirstOrDefault(e => e.gameObject.activeSelf && e.CanReceiveDamage());
			if (enemy != null) enemy.ForceReceiveDamage(enemy.GetMaxHealth());
			Frames(player, 0.5f);
		}
	}


	static void PressAnyKey () {
		UnityEngine.Input.SetKey(KeyCode.Space, true);
		Host.Frames(1 / 60f);
		UnityEngine.Input.SetKey(KeyCode.Space, false);
	}

	[Fact]
	public void FinalWorldFromTheRunHubCapsuleItsCorruptedFollowsTheCrystalShellAndItsDeathEndsTheRun () {
		Game.StartNew();
		Host.Frames(4f);
		Host.App.GetProgressionManager().GetDataToSave().stage = (int)GameStage.Two;
		Host.App.GetProgressionManager().SetNarrativeToShown(4);
		Host.App.GetInputManager().SwitchInputMap("None");
		Host.App.SetGameMode(GameMode.Standard);
		Host.App.Load(Scene.Run);
		Host.Frames(4f);
		RunManager.Instance.SetWorldsCompleted(3);
		RunManager.Instance.LoadWorld(Scene.RunHub, 0.1f);
		Host.Frames(3f);
		Interact(Object.FindObjectsOfType<WorldSelector>().First(s => (Scene)Host.Get(s, "scene") == Scene.WorldFinal));
		Host.Frames(4f);
		Assert.Empty(EngineHost.Exceptions);
		PlayerBehaviour player = RunManager.Instance.GetActivePlayer();
		var events = new List<string>();
		EventManager bus = Host.App.GetEventManager();
		bus.Subscribe<OnBossBattleFinished>(e => events.Add("finished " + e.Boss.GetEnemyType()));
		bus.Subscribe<OnRunCompleted>(e => events.Add("run completed"));

		WorldManager.Instance.TeleportToRoom(WorldManager.Instance.GetRandomRoom(RoomType.Boss), RewardItemType.None);
		Frames(player, 1f);
		BossRoomController room = (BossRoomController)WorldManager.Instance.GetActiveRoom();
		Assert.IsType<FinalBossRoomController>(room);
		WalkIn(player, room);
		Frames(player, 4f);
		Defeat(player, () => events.Contains("finished CrystalShell"));
		Frames(player, 2f);
		PressAnyKey();
		Frames(player, 5f);
		Boss corrupted = ((List<Boss>)Host.Get(room, "bosses"))[1];
		Assert.True(corrupted.gameObject.activeSelf && corrupted.CanReceiveDamage());
		Defeat(player, () => events.Contains("finished Corrupted"));
		Frames(player, 2f);
		PressAnyKey();
		Frames(player, 4f);
		Assert.Equal(new[] { "finished CrystalShell", "finished Corrupted", "run completed" }, events);
	}

	[Fact]
	public void BossRushTakesItsBossRoomsInTurnAndItsSecondStageBringsTheShopReward () {
		StartRun(GameMode.BossRush);
		Host.Frames(2f);
		PlayerBehaviour player = RunManager.Instance.GetActivePlayer();
		var events = new List<string>();
		Host.App.GetEventManager().Subscribe<OnBossBattleFinished>(e => events.Add(e.Boss.GetEnemyType().ToString()));
		Interact(Object.FindObjectOfType<ExitRoomInteractiveObject>());
		Host.Frames(3f);
		TreeMapManager map = RunManager.Instance.GetTreeMapManager();
		BossRushManager rush = Object.FindObjectOfType<BossRushManager>();

		for (int battle = 1; battle <= 2; battle++) {
			Click(map.GetCurrentNode().GetConnectedNodes()[0]);
			Frames(player, 3f);
			BossRoomController room = (BossRoomController)WorldManager.Instance.GetActiveRoom();
			WalkIn(player, room);
			Frames(player, 5f);
			Defeat(player, () => events.Count == battle);
			Frames(player, 4f);
		}
		Assert.Equal(2, events.Count);
		Assert.Equal((1, 1), (rush.MiniBossDefeated, rush.BossDefeated));
		Assert.Equal(BossRushStage.Stage2, rush.Stage);
		Assert.Equal(1, RunManager.Instance.GetWorldsCompleted());

		Click(map.GetCurrentNode().GetConnectedNodes()[0]);
		Frames(player, 3f);
		Assert.Equal(RoomType.Shop, WorldManager.Instance.GetActiveRoom().GetRoomType());
		Assert.Contains(Object.FindObjectsOfType<RewardOrb>(), o => o.gameObject.activeInHierarchy && o.transform.parent == WorldManager.Instance.GetEnemyRoot());
	}

	// The rush's tree node by node, each room's battle counted by the manager: four stages of miniboss, boss and shop lead
	// to the final room, each stage with rooms of its own.
	[Fact]
	public void BossRushTreeLeadsThroughFourStagesToTheFinalRoom () {
		StartRun(GameMode.BossRush);
		Host.Frames(2f);
		TreeMapNode node = RunManager.Instance.GetTreeMapManager().GetCurrentNode();
		var rooms = new List<RoomController>();
		while (node.GetConnectedNodes().Count > 0) {
			node = node.GetConnectedNodes()[0];
			rooms.Add(WorldManager.Instance.GetRandomRoom(node.GetRoomType()));
			if (rooms.Last() is BossRoomController room) Host.App.GetEventManager().Publish(new OnBossBattleFinished(((List<Boss>)Host.Get(room, "bosses"))[0]));
			Host.Frames(0.1f);
		}
		Assert.Equal(BossRushStage.Stage5, Object.FindObjectOfType<BossRushManager>().Stage);
		Assert.IsType<FinalBossRoomController>(rooms.Last());
		Assert.Equal(9, rooms.OfType<BossRoomController>().Distinct().Count());
		Assert.Empty(EngineHost.Exceptions);
	}

	// A new game's first world, room by room to its boss; the hunter waits by the exit pod, its dialog brings the orb, and
	// once the orb is taken the pod leaves for the run hub.
	[Fact]
	public void NewGamesFirstBossLeadsThroughTheHuntersDialogAndOrbToTheCapsuleBackToTheRunHub () {
		StartRun(GameMode.Standard);
		PressAnyKey();
		Host.Frames(1f);
		Interact(Object.FindObjectsOfType<WorldSelector>().First(s => (Scene)Host.Get(s, "scene") == Scene.World1));
		Host.Frames(6f);
		Interact(Object.FindObjectOfType<ExitRoomInteractiveObject>());
		Host.Frames(3f);
		TreeMapManager map = RunManager.Instance.GetTreeMapManager();
		while (map.GetCurrentNode().GetConnectedNodes()[0].GetRoomType() != RoomType.Boss) {
			Click(map.GetCurrentNode().GetConnectedNodes().First(n => n.GetRoomType() == RoomType.Cells && !n.HasAnomaly()));
			Host.Frames(4f);
			for (int i = 0; i < 30 && Object.FindObjectOfType<RewardOrb>() == null; i++) {
				foreach (EnemyBehaviour enemy in WorldManager.Instance.GetWaveManager().GetActiveEnemies().ToList()) enemy.ForceReceiveDamage(100000);
				Host.Frames(1f);
			}
			Interact(Object.FindObjectOfType<RewardOrb>());
			Host.Frames(5f);
		}
		Click(map.GetCurrentNode().GetConnectedNodes()[0]);
		Host.Frames(3f);
		BossRoomController room = (BossRoomController)WorldManager.Instance.GetActiveRoom();
		PlayerBehaviour player = RunManager.Instance.GetActivePlayer();
		WalkIn(player, room);
		Host.Frames(5f);
		foreach (Boss boss in (List<Boss>)Host.Get(room, "bosses")) boss.ForceReceiveDamage(boss.GetMaxHealth());
		Host.Frames(3f);
		Assert.Null(Object.FindObjectOfType<RewardOrb>());

		Interact(Object.FindObjectsOfType<InteractiveDialog>().Single(d => d.gameObject.activeInHierarchy));
		Host.Frames(1f);
		PressAnyKey();
		Host.Frames(1f);
		Assert.True(Host.App.GetProgressionManager().IsNarrativeShown(11));
		RewardOrb orb = Object.FindObjectOfType<RewardOrb>();
		Assert.Equal(RewardItemType.Nucleolus, orb.GetRewardType());
		Interact(orb);
		Host.Frames(2f);
		Host.Click(RunManager.Instance.GetDnaBoardManager().GetDnaBoardUIManager().GetMutationSelection(), "discardButton");
		Host.Frames(1f);
		Interact(Object.FindObjectOfType<RecallCapsule>());
		Host.Frames(6f);
		Assert.Equal(Scene.RunHub, Host.App.GetCurrentAdditiveScene());
		Assert.Equal(1, RunManager.Instance.GetWorldsCompleted());
		Assert.Empty(EngineHost.Exceptions);
	}

	// Standing by each enemy that slows or poisons (it holds its ground) until its effect lands: the blood leech's tongue,
	// the creeper's cobwebs, the puddle of the ermit hit in its shell.
	[Fact]
	public void TonguesCobwebsAndPuddlesSlowAndPoisonThePlayer () {
		PlayerBehaviour player = EnterWorld();
		PlayerAlteredStates states = player.GetAlteredStates();
		foreach (EnemyType type in new[] { EnemyType.BloodLeech, EnemyType.Creeper, EnemyType.Ermit }) {
			EnemyBehaviour enemy = Spawn(type, new Vector3(0, 0, 3.5f));
			enemy.transform.position = new Vector3(0, 0, 3.5f);
			enemy.GetRotationRoot().localRotation = Quaternion.LookRotation(-Vector3.forward);
			enemy.SetCanMove(false);
			enemy.SetCanRotate(false);
			Vector3 stand = Vector3.zero;
			bool landed = false;
			for (int i = 0; i < 900 && !landed; i++) {
				player.transform.position = stand;
				Host.Frames(1 / 60f);
				if (type == EnemyType.Ermit && (bool)Host.Get(enemy, "isHiding") && stand == Vector3.zero) {
					stand = enemy.transform.position + Vector3.right;
					Hit(Boomerang(player), enemy.GetHitBox());
				}
				landed = type == EnemyType.Ermit ? states.IsPoisoned : states.IsSlowed;
			}
			Assert.True(landed, type.ToString());
			enemy.ForceReceiveDamage(100000);
			Frames(player, 3f);
			Assert.False(states.IsSlowed || states.IsPoisoned);
		}
		Assert.Empty(EngineHost.Exceptions);
	}

	// The player's volatile effect: when it ends, the blast hurts the enemies beside it.
	[Fact]
	public void VolatileEnemysBlastHurtsItsNeighbours () {
		PlayerBehaviour player = EnterWorld();
		EnemyBehaviour volatileOne = Spawn(EnemyType.DummyBot, new Vector3(0, 0, 8)), neighbour = Spawn(EnemyType.DummyBot, new Vector3(1.5f, 0, 8));
		volatileOne.SetCanMove(false);
		neighbour.SetCanMove(false);
		volatileOne.transform.position = new Vector3(0, 0, 8);
		neighbour.transform.position = new Vector3(1.5f, 0, 8);
		Frames(player, 1f);
		var blasts = Heard<OnVolatileExplode>();
		volatileOne.GetAlteredStates().ApplyVolatile(true);
		Frames(player, 3.5f);
		Assert.Single(blasts);
		Assert.True(neighbour.GetCurrentHealth() < neighbour.GetMaxHealth());
		Assert.Empty(EngineHost.Exceptions);
	}

	// World2's boss: the toxic tentacles die, their shooting tentacles drowned for its bullet wave, hidden for its island
	// dodge, killed and respawned on the way, and the battle finishes.
	[Fact]
	public void ToxicTentaclesBattleFinishes () {
		PlayerBehaviour player = EnterWorld(Scene.World2);
		var finished = Heard<OnBossBattleFinished>();
		player.SetGodMode(true);
		Boss tentacles = ((List<Boss>)Host.Get(EnterBossRoom(player, RoomType.Boss), "bosses"))[0];
		System.Func<string> attack = () => {
			var attacks = (System.Collections.IList)Host.Get(tentacles, "availableAttacks");
			int current = (int)Host.Get(tentacles, "currAttack");
			return current < attacks.Count ? attacks[current].ToString() : "";
		};
		for (int i = 0; i < 120 && attack() != "b2BulletWave"; i++) Frames(player, 0.5f);
		for (int i = 0; i < 120 && attack() != "b2IslandDodge"; i++) Frames(player, 0.5f); // its shooting tentacles alive
		Frames(player, 0.5f);
		var spawns = (List<Transform>)Host.Get(tentacles, "availableSpawns");
		Assert.Equal(spawns.Distinct().Count(), spawns.Count); // no spawn freed twice as they hide for the dodge
		for (int i = 0; i < 120 && tentacles.GetCurrentHealth() > 0; i++) {
			Frames(player, 0.5f);
			if (i % 4 == 0) foreach (EnemyBehaviour e in WorldManager.Instance.GetWaveManager().GetActiveEnemies().ToList()) if (e != tentacles && e.CanReceiveDamage()) e.ForceReceiveDamage(10000);
			if (i % 4 == 2 && tentacles.CanReceiveDamage()) tentacles.ForceReceiveDamage(tentacles.GetMaxHealth() * 0.1f);
		}
		Frames(player, 2f);
		Assert.Single(finished);
		Assert.Empty(EngineHost.Exceptions);
	}

	// World2's miniboss: the serpent can be hit again once its second phase has started, and dies.
	[Fact]
	public void SerpentsSecondPhaseEndsAndItsBattleFinishes () {
		PlayerBehaviour player = EnterWorld(Scene.World2);
		var finished = Heard<OnBossBattleFinished>();
		Boss serpent = ((List<Boss>)Host.Get(EnterBossRoom(player, RoomType.Miniboss), "bosses"))[0];
		serpent.ForceReceiveDamage(serpent.GetMaxHealth() * 0.6f);
		for (int i = 0; i < 60 && !serpent.IsInSecondPhase(); i++) Frames(player, 0.5f); // once its attack is over
		Frames(player, 1f);
		Assert.True(serpent.IsInSecondPhase() && serpent.CanReceiveDamage());
		serpent.ForceReceiveDamage(serpent.GetMaxHealth());
		Frames(player, 2f);
		Assert.Single(finished);
		Assert.Empty(EngineHost.Exceptions);
	}
}
