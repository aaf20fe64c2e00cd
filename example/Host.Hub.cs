// The menus' and the hub's part of the host: the Start scene (StartMenu, Credits), the Hub scene (HubManager,
// HubPlayer, character selectors, interactables and the hub's screens), the Death scene, the characters' data
// on the boot object, the settings screen shared by the hub and the run, and the run's UI fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Dorradex.Managers;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Scene = Dorradex.Managers.Scene;

namespace DorradexExample {
	public static partial class Host {
		/// <summary>
		/// The six character types in the order that every per-character loop here follows.
		/// CharacterColors is indexed in parallel, so entry i of one array belongs to entry i of
		/// the other.
		/// </summary>
		static readonly CharacterType[] Characters = { CharacterType.Eradicator, CharacterType.Slasher, CharacterType.Gunslinger, CharacterType.Spark, CharacterType.Lightfist, CharacterType.Corrupted };
		/// <summary>
		/// One colour per entry of Characters, in the same order: index 1, Slasher, gets (0.9, 0.8,
		/// 0.2). A new character needs a colour at the same index, or BootCharacters reads past the
		/// end of this array.
		/// </summary>
		static readonly Color[] CharacterColors = { new Color(1f, 0.3f, 0.2f), new Color(0.9f, 0.8f, 0.2f), new Color(0.3f, 0.8f, 1f), new Color(0.6f, 0.4f, 1f), new Color(1f, 0.6f, 0.1f), new Color(0.4f, 1f, 0.4f) };

		/// <summary>
		/// Hooks the hub's pieces into the host: two Boot parts, builders for the Start, Hub and
		/// Death scenes, the Run part that fills the run's UI, and one font package per offered
		/// language.
		/// </summary>
		static partial void RegisterHub () {
			AddPart("Boot", BootCharacters);
			// Moves the boot object's InteractionMessage under a new MessageCanvas child. That
			// child is made with a RectTransform and a Canvas, so the message sits under a canvas.
			AddPart("Boot", root => root.GetComponentInChildren<InteractionMessage>().transform.SetParent(Child(root, "MessageCanvas", typeof(RectTransform), typeof(Canvas)).transform));
			RegisterScene(Scene.Start, StartScene);
			RegisterScene(Scene.Hub, HubScene);
			RegisterScene(Scene.Death, DeathScene);
			AddPart("Run", RunUI);
			// Fonts() runs once per language, so each resource path, such as Localization/English,
			// gets its own package object rather than a shared one.
			foreach (SystemLanguage language in Languages) EngineHost.RegisterResource("Localization/" + language, Fonts());
		}

		// The languages the settings offer (setting 30), each with its font package in Resources/Localization.
		static readonly SystemLanguage[] Languages = { SystemLanguage.English, SystemLanguage.Spanish, SystemLanguage.Russian, SystemLanguage.French, SystemLanguage.German,
			SystemLanguage.Portuguese, SystemLanguage.ChineseTraditional, SystemLanguage.ChineseSimplified, SystemLanguage.Japanese };

		// A font package with a blank font for each text style.
		static FontPackage Fonts () {
			// Adds one entry per TextStyle value to the list the package already holds in its
			// fonts field, found by reflection. Each entry gets its own new, empty TMP font asset.
			FontPackage package = ScriptableObject.CreateInstance<FontPackage>();
			foreach (TextStyle style in Enum.GetValues(typeof(TextStyle))) ((List<StyleFont>)Get(package, "fonts")).Add(new StyleFont { style = style, font = ScriptableObject.CreateInstance<TMP_FontAsset>() });
			return package;
		}

		// AppController's character data: prefab from the player area, names, ability keys and colour.
		static void BootCharacters (GameObject root) {
			// For each character, the lower-case type name serves as both the AppController field
			// name and the key stem. For Slasher (i = 1) that gives field slasherData, name key
			// characters_slasher_name and colour (0.9, 0.8, 0.2).
			for (int i = 0; i < Characters.Length; i++) {
				string type = Characters[i].ToString().ToLower();
				AppController app = root.GetComponent<AppController>();
				// Keeps the data already serialized on AppController and makes a new CharacterData
				// only when the field is null. Values not overwritten below therefore survive.
				CharacterData data = (CharacterData)Get(app, type + "Data") ?? new CharacterData();
				// A prefab that is already set is left alone. Otherwise the player area's prefab
				// for this type is used when one is registered; when none is, the field stays
				// null.
				if (data.characterPrefab == null && PlayerPrefabs.ContainsKey(Characters[i])) data.characterPrefab = PlayerPrefabs[Characters[i]];
				data.characterName = $"characters_{type}_name";
				data.mainAttackTitleKey = $"characters_{type}_mainAttack_title";
				data.mainAttackDescriptionKey = $"characters_{type}_mainAttack_desc";
				data.secondaryAttackTitleKey = $"characters_{type}_secondaryAttack_title";
				data.secondaryAttackDescriptionKey = $"characters_{type}_secondaryAttack_desc";
				data.activeSkillTitleKey = $"characters_{type}_activeSkill_title";
				data.activeSkillDescriptionKey = $"characters_{type}_activeSkill_desc";
				data.secondarySkillTitleKey = $"characters_{type}_secondarySkill_title";
				data.secondarySkillDescriptionKey = $"characters_{type}_secondarySkill_desc";
				data.characterColor = CharacterColors[i];
				// Writes the data back by reflection. This matters when the ?? above made a new
				// object that the field does not yet reference.
				Set(app, type + "Data", data);
			}
		}

