/*
 * End-to-end xUnit tests drive the running game through its screens and assert on scenes, UI
 * state, saved progression and localized text. Each test first builds a game with a helper:
 * ToStartMenu edits a new save, ToHub also presses PlayButton, and ToRun also starts a standard
 * run from the hub. The test then presses named buttons through Host.Click or input actions
 * through Action(...).Trigger and SetValue, and waits with Host.Frames. The helpers share state
 * only through the game's singletons, such as Host.App, HubManager.Instance, RunManager.Instance
 * and the progression manager. Their order matters: the save is edited before PlayButton, and the
 * hub or run must be loaded before its objects can be found. Most tests end by asserting that
 * EngineHost.Exceptions stayed empty.
 */
using System;
using System.Linq;
using Dorradex.Managers;
using DorradexExample;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Game;
using Object = UnityEngine.Object;
using Scene = Dorradex.Managers.Scene;

/// <summary>
/// Each test begins with Game.StartNew, either called directly or through ToStartMenu, ToHub or
/// ToRun.
/// </summary>
public class ScreenTests {
	/// <summary>
	/// This is an expression-bodied property, so it is evaluated on every access and follows
	/// whatever progression manager Host.App holds, including after Game.Restart.
	/// </summary>
	static ProgressionManager Progression => Host.App.GetProgressionManager();
	/// <summary>
	/// Looks up an action by map and action name, e.g. Action("Game", "Movement"). Tests either
	/// Trigger it for a single press or SetValue it to hold a stick value.
	/// </summary>
	static InputAction Action (string map, string name) => Host.App.GetInputManager().GetInputMap(map).FindAction(name);
	/// <summary>
	/// Returns the first loaded object of type T, or null when there is none.
	/// AfterARunTheHubsTalksLeadInTurnBackToTheRunStart relies on that null to check that the run
	/// start is absent.
	/// </summary>
	static T Find<T> () where T : Object => Object.FindObjectOfType<T>();

	// A new game, its save set as a player who got that far, up to the Start menu.
	static void ToStartMenu (GameStage stage, params int[] narratives) {
		// The new game comes first so that the edits below go into the data that this game's
		// progression manager holds.
		Game.StartNew();
		// SaveData must be a class, since other tests assign to members of GetDataToSave()
		// directly. The edits below therefore change the manager's own data.
		SaveData save = Progression.GetDataToSave();
		save.stage = (int)stage;
		// Every listed index is set to 1, e.g. ToStartMenu(GameStage.Two, 4) stores stage Two and
		// sets narrativeVars[4] = 1.
		foreach (int n in narratives) save.narrativeVars[n] = 1;
		// Several tests edit GetDataToSave() again after this call and before PlayButton, and the
		// hub still sees those later edits.
		Progression.SaveGame();
		Host.Frames(4f);
	}

	/// <summary>
	/// With the defaults it gives a stage-One hub with no narratives set.
	/// </summary>
	static void ToHub (GameStage stage = GameStage.One, params int[] narratives) {
		ToStartMenu(stage, narratives);
		// Host.Click presses the component's button with the given name. PlayButton leads to the
		// hub at stage One but to the cutscenes at stage Zero, as the first test checks.
		Host.Click(Find<StartMenu>(), "PlayButton");
		Host.Frames(2f);
	}

	// The player steps into an interactable's trigger and presses Interact.
	static void Interact (InteractiveObject interactable) {
		Game.Interact(interactable);
		// Several tests assert that a screen is active straight after Interact, so they rely on
		// this half-second wait.
		Host.Frames(0.5f);
	}

	/// <summary>
	/// Fetches a field by name through Host.Get and casts it to Localization.LocalizeTM. The cast
	/// throws InvalidCastException if the field holds another type.
	/// </summary>
	static string Text (Component owner, string field) => ((Localization.LocalizeTM)Host.Get(owner, field)).GetText();

	/// <summary>
	/// Covers both outcomes of PlayButton: a stage-One save reaches the hub with a spawned player,
	/// and a stage-Zero save reaches the cutscenes.
	/// </summary>
	[Fact]
	public void StartMenuLeadsToTheHubPastStageZeroAndToTheCutscenesInANewGame () {
		ToHub(GameStage.One);
		Assert.Equal(Scene.Hub, Active);
		Assert.NotNull(HubManager.Instance.GetPlayer());
		Assert.Empty(EngineHost.Exceptions);

		// ToStartMenu calls Game.StartNew again, so this half begins from a new game.
		ToStartMenu(GameStage.Zero);
		Host.Click(Find<StartMenu>(), "PlayButton");
		Host.Frames(2f);
		Assert.Equal(Scene.Cutscenes, Active);
	}

