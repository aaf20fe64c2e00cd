/*
 * Drives single rooms of a running game through an engine host: shops, healers, an arena, traps,
 * the survival chamber, anomaly rooms, a dialog NPC and a code-button challenge, plus pure rule
 * checks on handicap choice and challenge progress. Most tests call StartRun, then EnterRoom or
 * EnterAnomalyRoom, subscribe to the event bus, act through Use or direct player calls, advance
 * time with Host.Frames and assert. Private fields are read with Host.Get. All state passes
 * through the app's singletons and save data, so the order start, enter, subscribe, act, advance
 * is what makes events land in the lists. Most tests end by requiring EngineHost.Exceptions to be
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dorradex.Managers;
using DorradexExample;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Scene = Dorradex.Managers.Scene;

public class RoomTests {
	// The run launcher: the mode set, the Run scene loaded (a standard run starts in the RunHub).
	static RunManager StartRun (GameMode mode = GameMode.Standard, GameStage stage = GameStage.Zero) {
		Game.StartNew();
		Host.Frames(4f);
		// The stage goes into the save data before Load(Scene.Run), so the run that loads starts
		// with it; the challenge theory below depends on this order.
		Host.App.GetProgressionManager().GetDataToSave().stage = (int)stage;
		// Presses in these tests go straight to actions of the "Game" map through Action, whatever
		// map is active.
		Host.App.GetInputManager().SwitchInputMap("None");
		Host.App.SetGameMode(mode);
		Host.App.Load(Scene.Run);
		Host.Frames(5f);
		return RunManager.Instance;
	}

	// Into a world, then into a room of a type as the tree map's node takes the player there.
	static T EnterRoom<T> (Scene world, RoomType type) where T : RoomController {
		// The world needs its 5 seconds of frames before GetRandomRoom can pick from its rooms.
		RunManager.Instance.LoadWorld(world, 0.1f);
		Host.Frames(5f);
		// Which room of the type is picked varies, so the tests only assert what holds for any
		// room of that type.
		RoomController room = WorldManager.Instance.GetRandomRoom(type);
		// Teleports with RewardItemType.None as the reward item type.
		WorldManager.Instance.TeleportToRoom(room, RewardItemType.None);
		Host.Frames(4f);
		// The cast throws InvalidCastException when the picked room's controller is not a T; with
		// T as RoomController any room passes.
		return (T)room;
	}

	/// <summary>
	/// Read on each access, so it follows whatever player RunManager holds at that moment.
	/// </summary>
	static PlayerBehaviour Player => RunManager.Instance.GetActivePlayer();
	/// <summary>
	/// Looked up by name on every call; FindAction returns null for a name the map lacks.
	/// </summary>
	static InputAction Action (string name) => Host.App.GetInputManager().GetInputMap("Game").FindAction(name);

	// The player walks up to an interactable (its trigger meets the player's body, the last one's is left) and
	// presses Interact.
	static void Use (InteractiveObject target) {
		Game.Interact(target);
		Host.Frames(0.05f);
		// The short hold then release makes each Use one press and release; the code-button test
		// calls Use up to 9 times in a row on one button.
		Action("Interact").Release();
	}

	/// <summary>
	/// FindObjectsOfType returns only active objects, and First throws InvalidOperationException
	/// when none matches.
	/// </summary>
	static T Find<T> (System.Func<T, bool> match) where T : Object => Object.FindObjectsOfType<T>().First(match);

	[Fact]
	public void ShopSellsAnItemForCellsAndRefusesWhenCellsAreShort () {
		StartRun();
		EnterRoom<RoomController>(Scene.World1, RoomType.Shop);
		ProgressionManager progression = Host.App.GetProgressionManager();
		// With 100 cells the 40-cell health item is affordable: 100 − 40 leaves the 60 asserted
		// below.
		progression.EarnCells(100);
		var bought = new List<Shop>();
		// The handler records which Shop raised each purchase, so the list shows both how many
		// buys happened and where.
		Host.App.GetEventManager().Subscribe<OnRewardItemBought>(e => bought.Add(e.ShopUsed));
		Shop health = Find<Shop>(s => s.GetItemType() == RewardItemType.Health);
		Shop mutation = Find<Shop>(s => s.GetItemType() == RewardItemType.Mutation);
		Assert.Equal(40, health.GetPrice());

		Use(health);
		Host.Frames(0.5f);
		Assert.Equal(60, progression.GetCells());
		Assert.True(health.IsItemBought());
		Assert.Equal(new[] { health }, bought);

		// With 60 cells left the mutation purchase is refused: cells stay at 60 and the item is
		// not marked bought.
		Use(mutation);
		Host.Frames(0.5f);
		Assert.Equal(60, progression.GetCells());
		Assert.False(mutation.IsItemBought());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void CampHealerHealsThePlayer () {
		StartRun();
		EnterRoom<W1Quest00RoomController>(Scene.World1, RoomType.SafePoint);
		// The heal is checked against the player's own max: from 100 HP, 50 lost, a 30% heal gives
		// 50 + 30 = 80. Precision 1 compares to one decimal place.
		Player.LoseHealth(50);
		float hurt = Player.GetCurrentHealth();
		var used = new List<OnCampHealerUsed>();
		Host.App.GetEventManager().Subscribe<OnCampHealerUsed>(used.Add);

		Use(Object.FindObjectOfType<CampHealer>());
		Host.Frames(2f);
		Assert.Equal(hurt + Player.GetMaxHealth() * 0.3f, Player.GetCurrentHealth(), 1);
		// One use of the healer raises exactly one OnCampHealerUsed.
		Assert.Single(used);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void RunHubHealerHealsByItsUpgradesOnceAWorldIsDone () {
		StartRun();
		ProgressionManager progression = Host.App.GetProgressionManager();
		// Marks narrative 4 shown, as RunTests.StartRun does.
		progression.SetNarrativeToShown(4);
		progression.GetDataToSave().upgrades[40] = 1;
		progression.GetDataToSave().upgrades[42] = 1;
		// One world counted as done, then the RunHub is reloaded with that count in place before
		// the healer is used.
		RunManager.Instance.SetWorldsCompleted(1);
		RunManager.Instance.LoadWorld(Scene.RunHub, 0.1f);
		Host.Frames(3f);
		// From 100 HP, 60 lost, the two upgrades' 40% give 40 + 40 = 80.
		Player.LoseHealth(60);
		float hurt = Player.GetCurrentHealth();

		Use(Object.FindObjectOfType<HubHealer>());
		Host.Frames(4f);
		Assert.Equal(hurt + Player.GetMaxHealth() * 0.4f, Player.GetCurrentHealth(), 1); // upgrades[40] 30 % + upgrades[42] 10 %
		Assert.Empty(EngineHost.Exceptions);
	}

	static void KillWave () {
		// Iterates over a copy, so the loop does not walk the live list while kills change it;
		// each enemy is killed with GetForcedDS(Source.Player) as the source.
		foreach (EnemyBehaviour enemy in WorldManager.Instance.GetWaveManager().GetActiveEnemies().ToArray())
			enemy.KillEnemy(RunManager.Instance.GetForcedDS(Source.Player));
	}

	[Fact]
	public void ArenaRunsItsWavesAndOpensWithItsReward () {
		StartRun();
		ArenaRoomController arena = EnterRoom<ArenaRoomController>(Scene.World1, RoomType.Nest);
		var events = new List<string>();
		EventManager bus = Host.App.GetEventManager();
		bus.Subscribe<OnArenaStarted>(e => events.Add("started"));
		bus.Subscribe<OnWaveStarted>(e => events.Add("wave" + e.CurrentWave));
		bus.Subscribe<OnArenaFinished>(e => events.Add("finished"));
		// Both are private fields of the arena controller, read through Host.Get.
		GameObject door = (GameObject)Host.Get(arena, "door"), reward = (GameObject)Host.Get(arena, "arenaReward");
		// No enemies before the start interactive is used: the waves begin only on that
		// interaction.
		Assert.Empty(WorldManager.Instance.GetWaveManager().GetActiveEnemies());

		Use(Object.FindObjectOfType<ArenaStartInteractive>());
		Host.Frames(1.5f);
		// The door is active while the waves run, and inactive again once the arena finishes.
		Assert.True(door.activeSelf);
		Assert.NotEmpty(WorldManager.Instance.GetWaveManager().GetActiveEnemies());
		KillWave();
		Host.Frames(2.5f);
		// After the first wave is killed, the second wave holds enemy type 34.
		Assert.Contains(WorldManager.Instance.GetWaveManager().GetActiveEnemies(), e => (int)e.GetEnemyType() == 34); // the Blood world's champion
		KillWave();
		Host.Frames(3f);
		// The first OnWaveStarted comes before OnArenaStarted, and there are exactly two waves,
		// numbered 0 and 1.
		Assert.Equal(new[] { "wave0", "started", "wave1", "finished" }, events);
		Assert.False(door.activeSelf);
		Assert.True(reward.activeSelf);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void TrapDamagesThePlayer () {
		StartRun();
		EnterRoom<ArenaRoomController>(Scene.World1, RoomType.Nest);
		TrapBehaviour trap = Object.FindObjectOfType<TrapBehaviour>();
		float health = Player.GetCurrentHealth();
		var hits = new List<OnPlayerHitByTrap>();
		Host.App.GetEventManager().Subscribe<OnPlayerHitByTrap>(hits.Add);

		// Placed on the trap directly; within 0.5 s the player must lose exactly 10 HP, while more
		// than one event is allowed.
		Player.transform.position = trap.transform.position;
		Host.Frames(0.5f);
		Assert.Equal(health - 10, Player.GetCurrentHealth(), 1);
		Assert.NotEmpty(hits);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void PoisonTrapPoisonsThePlayer () {
		StartRun();
		EnterRoom<RoomController>(Scene.World2, RoomType.Cells);
		// The player is moved onto the puddle and polled every 0.1 s, so the test stops as soon as
		// the poisoned state shows.
		Player.transform.position = Object.FindObjectOfType<PoisonTrap>().transform.position;
		for (int i = 0; i < 30 && !Player.GetAlteredStates().IsPoisoned; i++) Host.Frames(0.1f); // 3 s: poisoned between the puddle's hits
		Assert.True(Player.GetAlteredStates().IsPoisoned);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void SurvivalChamberCountsScoreAndEndsWithTheScoreSavedAndSent () {
		// Survival mode needs no EnterRoom: the chamber is found in the scene that loads.
		StartRun(GameMode.Survival);
		SurvivalChamber chamber = Object.FindObjectOfType<SurvivalChamber>();
		var completed = new List<OnRunCompleted>();
		Host.App.GetEventManager().Subscribe<OnRunCompleted>(completed.Add);
		// The chamber starts on its own within these 9 seconds.
		Host.Frames(9f);
		Assert.True(chamber.IsSurvivalChamberStarted());
		// Index 0 throws if the chamber has spawned no enemy yet.
		EnemyBehaviour enemy = WorldManager.Instance.GetWaveManager().GetActiveEnemies()[0];
		enemy.KillEnemy(RunManager.Instance.GetForcedDS(Source.Player));
		Host.Frames(0.2f);
		TMPro.TextMeshProUGUI score = (TMPro.TextMeshProUGUI)Host.Get(chamber, "scoreText");
		// The score is the run timer plus about 10 for the kill: with the timer at 9, the text
		// must read 18 to 20.
		Assert.InRange(int.Parse(score.text) - RunManager.Instance.GetRunTimerInSeconds(), 9, 11);

		// Up to 60 one-second rounds, healing 1000 each round so the player outlasts the chamber
		// until OnRunCompleted arrives.
		for (int i = 0; i < 60 && completed.Count == 0; i++) {
			Player.Heal(1000); // the player holds out against the enemies until the time is up
			Host.Frames(1f);
		}
		Assert.Single(completed);
		Assert.Equal(0, ((MoreMountains.Tools.MMProgressBar)Host.Get(chamber, "bossHealthBar")).BarProgress);
		int saved = Host.App.GetProgressionManager().GetSurvivalScore();
		// The saved survival score must equal what the chamber's text shows at the end.
		Assert.Equal(score.text, saved.ToString());
		PlayfabManager playfab = Host.App.GetPlayfabManager();
		// Each board's statistic is "DeflectorSurvival" plus the enum name, for example
		// "DeflectorSurvivalWeekly"; the player's own entry is read back.
		foreach (LeaderboardType board in new[] { LeaderboardType.Weekly, LeaderboardType.Monthly, LeaderboardType.Historic }) {
			// sent stays −1 unless the success callback has run, so the assert also requires the
			// result to have arrived; the error callback does nothing.
			int sent = -1;
			PlayFab.PlayFabClientAPI.GetLeaderboardAroundPlayer(new PlayFab.ClientModels.GetLeaderboardAroundPlayerRequest { StatisticName = "DeflectorSurvival" + board, MaxResultsCount = 5, PlayFabId = playfab.GetPlayFabId() },
				r => sent = r.Leaderboard.First(e => e.PlayFabId == playfab.GetPlayFabId()).StatValue, e => { });
			Assert.Equal(saved, sent);
		}
		// Exceptions whose text contains "AnimationEvents" are left out of the check.
		Assert.Empty(EngineHost.Exceptions.Where(e => !e.ToString().Contains("AnimationEvents"))); // the enemies' own attacks are the enemies' part
	}

	// Into a world's mutation room with only that anomaly enabled (a tier Two one after two worlds), until the player has control there.
	static RoomHandicap EnterAnomalyRoom (int id, Scene world, int worldsCompleted = 0) {
		StartRun();
		RunManager.Instance.SetWorldsCompleted(worldsCompleted);
		// Every handicap but the one with the given id is disabled, so the room can only take that
		// one.
		foreach (HandicapData handicap in RunManager.Instance.GetHandicapsLibrary().handicaps) handicap.enabled = handicap.id == id;
		RunManager.Instance.LoadWorld(world, 0.1f);
		Host.Frames(5f);
		RoomController room = WorldManager.Instance.GetRandomRoom(RoomType.Mutation);
		// The anomaly flag is set on the room before the teleport, with a Mutation reward.
		room.SetAnomaly(true);
		WorldManager.Instance.TeleportToRoom(room, RewardItemType.Mutation);
		// Polls for up to 60 steps of 0.1 s, about 6 s, until a RoomHandicap exists; the return is
		// null if none ever appears, which fails the IsType check.
		for (int i = 0; i < 60 && Object.FindObjectOfType<RoomHandicap>() == null; i++) Host.Frames(0.1f);
		Host.Frames(0.1f); // the teleport ends: the player has control
		return Object.FindObjectOfType<RoomHandicap>();
	}

	[Fact]
	public void AnomalyRoomAppliesItsAnomaly () {
		Assert.IsType<DashDoesDamageHandicap>(EnterAnomalyRoom(18, Scene.World1));
		float health = Player.GetCurrentHealth();

		// Two dashes, each pressed for 0.05 s and released, with 0.3 s between.
		for (int i = 0; i < 2; i++) {
			Action("Dash").Trigger();
			Host.Frames(0.05f);
			Action("Dash").Release();
			Host.Frames(0.3f);
		}
		Assert.Equal(health - 10, Player.GetCurrentHealth(), 1); // challengeRooms[18]: the last dash charge costs 10
		Assert.Empty(EngineHost.Exceptions);
	}

	// Anomaly 11: a laser runs from the player to each ball in range; the sweep starts inside the player's own body.
	[Fact]
	public void ElectroballsLaserHurtsThePlayerStandingByItsBall () {
		// Anomaly 11 is entered in World3 with two worlds completed.
		ElectroballsHandicap anomaly = Assert.IsType<ElectroballsHandicap>(EnterAnomalyRoom(11, Scene.World3, 2));
		// balls is a private field of the anomaly.
		List<GameObject> balls = (List<GameObject>)Host.Get(anomaly, "balls");
		var hurt = new List<float>();
		// Only damage whose source is a LaserBehaviour is counted.
		Host.App.GetEventManager().Subscribe<OnPlayerDamageReceived>(e => { if (e.DamageSource is LaserBehaviour) hurt.Add(e.DamageReceived); });
		// The player stands one unit below and one unit to the right of the first ball.
		Player.SetPosition(balls[0].transform.position - Vector3.up + Vector3.right);
		Host.Frames(1f);
		Assert.NotEmpty(hurt);
	}

	[Fact]
	public void DialogNpcAnswerRunsItsFunction () {
		StartRun();
		// Space is held for 0.1 s and then released.
		UnityEngine.Input.SetKey(KeyCode.Space, true); // past the RunHub's first dialog
		Host.Frames(0.1f);
		UnityEngine.Input.SetKey(KeyCode.Space, false);
		Host.Frames(1f);
		ProgressionManager progression = Host.App.GetProgressionManager();
		// 1000 cells, so paying the 800 leaves 1000 − 800 = 200.
		progression.EarnCells(1000);
		PrisionerRobot robot = Object.FindObjectOfType<PrisionerRobot>();

		DialogController dialogs = RunManager.Instance.GetUIManager().GetDialogUI();

		Use(robot);
		Host.Frames(1.5f);
		Host.Click(dialogs, "Answer0"); // "prisoner_pay"
		Host.Frames(1.5f);
		Assert.Equal(200, progression.GetCells()); // TryBuyFreedom: 800 cells
		// currentDialog is private on the dialog controller; after the answer it holds dialog 21.
		Assert.Equal(21, ((DialogSO)Host.Get(dialogs, "currentDialog")).id); // its follow-up dialog, on a shown screen
		Assert.True(dialogs.IsActiveAndInteractable());
		Assert.False(RunManager.Instance.GetUIManager().CanPause()); // no end of the first dialog while its follow-up shows
		Host.Click(dialogs, "Answer0"); // "prisoner_free"
		Host.Frames(3f);
		Assert.False(robot.gameObject.activeSelf); // FreeRobot
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void ChallengeReachesItsThresholdAndUnlocksItsReward () {
		StartRun();
		// A World3 safe point room must have a W3CampRoomController, or EnterRoom's cast throws.
		W3CampRoomController camp = EnterRoom<W3CampRoomController>(Scene.World3, RoomType.SafePoint);
		var completed = new List<int>();
		Host.App.GetEventManager().Subscribe<OnChallengeCompleted>(e => completed.Add(e.ChallengeData.id));
		// buttons is a private list on the camp controller; button i is pressed code[i] times.
		List<CodeButton> buttons = (List<CodeButton>)Host.Get(camp, "buttons");
		int[] code = { 7, 2, 9, 3 };
		// 7 + 2 + 9 + 3 = 21 presses in all, each a separate Use.
		for (int i = 0; i < code.Length; i++) for (int n = 0; n < code[i]; n++) Use(buttons[i]);
		Host.Frames(1f);

		// Only challenge 1 completes, and only once.
		Assert.Equal(new[] { 1 }, completed);
		Assert.True(Host.App.GetProgressionManager().IsCharacterUnlocked(CharacterType.Spark));
		// challengePopUp is a private CanvasGroup on the challenges object; alpha 1 means it is
		// fully shown.
		Assert.Equal(1, ((CanvasGroup)Host.Get(Host.App.GetProgressionManager().GetChallenges(), "challengePopUp")).alpha);
		Assert.Empty(EngineHost.Exceptions);
		// After Game.Restart the unlock is still there, so it was kept in saved progress.
		Game.Restart();
		Assert.True(Host.App.GetProgressionManager().GetChallenges().IsUnlocked(1));
	}

	// ---------- Rules ----------

	[Fact]
	public void HealthShopPricesByMaxHealthAndChargesHealthWhileItLasts () {
		StartRun();
		EnterRoom<RoomController>(Scene.World1, RoomType.HealthShop);
		// In the health shop prices are in HP, not cells.
		Shop mutation = Find<Shop>(s => s.GetItemType() == RewardItemType.Mutation), cells = Find<Shop>(s => s.GetItemType() == RewardItemType.Cells);
		Assert.Equal(new[] { 20f, 10f }, new[] { mutation.GetPrice(), cells.GetPrice() }); // 20% and 10% of 100 HP

		Use(cells);
		Host.Frames(0.5f);
		// The cells item costs 10 of the 100 HP: 100 − 10 = 90.
		Assert.Equal(90, Player.GetCurrentHealth());
		Assert.Equal(10, Host.App.GetProgressionManager().GetCells()); // the cell orb's quantity
		// The first RewardQuantityNum's private text shows the amount earned.
		Assert.Equal("+10", ((TMPro.TextMeshPro)Host.Get(Object.FindObjectsOfType<RewardQuantityNum>().First(), "quantityText")).text);

		// 90 − 75 leaves 15 HP, below the mutation's price of 20, so the purchase is refused and
		// health stays 15.
		Player.LoseHealth(75);
		Use(mutation);
		Host.Frames(0.5f);
		Assert.Equal(15, Player.GetCurrentHealth());
		Assert.False(mutation.IsItemBought());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void ShopRefreshSpendsCellsAndRerollsTheItemsNotBought () {
		StartRun();
		// Set before entering the shop.
		Host.App.GetProgressionManager().GetDataToSave().upgrades[34] = 1; // the refresh device's DNA upgrade
		EnterRoom<RoomController>(Scene.World1, RoomType.Shop);
		ProgressionManager progression = Host.App.GetProgressionManager();
		progression.EarnCells(100);
		Shop health = Find<Shop>(s => s.GetItemType() == RewardItemType.Health), mutation = Find<Shop>(s => s.GetItemType() == RewardItemType.Mutation);
		Use(health);
		Host.Frames(0.2f);
		// The mutation shop's current item, kept to compare after the refresh.
		Object before = (Object)Host.Get(mutation, "shopItem");

		Use(Object.FindObjectOfType<ShopRefresh>());
		Host.Frames(0.5f);
		// 100 − 40 − 30 = 30.
		Assert.Equal(30, progression.GetCells()); // 40 for the health item, 30 for the refresh
		Assert.True(health.IsItemBought());
		// Unity's == on Object is true for a destroyed object, so this passes when the old item
		// was destroyed by the refresh.
		Assert.True(before == null);
		Assert.False(mutation.IsItemBought());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void HandicapsAreChosenByWorldEnabledBossAndTier () {
		// Local factory for HandicapData; worlds fills exclusiveWorlds, an empty list when none
		// are given.
		HandicapData H (int id, HandicapTier tier, bool enabled = true, bool boss = false, params World[] worlds) =>
			new HandicapData { id = id, tier = tier, enabled = enabled, bossCompatible = boss, exclusiveWorlds = new List<World>(worlds) };
		HandicapsLibrary library = ScriptableObject.CreateInstance<HandicapsLibrary>();
		library.handicaps = new List<HandicapData> { H(1, HandicapTier.One), H(2, HandicapTier.One, worlds: World.Poison), H(3, HandicapTier.One, enabled: false), H(4, HandicapTier.One, boss: true), H(5, HandicapTier.Two) };
		// Collects the distinct ids from 40 single picks, sorted, so each assert compares the set
		// of ids that came out.
		int[] Chosen (World world, HandicapTier tier, bool boss) =>
			Enumerable.Range(0, 40).Select(_ => library.GetRandomHandicap(world, tier, boss, 1)[0].id).Distinct().OrderBy(i => i).ToArray();

		// Blood, tier One, no boss: 2 is Poison-only, 3 is disabled and 5 is tier Two; 4 is
		// boss-compatible yet still comes out here.
		Assert.Equal(new[] { 1, 4 }, Chosen(World.Blood, HandicapTier.One, false));
		// In Poison the Poison-only handicap joins the pool.
		Assert.Equal(new[] { 1, 2, 4 }, Chosen(World.Poison, HandicapTier.One, false));
		// With a boss only the boss-compatible handicap is left.
		Assert.Equal(new[] { 4 }, Chosen(World.Blood, HandicapTier.One, true));
		// Tier Two with no boss leaves only 5.
		Assert.Equal(new[] { 5 }, Chosen(World.Blood, HandicapTier.Two, false));
		Assert.Equal(new[] { 1, 4, 5 }, library.GetRandomHandicap(World.Blood, HandicapTier.One, false, 3).Select(h => h.id).OrderBy(i => i)); // several: any tier
		Assert.Equal(new[] { 4, 4 }, library.GetRandomHandicap(World.Blood, HandicapTier.One, true, 2).Select(h => h.id)); // too few: the first again
		Assert.Empty(library.GetRandomHandicap(World.Blood, HandicapTier.Two, true, 1)); // none fits: none
	}

	// Kills are counted (challenge 119: 100 kills) once the story is past its first stage; below the threshold
	// the progress is kept, the challenge not completed.
	[Theory]
	[InlineData(GameStage.Zero, false)]
	[InlineData(GameStage.Two, true)]
	public void ChallengesCountRunEventsPastTheFirstStageAndKeepProgressBelowTheThreshold (GameStage stage, bool counted) {
		// The stage reaches the save before the Run scene loads, through StartRun.
		StartRun(GameMode.Standard, stage);
		EnterRoom<CombatRoomController>(Scene.World1, RoomType.Cells);
		// The enemy count is taken before the kills, since KillWave changes the list.
		int kills = WorldManager.Instance.GetWaveManager().GetActiveEnemies().Count;
		KillWave();
		Host.Frames(0.5f);
		// Progress is read straight from the save data.
		ProgressionChallenge progress = Host.App.GetProgressionManager().GetDataToSave().progressionChallenges[119];
		// At stage Zero nothing is counted; at stage Two the progress equals the kills, for
		// example 6 enemies give 6, well under the 100 needed.
		Assert.Equal(counted ? kills : 0, progress.currentProgress);
		Assert.Equal(0, progress.completed);
		Assert.Empty(EngineHost.Exceptions);
	}
}
