/*
 * End-to-end xUnit tests that drive the whole game through the Game, Host and EngineHost helpers.
 * Each test starts a game, lets simulated time pass with Host.Frames, presses UI buttons by their
 * private field names, and then checks scenes, music, cameras, input bindings and remote services.
 * The helpers build on each other: ToHub runs ToStartMenu and then presses Play, and ToWorldMap
 * needs the hub to be loaded already. PlayFabServer, ConfigManager.ServerConfig and
 * Analytics.SentEvents are static and shared by all tests, so tests reset or clear them before
 * they rely on them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dorradex.Managers;
using DorradexExample;
using PlayFab;
using PlayFab.ClientModels;
using RemoteConfig.HolidaySeason;
using Unity.RemoteConfig;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Audio;
using MoreMountains.Tools;
using UnityEngine.Rendering.Universal;
using Xunit;
using static Game;
using Scene = Dorradex.Managers.Scene;
using Tracks = MoreMountains.Tools.MMSoundManager.MMSoundManagerTracks;

public class ServiceTests {
	/// <summary>
	/// Searches from the active scene's root objects and includes inactive children, so a prop that
	/// config has hidden is still found and can be checked for activeSelf == false.
	/// </summary>
	static T[] InScene<T> () where T : Component =>
		UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects().SelectMany(g => g.GetComponentsInChildren<T>(true)).ToArray();

	// Other players of the title, already on the board.
	static void Rival (string id, string name, int score) {
		// Logs in as the custom id and creates the account if it is new, so the next two calls
		// apply to that rival. Callbacks and errors are ignored, so a failure here only shows up
		// later in the leaderboard asserts.
		PlayFabClientAPI.LoginWithCustomID(new LoginWithCustomIDRequest { CustomId = id, CreateAccount = true }, r => { }, e => { });
		PlayFabClientAPI.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = name }, r => { }, e => { });
		// The same score is sent to all three period statistics, which differ only by suffix, so
		// the rival appears on the weekly, monthly and historic boards.
		var stats = new[] { "Weekly", "Monthly", "Historic" }.Select(t => new StatisticUpdate { StatisticName = "DeflectorSurvival" + t, Value = score }).ToList();
		PlayFabClientAPI.UpdatePlayerStatistics(new UpdatePlayerStatisticsRequest { Statistics = stats }, r => { }, e => { });
	}

	// A new game, its save set as a player who got that far, up to the Start menu or the hub.
	static void ToStartMenu (GameStage stage) {
		Game.StartNew();
		// The stage is written into the save data before the menu appears, so anything that reads
		// the save afterwards sees a player at that stage.
		Host.App.GetProgressionManager().GetDataToSave().stage = (int)stage;
		Host.App.GetProgressionManager().SetNarrativeToShown(4); // the run hub's first dialog seen
		// 4.5 s is how long it takes to get from the logo to the Start menu;
		// HolidayPropsShowByTheirConfigDefaults asserts that the active scene is Start at this
		// point.
		Host.Frames(4.5f);
	}

	static void ToHub (GameStage stage = GameStage.Two) {
		ToStartMenu(stage);
		// Because the stage is past the prologue, Play goes to the hub here; with a fresh save it
		// goes to the opening cutscene instead, as NewGamePlaysTheOpeningCutsceneIntoTheRun shows.
		Host.Click(Object.FindObjectOfType<StartMenu>(), "PlayButton");
		Host.Frames(2f);
	}

	[Fact]
	public void SurvivalScoreIsSentAndLeaderboardsComeBackSortedWithThePlayer () {
		// Clears the server so that only the two rivals and this game's player are ranked.
		PlayFabServer.Reset();
		Rival("rival-1", "Top Deflector", 900);
		Rival("rival-2", "Low Deflector", 50);
		ToHub();
		PlayfabManager playfab = Host.App.GetPlayfabManager();
		// The player's own login must have finished during ToHub, otherwise nothing below can be
		// sent.
		Assert.True(playfab.IsInitialized());

		// What the survival chamber does when its run is completed
		Assert.True(playfab.ReportScores());
		// 420 lies between the rivals' 900 and 50, so on every board the player is expected in
		// second place.
		foreach (LeaderboardType type in new[] { LeaderboardType.Weekly, LeaderboardType.Monthly, LeaderboardType.Historic }) playfab.SendLeaderboard(420, type);

		// The run launcher's leaderboards button
		EnterRunUIController launcher = Object.FindObjectOfType<EnterRunUIController>();
		Host.Click(launcher, "LeaderboardButton");
		Host.Frames(0.5f);

		var leaderboards = (LeaderboardsUIScreen)Host.Get(launcher, "leaderboards");
		// The screen holds one root per board. Each root must show the same three rows, because
		// the same scores went to all three periods.
		foreach (Transform root in (List<Transform>)Host.Get(leaderboards, "leaderboardRoots")) {
			LeaderboardUser[] rows = root.GetComponentsInChildren<LeaderboardUser>();
			// The player's name is read back from the row itself, so its generated suffix does not
			// matter; only the "Specimen iteration " prefix is checked.
			Assert.Equal(new[] { "1 Top Deflector 900", "2 " + Name(rows[1]) + " 420", "3 Low Deflector 50" }, rows.Select(Row));
			Assert.StartsWith("Specimen iteration ", Name(rows[1]));
			// Yellow name text marks the player's own row.
			Assert.Equal(Color.yellow, ((TMPro.TMP_Text)Host.Get(rows[1], "nameText")).color);
		}
		// Any exception the engine host recorded during all those frames fails the test.
		Assert.Empty(EngineHost.Exceptions);
	}

	static string Name (LeaderboardUser row) => ((TMPro.TMP_Text)Host.Get(row, "nameText")).text;
	/// <summary>
	/// Joins position, name and score with single spaces, for example "1 Top Deflector 900".
	/// </summary>
	static string Row (LeaderboardUser row) => string.Join(" ", new[] { "positionText", "nameText", "scoreText" }.Select(f => ((TMPro.TMP_Text)Host.Get(row, f)).text));

	[Fact]
	public void LeaderboardAroundThePlayerHasThePlayerAtItsRank () {
		PlayFabServer.Reset();
		Rival("rival-1", "Top Deflector", 900);
		// Starts without going to the hub, so the player has no score on the board yet.
		Game.StartNew();
		Host.Frames(0.1f);
		PlayfabManager playfab = Host.App.GetPlayfabManager();
		var boards = new List<OnLeaderboardGet>();
		// Responses arrive as OnLeaderboardGet events; keeping them in a list preserves their
		// order, so the first and second request can be told apart.
		Host.App.GetEventManager().Subscribe<OnLeaderboardGet>(boards.Add);

		// The first request comes before any score is sent: the player should be at zero-based
		// position 1 with 0, below the 900 rival. After 1000 is sent, the second request should
		// see the player at position 0. The check relies on the responses being published in the
		// order the requests were made.
		playfab.GetLeaderboardAroundPlayer(1, LeaderboardType.Weekly);
		playfab.SendLeaderboard(1000, LeaderboardType.Weekly);
		playfab.GetLeaderboardAroundPlayer(1, LeaderboardType.Weekly);
		Host.Frames(0.1f);

		Assert.Equal(new[] { (1, 0), (0, 1000) }, boards.Select(b => (b.Entries.Single().Position, b.Entries.Single().StatValue)));
		// Each response holds exactly one entry, and it must be the player's own id.
		Assert.All(boards, b => Assert.Equal(playfab.GetPlayFabId(), b.Entries.Single().PlayFabId));
	}

	[Fact]
	public void PlayFabLoginRetriesEveryTwoSecondsAndGivesUpAfterFiveRetries () {
		PlayFabServer.Reset();
		PlayFabServer.Offline = true;
		Game.StartNew();
		// At 1 s the first login has failed. A score sent now must not throw.
		Host.Frames(1f);
		PlayfabManager playfab = Host.App.GetPlayfabManager();
		Assert.False(playfab.IsInitialized());
		playfab.SendLeaderboard(10, LeaderboardType.Weekly);
		PlayFabServer.Offline = false;
		// Back online, the retry at the two-second mark succeeds within 1.5 s more, at about t = 2
		// s of the 2.5 s elapsed.
		Host.Frames(1.5f);
		Assert.True(playfab.IsInitialized());

		PlayFabServer.Reset();
		PlayFabServer.Offline = true;
		Game.Restart();
		// 11 s offline covers retries at about 2, 4, 6, 8 and 10 s, and all of them fail. After
		// that, 4 s online bring no new attempt, so the manager stays uninitialized.
		Host.Frames(11f);
		PlayFabServer.Offline = false;
		Host.Frames(4f);
		Assert.False(Host.App.GetPlayfabManager().IsInitialized());
	}

	[Fact]
	public void HolidayPropsShowByTheirConfigDefaults () {
		Game.StartNew();
		Host.Frames(4.5f);
		Assert.Equal(Scene.Start, Active);
		// Props are keyed by GameObject name, so two props with the same name would make
		// ToDictionary throw.
		Dictionary<string, bool> shown = InScene<HolidayProp>().ToDictionary(p => p.name, p => p.gameObject.activeSelf);
		// With no server value fetched, only the Banner is shown.
		Assert.Equal(new Dictionary<string, bool> { ["ChristmasTree"] = false, ["HalloweenPumpkins"] = false, ["Banner"] = true }, shown);
	}

	[Fact]
	public void HolidayPropsFollowTheFetchedSeason () {
		// ServerConfig is static, so the finally block clears it; later tests then see the
		// defaults again.
		ConfigManager.ServerConfig["isChristmas"] = true;
		try {
			Game.StartNew();
			Host.Frames(4.5f);
			Dictionary<string, bool> shown = InScene<HolidayProp>().ToDictionary(p => p.name, p => p.gameObject.activeSelf);
			// isChristmas replaces the Banner with the tree, and the pumpkins stay hidden.
			Assert.Equal(new Dictionary<string, bool> { ["ChristmasTree"] = true, ["HalloweenPumpkins"] = false, ["Banner"] = false }, shown);
		} finally {
			ConfigManager.ServerConfig.Clear();
		}
	}

	[Fact]
	public void AchievementUnlockGoesToSteamWithoutPlatformAndAnalyticsGetsTheChallenge () {
		Game.StartNew();
		Host.Frames(0.1f);
		// Cleared after startup, so the Single below only sees events caused by the purchase.
		Analytics.SentEvents.Clear();
		// Steam is not initialized under the host, so the unlock must go through without it and
		// without throwing.
		Assert.False(Host.App.GetSteamManager().IsInitialized());

		// The DNA upgrades shop publishes a purchase: challenge 106 (buy an upgrade) completes and unlocks its achievement
		Host.App.GetEventManager().Publish(new OnUpgradePurchased(30));
		Host.Frames(0.1f);

		Assert.True(Host.App.GetProgressionManager().GetChallenges().IsUnlocked(106));
		// Single fails if there are zero or several OnChallengeCompleted events.
		var sent = Analytics.SentEvents.Single(e => e.Key == "OnChallengeCompleted");
		Assert.Equal(106, sent.Value["Challenge"]);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void ColourBlindSettingSetsTheChannelMixAndKeepsIt () {
		ToHub();
		ChannelMixer mixer = Mixer();
		// The identity mix: 100 on the diagonal (red from red, green from green, blue from blue)
		// and 0 elsewhere. Mix lists the values by output row: red, green, blue.
		Assert.Equal(new[] { 100f, 0f, 0f, 0f, 100f, 0f, 0f, 0f, 100f }, Mix(mixer));

		// The settings' colour-blind arrow, one step right: Protanopia
		Host.Click(Object.FindObjectsOfType<ArrowSettings>(true).Single(a => a.GetId() == 32), "RightArrow");
		// Each output row still adds up to 100: 56.667 + 43.333, 55.833 + 44.167, 24.167 + 75.833.
		Assert.Equal(new[] { 56.667f, 43.333f, 0f, 55.833f, 44.167f, 0f, 0f, 24.167f, 75.833f }, Mix(mixer));
		Assert.True(mixer.redOutGreenIn.overrideState);

		// After a restart and a new trip to the hub, the mix must still be Protanopia. The choice
		// therefore has to be saved and applied again on load, not just set on the live profile.
		Game.Restart();
		Host.Frames(4.5f);
		Host.Click(Object.FindObjectOfType<StartMenu>(), "PlayButton");
		Host.Frames(2f);
		Assert.Equal(56.667f, Mixer().redOutRedIn.value);
		Assert.Empty(EngineHost.Exceptions);
	}

	static ChannelMixer Mixer () {
		// TryGet leaves mixer null when the profile has no ChannelMixer, and the asserts that read
		// it then throw.
		Host.App.GetColorblindVolume().GetComponent<UnityEngine.Rendering.Volume>().profile.TryGet(out ChannelMixer mixer);
		return mixer;
	}

	static float[] Mix (ChannelMixer m) => new[] { m.redOutRedIn, m.redOutGreenIn, m.redOutBlueIn, m.greenOutRedIn, m.greenOutGreenIn, m.greenOutBlueIn,
		m.blueOutRedIn, m.blueOutGreenIn, m.blueOutBlueIn }.Select(p => p.value).ToArray();

	[Fact]
	public void NewGamePlaysTheOpeningCutsceneIntoTheRun () {
		Game.StartNew();
		Host.Frames(4.5f);
		var loads = new List<Scene>();
		// Subscribed before Play is pressed, so both the cutscene load and the run load are
		// recorded.
		Host.App.GetEventManager().Subscribe<OnSceneLoaded>(e => loads.Add(e.SceneLoaded));
		Host.Click(Object.FindObjectOfType<StartMenu>(), "PlayButton");
		// Timeline from Play: after 1.5 s, Cutscenes in state Initial; after 0.6 s more,
		// consoleOpen and deflectorAi are playing; after 1.4 s more, the message reveal has
		// finished; after 3.5 s more, the Run scene is loaded.
		Host.Frames(1.5f);
		Assert.Equal(Scene.Cutscenes, Active);

		CutscenesManager cutscenes = Object.FindObjectOfType<CutscenesManager>();
		Assert.Equal("Initial", cutscenes.GetComponent<Animator>().CurrentState);
		Host.Frames(0.6f); // the Initial clip's event lights the console
		Assert.Contains(MMSoundManager.Instance.Sounds, s => s.Track == Tracks.UI && s.Source.clip.name == "consoleOpen");
		Assert.Contains("deflectorAi", Sfx());
		Host.Frames(1.4f);
		var text = (MoreMountains.Feedbacks.MMFeedbackTMPTextReveal)Host.Get(cutscenes, "textRevealMessage");
		Assert.StartsWith("Specimen awake.", text.TargetTMPText.text);
		Assert.True(text.IsFinished());
		Host.Frames(3.5f);

		// Only the first two loads are compared, so any later loads do not affect the check.
		Assert.Equal(new[] { Scene.Cutscenes, Scene.Run }, loads.Take(2));
		Assert.Equal(Scene.Run, Host.App.GetCurrentScene());
		Assert.Equal(CharacterType.Eradicator, Host.App.GetSceneCharacter());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void FirstRunCompletedPlaysTheTutorialCutsceneIntoTheHub () {
		// A stage Zero save finishing its first run gets the Tutorial cutscene; 6 s later the hub
		// is loaded and the stage has moved up to One.
		ToStartMenu(GameStage.Zero);
		Host.App.Load(Scene.Run);
		Host.Frames(5f);
		RunManager.Instance.FinishRun();
		Host.Frames(2f);
		CutscenesManager cutscenes = Object.FindObjectOfType<CutscenesManager>();
		Assert.Equal("Tutorial", cutscenes.GetComponent<Animator>().CurrentState);
		Host.Frames(6f);
		Assert.Equal(Scene.Hub, Active);
		Assert.Equal(GameStage.One, Host.App.GetProgressionManager().GetGameStage());
	}

	[Fact]
	public void CreditsFromTheMainMenuRollAndGiveTheMenuBack () {
		Game.StartNew();
		Host.Frames(4.5f);
		StartMenu menu = Object.FindObjectOfType<StartMenu>();
		Host.Click(menu, "CreditsButton");
		// After 8 s of credits the menu is hidden. Return ends them, and 3 s later the menu is
		// back with every slide faded to alpha 0.
		Host.Frames(8f);
		Assert.False(menu.IsActive());
		Press(KeyCode.Return);
		Host.Frames(3f);
		Assert.True(menu.IsActive());
		Credits credits = (Credits)Host.Get(menu, "credits");
		Assert.All((List<CanvasGroup>)Host.Get(credits, "creditsSlides"), slide => Assert.Equal(0f, slide.alpha));
		Assert.Empty(EngineHost.Exceptions);
	}

	// The music playing now: each song with its volume.
	static (string, float)[] Music () => MMSoundManager.Instance.Sounds.Where(s => s.Track == Tracks.Music && s.Source != null && s.Source.isPlaying)
		.Select(s => (s.Source.clip.name, (float)System.Math.Round(s.Source.volume, 2))).OrderBy(m => m.name).ToArray();

	// The player steps into an interactable's trigger and presses Interact.
	// From the hub's run launcher into World1 and out of its initial room: the tree map shows.
	static TreeMapManager ToWorldMap () {
		// standardBt starts the standard run, BloodSelector enters World1, and leaving the first
		// room opens the tree map. The waits of 5, 6 and 3 s cover each load.
		Host.Click(Object.FindObjectOfType<EnterRunUIController>(), "standardBt");
		Host.Frames(5f);
		Interact(Object.FindObjectsOfType<WorldSelector>().First(s => s.name == "BloodSelector"));
		Host.Frames(6f);
		Interact(Object.FindObjectOfType<ExitRoomInteractiveObject>());
		Host.Frames(3f);
		return RunManager.Instance.GetTreeMapManager();
	}

	/// <summary>
	/// Picks the first connected Cells room without an anomaly; First throws if the current node
	/// has no such neighbour.
	/// </summary>
	static TreeMapNode CombatNode (TreeMapManager map) => map.GetCurrentNode().GetConnectedNodes().First(n => n.GetRoomType() == RoomType.Cells && !n.HasAnomaly());

	[Fact]
	public void MusicChangesFromHubToRunToCombatAndBack () {
		ToHub();
		Host.Frames(2f);
		// Music() rounds volumes to 2 decimals and sorts by clip name, so exact tuples can be
		// compared.
		Assert.Equal(new[] { ("Hub", 1f) }, Music());
		Host.App.GetSoundtrackManager().SetTrackVolume(Tracks.Music, 0.3f); // the music volume set to 3
		Host.Frames(0.1f);
		Assert.Equal(new[] { ("Hub", 0.3f) }, Music());
		// Set back to full so that the later asserts can expect volume 1.
		Host.App.GetSoundtrackManager().SetTrackVolume(Tracks.Music, 1f);

		TreeMapManager map = ToWorldMap();
		// On the map both World1 layers are playing, with combat at volume 0. Entering a fight
		// swaps the two volumes, and finishing the waves swaps them back.
		Assert.Equal(new[] { ("W1_Ambience", 1f), ("W1_Combat", 0f) }, Music());

		Click(CombatNode(map));
		Host.Frames(3f);
		Assert.True(WorldManager.Instance.GetActiveRoom().IsCombatRoom());
		Assert.Equal(new[] { ("W1_Ambience", 0f), ("W1_Combat", 1f) }, Music());

		// Every enemy of each wave killed, until the waves finish
		bool finished = false;
		Host.App.GetEventManager().Subscribe<OnWavesFinished>(e => finished = true);
		// Kills every active enemy once a second until OnWavesFinished fires. The 30-pass limit
		// keeps a stuck wave from hanging the test.
		for (int i = 0; i < 30 && !finished; i++) {
			// ToList copies the enemies first, because killing them can change the manager's list
			// while it is being looped over.
			foreach (EnemyBehaviour enemy in WorldManager.Instance.GetWaveManager().GetActiveEnemies().ToList()) enemy.ForceReceiveDamage(100000);
			Host.Frames(1f);
		}
		Host.Frames(1f);
		Assert.Equal(new[] { ("W1_Ambience", 1f), ("W1_Combat", 0f) }, Music());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void PauseMufflesTheMusicAndUnpauseClearsIt () {
		ToHub(GameStage.One);
		AudioMixer mixer = (AudioMixer)Host.Get(Host.App.GetSoundtrackManager(), "audioMixer");
		Host.App.GetInputManager().GetInputMap("Game").FindAction("Pause").Trigger();
		Host.Frames(1f);
		// While paused, the music cutoff is 239 and the sfx cutoff is 0. Closing the pause screen
		// puts both back at 22000.
		Assert.Equal((239f, 0f), (Value(mixer, "LowPassMusic"), Value(mixer, "LowPassSfx")));

		Object.FindObjectOfType<PauseHubUI>().DisableScreen();
		Host.Frames(1f);
		Assert.Equal((22000f, 22000f), (Value(mixer, "LowPassMusic"), Value(mixer, "LowPassSfx")));
	}

	static float Value (AudioMixer mixer, string parameter) {
		mixer.GetFloat(parameter, out float value);
		return value;
	}

	/// <summary>
	/// Each edge gets its own engine step, so the key reads as down for one frame and then as
	/// released.
	/// </summary>
	static void Press (KeyCode key) {
		Input.SetKey(key, true);
		EngineHost.Step();
		Input.SetKey(key, false);
		EngineHost.Step();
	}

	[Fact]
	public void FinishingTheStoryPlaysTheEndCutsceneAndTheCreditsLeadToTheDeathScreen () {
		ToStartMenu(GameStage.One);
		Host.App.Load(Scene.Run);
		Host.Frames(5f);
		Analytics.SentEvents.Clear();
		RunManager.Instance.FinishRun(); // the final boss is dead
		Host.Frames(2f);
		Assert.Equal(Scene.Cutscenes, Active);
		CutscenesManager cutscenes = Object.FindObjectOfType<CutscenesManager>();
		Assert.Equal("End", cutscenes.GetComponent<Animator>().CurrentState);
		AudioSource theme = (AudioSource)Host.Get(cutscenes, "theme");
		Assert.True(theme.isPlaying);
		// Finishing a stage One run counts as a successful run, and both analytics events must be
		// sent before the credits.
		Assert.Contains(Analytics.SentEvents, e => e.Key == "OnRunCompleted" && (bool)e.Value["Succesful Run"]);
		Assert.Contains(Analytics.SentEvents, e => e.Key == "OnSuccessfulRunCharacter");

		Host.Frames(33f); // the goodbye, two slides, then the rolling one
		Credits credits = (Credits)Host.Get(cutscenes, "credits");
		var slides = (List<CanvasGroup>)Host.Get(credits, "creditsSlides");
		// After 33 s the third slide is fully visible and has moved up past y = 0.
		Assert.True(slides[2].transform.position.y > 0);
		Assert.Equal(1f, slides[2].alpha);
		Press(KeyCode.Space); // skips the rest
		Host.Frames(3f);

		Assert.Equal(Scene.Death, Active);
		// Skipping the credits fades the cutscene theme to 0, within 2 decimals, while the Death
		// scene loads; the story end moves the stage from One to Two.
		Assert.Equal(0f, theme.volume, 2);
		Assert.Equal(GameStage.Two, Host.App.GetProgressionManager().GetGameStage());
		Assert.Empty(EngineHost.Exceptions);
	}

	// The run launcher's standard run, from a new game.
	static RunManager StartRun () {
		Game.StartNew();
		Host.Frames(4.5f);
		// The game mode is set before the Run scene loads; the 5 s cover that load.
		Host.App.SetGameMode(GameMode.Standard);
		Host.App.Load(Scene.Run);
		Host.Frames(5f);
		RunManager.Instance.GetActivePlayer().EndSpawn(); // the spawn clip's animation event
		Host.Frames(0.1f);
		return RunManager.Instance;
	}

	[Fact]
	public void DevKeysAreOnTheBootObjectAndTheRunHasItsFpsAndDpsDisplays () {
		StartRun();
		Assert.NotNull(Host.App.GetDevKeys());
		// The host runs at 60 fps, so deltaTime is 1/60 and the label is 1000 / 60 = 16.67, shown
		// as "16.7 ms (60 fps)".
		Assert.Equal(1f / 60, (float)Host.Get(Object.FindObjectOfType<FPSDisplay>(), "deltaTime"), 4);
		Assert.Equal("16.7 ms (60 fps)", GUI.LastLabel);
		// The DPS display exists exactly once in the run and stays hidden.
		Assert.False(Object.FindObjectsOfType<DPSDisplay>(true).Single().gameObject.activeSelf);
	}

	[Fact]
	public void GameCameraFollowsThePlayerAndTheTreeCameraTakesOverOnTheMap () {
		ToHub();
		TreeMapManager map = ToWorldMap();
		RunManager run = RunManager.Instance;
		Assert.True(run.GetTreeCamera().GetComponentInChildren<Camera>().enabled);
		Assert.False(run.GetLevelCamera().cam.enabled);

		// A 180-pixel drag across the map's top, over a second, pans it about as far as a second of the D-pad
		Transform tree = run.GetTreeCamera().transform;
		float x = tree.position.x;
		// Step 0 places the mouse at the centre with the button up, so the press starts from
		// there. Steps 1 to 60 hold the button and move the mouse 3 px left per frame, which is
		// 180 px in about a second at 60 fps.
		for (int i = 0; i <= 60; i++) {
			Input.mousePosition = new Vector3(Screen.width / 2 - 3 * i, Screen.height - 10, 0);
			Input.SetKey(KeyCode.Mouse0, i > 0);
			EngineHost.Step();
		}
		Input.SetKey(KeyCode.Mouse0, false);
		Host.Frames(1f);
		// Dragging left should pan the tree camera 5 to 15 units toward +x.
		Assert.InRange(tree.position.x - x, 5f, 15f);

		Click(CombatNode(map));
		Host.Frames(3f);
		Assert.True(run.GetLevelCamera().cam.enabled);
		Assert.False(run.GetTreeCamera().GetComponentInChildren<Camera>().enabled);
		PlayerBehaviour player = run.GetActivePlayer();
		// The mouse is centred first, so there is no look-ahead and the camera should end over the
		// player, within 1 decimal.
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		player.SetPosition(player.transform.position + new Vector3(8, 0, 0));
		Host.Frames(2f);
		Assert.Equal(player.transform.position.x, run.GetLevelCamera().transform.position.x, 1);
		Assert.Empty(EngineHost.Exceptions);
	}

	static string[] Sfx () => MMSoundManager.Instance.Sounds.Where(s => s.Track == Tracks.Sfx && s.Source.isPlaying).Select(s => s.Source.clip.name).OrderBy(n => n).ToArray();

	[Fact]
	public void AudioEntityPlaysItsNamedSoundsWhereItIsAndStopsThemWhenTheSceneUnloads () {
		Game.StartNew();
		Host.Frames(0.1f);
		GameObject turret = new GameObject("Turret");
		// The object is created inactive, so the audio package is in place before Awake and
		// OnEnable run when it is activated.
		turret.SetActive(false);
		turret.transform.position = new Vector3(3, 0, 4);
		AudioEntity audio = turret.AddComponent<AudioEntity>();
		Host.Set(audio, "audioPackage", Host.AudioPack(Tracks.Sfx, "OnAwake", "OnEnable", "Shot"));
		turret.SetActive(true);
		audio.Play("Shot");
		audio.Play("Unknown");
		// Awake and OnEnable play the sounds of the same names. Playing an unknown name adds
		// nothing, so only three sounds are playing.
		Assert.Equal(new[] { "OnAwake", "OnEnable", "Shot" }, Sfx());
		// Every sound the manager holds must be placed at the turret's position, with spatialBlend
		// 1.
		Assert.All(MMSoundManager.Instance.Sounds, s => Assert.Equal((new Vector3(3, 0, 4), 1f), (s.Source.transform.position, s.Source.spatialBlend)));

		audio.Stop("Shot");
		Assert.Equal(new[] { "OnAwake", "OnEnable" }, Sfx());
		Host.Frames(4.5f); // Logo unloads for the Start menu
		// The entity lives in the Logo scene, so when that scene unloads every sound it started
		// stops.
		Assert.Empty(Sfx());
	}

	[Fact]
	public void ResetBindingsClearsTheRebindings () {
		ToHub(GameStage.One);
		UnityEngine.InputSystem.InputAction dash = Host.App.GetInputManager().GetInputMap("Game").FindAction("Dash");
		// The new binding's index is the old count; its override to q is the thing that reset must
		// undo, leaving space as the effective path.
		int binding = dash.bindings.Count;
		dash.AddBinding("<Keyboard>/space");
		dash.ApplyBindingOverride(binding, "<Keyboard>/q");
		Object.FindObjectsOfType<ResetAllBindings>(true).Single().ResetBindings(); // the settings' reset button
		Assert.Equal("<Keyboard>/space", dash.bindings[binding].effectivePath);
	}

	// Where the level camera stands from the player, once it has caught up.
	static Vector3 CameraFromPlayer (RunManager run) {
		// 3 s give the level camera time to settle before its offset is measured.
		Host.Frames(3f);
		return run.GetLevelCamera().transform.position - run.GetActivePlayer().transform.position;
	}

	[Fact]
	public void LevelCameraLooksAheadBySensitivityTravelsToWaypointsAndHasAPictureMode () {
		RunManager run = StartRun();
		LevelCamera camera = run.GetLevelCamera();
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		Assert.Equal(0f, CameraFromPlayer(run).x, 2);
		// On a 1920-wide screen, the mouse at the right edge is 960 px from the centre, giving a
		// look-ahead of 960 / 250 = 3.84 units. A camera setting of 20 doubles this to 7.68.
		Input.mousePosition = new Vector3(Screen.width, Screen.height / 2, 0);
		Assert.Equal(960f / 250, CameraFromPlayer(run).x, 2);
		PlayerPrefs.SetInt("setting_" + (int)SettingKeys.CAMERA, 20); // what the settings' camera slider saves and publishes
		Host.App.GetEventManager().Publish(new OnSettingsChanged());
		Assert.Equal(2 * 960f / 250, CameraFromPlayer(run).x, 2);

		Transform waypoint = new GameObject("Waypoint").transform;
		waypoint.position = new Vector3(40, 20, 0);
		// The camera must travel to the waypoint's x = 40; switching back to Follow centres it on
		// the player again.
		camera.SetNewWaypoint(waypoint, 5);
		Host.Frames(3f);
		Assert.Equal(40f, camera.transform.position.x, 1);
		camera.SetCameraType(CameraMode.Follow);
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		Assert.Equal(0f, CameraFromPlayer(run).x, 2);

		Screen.SetResolution(1920, 1200, FullScreenMode.FullScreenWindow); // 16:10: letterboxed to 16:9
		Host.Frames(0.1f);
		// No frame runs between restoring 1920x1080 and reading the rect, so the rect still comes
		// from the 16:10 frame: 1080 / 1200 = 0.9 of the height, with 0.05 bars above and below.
		Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
		Rect view = camera.cam.rect;
		Assert.Equal((0f, 0.05f, 1f, 0.9f), ((float)System.Math.Round(view.x, 3), (float)System.Math.Round(view.y, 3), view.width, (float)System.Math.Round(view.height, 3)));

		camera.SetPictureMode(true);
		// In picture mode the main camera is turned off, and holding D for 1 s moves the free
		// camera 10 units. Leaving picture mode turns the main camera back on and hides the free
		// camera.
		Vector3 start = camera.freeCam.transform.position;
		Input.SetKey(KeyCode.D, true);
		Host.Frames(1f);
		Input.SetKey(KeyCode.D, false);
		Assert.False(camera.cam.enabled);
		Assert.Equal(10f, camera.freeCam.transform.position.x - start.x, 0);
		camera.SetPictureMode(false);
		Assert.True(camera.cam.enabled);
		Assert.False(camera.freeCam.gameObject.activeSelf);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void BossSongsPlayByWorldAndPhaseInsteadOfTheMusic () {
		Game.StartNew();
		Host.Frames(6f);
		// 6 s reach the Start menu and its Menu track. Each boss song then replaces whatever music
		// is playing, chosen by world and by phase index (0 is the first phase).
		Assert.Equal(new[] { ("Menu", 1f) }, Music());
		SoundtrackManager soundtrack = Host.App.GetSoundtrackManager();
		soundtrack.PlayBossSong(0, Scene.World2);
		Host.Frames(1f);
		Assert.Equal(new[] { ("W2_Boss", 1f) }, Music());
		soundtrack.PlayBossSong(1, Scene.WorldFinal);
		Host.Frames(1f);
		Assert.Equal(new[] { ("WF_Boss_PhaseTwo", 1f) }, Music());
	}
}