	// At the pods the hub's camera keeps its tilt; past the specimen's Select, the stick up walks the hub's player forward,
	// away from the tilted camera, which follows it.
	[Fact]
	public void HubPlayerWalksForwardWithTheStickUpAfterTheSelection () {
		// These narratives are the same ones
		// CharacterSelectChangesSpecimenAndSkinAndLockedOnesShowTheirChallenge sets, where the
		// character selection is shown as active on arrival.
		ToHub(GameStage.One, (int)Dialogs.HubSpecimensDialog, (int)Dialogs.Dialog9B, (int)NarrativeData.FirstTimeInHub);
		GameCamera camera = HubManager.Instance.GetCamera();
		// The third argument asks for one decimal place, so any tilt that rounds to 55.0 degrees
		// on x passes.
		Assert.Equal(55f, camera.cam.transform.rotation.eulerAngles.x, 1);
		Host.Click(HubManager.Instance.GetHubUIManager().GetCharacterSelection(), "SelectButton");
		// Integer division centers the mouse, e.g. at 960,540 on the 1920x1080 screen that another
		// test asserts.
		Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2);
		Host.Frames(0.5f);
		HubPlayer player = HubManager.Instance.GetPlayer();
		// z is recorded before the stick is held at (0,1) for half a second. More than one unit of
		// travel in +z counts as walking forward.
		float z = player.transform.position.z;
		Action("Game", "Movement").SetValue(new Vector2(0, 1));
		Host.Frames(0.5f);
		Assert.True(player.transform.position.z > z + 1);
		// The camera has to end within one unit of the player, which is the check that it
		// followed.
		Assert.True(Vector3.Distance(camera.transform.position, player.transform.position) < 1);
		Assert.Empty(EngineHost.Exceptions);
	}

	/// <summary>
	/// Holds a 2D value for one engine step and then resets it to zero for another step, so each
	/// call is a single press and release rather than a held direction. For example, Step(dpad,
	/// (1,0)) moves the selection one entry right.
	/// </summary>
	static void Step (InputAction action, Vector2 value) {
		action.SetValue(value);
		EngineHost.Step();
		action.SetValue(Vector2.zero);
		EngineHost.Step();
	}

	[Fact]
	public void CharacterSelectChangesSpecimenAndSkinAndLockedOnesShowTheirChallenge () {
		ToStartMenu(GameStage.One, (int)Dialogs.HubSpecimensDialog, (int)Dialogs.Dialog9B, (int)NarrativeData.FirstTimeInHub);
		// Sets two Gunslinger entries of the characters table to 1 before PlayButton loads the
		// hub. Later the test expects Gunslinger with skin 1 to be selectable.
		Progression.GetDataToSave().characters[(int)CharacterType.Gunslinger, 0] = 1;
		Progression.GetDataToSave().characters[(int)CharacterType.Gunslinger, 1] = 1;
		Host.Click(Find<StartMenu>(), "PlayButton");
		Host.Frames(2f);
		HubUICharacterSelection selection = HubManager.Instance.GetHubUIManager().GetCharacterSelection();
		Assert.True(selection.IsActive());
		// Eradicator is the specimen shown first.
		Assert.Equal("Eradicator", Text(selection, "nameText"));

		InputAction dpad = Action("Menu", "DPadMovement");
		// One step right reaches a locked specimen: its lockedScreen is fully visible (alpha 1)
		// and the challenge text shows. A second step right reaches Gunslinger.
		Step(dpad, new Vector2(1, 0));
		Assert.Equal(1f, ((CanvasGroup)Host.Get(selection, "lockedScreen")).alpha);
		Assert.Equal("Complete this challenge to unlock the specimen.", Text(selection, "lockedCharText"));
		Step(dpad, new Vector2(1, 0));
		Assert.Equal("Gunslinger", Text(selection, "nameText"));
		// After ShowTable is triggered, the hub player is expected to hold Gunslinger with skin 1.
		Action("Menu", "ShowTable").Trigger();
		HubPlayer player = HubManager.Instance.GetPlayer();
		Assert.Equal((CharacterType.Gunslinger, 1), (player.GetCharacterType(), player.GetSkin()));

		// Select copies the choice into Host.App's scene character and skin, closes the selection
		// and re-enables the Game input map.
		Host.Click(selection, "SelectButton");
		Host.Frames(0.5f);
		Assert.Equal((CharacterType.Gunslinger, 1), (Host.App.GetSceneCharacter(), Host.App.GetSceneCharacterSkin()));
		Assert.False(selection.IsActive());
		Assert.True(Host.App.GetInputManager().IsInputMapEnabled("Game"));
		// Starting a standard run checks that the chosen specimen carries through to the run's
		// active player.
		Interact(Find<HubRunStart>());
		Host.Click(Find<EnterRunUIController>(), "standardBt");
		Host.Frames(5f);
		Assert.Equal(CharacterType.Gunslinger, RunManager.Instance.GetActivePlayer().GetCharacterType());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void DnaUpgradeIsBoughtByHoldingAndEquippedOnClose () {
		// The save starts with 500 DNA and ends at the asserted 400, so buying upgrade 0 costs 100
		// here.
		ToStartMenu(GameStage.One);
		Progression.GetDataToSave().dnaCurrency = 500;
		Host.Click(Find<StartMenu>(), "PlayButton");
		Host.Frames(2f);
		Interact(Find<UpgradesShopInteractable>());
		HubUpgradesShopUI shop = HubManager.Instance.GetHubUIManager().GetHubUpgradesShopUI();
		Assert.True(shop.IsActive());

		Host.Click(shop, "ActivatedButton");
		Host.Frames(0.2f);
		// Selects the slot whose upgrade id is 0. OnPointerEnter(null) hovers it so that the
		// LeftClick press is aimed at it.
		UpgradeSlot slot = Object.FindObjectsOfType<UpgradeSlot>().First(s => s.GetUpgradeId() == 0);
		slot.OnPointerEnter(null);
		// The purchase needs a hold: after 0.5 s the slot is still locked, and after a further 0.7
		// s (1.2 s in all) it is unlocked.
		Action("Menu", "LeftClick").Trigger();
		Host.Frames(0.5f);
		Assert.False(slot.IsUnlocked());
		Host.Frames(0.7f);
		Assert.True(slot.IsUnlocked());
		// Upgrade0 is clicked before closing, but its equipped state is only asserted after both
		// Cancels.
		Host.Click(shop, "Upgrade0");
		Action("Menu", "Cancel").Trigger(); // back from the activated upgrades, then out of the shop
		Host.Frames(0.5f);
		Action("Menu", "Cancel").Trigger();
		Host.Frames(0.5f);

		Assert.False(shop.IsActive());
		Assert.Equal(400, Progression.GetTotalDNA());
		Assert.True(Progression.IsUpgradeUnlocked(0));
		Assert.True(Progression.IsUpgradeEquipped(0));
		// The DNA label is padded to six digits: the leading "000" sits outside the color tag and
		// the value 400 inside it.
		Assert.Equal("000<color=#FFFFFF>400</color>", ((TMPro.TextMeshProUGUI)Host.Get(HubManager.Instance.GetHubUIManager(), "dnaQuantity")).text);
		Assert.Empty(EngineHost.Exceptions);
	}

	/// <summary>
	/// Changes three arrows (ids 11 and 2, and antialiasing with id 4) and applies them. It then
	/// restarts the game and checks that the values were read back.
	/// </summary>
	[Fact]
	public void SettingChangedIsAppliedSavedAndReadBackAfterARestart () {
		ToHub(GameStage.One);
		Action("Game", "Pause").Trigger();
		Host.Frames(0.5f);
		PauseHubUI pause = Find<PauseHubUI>();
		Assert.True(pause.IsActive());
		Host.Click(pause, "SettingsButton");
		Host.Frames(0.5f);
		SettingsMenu settings = Find<SettingsMenu>();
		Assert.True(settings.IsActive());
		// After Apply the expected outcomes are a music volume of 0.9 and a target frame rate of
		// 120. After the restart, arrow 11 is expected to read state 9.
		Host.Click(Object.FindObjectsOfType<ArrowSettings>().First(a => a.GetId() == 11), "LeftArrow");
		Host.Click(Object.FindObjectsOfType<ArrowSettings>().First(a => a.GetId() == 2), "RightArrow");
		ArrowSettings antialiasing = Object.FindObjectsOfType<ArrowSettings>().First(a => a.GetId() == 4);
		Host.Click(antialiasing, "RightArrow");
		Assert.Equal("2x", Text(antialiasing, "currentStateText"));
		Host.Click(settings, "ApplyButton");
		Assert.Equal(2, QualitySettings.antiAliasing); // 2x: two samples
		Assert.Equal(0.9f, Host.App.GetSoundtrackManager().GetTrackVolume(MoreMountains.Tools.MMSoundManager.MMSoundManagerTracks.Music), 3);
		Assert.Equal(120, Application.targetFrameRate);

		// Setting the frame rate to -1 before the restart means that the 120 seen afterwards must
		// come from the saved setting being applied again.
		Application.targetFrameRate = -1;
		Game.Restart();
		Host.Frames(4f);
		Host.Click(Find<StartMenu>(), "PlayButton");
		Host.Frames(2f);
		// The settings arrows are looked up again, after the hub has loaded a second time.
		Assert.Equal(9, Object.FindObjectsOfType<ArrowSettings>().First(a => a.GetId() == 11).GetCurrState());
		Assert.Equal(0.9f, Host.App.GetSoundtrackManager().GetTrackVolume(MoreMountains.Tools.MMSoundManager.MMSoundManagerTracks.Music), 3);
		Assert.Equal(120, Application.targetFrameRate);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void SwitchingTheLanguageChangesTextsWithEnglishWhereTheLanguageLacksTheKey () {
		ToStartMenu(GameStage.One, (int)Dialogs.HubSpecimensDialog, (int)Dialogs.Dialog9B);
		Host.Click(Find<StartMenu>(), "PlayButton");
		Host.Frames(2f);
		HubUICharacterSelection selection = HubManager.Instance.GetHubUIManager().GetCharacterSelection();
		ArrowSettings fullScreen = Object.FindObjectsOfType<ArrowSettings>().First(a => a.GetId() == 1);
		// The test starts in English, where the full-screen arrow reads On.
		Assert.Equal("On", Text(fullScreen, "currentStateText"));
		// The finally block puts English back even if an assertion fails, so a failed assertion
		// cannot leave the language changed for later tests.
		try {
			Host.Click(Object.FindObjectsOfType<ArrowSettings>().First(a => a.GetId() == 30), "RightArrow");
			Assert.Equal("Sí", Text(fullScreen, "currentStateText"));
			// The name still reads Eradicator after the switch. This is the case the test name
			// covers, where English stands in for a key the language lacks.
			Assert.Equal("Eradicator", Text(selection, "nameText"));
		} finally {
			Localization.LocalizeBase.SetCurrentLanguage(SystemLanguage.English);
		}
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void RunLauncherStartsAStandardAndASurvivalRun () {
		// With NewModes set, the survival button is interactable while the boss-rush button stays
		// off.
		ToHub(GameStage.One, (int)NarrativeData.FirstTimeInHub, (int)NarrativeData.NewModes);
		Interact(Find<HubRunStart>());
		EnterRunUIController launcher = Find<EnterRunUIController>();
		Assert.True(launcher.IsActive());
		// Host.Get is chained: first the launcher's surivalBt field, then that object's button
		// field.
		Assert.True(((UnityEngine.UI.Button)Host.Get(Host.Get(launcher, "surivalBt"), "button")).interactable);
		Assert.False(((UnityEngine.UI.Button)Host.Get(Host.Get(launcher, "bossRushBt"), "button")).interactable);
		Host.Click(launcher, "standardBt");
		Host.Frames(3f);
		Assert.Equal((Scene.Run, GameMode.Standard), (Host.App.GetCurrentScene(), Host.App.GetGameMode()));
		Assert.Equal(CharacterType.Eradicator, RunManager.Instance.GetActivePlayer().GetCharacterType());

		// A second ToHub starts a new game, so the survival half does not begin inside the
		// standard run.
		ToHub(GameStage.One, (int)NarrativeData.FirstTimeInHub, (int)NarrativeData.NewModes);
		Interact(Find<HubRunStart>());
		Action("Menu", "Cancel").Trigger();
		Host.Frames(0.5f);
		Host.Click(Find<EnterRunUIController>(), "surivalBt"); // the closed launcher's button is not taken
		Host.Frames(1f);
		// The scene is still the hub one second after the click on the closed launcher, which
		// shows that no run started.
		Assert.Equal(Scene.Hub, Host.App.GetCurrentScene());
		Interact(Find<HubRunStart>());
		Host.Click(Find<EnterRunUIController>(), "surivalBt");
		Host.Frames(3f);
		Assert.Equal((Scene.Run, GameMode.Survival), (Host.App.GetCurrentScene(), Host.App.GetGameMode()));
		Assert.Empty(EngineHost.Exceptions);
	}

	// From the hub's run launcher into a standard run; at stage One it is the training world, the player in its first room.
	static RunManager ToRun (GameStage stage = GameStage.One) {
		// Any stage other than One sets Proficiency, SeeVirusMenu and narrative index 4; stage One
		// sets only FirstTimeInHub.
		if (stage == GameStage.One) ToHub(stage, (int)NarrativeData.FirstTimeInHub);
		else ToHub(stage, (int)Dialogs.Proficiency, (int)NarrativeData.SeeVirusMenu, 4);
		Interact(Find<HubRunStart>());
		Host.Click(Find<EnterRunUIController>(), "standardBt");
		// Five seconds pass for the run to load before callers read RunManager.Instance.
		Host.Frames(5f);
		return RunManager.Instance;
	}

	[Fact]
	public void PauseMenuOpensSwitchesTabsContinuesAndAbandons () {
		RunManager run = ToRun(GameStage.Two);
		PauseUIController pause = run.GetUIManager().GetPauseUI();
		Action("Game", "Pause").Trigger();
		Host.Frames(0.5f);
		Assert.True(pause.IsActive());
		Assert.Equal(PauseScreen.General, pause.GetCurrentScreen());
		Action("Menu", "PrimaryRight").Trigger();
		Assert.Equal(PauseScreen.DnaBoard, pause.GetCurrentScreen());
		Action("Menu", "PrimaryRight").Trigger();
		Assert.Equal(PauseScreen.Settings, pause.GetCurrentScreen());
		Host.Frames(0.3f);
		Assert.True(pause.GetScreen(PauseScreen.Settings).IsActive());
		Action("Menu", "PrimaryLeft").Trigger();
		Assert.Equal(PauseScreen.DnaBoard, pause.GetCurrentScreen());

		// Continue closes the pause menu and re-enables the Game input map.
		Host.Click(pause, "ContinueButton");
		Host.Frames(0.5f);
		Assert.False(pause.IsActive());
		Assert.True(Host.App.GetInputManager().IsInputMapEnabled("Game"));

		Action("Game", "Pause").Trigger();
		Host.Frames(0.5f);
		// Abandon first shows surrenderConfirmationScreen. Confirming leads to the Death scene,
		// and CheckRunSaved then reports no saved run.
		Host.Click(pause, "AbandonButton");
		Host.Frames(0.2f);
		Host.Click((UIScreen)Host.Get(pause, "surrenderConfirmationScreen"), "ConfirmButton");
		Host.Frames(5f);
		Assert.Equal(Scene.Death, Host.App.GetCurrentScene());
		Assert.False(Progression.CheckRunSaved());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void DeathScreenShowsTheRunsStatsAndReturnsToTheHub () {
		RunManager run = ToRun();
		// Three seconds pass before the kill, so timePlayed is at least 3, which is the lower
		// bound of the InRange check.
		Host.Frames(3f);
		run.GetActivePlayer().ForceKillPlayer();
		// Polls at most 60 times at 0.1 s, i.e. up to six seconds, until the death UI exists.
		for (int i = 0; i < 60 && Find<DeathUIController>() == null; i++) Host.Frames(0.1f);
		DeathUIController death = Find<DeathUIController>();
		Host.Click(death, "researchUnlockButton"); // on its panel, hidden until an unlock shows it: not taken
		Host.Frames(6f);
		Assert.Equal(Scene.Death, Host.App.GetCurrentScene());
		Assert.Equal("Eradicator", Text(death, "charName"));
		// The runs field shows 1 padded to six digits inside a monospace tag.
		Assert.Equal("<mspace=0.65em>00000<color=#FFFFFF>1</color>", ((TMPro.TextMeshProUGUI)Host.Get(death, "runs")).text);
		float played = Progression.GetRunStats().timePlayed;
		Assert.InRange(played, 3f, 59f);
		// Hours and minutes show as grey 00, and seconds show as played truncated to two digits,
		// e.g. 7.8 s gives 07. The InRange bound keeps played under 60, so the minutes really are
		// 00.
		Assert.Equal($"<mspace=0.65em><color=#292B3C>00</color>:<color=#292B3C>00</color>:{(int)played:00}", ((TMPro.TextMeshProUGUI)Host.Get(death, "duration")).text);
		Assert.True(((UnityEngine.UI.Button)Host.Get(death, "continueButton")).gameObject.activeSelf);

		Host.Click(death, "continueButton");
		Host.Frames(2f);
		Assert.Equal(Scene.Hub, Host.App.GetCurrentScene());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void RunPauseOpensOnGeneralHoldsTheVirusStrainsAndTheSettingsAppliedFromTheRunsStart () {
		// A new game straight into a run (past the RunHub's first dialog) at virus strain level 1: no hub has applied the settings
		Game.StartNew();
		Host.Frames(4f);
		Progression.SetNarrativeToShown(4);
		Host.App.SetVirusStrainLvl(1);
		Host.App.Load(Scene.Run);
		Host.Frames(5f);
		// vibrationEnabled is read straight from the input manager's field right after the run
		// loads.
		Assert.True((bool)Host.Get(Host.App.GetInputManager(), "vibrationEnabled"));
		Interact(Object.FindObjectsOfType<WorldSelector>().First(s => s.name == "BloodSelector"));
		Host.Frames(6f);

		PauseUIController pause = RunManager.Instance.GetUIManager().GetPauseUI();
		Action("Game", "Pause").Trigger();
		// The pause sound is checked right after Trigger, before any frame passes.
		Assert.Contains(MoreMountains.Tools.MMSoundManager.Instance.Sounds, s => s.Source.clip.name == "pause");
		Host.Frames(0.5f);
		Assert.Equal(1f, pause.GetScreen(PauseScreen.General).GetCanvasGroup().alpha);
		// With a virus strain level set, two PrimaryRight presses reach VirusStrain and a third
		// reaches Settings. The stage-Two pause test reaches Settings after only two presses.
		Action("Menu", "PrimaryRight").Trigger();
		Action("Menu", "PrimaryRight").Trigger();
		Assert.Equal(PauseScreen.VirusStrain, pause.GetCurrentScreen());
		VirusStrainUIRef strain = ((UIScreen)Host.Get(pause, "virusStrainScreen")).GetComponentInChildren<VirusStrainUIRef>();
		Assert.Equal(1f, strain.canvasGroup.alpha);
		Action("Menu", "PrimaryRight").Trigger();
		Host.Frames(0.3f);
		Assert.True(Assert.IsType<SettingsMenu>(pause.GetScreen(PauseScreen.Settings)).IsActive());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void DialogAnswerButtonChoosesItsAnswer () {
		RunManager run = ToRun(GameStage.Two);
		run.LoadWorld(Scene.World2, 0.1f);
		Host.Frames(5f);
		// Teleports to a random SafePoint room with no reward. The EggEater found there is the one
		// the player talks to.
		WorldManager.Instance.TeleportToRoom(WorldManager.Instance.GetRandomRoom(RoomType.SafePoint), RewardItemType.None);
		Host.Frames(4f);
		EggEater eggEater = Find<EggEater>();
		Interact(eggEater);
		Host.Frames(1.5f);
		DialogController dialog = run.GetUIManager().GetDialogUI();
		Assert.True(dialog.IsActive());
		Host.Click(dialog, "Answer0"); // "eggEater_move"
		Host.Frames(4f);
		Assert.False(eggEater.gameObject.activeSelf);
		// the fisherman goes home and thanks the player, and his talk there gives the reward
		W2Quest01RoomController room = (W2Quest01RoomController)WorldManager.Instance.GetActiveRoom();
		// After the answer, the dialog has moved on to the dialog with id 25.
		Assert.Equal(25, ((DialogSO)Host.Get(dialog, "currentDialog")).id);
		// One key press ends that dialog. The talk at the fisherman's home then needs one more key
		// press and three seconds before the reward shows.
		PressAnyKey();
		Assert.False(dialog.IsActive());
		Interact(((GameObject)Host.Get(room, "fishermanInHome")).GetComponent<InteractiveDialog>());
		Host.Frames(1.5f);
		PressAnyKey();
		Host.Frames(3f);
		Assert.True(((GameObject)Host.Get(room, "fishermanReward")).activeSelf);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void HubCollectorAndHunterOpenTheirScreens () {
		ToStartMenu(GameStage.One);
		// The save marks progressionChallenges[152] completed before PlayButton loads the hub.
		Progression.GetDataToSave().progressionChallenges[152].completed = 1;
		Host.Click(Find<StartMenu>(), "PlayButton");
		Host.Frames(2f);
		GameHubUIManager ui = HubManager.Instance.GetHubUIManager();
		Interact(Find<CollectorInteractable>());
		Assert.True(ui.GetCollectorUI().IsActive());
		Action("Menu", "Cancel").Trigger();
		Host.Frames(0.5f);
		Assert.False(ui.GetCollectorUI().IsActive());
		Interact(Find<HunterInteractable>());
		Assert.True(ui.GetHunterUI().IsActive());
		// While the hunter screen is open, the Menu input map is enabled.
		Assert.True(Host.App.GetInputManager().IsInputMapEnabled("Menu"));
		Action("Menu", "Cancel").Trigger();
		Host.Frames(0.5f);
		Assert.False(ui.GetHunterUI().IsActive());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void RunPauseSettingsHoldTheControlsWithTheirReset () {
		RunManager run = ToRun(GameStage.Two);
		PauseUIController pause = run.GetUIManager().GetPauseUI();
		Action("Game", "Pause").Trigger();
		Host.Frames(0.5f);
		Host.Click(pause, "optionsButton");
		Host.Frames(0.3f);
		SettingsMenu settings = Assert.IsType<SettingsMenu>(pause.GetScreen(PauseScreen.Settings));
		Host.Click(settings, "controlsButton");
		// KeyMoveUp starts a rebind, and the up-arrow press is handed to the operation in
		// progress.
		Host.Click(settings, "KeyMoveUp");
		Host.Frames(0.1f);
		UnityEngine.InputSystem.InputActionRebindingExtensions.RebindingOperation.inProgress.Press("<Keyboard>/upArrow");
		Host.Frames(0.1f);
		InputAction movement = Action("Game", "Movement");
		// effectivePath returns the override when one is set, so bindings[0] reads upArrow until
		// ResetBindings brings back <Keyboard>/w.
		Assert.Equal("<Keyboard>/upArrow", movement.bindings[0].effectivePath);
		Host.Click(settings, "ResetBindings");
		Assert.Equal("<Keyboard>/w", movement.bindings[0].effectivePath);
		Assert.Empty(EngineHost.Exceptions);
	}

	// ---------- Rules ----------

	[Fact]
	public void UpgradeSlotsEquipUpToTheGroupCapWhichUpgrade38RaisesAndBuyingNeedsTheDna () {
		ToStartMenu(GameStage.One);
		SaveData save = Progression.GetDataToSave();
		// The save has 50 DNA and upgrades 0 to 3 owned. The 50 DNA is too little for slot 4's
		// hold purchase, which the test checks by the DNA staying at 50.
		save.dnaCurrency = 50;
		for (int id = 0; id < 4; id++) save.upgrades[id] = 1;
		Host.Click(Find<StartMenu>(), "PlayButton");
		Host.Frames(2f);
		Interact(Find<UpgradesShopInteractable>());
		HubUpgradesShopUI shop = HubManager.Instance.GetHubUIManager().GetHubUpgradesShopUI();
		Host.Click(shop, "ActivatedButton");
		Host.Frames(0.2f);
		// Sorting by upgrade id makes slots[id] the slot with that id only while the ids run 0, 1,
		// 2 and so on without gaps.
		UpgradeSlot[] slots = Object.FindObjectsOfType<UpgradeSlot>().OrderBy(s => s.GetUpgradeId()).ToArray();
		for (int id = 0; id < 3; id++) {
			slots[id].OnPointerEnter(null);
			Host.Click(shop, "Upgrade" + id);
		}
		// After hovering and clicking slots 0, 1 and 2, only the first two are activated, so the
		// group cap is two here.
		Assert.Equal(new[] { true, true, false }, slots.Take(3).Select(s => s.IsActivated()));

		slots[4].OnPointerEnter(null);
		Action("Menu", "LeftClick").Trigger();
		// A 1.2 s hold bought upgrade 0 in DnaUpgradeIsBoughtByHoldingAndEquippedOnClose; here it
		// buys nothing.
		Host.Frames(1.2f);
		Assert.False(slots[4].IsUnlocked());
		Assert.Equal(50, Progression.GetTotalDNA());

		// Owning upgrade 38 and calling UpdateGroupMaxSlots raises the cap, so slot 2 can now be
		// activated.
		save.upgrades[38] = 1;
		shop.UpdateGroupMaxSlots();
		slots[2].OnPointerEnter(null);
		Host.Click(shop, "Upgrade2");
		Assert.True(slots[2].IsActivated());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void LockedSpecimenCannotBeSelectedAndTheHubPauseWaitsForTheSelection () {
		ToHub(GameStage.One, (int)Dialogs.HubSpecimensDialog, (int)Dialogs.Dialog9B);
		HubUICharacterSelection selection = HubManager.Instance.GetHubUIManager().GetCharacterSelection();
		// Spark cannot be selected: Select leaves the selection open and the scene character stays
		// Eradicator.
		selection.ChangeCharacter((int)CharacterType.Spark);
		Host.Click(selection, "SelectButton");
		Host.Frames(0.5f);
		Assert.True(selection.IsActive());
		Assert.Equal(CharacterType.Eradicator, Host.App.GetSceneCharacter());

		// Records pause and unpause events in order. The final assertion expects exactly one of
		// each, so the first Pause, made while the selection is open, must fire nothing.
		var paused = new System.Collections.Generic.List<string>();
		Host.App.GetEventManager().Subscribe<OnGamePaused>(e => paused.Add("paused"));
		Host.App.GetEventManager().Subscribe<OnGameUnpaused>(e => paused.Add("unpaused"));
		// Forces the Game map on, so the Pause action is read while the selection is still open.
		Host.App.GetInputManager().SwitchInputMap("Game");
		Action("Game", "Pause").Trigger();
		Host.Frames(0.5f);
		Assert.False(Find<PauseHubUI>().IsActive());
		selection.ChangeCharacter((int)CharacterType.Eradicator);
		Host.Click(selection, "SelectButton");
		Host.Frames(0.5f);
		Action("Game", "Pause").Trigger();
		Host.Frames(0.5f);
		Assert.True(Find<PauseHubUI>().IsActive());
		Action("Menu", "Cancel").Trigger();
		Host.Frames(0.5f);
		Assert.False(Find<PauseHubUI>().IsActive());
		Assert.Equal(new[] { "paused", "unpaused" }, paused);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void VideoSettingsAreScannedOnFirstRunAppliedOnApplyAndRevertWhenClosedUnapplied () {
		ToHub(GameStage.One);
		// The resolution arrow (id 0) starts at state 3 on a 1920x1080 screen.
		Assert.Equal(3, Object.FindObjectsOfType<ArrowSettings>().First(a => a.GetId() == 0).GetCurrState());
		Assert.Equal((1920, 1080), (Screen.width, Screen.height));
		PauseHubUI pause = Find<PauseHubUI>();
		pause.EnableScreen();
		Host.Frames(0.3f);
		Host.Click(pause, "SettingsButton");
		Host.Frames(0.3f);
		ArrowSettings resolution = Object.FindObjectsOfType<ArrowSettings>().First(a => a.GetId() == 0);
		// The left step alone leaves the screen width unchanged. Closing settings without Apply
		// puts the arrow back to state 3.
		Host.Click(resolution, "LeftArrow");
		Assert.Equal(1920, Screen.width);
		pause.CloseSettingsButton();
		Host.Frames(0.3f);
		Assert.Equal(3, resolution.GetCurrState());

		Host.Click(pause, "SettingsButton");
		Host.Frames(0.3f);
		Host.Click(resolution, "LeftArrow");
		// With Apply, the left step gives 1600x900 and is stored as PlayerPrefs setting_0 = 2, one
		// below the starting state 3.
		Host.Click(Find<SettingsMenu>(), "ApplyButton");
		Assert.Equal((1600, 900), (Screen.width, Screen.height));
		Assert.Equal(2, PlayerPrefs.GetInt("setting_0"));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void CameraSensitivitySliderIsHandedToTheSettingsAndTheCamera () {
		ToHub(GameStage.One);
		SliderSettings camera = Find<SliderSettings>();
		UnityEngine.UI.Slider slider = (UnityEngine.UI.Slider)Host.Get(camera, "slider");
		// The slider starts at 10. Moving it to 20 stores setting_22 = 20 and gives the hub camera
		// an intensity of 2.0.
		Assert.Equal(10f, slider.value);
		slider.value = 20f;
		Host.Frames(0.1f);
		Assert.Equal(20, PlayerPrefs.GetInt("setting_22"));
		Assert.Equal(2f, (float)Host.Get(HubManager.Instance.GetCamera(), "intensity"), 3);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void RunLauncherUnlocksVirusStrainsAtStageTwoUpToTheLevelReached () {
		ToStartMenu(GameStage.Two, (int)Dialogs.Proficiency, (int)NarrativeData.SeeVirusMenu);
		// The save holds stage Two and virusStrainLvl 2. Of the five strain buttons, only the
		// first two are expected to be interactable.
		Progression.GetDataToSave().virusStrainLvl = 2;
		Host.Click(Find<StartMenu>(), "PlayButton");
		Host.Frames(2f);
		Interact(Find<HubRunStart>());
		EnterRunUIController launcher = Find<EnterRunUIController>();
		var strains = (System.Collections.Generic.List<UnlockableButton>)Host.Get(launcher, "strainLevelsBt");
		Assert.Equal(new[] { true, true, false, false, false }, strains.Select(b => ((UnityEngine.UI.Button)Host.Get(b, "button")).interactable));
		Assert.True(((UnityEngine.UI.Button)Host.Get(Host.Get(launcher, "virusBt"), "button")).interactable);
		Host.Click(launcher, "virusBt");
		Host.Frames(0.2f);
		// Strain2 starts a run with a selected virus strain level of 2.
		Host.Click(launcher, "Strain2");
		Host.Frames(3f);
		Assert.Equal((Scene.Run, 2), (Host.App.GetCurrentScene(), Host.App.GetSelectedVirusStrainLvl()));
	}

	[Fact]
	public void CreditsFromTheStartMenuRollAndASkipReturnsToIt () {
		ToStartMenu(GameStage.One);
		StartMenu menu = Find<StartMenu>();
		Host.Click(menu, "CreditsButton");
		// After eight seconds the credits have hidden the menu. A one-step Space press then skips
		// them, and three seconds later the menu is back in the Start scene.
		Host.Frames(8f);
		Assert.False(menu.IsActive());
		// This is the same press and release as PressAnyKey, but without its 1.2 s wait.
		Input.SetKey(KeyCode.Space, true);
		EngineHost.Step();
		Input.SetKey(KeyCode.Space, false);
		Host.Frames(3f);
		Assert.True(menu.IsActive());
		Assert.Equal(Scene.Start, Host.App.GetCurrentScene());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void HudShowsHealthWavesTimerAndTheWorldBanner () {
		RunManager run = ToRun(GameStage.Two);
		HudUIController hud = run.GetUIManager().GetHudUI();
		// In the run's first room, the wave info and the boss health bar are hidden (alpha 0).
		Assert.Equal(new[] { 0f, 0f }, new[] { "waveInfo", "bossHealthBarCanvas" }.Select(c => ((CanvasGroup)Host.Get(hud, c)).alpha));
		Assert.Equal("<color=#ff0d57>100</color>/100", ((TMPro.TextMeshProUGUI)Host.Get(hud, "healthText")).text);
		Vector3 timer = run.GetRunTimer();
		// The timer's z is the seconds value shown. The 2 to 6 range keeps the minutes at 00, and
		// seconds are truncated, e.g. 4.7 gives 04.
		Assert.InRange(timer.z, 2f, 6f);
		Assert.Equal($"<color=#3F455C>00</color> : <color=#3F455C>00</color> : {(int)timer.z:00}", hud.GetTimerText());

		// Entering the Blood world shows its banner. The exit then leads to the tree map, where a
		// Cells node without an anomaly is chosen for the next room.
		Interact(Object.FindObjectsOfType<WorldSelector>().First(s => s.name == "BloodSelector"));
		Host.Frames(6f);
		Assert.Equal("Blood", Text(run.GetUIManager().GetPopUpsUI(), "worldEnterText"));
		Interact(Find<ExitRoomInteractiveObject>());
		Host.Frames(3f);
		TreeMapNode node = run.GetTreeMapManager().GetCurrentNode().GetConnectedNodes().First(n => n.GetRoomType() == RoomType.Cells && !n.HasAnomaly());
		Click(node);
		Host.Frames(4f);
		Assert.Equal(1f, ((CanvasGroup)Host.Get(hud, "waveInfo")).alpha);
		// The wave text shows the current wave, 1, over the wave manager's maxWaves.
		Assert.Equal($"<color=#3F455C>1</color> / {WorldManager.Instance.GetWaveManager().maxWaves}", ((TMPro.TextMeshProUGUI)Host.Get(hud, "waveInfoText")).text);
		Assert.Empty(EngineHost.Exceptions);
	}

	/// <summary>
	/// Holds Space for exactly one engine step, releases it, then waits 1.2 s. Dialog tests call it
	/// once for each line they advance.
	/// </summary>
	static void PressAnyKey () {
		Input.SetKey(KeyCode.Space, true);
		EngineHost.Step();
		Input.SetKey(KeyCode.Space, false);
		Host.Frames(1.2f);
	}

	// After a run the hub's run start is off until the player has heard the three talks, each turned on by the one before.
	[Fact]
	public void AfterARunTheHubsTalksLeadInTurnBackToTheRunStart () {
		ToStartMenu(GameStage.One, (int)NarrativeData.FirstTimeInHub);
		// The save holds one recorded run, and with it HubRunStart is absent until the talks are
		// done.
		Progression.GetDataToSave().gameStats.runs = 1;
		Host.Click(Find<StartMenu>(), "PlayButton");
		Host.Frames(2f);
		Assert.Null(Find<HubRunStart>());
		foreach (string talk in new[] { "FirstDeathTalk", "UpgradesTalk", "CollectorTalk" }) {
			// Single fails if no dialog, or more than one, has the name. Two key presses take each
			// talk through its lines.
			Interact(Object.FindObjectsOfType<InteractiveDialog>().Single(d => d.name == talk));
			Host.Frames(1f);
			PressAnyKey();
			PressAnyKey();
			Host.Frames(1f);
		}
		Interact(Find<HubRunStart>());
		Host.Click(Find<EnterRunUIController>(), "standardBt");
		Host.Frames(3f);
		Assert.Equal(Scene.Run, Host.App.GetCurrentScene());
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void HubDialogShowsItsLinesOnKeyPressesThenOpensCharacterSelect () {
		// Stage Two with no narratives set, so the Proficiency dialog plays on arrival.
		ToHub(GameStage.Two);
		DialogController dialog = HubManager.Instance.GetHubUIManager().GetDialogUI();
		Host.Frames(1f);
		Assert.True(dialog.IsActive());
		Assert.Equal("Specimen proficiency unlocked.", Text(dialog, "sentence"));
		PressAnyKey();
		Assert.Equal("Each completed run raises the specimen's proficiency.", Text(dialog, "sentence"));
		PressAnyKey();
		Host.Frames(1f);
		Assert.False(dialog.IsActive());
		// Finishing the dialog marks Proficiency as shown and opens the character selection.
		Assert.True(Progression.IsNarrativeShown((int)Dialogs.Proficiency));
		Assert.True(HubManager.Instance.GetHubUIManager().GetCharacterSelection().IsActive());
		Assert.Empty(EngineHost.Exceptions);
	}
}
