/*
 * Drives whole runs in a standard game: the start in the RunHub, the HUD counters, the English
 * texts of built keys, entering worlds through their selectors, the tree map and its nodes,
 * clearing combat rooms, finishing a world and resuming it after a restart, map layouts, and wave
 * point budgets. StartRun writes a save past the prologue and loads the Run scene, with a hook
 * that runs before the save is written; EnterWorld, ToWorldMap, CombatNode and ClearWaves build on
 * it to move through a world. Interact and Click come from Game through the static using.
 * Game.Restart checks what the save keeps.
 */
using System.Collections.Generic;
using System.Linq;
using Dorradex.Managers;
using DorradexExample;
using UnityEngine;
using Xunit;
using static Game;
using Scene = Dorradex.Managers.Scene;

public class RunTests {
	// The run launcher's standard run (a save past the prologue, its run hub dialog seen): input off, the mode set, the Run scene loaded.
	static RunManager StartRun (System.Action beforeLoad = null) {
		Game.StartNew();
		Host.Frames(4f);
		beforeLoad?.Invoke();
		Host.App.GetProgressionManager().GetDataToSave().stage = (int)GameStage.Two;
		Host.App.GetProgressionManager().SetNarrativeToShown(4);
		Host.App.GetInputManager().SwitchInputMap("None");
		Host.App.SetGameMode(GameMode.Standard);
		Host.App.Load(Scene.Run);
		Host.Frames(5f);
		return RunManager.Instance;
	}

	[Fact]
	public void StandardRunStartsInTheRunHubWithEradicatorSpawned () {
		int started = 0;
		// The subscription comes before the load through the hook, so the one OnRunStarted of the
		// load is counted.
		RunManager run = StartRun(() => Host.App.GetEventManager().Subscribe<OnRunStarted>(e => started++));
		Assert.Equal(1, started);
		Assert.Equal(Scene.Run, Host.App.GetCurrentScene());
		Assert.Equal(Scene.RunHub, Host.App.GetCurrentAdditiveScene());
		PlayerBehaviour player = run.GetActivePlayer();
		Assert.Equal(CharacterType.Eradicator, player.GetCharacterType());
		// The active player sits directly under the run's player root.
		Assert.Same(run.GetPlayerRoot(), player.transform.parent);
		Assert.True(player.gameObject.activeInHierarchy);
		// The run save already records the RunHub as the current world.
		Assert.Equal(Scene.RunHub, Host.App.GetProgressionManager().GetRunSaveData().currentWorld);
		Assert.Empty(EngineHost.Exceptions);
	}

	// The HUD's counters follow the run's cells (earned, spent) and DNA (its samples).
	[Fact]
	public void TheHudShowsTheRunsCellsAndDnaAsTheyChange () {
		RunManager run = StartRun();
		HudUIController hud = run.GetUIManager().GetHudUI();
		// Reads a private text field of the HUD on each call; no frames pass between a change and
		// its assert, so the text has to update within the call itself.
		string Shown (string field) => ((TMPro.TextMeshProUGUI)Host.Get(hud, field)).text;
		ProgressionManager progression = Host.App.GetProgressionManager();
		// 20 earned, then 5 spent: 20 − 5 = 15.
		progression.EarnCells(20);
		Assert.Equal("20", Shown("cellsText"));
		progression.SpendCells(5);
		Assert.Equal("15", Shown("cellsText"));
		// Spawning 7 DNA particles is enough for the counter to read 7.
		run.GetParticleManager().SpawnDNAParticles(Vector3.zero, 7);
		Assert.Equal("7", Shown("dnaText"));
	}