		// ---------- Start ----------
		static void StartScene () {
			// Builds the start canvas: the menu, its credits screen, the play button, and the
			// credits button as the menu's only screen button. Parts registered for Start then run
			// on the finished root.
			GameObject root = new GameObject("StartCanvas");
			StartMenu menu = Make<StartMenu>(root, "StartMenu");
			// CreditsScreen receives the menu as well as the root, and its result is stored in the
			// menu's credits field before any button is wired.
			Set(menu, "credits", CreditsScreen(root, menu));
			OnClick(Child(menu.gameObject, "PlayButton"), menu.PlayButton);
			Set(menu, "screenButtons", new List<GameObject> { OnClick(Child(menu.gameObject, "CreditsButton"), menu.CreditsButton).gameObject });
			BuildParts("Start", root);
		}

		// ---------- Hub ----------
		static void HubScene () {
			// Builds the whole hub under one root. The player and camera come first because the
			// character selection and HubManager refer to them. The canvas holds every screen, the
			// interactables sit at fixed world positions, and HubManager is made last, once
			// everything it is given exists.
			GameObject root = new GameObject("Hub");
			HubPlayer player = BuildHubPlayer(root);
			GameCamera cam = HubCamera(root, player);
			GameObject canvas = Child(root, "HubCanvas", typeof(RectTransform));
			GameHubUIManager ui = Make<GameHubUIManager>(canvas, "HubUI");
			DialogController dialog = BuildDialog(canvas);

			var selectors = new List<HubCharacterSelector>();
			foreach (CharacterType type in Characters) {
				// Set returns its target, so the selector is made, given its character type and
				// kept in one expression. Each pod is named after its type, such as SlasherPod.
				HubCharacterSelector pod = Set(Make<HubCharacterSelector>(root, type + "Pod"), "character", type);
				pod.GetWaypoint().rotation = Quaternion.Euler(55, 0, 0); // the camera's tilt, which the camera takes at the waypoint
				selectors.Add(pod);
			}
			HubCharacterSelectorInteractable selectorInteractable = Interactable<HubCharacterSelectorInteractable>(root, "CharacterSelector", new Vector3(-6, 0, 6));

			HubUICharacterSelection selection = Make<HubUICharacterSelection>(canvas, "CharacterSelection");
			Set(selection, "hubPlayer", player);
			Set(selection, "characterSelectorInteractable", selectorInteractable);
			Set(selection, "characterData", Make<CharacterDataUI>(selection.gameObject, "CharacterData"));
			Set(selection, "proficencyUpgrades", ProficiencyUpgrades(selection.gameObject));
			// The select button is looked up under the object in the selection's buttons field, so
			// that field must already hold an object when this runs.
			OnClick(Child((GameObject)Get(selection, "buttons"), "SelectButton"), selection.SelectCharacter);

			UpgradesShopInteractable shopInteractable = Interactable<UpgradesShopInteractable>(root, "UpgradesShop", new Vector3(6, 0, 6));
			HubUpgradesShopUI shop = BuildUpgradesShop(canvas, shopInteractable);

			CollectorMenu collector = Make<CollectorMenu>(canvas, "Collector");
			Set(collector, "mutationsScreen", Make<UIScreen>(collector.gameObject, "Mutations"));
			Set(collector, "evolutionsScreen", Make<UIScreen>(collector.gameObject, "Evolutions"));
			var evolutions = new List<UnlockableButton>();
			foreach (CharacterType type in Characters) evolutions.Add(Make<UnlockableButton>(collector.gameObject, type + "Evolution"));
			Set(collector, "evolutionPanels", evolutions);

			PauseHubUI pause = Make<PauseHubUI>(canvas, "PauseHub");
			SettingsMenu settings = BuildSettings(pause.gameObject);
			UIScreen pausePanel = Make<UIScreen>(pause.gameObject, "PausePanel");
			Set(pause, "pause", pausePanel);
			Set(pause, "settings", settings);
			OnClick(Child(pausePanel.gameObject, "SettingsButton"), pause.OpenSettingsButton);
			OnClick(Child(pausePanel.gameObject, "MainMenuButton"), ui.GoToMainMenu);
			OnClick(Child(pausePanel.gameObject, "QuitButton"), ui.QuitGame);

			HubRunStart runStart = Interactable<HubRunStart>(root, "RunStart", new Vector3(0, 0, 10));
			Set(runStart, "virusStrains", BuildRunLauncher(canvas, runStart));
			// Each run-start dialog is a two-block asset whose id is the NarrativeData value, so
			// its text key is dialog_ followed by that number.
			Set(runStart, "hubFirstTimeDialog", Dialog((int)NarrativeData.FirstTimeInHub, 2));
			Set(runStart, "virusStrainDialog", Dialog((int)NarrativeData.SeeVirusMenu, 2));
			Set(runStart, "newModesDialog", Dialog((int)NarrativeData.NewModes, 2));
			Set(runStart, "apexRushDialog", Dialog((int)NarrativeData.NewApexRushDialog, 2));

			Set(ui, "dialogController", dialog);
			Set(ui, "characterSelection", selection);
			Set(ui, "collector", collector);
			Set(ui, "hunter", Make<UIMainScreen>(canvas, "Hunter"));
			Set(ui, "hubUpgrades", shop);
			Set(ui, "pauseScreen", pause);
			Set(ui, "settings", settings);

			// HubManager's fields are set only after every object they point to has been built
			// above.
			HubManager hub = Make<HubManager>(root, "HubManager");
			Set(hub, "cam", cam);
			Set(hub, "player", player);
			Set(hub, "hubUI", ui);
			Set(hub, "characterSelectorInteractable", selectorInteractable);
			Set(hub, "characterSelector", selectors);
			Set(hub, "startRun", runStart.gameObject);
			// Array.IndexOf(Characters, Slasher) is 1, so selectors[1], the SlasherPod, becomes
			// slasherPod. The lookup keeps finding Slasher even if the Characters array is
			// reordered.
			Set(hub, "slasherPod", selectors[Array.IndexOf(Characters, CharacterType.Slasher)]);
			// The hunter (there once challenge 152 is done) and the collector, apart in the hub, each opening its screen
			HunterInteractable hunter = Interactable<HunterInteractable>(root, "Hunter", new Vector3(6, 0, 2));
			// The collector's interactable is not stored in any field; only its object, position
			// and trigger are made here.
			Interactable<CollectorInteractable>(root, "CollectorTrigger", new Vector3(-6, 0, 2));
			Set(hub, "hunter", hunter.gameObject);
			// The talks after a run, off until HubManager turns them on in turn: the first one's (upgrades) leads to the
			// upgrades' (collector), that to the collector's (specimens), which opens the run start again
			Set(hub, "hubFirstDeathTrigger", HubTalk(root, "FirstDeathTalk", Dialogs.HubUpgrades, new Vector3(0, 0, 5)));
			Set(hub, "hubUpgradesTrigger", HubTalk(root, "UpgradesTalk", Dialogs.HubCollector, new Vector3(6, 0, 9)));
			Set(hub, "hubCollectorTrigger", HubTalk(root, "CollectorTalk", Dialogs.HubSpecimensDialog2, new Vector3(-6, 0, -2)));
			Set(hub, "hubSpecimensDialog", Dialog((int)Dialogs.Dialog9B, 2));
			Set(hub, "proficiencyDialog", Dialog((int)Dialogs.Proficiency, 2));
			// Hub parts registered elsewhere run on the finished root, after HubManager is wired.
			BuildParts("Hub", root);
		}