	// English has a text for the keys the code builds from ids and names: abilities, dialogs, anomalies, bosses,
	// upgrades, skills, proficiencies and virus strains.
	[Fact]
	public void EnglishHasTheTextsOfTheKeysBuiltFromIds () {
		RunManager run = StartRun();
		CharacterData eradicator = Host.App.GetCharacterData(CharacterType.Eradicator);
		DialogSO prisoner = (DialogSO)Host.Get(Object.FindObjectOfType<PrisionerRobot>(), "dialog");
		// Four fixed keys: an attack title, a skill description, the prisoner dialog's first line
		// and a boss name.
		var keys = new List<string> { eradicator.mainAttackTitleKey, eradicator.activeSkillDescriptionKey, prisoner.dialogTextKey + "_0", "boss_" + (int)EnemyType.Spider };
		keys.AddRange(run.GetHandicapsLibrary().handicaps.Select(h => "anomaly_" + h.id + "_desc"));
		keys.AddRange(Enumerable.Range(0, Host.App.GetStatsManager().GetUnlocksLibrary().upgrades.Count).Select(i => "upgrade_" + i + "_name"));
		keys.AddRange(Resources.LoadAll<SkillSO>("Skills").Select(s => s.localizationKeyPattern + s.id + "_desc"));
		keys.AddRange(Resources.LoadAll<ProficiencySO>(Host.ProficienciesPath).Select(p => "proficiencyUpgrade_" + p.id));
		keys.AddRange(Resources.LoadAll<VirusStrainSO>(Host.VirusStrainsPath).Select(v => "virusStrain_" + v.id + "_name"));
		// The counts follow the order of the additions above: 4 fixed keys, then handicaps,
		// upgrades, skills, proficiencies and strains, 215 keys in all.
		Assert.Equal(4 + 13 + 44 + 112 + 24 + 18, keys.Count);
		// A missing key yields "" from GetValueOrDefault, so missing and empty texts both fail.
		Assert.All(keys, key => Assert.NotEmpty(Localization.Locale.BaseLanguageStrings.GetValueOrDefault(key, "")));
	}

	// The player steps into an interactable's trigger and presses Interact.
	// The run hub's selector of a world taken: the world loads, its map is laid out, the player stands in its initial room.
	static TreeMapManager EnterWorld (World world) {
		// The selector is found by name, for example World.Blood gives "BloodSelector"; First
		// throws if no active selector has that name.
		Interact(Object.FindObjectsOfType<WorldSelector>().First(s => s.name == world + "Selector"));
		Host.Frames(6f);
		return RunManager.Instance.GetTreeMapManager();
	}

	/// <summary>
	/// All TreeMapNodes under the current node's parent, in hierarchy order; the map tests rely on
	/// this order when they index nodes.
	/// </summary>
	static TreeMapNode[] Nodes (TreeMapManager map) => map.GetCurrentNode().transform.parent.GetComponentsInChildren<TreeMapNode>();

	// From the run hub into World1 and out of its initial room: the tree map shows.
	static TreeMapManager ToWorldMap () {
		StartRun();
		TreeMapManager map = EnterWorld(World.Blood);
		// Leaving the initial room is what brings the tree map up.
		Interact(Object.FindObjectOfType<ExitRoomInteractiveObject>());
		Host.Frames(3f);
		return map;
	}

	[Fact]
	public void SelectingACombatNodeTeleportsToItsRoom () {
		TreeMapManager map = ToWorldMap();
		Assert.Equal(Scene.World1, Host.App.GetCurrentAdditiveScene());
		Assert.True(map.IsTreeMapEnabled());
		// Any connected node that is not a safe point.
		TreeMapNode node = map.GetCurrentNode().GetConnectedNodes().First(n => n.GetRoomType() != RoomType.SafePoint);
		Click(node);
		Host.Frames(3f);
		Assert.False(map.IsTreeMapEnabled());
		// The clicked node becomes the current node.
		Assert.Same(node, map.GetCurrentNode());
		Assert.Equal(node.GetRoomType(), WorldManager.Instance.GetActiveRoom().GetRoomType());
		Assert.True(RunManager.Instance.GetActivePlayer().gameObject.activeInHierarchy);
		Assert.Empty(EngineHost.Exceptions);
	}

	// A combat node without anomaly, of the ones the player can go to.
	static TreeMapNode CombatNode (TreeMapManager map) => map.GetCurrentNode().GetConnectedNodes().First(n => n.GetRoomType() == RoomType.Cells && !n.HasAnomaly());

	// Every enemy of each wave brought to 0 HP, until the waves finish and the reward orb shows.
	static RewardOrb ClearWaves () {
		WaveManager waves = WorldManager.Instance.GetWaveManager();
		// Up to 30 one-second rounds; each deals 100000 damage to a copy of the active enemies and
		// stops once a RewardOrb exists. Returns null if none appears.
		for (int i = 0; i < 30 && Object.FindObjectOfType<RewardOrb>() == null; i++) {
			// The copy lets damage remove enemies from the live list safely while the loop runs.
			foreach (EnemyBehaviour enemy in waves.GetActiveEnemies().ToList()) enemy.ForceReceiveDamage(100000);
			Host.Frames(1f);
		}
		return Object.FindObjectOfType<RewardOrb>();
	}

	[Fact]
	public void ClearingACombatRoomGivesItsRewardAndLeadsBackToTheMap () {
		TreeMapManager map = ToWorldMap();
		TreeMapNode node = CombatNode(map);
		var waveEvents = new List<string>();
		EventManager bus = Host.App.GetEventManager();
		bus.Subscribe<OnWaveStarted>(e => waveEvents.Add("started"));
		bus.Subscribe<OnWaveFinished>(e => waveEvents.Add("finished"));
		bus.Subscribe<OnWavesFinished>(e => waveEvents.Add("all finished"));
		Click(node);
		Host.Frames(4f);
		WaveManager waves = WorldManager.Instance.GetWaveManager();
		Assert.NotEmpty(waves.GetActiveEnemies());
		Assert.All(waves.GetActiveEnemies(), e => Assert.True(e.gameObject.activeInHierarchy));

		RewardOrb orb = ClearWaves();
		Assert.NotNull(orb);
		Assert.Equal(RewardItemType.Cells, orb.GetRewardType());
		Assert.Equal(waves.maxWaves, waves.GetCurrentWave());
		// With maxWaves 2 the expected order is started, finished, started, finished, then all
		// finished.
		Assert.Equal(Enumerable.Repeat(new[] { "started", "finished" }, waves.maxWaves).SelectMany(e => e).Append("all finished"), waveEvents);
		int cells = Host.App.GetProgressionManager().GetCells();
		// Cells are already above zero before the orb is taken.
		Assert.True(cells > 0);
		Interact(orb);
		Host.Frames(5f);
		// Taking the orb adds 10 more cells.
		Assert.Equal(cells + 10, Host.App.GetProgressionManager().GetCells());
		Assert.True(map.IsTreeMapEnabled());
		Assert.Equal(2, RunManager.Instance.GetNodesCompleted());
		// After the reward the map is back on the same node, which is now the current one.
		Assert.Same(node, map.GetCurrentNode());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void FinishingTheLastNodeCompletesTheWorldAndTheRunResumesAfterARestart () {
		TreeMapManager map = ToWorldMap();
		// Marks narrative 11 shown before the rooms are played.
		Host.App.GetProgressionManager().SetNarrativeToShown(11);
		var finished = new List<World>();
		Host.App.GetEventManager().Subscribe<OnWorldFinished>(e => finished.Add(e.WorldFinished));
		// Three combat rooms, each cleared and its reward taken, leave the boss as the only
		// connected node.
		for (int room = 0; room < 3; room++) {
			Click(CombatNode(map));
			Host.Frames(4f);
			Interact(ClearWaves());
			Host.Frames(5f);
		}
		TreeMapNode last = map.GetCurrentNode().GetConnectedNodes().Single();
		Assert.Equal(RoomType.Boss, last.GetRoomType());
		Click(last);
		Host.Frames(3f);
		BossRoomController boss = (BossRoomController)WorldManager.Instance.GetActiveRoom();
		Collider trigger = (Collider)Host.Get(boss, "cutsceneTrigger");
		// Moving the player onto the private cutsceneTrigger starts the boss fight.
		RunManager.Instance.GetActivePlayer().SetPosition(trigger.transform.position); // the player walks in
		Host.Frames(4f);
		foreach (Boss b in (List<Boss>)Host.Get(boss, "bosses")) {
			// Each boss takes damage equal to its max health, one second apart.
			b.ForceReceiveDamage(b.GetMaxHealth());
			Host.Frames(1f);
		}
		Interact(Object.FindObjectOfType<RewardOrb>());
		Host.Frames(2f);
		// The offered mutation is discarded so the recall capsule can be used.
		Host.Click(RunManager.Instance.GetDnaBoardManager().GetDnaBoardUIManager().GetMutationSelection(), "discardButton");
		Host.Frames(1f);
		// The recall capsule brings the run back to the RunHub.
		Interact(Object.FindObjectOfType<RecallCapsule>());
		Host.Frames(6f);

		Assert.Equal(new[] { World.Blood }, finished);
		Assert.Equal(Scene.RunHub, Host.App.GetCurrentAdditiveScene());
		Assert.Equal(1, RunManager.Instance.GetWorldsCompleted());
		int cells = Host.App.GetProgressionManager().GetCells();
		// At least 3 × 40 = 120 cells after three combat rooms and the boss.
		Assert.True(cells >= 3 * 40);
		Assert.Empty(EngineHost.Exceptions);

		// After the restart the cells are the same, and reloading the Run scene restores the
		// completed-world list.
		Game.Restart();
		Host.Frames(4f);
		Assert.Equal(cells, Host.App.GetProgressionManager().GetCells());
		Host.App.Load(Scene.Run);
		Host.Frames(5f);
		Assert.Equal(Scene.RunHub, Host.App.GetCurrentAdditiveScene());
		Assert.Equal(new[] { World.Blood }, RunManager.Instance.GetWorldsCompletedList());
		Assert.True(Object.FindObjectsOfType<WorldCapsule>().First(c => c.name == "Capsule1").IsCompleted());
		Assert.Empty(EngineHost.Exceptions);
	}

	// A completed world's capsule is closed (a saved run that finished Blood): its selector can't be taken again, an open one's can.
	[Fact]
	public void ACompletedWorldsSelectorCantBeEnteredAgain () {
		// The hook replaces the whole run save before the stage is written, with empty skill,
		// strain and tree-map lists.
		StartRun(() => Host.App.GetProgressionManager().GetDataToSave().runSaveData = new RunSaveData { currentWorld = Scene.RunHub, worldsCompleted = 1,
			listWorldCompleted = new List<World> { World.Blood }, currentHealth = 100, skills = new List<SkillSaveData>(), virusStrains = new List<int>(), treeMap = new List<TreeNodeSaveData>() });
		// true includes inactive selectors; interacting with Blood's leaves the RunHub loaded.
		Interact(Object.FindObjectsOfType<WorldSelector>(true).First(s => s.name == "BloodSelector"));
		Host.Frames(6f);
		Assert.Equal(Scene.RunHub, Host.App.GetCurrentAdditiveScene());
		EnterWorld(World.Poison);
		Assert.Equal(Scene.World2, Host.App.GetCurrentAdditiveScene());
		Assert.Empty(EngineHost.Exceptions);
	}

	/// <summary>
	/// Room types not listed, such as Initial or SafePoint, expect no reward.
	/// </summary>
	static RewardItemType Reward (RoomType room) => room switch {
		RoomType.Cells => RewardItemType.Cells, RoomType.Mutation => RewardItemType.Mutation, RoomType.Attribute => RewardItemType.Attribute,
		RoomType.Survival => RewardItemType.MutationUpgrade, RoomType.Boss => RewardItemType.Nucleolus, _ => RewardItemType.None,
	};

	[Fact]
	public void TheFirstWorldsMapHasASafePointAnomalousMutationAndAttributeRoomsASurvivalRoomAndCellsElsewhere () {
		StartRun();
		TreeMapNode[] nodes = Nodes(EnterWorld(World.Blood));
		// The map is split by node index: 0 is Initial, 1–4 the first cluster, 5–7 the safe group,
		// 8–11 the second cluster and 12 the boss.
		TreeMapNode[] cluster1 = nodes.Skip(1).Take(4).ToArray(), safe = nodes.Skip(5).Take(3).ToArray(), cluster2 = nodes.Skip(8).Take(4).ToArray();
		Assert.Equal(RoomType.Initial, nodes[0].GetRoomType());
		Assert.Equal(RoomType.Boss, nodes[12].GetRoomType());
		Assert.Single(safe, n => n.GetRoomType() == RoomType.SafePoint);
		Assert.Single(cluster1, n => n.GetRoomType() == RoomType.Mutation && n.HasAnomaly());
		Assert.Single(cluster1, n => n.GetRoomType() == RoomType.Attribute && n.HasAnomaly());
		Assert.Single(cluster2, n => n.GetRoomType() == RoomType.Attribute && n.HasAnomaly());
		Assert.DoesNotContain(cluster2, n => n.GetRoomType() == RoomType.Mutation);
		Assert.Single(nodes, n => n.GetRoomType() == RoomType.Survival);
		Assert.Equal(3, nodes.Count(n => n.HasAnomaly()));
		// Seven nodes are not Cells: Initial, Boss, the safe point, one Mutation, two Attribute
		// rooms and the Survival room.
		Assert.Equal(nodes.Length - 7, nodes.Count(n => n.GetRoomType() == RoomType.Cells));
		Assert.All(nodes, n => Assert.Equal(Reward(n.GetRoomType()), n.GetReward()));
		Assert.All(nodes, n => Assert.True(n.IsNodeVisible()));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void ALaterWorldsMapAlternatesShopAndCampHasMoreAnomaliesAndHidesNodes () {
		RunManager run = StartRun();
		// One world done, one extra anomaly and half the nodes made invisible, all before the
		// world is entered.
		run.SetWorldsCompleted(1);
		run.GetTreeMapManager().IncreaseAnomalies(1);
		run.GetTreeMapManager().SetInvisibleNodesPerc(50);
		TreeMapNode[] nodes = Nodes(EnterWorld(World.Poison));
		RoomType[] shops = { RoomType.Shop, RoomType.Golden };
		TreeMapNode shop1 = Assert.Single(nodes.Skip(1).Take(4), n => shops.Contains(n.GetRoomType()));
		TreeMapNode shop2 = Assert.Single(nodes.Skip(8).Take(4), n => shops.Contains(n.GetRoomType()));
		Assert.NotEqual(shop1.GetRoomType(), shop2.GetRoomType());
		Assert.DoesNotContain(nodes, n => n.GetRoomType() == RoomType.SafePoint);
		// Mutation and two Attribute rooms, plus the world's additional anomaly and the one added
		Assert.Equal(3 + 1 + 1, nodes.Count(n => n.HasAnomaly()));
		// RoundToInt rounds .5 to even: with 13 nodes, 6.5 gives 6 hidden nodes.
		Assert.Equal(Mathf.RoundToInt(nodes.Length * 0.5f), nodes.Count(n => !n.IsNodeVisible()));
		Assert.Empty(EngineHost.Exceptions);
	}

	// A new game (the opening cutscene, then the run) opens the RunHub's world capsules, the training closed; the tutorial
	// (stage One) run starts in the training world.
	[Fact]
	public void ANewGameOpensTheWorldCapsulesAndTheTutorialRunGoesToTheTrainingWorldWhoseMapKeepsItsLaidOutRooms () {
		Game.StartNew();
		Host.Frames(4f);
		// The play button leads through the opening cutscene, given 12 seconds, into the RunHub.
		Host.Click(Object.FindObjectOfType<StartMenu>(), "PlayButton");
		Host.Frames(12f);
		Assert.Equal(Scene.RunHub, Host.App.GetCurrentAdditiveScene());
		// Names are sorted, so only the set of the four active selectors matters.
		Assert.Equal(new[] { "BloodSelector", "LaserSelector", "NestSelector", "PoisonSelector" }, Object.FindObjectsOfType<WorldSelector>().Select(s => s.name).OrderBy(n => n));

		// A second new game, set to the tutorial stage before the Run scene loads.
		Game.StartNew();
		Host.Frames(4f);
		Host.App.GetProgressionManager().GetDataToSave().stage = (int)GameStage.Tutorial;
		Host.App.SetGameMode(GameMode.Standard);
		Host.App.Load(Scene.Run);
		Host.Frames(8f);
		Assert.Equal(Scene.TrainingWorld, Host.App.GetCurrentAdditiveScene());
		TreeMapNode[] nodes = Nodes(RunManager.Instance.GetTreeMapManager());
		Assert.Equal(RoomType.Initial, nodes[0].GetRoomType());
		// Nodes 1 to 11 are all Cells rooms.
		Assert.All(nodes.Skip(1).Take(11), n => Assert.Equal(RoomType.Cells, n.GetRoomType()));
		Assert.DoesNotContain(nodes, n => n.HasAnomaly());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void AWaveSpendsTheRoomsPointBudgetOnTheWorldsAndNeutralEnemies () {
		StartRun();
		EnterWorld(World.Blood);
		WorldManager world = WorldManager.Instance;
		world.TeleportToRoom(world.GetRandomRoom(RoomType.Cells), RewardItemType.Cells);
		Host.Frames(4f);
		WavesLibrary library = Host.App.GetStatsManager().GetWavesLibrary();
		// Maps enemy type id to points for the world's non-champion enemies and the neutral wave;
		// ToDictionary throws if an id appears twice.
		var points = library.ReturnWavesDataBasedOnWorld(World.Blood).Where(e => e.champion == 0).Concat(library.ReturnNeutralWave()).ToDictionary(e => e.id, e => e.points);
		var generator = Host.App.GetStatsManager().GetGeneralLibrary().waveGenerator;
		// budget = normalBase + nodesCompleted × normalNodeMult; randomness is a percentage, so 20
		// gives a spread of 0.2.
		float budget = generator.normalBase + RunManager.Instance.GetNodesCompleted() * generator.normalNodeMult, spread = generator.randomness * 0.01f;
		float spent = world.GetWaveManager().GetActiveEnemies().Sum(e => points[(int)e.GetEnemyType()]);
		// The lower bound also allows a shortfall of up to the costliest enemy's points.
		Assert.InRange(spent, budget * (1 - spread) - points.Values.Max(), budget * (1 + spread));
		float waves = (generator.wavesBase + RunManager.Instance.GetNodesCompleted() * generator.wavesNodeMult) / generator.wavesCost;
		// For example 3 waves with a 0.2 spread allow from Max(1, (int)2.4) = 2 to (int)3.6 = 3.
		Assert.InRange(world.GetWaveManager().maxWaves, Mathf.Max(1, (int)(waves * (1 - spread))), (int)(waves * (1 + spread)));
		Assert.Empty(EngineHost.Exceptions);
	}
}