		// The hub's camera follows the player, its view above and behind, tilted as the run's level camera.
		static GameCamera HubCamera (GameObject root, HubPlayer player) {
			// Places the camera 15 up and 10 back on its rig, with the same 55-degree pitch as the
			// pods' waypoints. It follows the player's transform with smoothness 5.
			GameCamera cam = Add<GameCamera>(Child(root, "GameCamera"));
			cam.cam.gameObject.tag = "MainCamera";
			cam.cam.transform.localPosition = new Vector3(0, 15, -10);
			cam.cam.transform.rotation = Quaternion.Euler(55, 0, 0);
			Set(cam, "cameraTarget", player.transform);
			// Because Set returns its target, this line both stores the smoothness and returns the
			// GameCamera.
			return Set(cam, "smoothness", 5f);
		}

		// The hub's character: one root per character type (skins under it), the hidden silhouette for locked ones.
		static HubPlayer BuildHubPlayer (GameObject root) {
			// Puts the player on the Player layer with a Rigidbody and a SphereCollider, then
			// builds its per-character skin list.
			GameObject go = Child(root, "HubPlayer");
			go.layer = LayerMask.NameToLayer("Player");
			go.AddComponent<Rigidbody>();
			go.AddComponent<SphereCollider>();
			// HubPlayer's Skins type is private and nested, so the list is built by reflection. It
			// is a List of that type, filled with entries whose skin field is set to a list of
			// GameObjects.
			Type skinsType = typeof(HubPlayer).GetNestedType("Skins", BindingFlags.NonPublic);
			IList characters = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(skinsType));
			// Walks the enum values 0 through Corrupted by integer, so each entry's list index
			// equals the character type's numeric value.
			for (int c = 0; c <= (int)CharacterType.Corrupted; c++) {
				GameObject characterRoot = Child(go, ((CharacterType)c).ToString());
				// Every character root starts inactive, and so does the Hidden object below.
				characterRoot.SetActive(false);
				var skins = new List<GameObject>();
				// Makes PlayerSkins children per character, named Skin0, Skin1 and so on. Each has
				// a Model child that carries an Animator.
				for (int s = 0; s < PlayerSkins; s++) {
					GameObject skin = Child(characterRoot, "Skin" + s);
					Child(skin, "Model").AddComponent<Animator>();
					skins.Add(skin);
				}
				object entry = Activator.CreateInstance(skinsType);
				skinsType.GetField("skin").SetValue(entry, skins);
				characters.Add(entry);
			}
			GameObject hidden = Child(go, "Hidden");
			hidden.SetActive(false);
			HubPlayer player = go.AddComponent<HubPlayer>();
			Set(player, "characters", characters);
			Set(player, "hiddenRotationRoot", Child(hidden, "Silhouette"));
			Set(player, "startPoint", Child(root, "StartPoint").transform);
			Set(player, "speed", 5f);
			return player;
		}

		// An interactable where the hub scene holds it, away from the player's start point.
		static T Interactable<T> (GameObject root, string name, Vector3 position) where T : InteractiveObject {
			// Makes the named child at the given world position, adds its BoxCollider trigger,
			// then adds T to that same child and stores the trigger on it.
			GameObject go = Child(root, name);
			go.transform.position = position;
			BoxCollider trigger = go.AddComponent<BoxCollider>();
			// Because the child is passed as `on`, Make adds T to it directly and ignores the
			// name. The parent argument only fills Make's signature.
			T interactable = Make<T>(go.transform.parent.gameObject, null, go);
			Set(interactable, "trigger", trigger);
			return interactable;
		}

		/// <summary>
		/// Makes a dialog trigger for a two-block dialog. It starts inactive and is returned as its
		/// GameObject rather than as the InteractiveDialog.
		/// </summary>
		static GameObject HubTalk (GameObject root, string name, Dialogs dialog, Vector3 position) {
			InteractiveDialog talk = Interactable<InteractiveDialog>(root, name, position);
			Set(talk, "dialog", Dialog((int)dialog, 2));
			talk.gameObject.SetActive(false);
			return talk.gameObject;
		}

		static DialogController BuildDialog (GameObject canvas) {
			DialogController dialog = Make<DialogController>(canvas, "Dialog");
			// Adds the text reveal to the object of the dialog's reveal feedback, aimed at the TMP
			// text beside its sentence component.
			Set(dialog, "textRevealMessage", Reveal((MoreMountains.Feedbacks.MMFeedbacks)Get(dialog, "revealTextFeedback"), (LocalizeTM)Get(dialog, "sentence")));
			AnswerButtons(dialog);
			return dialog;
		}

		// The dialog screen's answer buttons (as many as a block's decisions): each chooses its answer.
		public static void AnswerButtons (DialogController dialog) {
			// Makes two buttons, Answer0 and Answer1. Each passes its own index to ChooseAnswer,
			// so Answer1 chooses answer 1.
			for (int i = 0; i < 2; i++) OnClick(Child(dialog.gameObject, "Answer" + i), dialog.ChooseAnswer, i);
		}

		// A dialog asset: its key, narrative id and blocks (lines without answers).
		public static DialogSO Dialog (int id, int lines) {
			DialogSO dialog = ScriptableObject.CreateInstance<DialogSO>();
			dialog.id = id;
			dialog.dialogTextKey = "dialog_" + id;
			dialog.dialogAudioName = "deflectorAi";
			dialog.SaveNarrativeShown = true;
			dialog.dialogBlocks = new List<DialogBlock>();
			for (int i = 0; i < lines; i++) dialog.dialogBlocks.Add(new DialogBlock { decisions = new List<Answer>() });
			return dialog;
		}

		/// <summary>
		/// Builds seven slots, Proficiency0 to Proficiency6, as entries of
		/// HubUICharacterSelection's private nested ProficencyUpgrade type. Each entry gets
		/// CanvasGroups for its unlocked and locked content and a text for each.
		/// </summary>
		static IList ProficiencyUpgrades (GameObject owner) {
			Type t = typeof(HubUICharacterSelection).GetNestedType("ProficencyUpgrade", BindingFlags.NonPublic);
			IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(t));
			for (int i = 0; i < 7; i++) {
				GameObject slot = Child(owner, "Proficiency" + i);
				object entry = Activator.CreateInstance(t);
				t.GetField("unlockedContent").SetValue(entry, Child(slot, "Unlocked").AddComponent<CanvasGroup>());
				t.GetField("upgradeText").SetValue(entry, Text(slot, "UpgradeText"));
				t.GetField("lockedContent").SetValue(entry, Child(slot, "Locked").AddComponent<CanvasGroup>());
				t.GetField("lockedText").SetValue(entry, Text(slot, "LockedText"));
				list.Add(entry);
			}
			return list;
		}

		// DNA upgrades: 0-29 are equipped in three groups of ten (each needing the one before it), 30-43 are permanent.
		static HubUpgradesShopUI BuildUpgradesShop (GameObject canvas, UpgradesShopInteractable interactable) {
			// Makes the shop with its button screen, its Activated and Permanent tabs, three group
			// counters, 44 slots and 11 hub meshes.
			HubUpgradesShopUI shop = Make<HubUpgradesShopUI>(canvas, "UpgradesShop");
			Set(shop, "interactableObject", interactable);
			UIScreen buttons = Make<UIScreen>(shop.gameObject, "Buttons");
			Set(shop, "buttonsScreen", buttons);
			OnClick(Child(buttons.gameObject, "PermanentButton"), shop.OpenPermanentScreen);
			OnClick(Child(buttons.gameObject, "ActivatedButton"), shop.OpenActivatedScreen);
			UIScreen activated = Make<UIScreen>(shop.gameObject, "Activated");
			UIScreen permanent = Make<UIScreen>(shop.gameObject, "Permanent");
			Set(shop, "activatedScreen", activated);
			Set(shop, "permanentScreen", permanent);
			var groups = new List<ActivatedUpgradesGroup>();
			// Makes one group for each activated type 0, 1 and 2, each with a counter text on a
			// child named Counter0 to Counter2.
			for (int g = 0; g < 3; g++) groups.Add(new ActivatedUpgradesGroup { type = g, counter = Child(shop.gameObject, "Counter" + g).AddComponent<TextMeshProUGUI>() });
			Set(shop, "activatedUpgradesGroups", groups);
			var slots = new List<UpgradeSlot>();
			// Ids below 30 go on the Activated screen and the rest on Permanent. For id 17:
			// activated, type 17 / 10 = 1, and since 17 % 10 is not 0 its required slot is
			// slots[16]. Id 10 starts group 1 and needs no slot; id 35 is permanent and gets no
			// type.
			for (int id = 0; id < 44; id++) {
				GameObject go = Child((id < 30 ? activated : permanent).gameObject, "Upgrade" + id);
				go.AddComponent<Button>();
				// The Button and the UpgradeSlot share the same child, so clicking it runs that
				// slot's Activate.
				UpgradeSlot slot = Make<UpgradeSlot>(shop.gameObject, null, go);
				OnClick(go, slot.Activate);
				Set(slot, "id", id);
				Set(slot, "isPermanent", id >= 30);
				if (id < 30) Set(slot, "type", id / 10);
				// slots[id - 1] is always in the list already, because slots are added in id
				// order.
				if (id < 30 && id % 10 != 0) Set(slot, "requiredSlot", slots[id - 1]);
				slots.Add(slot);
			}
			Set(shop, "upgrades", slots);
			var meshes = new List<GameObject>();
			for (int i = 0; i < 11; i++) meshes.Add(Child(shop.gameObject, "HubMesh" + i));
			Set(shop, "upgradeMeshes", meshes);
			((Image)Get(shop, "holdFill")).fillAmount = 0;
			return shop;
		}

		/// <summary>
		/// Builds the run launcher: four mode buttons on the main screen, a leaderboard button,
		/// five strain buttons and the leaderboards screen.
		/// </summary>
		static EnterRunUIController BuildRunLauncher (GameObject canvas, HubRunStart runStart) {
			EnterRunUIController launcher = Make<EnterRunUIController>(canvas, "EnterRun");
			Set(launcher, "interactableObject", runStart);
			UIScreen main = Make<UIScreen>(launcher.gameObject, "Main");
			Set(launcher, "mainScreen", main);
			UIScreen strainsScreen = Make<UIScreen>(launcher.gameObject, "VirusStrains");
			Set(launcher, "virusStrainScreen", strainsScreen);
			// Each tuple gives one name, used for both the UnlockableButton's child and the
			// launcher field that stores it, plus the action its button triggers. For example,
			// standardBt calls InitRun.
			foreach ((string bt, UnityEngine.Events.UnityAction call) in new (string, UnityEngine.Events.UnityAction)[] { ("surivalBt", launcher.InitSurivialChamber), ("standardBt", launcher.InitRun), ("virusBt", launcher.OpenVirusStrainScreen), ("bossRushBt", launcher.InitBossRush) }) {
				UnlockableButton button = Make<UnlockableButton>(main.gameObject, bt);
				Set(launcher, bt, button);
				// The click is wired to the Button in the UnlockableButton's button field, not to
				// the UnlockableButton's own object.
				OnClick(ButtonOf(button, "button"), call);
			}
			OnClick(Child(main.gameObject, "LeaderboardButton"), launcher.OpenLeaderboardScreen);
			var strains = new List<UnlockableButton>();
			// Strains are numbered from 1: Strain1 passes 1 to SetVirusStrainLvl and Strain5
			// passes 5.
			for (int i = 0; i < 5; i++) {
				strains.Add(Make<UnlockableButton>(strainsScreen.gameObject, "Strain" + (i + 1)));
				OnClick(ButtonOf(strains[i], "button"), launcher.SetVirusStrainLvl, i + 1);
			}
			Set(launcher, "strainLevelsBt", strains);
			Set(launcher, "leaderboards", LeaderboardsScreen(launcher.gameObject));
			return launcher;
		}

		// ---------- Settings (the hub's pause and the run's pause) ----------
		static readonly (int id, string[] states, int initial)[] SettingsList = {
			(0, new[] { "1280x720", "1366x768", "1600x900", "1920x1080", "2560x1440", "3840x2160" }, 3),
			(1, new[] { "settings_on", "settings_off" }, 0),
			(2, new[] { "30", "60", "120", "144", "Unlimited" }, 1),
			(3, new[] { "settings_low", "settings_medium", "settings_high" }, 2),
			(4, new[] { "Off", "2x", "4x", "8x" }, 0),
			(5, new[] { "settings_off", "settings_on" }, 1),
			(10, Numbers(11), 10), (11, Numbers(11), 10), (12, Numbers(11), 10), (13, Numbers(11), 10),
			(21, new[] { "settings_on", "settings_off" }, 0),
			(30, new[] { "English", "Español", "Русский", "Français", "Deutsch", "Português", "繁體中文", "简体中文", "日本語" }, 0),
			(31, new[] { "Xbox", "PlayStation", "Switch" }, 0),
			(32, new[] { "Off", "Protanopia", "Protanomaly", "Deuteranopia", "Deuteranomaly", "Tritanomaly", "Tritanopia", "Achromatomaly", "Achromatopsia" }, 0),
		};

		/// <summary>
		/// Returns the strings "0" to count - 1. Numbers(11) gives "0" through "10", so volume
		/// settings 10 to 13, starting at index 10, start at "10".
		/// </summary>
		static string[] Numbers (int count) {
			string[] n = new string[count];
			for (int i = 0; i < count; i++) n[i] = i.ToString();
			return n;
		}

		public static SettingsMenu BuildSettings (GameObject parent) {
			// Makes one ArrowSettings per SettingsList entry, named Setting plus its id. It then
			// adds the menu's lookup lists, the camera slider, the tab buttons, Apply and the
			// controls screen. The hub's pause and the run's pause each call this and get their
			// own menu.
			SettingsMenu menu = Make<SettingsMenu>(parent, "Settings");
			var all = new List<ArrowSettings>();
			var video = new List<ArrowSettings>();
			foreach (var s in SettingsList) {
				ArrowSettings arrow = Make<ArrowSettings>(menu.gameObject, "Setting" + s.id);
				Set(arrow, "settings", menu);
				Set(arrow, "id", s.id);
				Set(arrow, "states", new List<string>(s.states));
				// initial is an index into states, so setting 0 starts at index 3, which is
				// 1920x1080.
				Set(arrow, "currentState", s.initial);
				// Ids 0 to 5 are the video settings: they do not save on change and are collected
				// into videoSettings. Every higher id saves on change.
				Set(arrow, "autoSave", s.id > 5);
				// A setting is localized when its first state is a settings_ key. Setting 1 is
				// localized; setting 0's resolutions and setting 30's language names are not.
				Set(arrow, "localized", s.states[0].StartsWith("settings_"));
				OnClick(Child(arrow.gameObject, "LeftArrow"), arrow.LeftArrowClicked);
				OnClick(Child(arrow.gameObject, "RightArrow"), arrow.RightArrowClicked);
				all.Add(arrow);
				if (s.id <= 5) video.Add(arrow);
			}
			Set(menu, "allSettings", all);
			Set(menu, "videoSettings", video);
			// Listed in the same order as setting 0's states, so state index 3 lines up with
			// 1920x1080.
			Set(menu, "resolutions", new List<Vector2Int> { new Vector2Int(1280, 720), new Vector2Int(1366, 768), new Vector2Int(1600, 900), new Vector2Int(1920, 1080), new Vector2Int(2560, 1440), new Vector2Int(3840, 2160) });
			// Holds four values, matching the first four states of setting 2 in order.
			Set(menu, "fpsCaps", new List<int> { 30, 60, 120, 144 });
			Set(menu, "onlyKeyboardOptions", new List<GameObject> { Child(menu.gameObject, "MouseOptions") });
			SliderSettings camera = Make<SliderSettings>(menu.gameObject, "CameraSensitivity");
			Set(camera, "settings", menu);
			Set(camera, "id", (int)SettingKeys.CAMERA);
			// The camera sensitivity slider starts at 10 within the range 1 to 20, under the id of
			// SettingKeys.CAMERA.
			Set(camera, "initialValue", 10f);
			Set(camera, "minValue", 1f);
			Set(camera, "maxValue", 20f);
			Slider slider = (Slider)Get(camera, "slider");
			// Adds ChangeValue as a persistent listener through the editor API, so the call is
			// stored on the slider's event rather than added only at run time.
			UnityEditor.Events.UnityEventTools.AddVoidPersistentListener(slider.onValueChanged, camera.ChangeValue);
			OnClick(ButtonOf(menu, "videoButton"), menu.ChangeToVideo);
			OnClick(ButtonOf(menu, "audioButton"), menu.ChangeToAudio);
			OnClick(ButtonOf(menu, "controlsButton"), menu.ChangeToControls);
			OnClick(ButtonOf(menu, "accessibilityButton"), menu.ChangeToAccessibility);
			OnClick(Child(menu.gameObject, "ApplyButton"), menu.ApplyVideoSettings);
			ControlsScreen(menu);
			return menu;
		}

		// ---------- Run UI (fields of the run's UI that the run area's Run scene leaves unset) ----------
		static void RunUI (GameObject root) {
			// Fills the run UI found under the Run scene's root. If no UIManager exists there, not
			// even an inactive one, nothing is done.
			UIManager ui = root.GetComponentInChildren<UIManager>(true);
			if (ui == null) return;
			PauseUIController pause = ui.GetComponentInChildren<PauseUIController>(true);
			// Each pause screen is made only while its field is still null, so screens the scene
			// already set are kept.
			foreach (string screen in new[] { "header", "generalScreen", "virusStrainScreen", "exitConfirmationScreen", "surrenderConfirmationScreen" })
				if (Get(pause, screen) == null) Set(pause, screen, Make<UIScreen>(pause.gameObject, screen));
			// Prefers the DNA board's UI manager under the root, used as the UIScreen. A plain
			// DnaBoard screen is made only when no such manager exists.
			if (Get(pause, "dnaBoardScreen") == null) Set(pause, "dnaBoardScreen", (UIScreen)root.GetComponentInChildren<DnaBoardUIManager>(true) ?? Make<UIScreen>(pause.gameObject, "DnaBoard"));
			if (Get(pause, "settingsScreen") == null) Set(pause, "settingsScreen", BuildSettings(pause.gameObject));
			((UIScreen)Get(pause, "settingsScreen")).GetComponent<CanvasGroup>().alpha = 0;
			Set(pause, "controllerIcons", new[] { Child(pause.gameObject, "LeftKey"), Child(pause.gameObject, "RightKey") });
			Set(pause, "characterDataUI", Make<CharacterDataUI>(pause.gameObject, "CharacterData"));
			Set(pause, "audioEntity", RunAudio(Child(pause.gameObject, "Audio")));
			// Each tab button passes its PauseScreen value as an int to ChangeScreenButton;
			// dnaButton, for example, passes (int)PauseScreen.DnaBoard.
			foreach ((string button, PauseScreen screen) in new[] { ("generalButton", PauseScreen.General), ("dnaButton", PauseScreen.DnaBoard), ("virusButton", PauseScreen.VirusStrain), ("optionsButton", PauseScreen.Settings) })
				OnClick(ButtonOf(pause, button), pause.ChangeScreenButton, (int)screen);
			GameObject general = ((UIScreen)Get(pause, "generalScreen")).gameObject;
			OnClick(Child(general, "ContinueButton"), pause.ContinueButton);
			OnClick(Child(general, "ExitButton"), pause.OpenExitConfirmationPopUp);
			OnClick(Child(general, "AbandonButton"), pause.OpenSurrenderConfirmationPopUp);
			// The confirm buttons live on the confirmation screens. The exit and abandon actions
			// therefore run only from those pop-ups, which the general screen's buttons open.
			OnClick(Child(((UIScreen)Get(pause, "exitConfirmationScreen")).gameObject, "ConfirmButton"), pause.ExitButton);
			OnClick(Child(((UIScreen)Get(pause, "surrenderConfirmationScreen")).gameObject, "ConfirmButton"), pause.AbandonButton);
			// Adds four panels and four texts to lists the controller already holds. These lines
			// only append and never clear the lists.
			for (int i = 0; i < 4; i++) {
				((List<CanvasGroup>)Get(pause, "proficiencyPanels")).Add(Child(pause.gameObject, "Proficiency" + i).AddComponent<CanvasGroup>());
				((List<LocalizeTM>)Get(pause, "proficiencyTexts")).Add(Text(pause.gameObject, "ProficiencyText" + i));
			}

			// The pop-ups, the boss bar and the wave info are hidden until shown
			PopUpsUIController popUps = ui.GetComponentInChildren<PopUpsUIController>(true);
			// Each named field must already hold a CanvasGroup. These objects are hidden by alpha
			// only, not deactivated.
			foreach (string hidden in new[] { "worldEnterPopUp", "itemPopUp", "deflectorAIPopUp", "mutationInfoCanvas" }) ((CanvasGroup)Get(popUps, hidden)).alpha = 0;
			for (int i = 0; i < 3; i++) ((List<Image>)Get(popUps, "coloringAssets")).Add(Child(popUps.gameObject, "Colored" + i).AddComponent<Image>());
			// AnomalyPopUp is private and nested, so both lists get reflected entries. Each list
			// gets three, named anomalyPopUps0 to 2 and anomalyAlerts0 to 2, hidden at alpha 0,
			// with Title and Desc texts.
			Type anomalyType = typeof(PopUpsUIController).GetNestedType("AnomalyPopUp", BindingFlags.NonPublic);
			foreach (string list in new[] { "anomalyPopUps", "anomalyAlerts" }) {
				IList anomalies = (IList)Get(popUps, list);
				for (int i = 0; i < 3; i++) {
					GameObject go = Child(popUps.gameObject, list + i);
					go.AddComponent<CanvasGroup>().alpha = 0;
					object entry = Activator.CreateInstance(anomalyType);
					anomalyType.GetField("canvasGroup").SetValue(entry, go.GetComponent<CanvasGroup>());
					anomalyType.GetField("title").SetValue(entry, Text(go, "Title"));
					anomalyType.GetField("desc").SetValue(entry, Text(go, "Desc"));
					anomalies.Add(entry);
				}
			}
			// The reward info sits two levels down, under RewardCanvas then RewardInfo (both with
			// RectTransforms), and carries a Billboard.
			Set(popUps, "rewardInfoPopUp", Child(Child(popUps.gameObject, "RewardCanvas", typeof(RectTransform)), "RewardInfo", typeof(RectTransform)).AddComponent<Billboard>());
			// Uses the same reveal setup as the hub dialog, here on the pop-ups' reveal feedback
			// and their AI message text.
			Set(popUps, "textRevealFeedback", Reveal((MoreMountains.Feedbacks.MMFeedbacks)Get(popUps, "revealFeedback"), (LocalizeTM)Get(popUps, "deflectorAImessage")));
			Set(popUps, "skillSlot", SkillSlotUI(popUps.gameObject, "MutationSlot"));

			TreeMapUIController treeMap = ui.GetComponentInChildren<TreeMapUIController>(true);
			// Adds five icons, WorldIcon0 to WorldIcon4, to the tree map's existing list.
			for (int i = 0; i < 5; i++) ((List<GameObject>)Get(treeMap, "worldCountIcons")).Add(Child(treeMap.gameObject, "WorldIcon" + i));

			HudUIController hud = ui.GetComponentInChildren<HudUIController>(true);
			// The wave info and the boss bar start at alpha 0, and the active skill bar starts
			// empty.
			foreach (string hidden in new[] { "waveInfo", "bossHealthBarCanvas" }) ((CanvasGroup)Get(hud, hidden)).alpha = 0;
			((Image)Get(hud, "activeSkillBar")).fillAmount = 0;
			// Makes one AlteredStateInfo per effect, on a child such as FreezeState, sets its
			// effect and adds it to the HUD's list.
			foreach (Effect effect in new[] { Effect.Freeze, Effect.Weakness, Effect.Purify, Effect.Volatile }) {
				AlteredStateInfo info = Child(hud.gameObject, effect + "State").AddComponent<AlteredStateInfo>();
				info.effect = effect;
				((List<AlteredStateInfo>)Get(hud, "alteredStates")).Add(info);
			}

			DialogController dialog = ui.GetComponentInChildren<DialogController>(true);
			// Passing true to GetComponentInChildren finds the run's dialog even on an inactive
			// object; it then gets its text reveal the same way as the hub's.
			Set(dialog, "textRevealMessage", Reveal((MoreMountains.Feedbacks.MMFeedbacks)Get(dialog, "revealTextFeedback"), (LocalizeTM)Get(dialog, "sentence")));
		}

		// A skill's slot: icon, frame, tier frames and the four altered-state badges.
		public static SkillSlot SkillSlotUI (GameObject parent, string name) {
			// Gives the slot one status image per altered state (four in all), three blank tier
			// frames and an audio entity on an Audio child.
			SkillSlot slot = Make<SkillSlot>(parent, name);
			for (int i = 0; i < AlteredStates.Length; i++) ((List<Image>)Get(slot, "statusImages")).Add(Child(slot.gameObject, "Status" + i).AddComponent<Image>());
			for (int i = 0; i < 3; i++) ((List<Sprite>)Get(slot, "tierFrames")).Add(new Sprite());
			Set(slot, "audioEntity", RunAudio(Child(slot.gameObject, "Audio")));
			return slot;
		}

		// The text reveal of a feedback, revealing the given text.
		static MoreMountains.Feedbacks.MMFeedbackTMPTextReveal Reveal (MoreMountains.Feedbacks.MMFeedbacks feedbacks, LocalizeTM text) {
			// Adds the reveal component to the feedbacks' own object, targeting the TMP_Text on
			// the LocalizeTM's object.
			var reveal = feedbacks.gameObject.AddComponent<MoreMountains.Feedbacks.MMFeedbackTMPTextReveal>();
			reveal.TargetTMPText = text.GetComponent<TMP_Text>();
			return reveal;
		}

		// ---------- Death ----------
		static void DeathScene () {
			// The DeathUIController goes on the DeathScreen child, which gets its run audio first.
			GameObject root = new GameObject("DeathCanvas");
			GameObject go = Child(root, "DeathScreen");
			RunAudio(go);
			DeathUIController death = Make<DeathUIController>(root, null, go);
			// Both buttons call GoToHubButton: continue passes false and quick restart passes
			// true.
			OnClick(ButtonOf(death, "continueButton"), death.GoToHubButton, false);
			OnClick(ButtonOf(death, "quickRestartButton"), death.GoToHubButton, true);
			// The summary, proficiency and unlock panels are hidden until the screen's flow shows them, the unlock button on its panel
			foreach (string panel in new[] { "summaryScreen", "proficiencyScreen", "researchUnlockScreen" }) {
				// The panels are made transparent and non-interactable, but their objects stay
				// active.
				CanvasGroup group = (CanvasGroup)Get(death, panel);
				group.alpha = 0;
				group.interactable = false;
			}
			((Button)Get(death, "researchUnlockButton")).transform.SetParent(((CanvasGroup)Get(death, "researchUnlockScreen")).transform);
			// Makes two of each: survival and standard info objects, and colour images for the
			// next reward and the unlock.
			for (int i = 0; i < 2; i++) {
				((List<GameObject>)Get(death, "survivalInfo")).Add(Child(go, "SurvivalInfo" + i));
				((List<GameObject>)Get(death, "standardInfo")).Add(Child(go, "StandardInfo" + i));
				((List<Image>)Get(death, "researchNextRewardColors")).Add(Child(go, "NextRewardColor" + i).AddComponent<Image>());
				((List<Image>)Get(death, "researchUnlockColor")).Add(Child(go, "UnlockColor" + i).AddComponent<Image>());
			}
			BuildParts("Death", root);
		}

		// ---------- Tools ----------
		// A component on a child object (or on `on`), its engine fields filled and its serialized lists empty, as Unity gives them.
		static T Make<T> (GameObject parent, string name, GameObject on = null) where T : Component {
			// When `on` is given, the component goes on it and the name is ignored; otherwise a
			// new child with that name is made under parent. EmptyLists then runs on the new
			// component.
			T component = Add<T>(on ?? Child(parent, name));
			EmptyLists(component);
			return component;
		}
	}
}
