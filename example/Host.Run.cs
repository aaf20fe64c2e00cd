// The host's part for a run: the Run scene (RunManager and the children its chain looks up: UI, tree map with a
// tree per world, particles, pools, effects, DNA board, virus strains, proficiencies, cameras, pet, libraries),
// the RunHub (world capsules and selectors) and the world scenes (WorldManager, WaveManager, room prefabs by type).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Dorradex.Managers;
using MoreMountains.Feedbacks;
using UnityEngine;
using Scene = Dorradex.Managers.Scene;

namespace DorradexExample {
	public static partial class Host {
		/// <summary>
		/// WorldScenes and TreeWorlds are read by the same index. For example, index 0 pairs World1
		/// with Blood, and index 4 pairs WorldFinal with Final.
		/// </summary>
		public static readonly Scene[] WorldScenes = { Scene.World1, Scene.World2, Scene.World3, Scene.World4, Scene.WorldFinal, Scene.TrainingWorld };
		static readonly World[] TreeWorlds = { World.Blood, World.Poison, World.Laser, World.Nest, World.Final, World.Training };

		/// <summary>
		/// The Run and RunHub scenes have their own builders. Every world scene shares WorldScene.
		/// </summary>
		static partial void RegisterRun () {
			RegisterScene(Scene.Run, RunScene);
			RegisterScene(Scene.RunHub, RunHubScene);
			// The foreach variable is fresh in each iteration, so each lambda builds its own
			// scene. World2's builder calls WorldScene(Scene.World2).
			foreach (Scene scene in WorldScenes) RegisterScene(scene, () => WorldScene(scene));
		}

		// ---------- Run ----------
		static void RunScene () {
			// The run root holds the RunManager. Each child the manager refers to is built below
			// and set on it by field name.
			GameObject root = new GameObject("Run");
			RunManager run = root.AddComponent<RunManager>();
			Transform playerRoot = Child(root, "PlayerRoot").transform;
			GameObject pet = Child(root, "Pet");
			pet.AddComponent<Animator>();
			RunAudio(pet);
			pet.SetActive(false);
			// The pet starts inactive, with its Animator and audio already in place.
			Set(run, "playerRoot", playerRoot);
			Set(run, "pet", pet);
			// The forced damage sources (damage dealt outside a weapon): areas of each source
			foreach (Source source in new[] { Source.None, Source.Enemy, Source.Player })
				Set(run, source.ToString().ToLower() + "ForcedDS", RunMake<AreaBehaviour>(root, source + "ForcedDS", ds => Set(ds, "initialSource", source)));
			Set(run, "rewardsLibrary", RewardsLibrary());
			// Empty handicap list. The node library below gets one entry per RoomType value,
			// keyed, for example, "node_Boss" and "node_Boss_desc".
			HandicapsLibrary handicaps = ScriptableObject.CreateInstance<HandicapsLibrary>();
			handicaps.handicaps = new List<HandicapData>();
			Set(run, "handicapsLibrary", handicaps);
			TreeMapNodeLibrary nodeLibrary = ScriptableObject.CreateInstance<TreeMapNodeLibrary>();
			nodeLibrary.roomNodeTypes = new List<TreeNodeTypeData>();
			foreach (RoomType type in Enum.GetValues(typeof(RoomType)))
				nodeLibrary.roomNodeTypes.Add(new TreeNodeTypeData { roomType = type, color = Color.white, nodeImage = new Sprite(), nameKey = "node_" + type, descriptionKey = "node_" + type + "_desc" });
			Set(run, "treeMapNodeLibrary", nodeLibrary);

			// The level camera's Camera and cameraReference are set in the before step, so they
			// are in place before RunMake's Fill runs.
			LevelCamera levelCamera = RunMake<LevelCamera>(root, "LevelCamera", c => {
				Set(c, "cam", RunCamera(c.gameObject, "LevelCam", new Vector3(0, 15, -10), Quaternion.Euler(55, 0, 0)));
				Set(c, "cameraReference", true);
			});
			// The tree camera sits higher, at (0, 30, -20), and its Camera starts disabled. Its
			// limits keep it between -100 and 100 on each axis.
			TreeCamera treeCamera = RunMake<TreeCamera>(root, "TreeCamera", c => Set(c, "cam", RunCamera(c.gameObject, "TreeCam", new Vector3(0, 30, -20), Quaternion.Euler(55, 0, 0))));
			((Camera)Get(treeCamera, "cam")).enabled = false;
			Set(treeCamera, "verticalLimit", new Vector2(-100, 100));
			Set(treeCamera, "horizontalLimit", new Vector2(-100, 100));
			Set(treeCamera, "smoothness", 5f);
			Set(treeCamera, "controllerSpeed", 1f);
			Set(treeCamera, "mouseSpeed", 0.6f);
			Set(run, "levelCamera", levelCamera);
			Set(run, "treeCamera", treeCamera);

			// These subsystems come after the cameras, because RunTreeMap needs the tree camera.
			RunUIManager(root);
			RunTreeMap(root, treeCamera);
			RunParticles(root);
			RunMake<PoolManager>(root, "PoolManager");
			// The post-processing material is created from a null shader.
			RunMake<EffectManager>(root, "EffectManager", e => Set(e, "customPostProcessing", new Material((Shader)null)));
			RunDnaBoard(root);
			RunMake<VirusStrainsManager>(root, "VirusStrainsManager");
			RunMake<ProficiencyManager>(root, "ProficiencyManager");
			BuildParts("Run", root);
		}

		static void RunUIManager (GameObject root) {
			// The UI root carries Canvas and CanvasGroup. Each screen below is a hidden child that
			// UIManager holds by its CanvasGroup.
			GameObject canvas = Child(root, "UI", typeof(RectTransform));
			UIManager ui = canvas.AddComponent<UIManager>();
			Set(ui, "canvas", canvas.AddComponent<Canvas>());
			Set(ui, "canvasGroup", canvas.AddComponent<CanvasGroup>());
			Set(ui, "hudCanvasGroup", RunScreen<HudUIController>(canvas, "Hud"));
			Set(ui, "pauseCanvasGroup", RunScreen<PauseUIController>(canvas, "Pause", RunPause));
			Set(ui, "treeMapCanvasGroup", RunScreen<TreeMapUIController>(canvas, "TreeMapUI"));
			Set(ui, "popUpsCanvasGroup", RunScreen<PopUpsUIController>(canvas, "PopUps"));
			Set(ui, "dialogCanvasGroup", RunScreen<DialogController>(canvas, "Dialog", RunDialog));
		}

		static CanvasGroup RunScreen<T> (GameObject canvas, string name, Action<T> before = null) where T : Component {
			// The component goes on the screen object itself (name null), and its CanvasGroup,
			// made at alpha 0, is returned.
			return RunMake<T>(RunScreenObject(canvas, name), null, before).GetComponent<CanvasGroup>();
		}

		static GameObject RunScreenObject (GameObject parent, string name) {
			GameObject go = Child(parent, name, typeof(RectTransform));
			// Every screen object starts invisible. Callers raise the alpha of those that must
			// show.
			go.AddComponent<CanvasGroup>().alpha = 0;
			return go;
		}

		// The pause's screens (the settings are the hub's part); the header and the general tab, which the pause opens on, shown.
		static void RunPause (PauseUIController pause) {
			// Six screens, each on its own hidden object, set on the pause by field name.
			foreach (string screen in new[] { "header", "generalScreen", "dnaBoardScreen", "virusStrainScreen", "exitConfirmationScreen", "surrenderConfirmationScreen" })
				Set(pause, screen, RunMake<UIScreen>(RunScreenObject(pause.gameObject, screen), null));
			// Only the header and general tab are shown. The others stay at alpha 0.
			foreach (string screen in new[] { "header", "generalScreen" }) ((UIScreen)Get(pause, screen)).GetComponent<CanvasGroup>().alpha = 1;
			// The pause's strain tab uses the pause-menu variant, which stays visible within its
			// tab.
			VirusStrains(((UIScreen)Get(pause, "virusStrainScreen")).gameObject, true);
			Set(pause, "characterDataUI", RunMake<CharacterDataUI>(pause.gameObject, "CharacterData"));
		}

		// The panels of the virus strains a world holds (five at most): the pause's tab shows the run's, the RunHub's pop-up a world's.
		static VirusStrainScreen VirusStrains (GameObject parent, bool pauseMenu) {
			// The pauseMenuDisplay flag is set before Fill, so it is in place when the fields are
			// filled.
			VirusStrainScreen screen = RunMake<VirusStrainScreen>(parent, "VirusStrains", s => Set(s, "pauseMenuDisplay", pauseMenu));
			// The RunHub's pop-up variant starts hidden. Its canvasGroup field must be filled by
			// then.
			if (!pauseMenu) ((CanvasGroup)Get(screen, "canvasGroup")).alpha = 0;
			// Five panels are appended, Strain0 to Strain4.
			for (int i = 0; i < 5; i++) ((List<VirusStrainUIRef>)Get(screen, "virusStrainPanels")).Add(Add<VirusStrainUIRef>(Child(screen.gameObject, "Strain" + i)));
			return screen;
		}

		static void RunDialog (DialogController dialog) {
			// RunDialog is RunMake's before step, which runs ahead of RunMake's own Fill. So it
			// calls Fill itself before reading revealTextFeedback and sentence.
			Fill(dialog);
			// Adds the reveal on the feedback's object and aims it at the sentence's TMP text. It
			// is the same wiring as Reveal in the hub part.
			MMFeedbackTMPTextReveal reveal = ((MMFeedbacks)Get(dialog, "revealTextFeedback")).gameObject.AddComponent<MMFeedbackTMPTextReveal>();
			reveal.TargetTMPText = ((Localization.LocalizeTM)Get(dialog, "sentence")).GetComponent<TMPro.TMP_Text>();
			Set(dialog, "textRevealMessage", reveal);
			AnswerButtons(dialog);
		}

		// The DNA board with its UI and altered-state bonuses (the skills' part fills their content).
		static void RunDnaBoard (GameObject root) {
			// The board's UI is on a hidden screen object under the board, not under the run's UI
			// canvas.
			DnaBoardManager board = RunMake<DnaBoardManager>(root, "DnaBoardManager");
			DnaBoardUIManager ui = RunMake<DnaBoardUIManager>(RunScreenObject(board.gameObject, "DnaBoardUI"), null);
			Set(board, "dnaBoardUIManager", ui);
			// The altered-states manager gets the same UI in its before step, so both managers
			// share one DnaBoardUIManager.
			Set(board, "alteredStatesManager", RunMake<AlteredStatesManager>(board.gameObject, "AlteredStates", a => Set(a, "dnaBoardUIManager", ui)));
		}

		// A tree per world (beside the map's root, shown by the tree camera): the initial node, a cluster of four
		// nodes, three safe-point candidates, a second cluster of four and the boss; each node leads to every node
		// of the next step.
		static void RunTreeMap (GameObject root, TreeCamera treeCamera) {
			// The tree map root and each world tree start inactive. Every tree's nodes share one
			// Line prefab as their reference line.
			GameObject go = Child(root, "TreeMap");
			RunAudio(go);
			TreeMapManager manager = go.AddComponent<TreeMapManager>();
			GameObject treeRoot = Child(go, "TreeMapRoot");
			treeRoot.SetActive(false);
			Type worldTreeType = typeof(TreeMapManager).GetNestedType("WorldTree", BindingFlags.NonPublic);
			Type clusterType = typeof(TreeMapManager).GetNestedType("NodeCluster", BindingFlags.NonPublic);
			IList worlds = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(worldTreeType));
			GameObject line = EngineHost.Prefab("Line", l => l.AddComponent<LineRenderer>());
			foreach (World world in TreeWorlds) {
				GameObject tree = Child(go, world + "Tree");
				tree.SetActive(false);
				// Rows of 1, 4, 3, 4 and 1 nodes, with ids given row by row: 0, then 1 to 4, then
				// 5 to 7, then 8 to 11, then 12.
				int[] steps = { 1, 4, 3, 4, 1 };
				List<List<TreeMapNode>> rows = new List<List<TreeMapNode>>();
				int id = 0;
				for (int s = 0; s < steps.Length; s++) {
					List<TreeMapNode> row = new List<TreeMapNode>();
					// Nodes are centred on x with 4 units apart, and each row is 6 units further
					// in z. A row of four sits at x -6, -2, 2 and 6, a row of three at -4, 0 and
					// 4, and row s at z = s * 6.
					for (int i = 0; i < steps[s]; i++) row.Add(TreeNode(tree, id++, new Vector3((i - (steps[s] - 1) / 2f) * 4, 0, s * 6), line));
					rows.Add(row);
				}
				// Every node except the last row's is linked to every node of the next row. That
				// gives 4 + 12 + 12 + 4 = 32 links per tree.
				for (int s = 0; s < rows.Count - 1; s++) foreach (TreeMapNode node in rows[s]) {
					Set(node, "connectedNodes", new List<TreeMapNode>(rows[s + 1]));
					List<LineRenderer> lines = (List<LineRenderer>)Get(node, "connectionLines");
					// Each link gets a LineRenderer named after the target id. For example, node
					// 1's links are Line5, Line6 and Line7.
					foreach (TreeMapNode next in rows[s + 1]) lines.Add(Child(node.gameObject, "Line" + next.GetId()).AddComponent<LineRenderer>());
				}
				// The single node of the last row is the boss room in every tree.
				Set(rows[rows.Count - 1][0], "roomType", RoomType.Boss);
				// The training and final worlds keep the room types laid out in their trees
				if (world == World.Training || world == World.Final) for (int s = 1; s < rows.Count - 1; s++) foreach (TreeMapNode node in rows[s]) Set(node, "roomType", RoomType.Cells);
				// WorldTree is non-public and nested in TreeMapManager. Its fields are set by
				// name, one entry per world in TreeWorlds order.
				object worldTree = Activator.CreateInstance(worldTreeType);
				worldTreeType.GetField("world").SetValue(worldTree, world);
				worldTreeType.GetField("worldTree").SetValue(worldTree, tree);
				worldTreeType.GetField("firstNode").SetValue(worldTree, rows[0][0]);
				// The safe-point candidates are the whole three-node middle row.
				worldTreeType.GetField("initialSafePoint").SetValue(worldTree, rows[2]);
				IList clusters = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(clusterType));
				// s takes the values 1 and 3 only, so the two clusters are the two four-node rows.
				for (int s = 1; s <= 3; s += 2) {
					object cluster = Activator.CreateInstance(clusterType);
					clusterType.GetField("nodes").SetValue(cluster, rows[s]);
					clusters.Add(cluster);
				}
				worldTreeType.GetField("nodeClusters").SetValue(worldTree, clusters);
				worlds.Add(worldTree);
			}
			// The tree camera and map root are set after the worlds, along with a cursor under the
			// map root, a one-unit cursor offset and green for completed nodes.
			Set(manager, "worlds", worlds);
			Set(manager, "treeCamera", treeCamera);
			Set(manager, "treeMapRoot", treeRoot);
			Set(manager, "playerCursor", Child(treeRoot, "PlayerCursor"));
			Set(manager, "cursorOffset", new Vector3(0, 1, 0));
			Set(manager, "completedColor", new Color(0, 1, 0, 1));
		}

		static TreeMapNode TreeNode (GameObject tree, int id, Vector3 position, GameObject line) {
			GameObject go = Child(tree, "Node" + id);
			go.transform.localPosition = position;
			// Nodes are on the "Menu Mouse Raycast" layer with a unit-radius sphere collider.
			go.layer = LayerMask.NameToLayer("Menu Mouse Raycast");
			go.AddComponent<SphereCollider>().radius = 1;
			TreeMapNodeContent content = Add<TreeMapNodeContent>(Child(go, "Content"));
			// The content's anomaly root starts off.
			content.anomalyRoot.SetActive(false);
			TreeMapNode node = go.AddComponent<TreeMapNode>();
			Set(node, "nodeId", id);
			Set(node, "connectedNodes", new List<TreeMapNode>());
			Set(node, "connectionLines", new List<LineRenderer>());
			Set(node, "referenceLine", line.GetComponent<LineRenderer>());
			Set(node, "content", content);
			return node;
		}

		static void RunParticles (GameObject root) {
			GameObject go = Child(root, "ParticleManager");
			ParticleManager particles = go.AddComponent<ParticleManager>();
			// Each field name is also its prefab's name, and each prefab has a ParticleSystem.
			foreach (string ps in new[] { "enemyDeathBloodPS", "enemyDeathPoisonPS", "enemyDeathLaserPS", "enemyDeathNestPS", "robobotDeathPS", "bulletDestroyPS", "stoneDestroyPS" })
				Set(particles, ps, EngineHost.Prefab(ps, p => p.AddComponent<ParticleSystem>()));
			// Cells samples credit Cells. The DNA and virus samples are both given
			// CurrencyType.Dna.
			Set(particles, "cellsSamplesPS", Samples("CellsSamples", CurrencyType.Cells));
			Set(particles, "dnaSamplesPS", Samples("DnaSamples", CurrencyType.Dna));
			Set(particles, "virusSamplesPS", Samples("VirusSamples", CurrencyType.Dna));
			// The combo text and the damage-number prefab each come from their own
			// DamageNumberPrefab() call.
			Set(particles, "comboText", DamageNumberPrefab().GetComponent<DamageNumber>());
			Set(particles, "damageNumPrefab", DamageNumberPrefab());
			List<ParticleSystem> actives = new List<ParticleSystem>();
			// One active-skill particle system for every CharacterType value, in the enum's order.
			foreach (CharacterType type in Enum.GetValues(typeof(CharacterType))) actives.Add(Child(go, type + "Active").AddComponent<ParticleSystem>());
			Set(particles, "activeSkillParticles", actives);
			Set(particles, "rewardNums", new List<RewardQuantityNum>());
			// Fill runs after the explicit Sets, as RunMake does with its before step.
			Fill(particles);
		}

		// The samples that fly to the player: a particle system whose ParticlesDNA credits its currency.
		static GameObject Samples (string name, CurrencyType currency) => EngineHost.Prefab(name, go => {
			go.AddComponent<ParticleSystem>();
			Set(go.AddComponent<ParticlesDNA>(), "currency", currency);
		});

		// The reward orbs: one prefab whose RewardOrb shows the orb of its type.
		static RewardsLibrary RewardsLibrary () {
			// One orb prefab on the Interactables layer with a trigger of radius 1.5.
			GameObject orb = EngineHost.Prefab("RewardOrb", go => {
				go.layer = LayerMask.NameToLayer("Interactables");
				SphereCollider trigger = go.AddComponent<SphereCollider>();
				trigger.radius = 1.5f;
				RunAudio(go);
				List<GameObject> orbs = new List<GameObject>();
				// Ten orb children, Orb0 to Orb9, are handed to RewardOrb with the trigger in its
				// before step.
				for (int i = 0; i < 10; i++) orbs.Add(Child(go, "Orb" + i));
				RunMake<RewardOrb>(go, null, reward => { Set(reward, "trigger", trigger); Set(reward, "orbs", orbs); });
			});
			RewardsLibrary library = ScriptableObject.CreateInstance<RewardsLibrary>();
			library.rewards = new List<RewardData>();
			// Every RewardItemType shares the one orb prefab and gets keys such as "reward_" +
			// type and "reward_" + type + "_desc".
			foreach (RewardItemType type in Enum.GetValues(typeof(RewardItemType)))
				library.rewards.Add(new RewardData { rewardType = type, rewardPrefab = orb, icon = new Sprite(), color = Color.white, nameKey = "reward_" + type, descriptionKey = "reward_" + type + "_desc" });
			// Only the Cells and Dna currencies have entries.
			library.currencies = new List<CurrencyRewardData> {
				new CurrencyRewardData { currencyType = CurrencyType.Cells, icon = new Sprite(), color = Color.white },
				new CurrencyRewardData { currencyType = CurrencyType.Dna, icon = new Sprite(), color = Color.white },
			};
			return library;
		}

		// ---------- RunHub ----------
		static void RunHubScene () {
			GameObject root = new GameObject("RunHub");
			// The RunHub has a world manager with empty room lists and no room prefabs.
			RunWorldManager<WorldManager>(root);
			List<WorldCapsule> capsules = new List<WorldCapsule>();
			List<GameObject> virus = new List<GameObject>();
			// One hidden strain pop-up is shared by all four capsules' display triggers.
			VirusStrainScreen strains = VirusStrains(root, false);
			// Capsules 1 to 4 pair with TreeWorlds[0..3] and WorldScenes[0..3]. Their selectors
			// sit at x -6, -2, 2 and 6 (z 8).
			for (int i = 0; i < 4; i++) {
				WorldCapsule capsule = RunMake<WorldCapsule>(root, "Capsule" + (i + 1));
				capsules.Add(capsule);
				virus.Add(Child(root, "VirusSpread" + i));
				// The selector stands on the capsule's bridge, which is off (the door on) until the capsule opens
				GameObject bridge = (GameObject)Get(capsule, "bridge");
				bridge.SetActive(false);
				// The selector is a child of the bridge, so it is inactive while the bridge is
				// off.
				WorldSelector(bridge, TreeWorlds[i], WorldScenes[i], capsule, new Vector3(-6 + i * 4, 0, 8));
				// In front of the capsule, the pop-up of its world's virus strains
				VirusStrainDisplayTrigger display = RunInteractable<VirusStrainDisplayTrigger>(capsule.gameObject, "VirusStrainDisplay", new Vector3(-6 + i * 4, 0, 5), 1f);
				// Set's result is passed to the next Set, so the world and the pop-up are both set
				// on the display.
				Set(Set(display, "world", TreeWorlds[i]), "popUp", strains);
			}
			// The final and training selectors have no capsule. Their parents are made inactive
			// after they are built.
			GameObject finalWorld = Child(root, "FinalWorld");
			WorldSelector(finalWorld, World.Final, Scene.WorldFinal, null, new Vector3(0, 0, 14));
			finalWorld.SetActive(false);
			GameObject training = Child(root, "TrainingWorld");
			WorldSelector(training, World.Training, Scene.TrainingWorld, null, new Vector3(0, 0, -8));
			training.SetActive(false);
			RunHubManager hub = RunMake<RunHubManager>(root, "RunHubManager");
			Set(hub, "worlds", capsules);
			Set(hub, "virusSpread", virus);
			Set(hub, "finalWorld", finalWorld);
			Set(hub, "trainingWorld", training);
			// Built inline with id 4 and its own text key, one answerless block and an empty audio
			// name, unlike the Dialog helper's two blocks.
			DialogSO dialog = ScriptableObject.CreateInstance<DialogSO>();
			dialog.id = 4;
			dialog.dialogTextKey = "runHub_firstTime";
			dialog.dialogAudioName = "";
			dialog.SaveNarrativeShown = true;
			dialog.characterImage = new Sprite();
			dialog.dialogBlocks = new List<DialogBlock> { new DialogBlock { decisions = new List<Answer>() } };
			Set(hub, "runHubFirstTimeDialog", dialog);
			Set(hub, "hubRobot", Child(root, "HubRobot"));
			BuildParts("RunHub", root);
		}

		/// <summary>
		/// A selector of radius 1.5 that holds its world, scene and capsule. The capsule is null
		/// for the final and training worlds.
		/// </summary>
		static WorldSelector WorldSelector (GameObject parent, World world, Scene scene, WorldCapsule capsule, Vector3 position) {
			WorldSelector selector = RunInteractable<WorldSelector>(parent, world + "Selector", position, 1.5f);
			Set(selector, "world", world);
			Set(selector, "scene", scene);
			Set(selector, "capsule", capsule);
			return selector;
		}

		// ---------- Worlds ----------
		static void WorldScene (Scene scene) {
			// The root is named after the scene, as is the part group handed to BuildParts.
			GameObject root = new GameObject(scene.ToString());
			WorldManager world = RunWorldManager<WorldManager>(root);
			// These replace the empty lists RunWorldManager set. Prefab names carry the scene,
			// such as "World1Combat0".
			Set(world, "combatRoomPrefabs", new List<GameObject> { CombatRoom(scene + "Combat0"), CombatRoom(scene + "Combat1") });
			Set(world, "survivalRoomPrefabs", new List<GameObject> { CombatRoom(scene + "Survival0") });
			Set(world, "initialRoomPrefab", InitialRoom(scene + "Initial"));
			BuildParts(scene.ToString(), root);
		}

		static T RunWorldManager<T> (GameObject root) where T : WorldManager {
			// The WaveManager and WorldManager sit on separate children, and the world manager
			// refers to the wave manager.
			WaveManager waves = Child(root, "WaveManager").AddComponent<WaveManager>();
			Set(waves, "enemiesLibrary", EnemiesLibrary());
			T world = Child(root, "WorldManager").AddComponent<T>();
			Set(world, "waveManager", waves);
			Set(world, "worldRoot", Child(root, "WorldRoot").transform);
			Set(world, "enemyRoot", Child(root, "EnemyRoot").transform);
			// Empty room lists, so a manager with no rooms, as in the RunHub, still has non-null
			// lists.
			Set(world, "combatRoomPrefabs", new List<GameObject>());
			Set(world, "survivalRoomPrefabs", new List<GameObject>());
			return world;
		}

		// A combat room: its base, the player's spawning point and one set of assets holding the enemy spawns.
		static GameObject CombatRoom (string name) => EngineHost.Prefab(name, go => {
			// The enemy spawns go in a separate assets prefab. The room refers to it through one
			// InstantiableAssets entry with no traps.
			CombatRoomController room = go.AddComponent<CombatRoomController>();
			GameObject assets = EngineHost.Prefab(name + "Assets", a => {
				for (int i = 0; i < 4; i++) {
					GameObject spawn = Child(a, "EnemySpawn" + i, typeof(EnemySpawn));
					// Four spawns in a 2 × 2 grid: i 0 at (-5, 0, 5), i 1 at (5, 0, 5), i 2 at
					// (-5, 0, 10) and i 3 at (5, 0, 10).
					spawn.transform.localPosition = new Vector3(i % 2 == 0 ? -5 : 5, 0, i < 2 ? 5 : 10);
				}
			});
			// The room's base and player spawn come from RoomBase.
			RoomBase(room, go, new List<InstantiableAssets> { new InstantiableAssets { assets = assets, traps = new GameObject[0] } });
		});

		// The initial room: its base holds the exit the player takes to the map.
		static GameObject InitialRoom (string name) => EngineHost.Prefab(name, go => {
			// The initial room has no instantiable assets. Its exit sits on the base.
			RoomController room = go.AddComponent<RoomController>();
			GameObject baseRoom = RoomBase(room, go, new List<InstantiableAssets>());
			// The exit is at z 6 under the base, with a trigger of radius 1.5.
			RunInteractable<ExitRoomInteractiveObject>(baseRoom, "Exit", new Vector3(0, 0, 6), 1.5f);
		});

		static GameObject RoomBase (RoomController room, GameObject go, List<InstantiableAssets> assets) {
			// Base and PlayerSpawn are children of the room prefab. The base is returned so
			// callers can put objects on it.
			GameObject baseRoom = Child(go, "Base");
			Set(room, "baseRoom", baseRoom);
			Set(room, "playerSpawningPoint", Child(go, "PlayerSpawn").transform);
			Set(room, "instantiableAssets", assets);
			return baseRoom;
		}

		// ---------- Tools ----------
		// A component (on `parent` itself when name is null, else on a new child) with its engine fields filled and
		// its serialized lists empty, as a scene holds it.
		public static T RunMake<T> (GameObject parent, string name, Action<T> before = null) where T : Component {
			// A null name puts the component on the parent itself, which is how RunScreen and
			// RunInteractable use it.
			T component = (name == null ? parent : Child(parent, name)).AddComponent<T>();
			// The before step runs first, then Fill, then EmptyLists. Values set in before are
			// therefore already on the component when Fill runs.
			before?.Invoke(component);
			Fill(component);
			EmptyLists(component);
			return component;
		}

		// An interactable whose trigger is its own sphere collider.
		static T RunInteractable<T> (GameObject parent, string name, Vector3 position, float radius) where T : InteractiveObject {
			GameObject go = Child(parent, name);
			// Unlike the hub's Interactable, this uses a local position, the Interactables layer
			// and a sphere trigger of the given radius.
			go.transform.localPosition = position;
			go.layer = LayerMask.NameToLayer("Interactables");
			SphereCollider trigger = go.AddComponent<SphereCollider>();
			trigger.radius = radius;
			// The trigger is set in the before step, so it is in place before Fill.
			return RunMake<T>(go, null, c => Set(c, "trigger", trigger));
		}

		static Camera RunCamera (GameObject rig, string name, Vector3 position, Quaternion rotation) {
			Camera cam = Child(rig, name).AddComponent<Camera>();
			cam.transform.localPosition = position;
			// The position is relative to the rig, but the rotation is in world space.
			cam.transform.rotation = rotation;
			return cam;
		}

		static AudioEntity RunAudio (GameObject go) {
			// Every entity shares the one cached package from EntitySounds.
			AudioEntity audio = go.AddComponent<AudioEntity>();
			Set(audio, "audioPackage", EntitySounds());
			return audio;
		}

		// The entities' sounds: a blank clip (half a second) under each name their code plays, one package they share.
		static readonly string[] EntitySoundNames = {
			"ButtonPress", "Drop", "HitEnemy", "HitWall", "PickUp", "aSkillReady", "absorbCharged", "activeSkill", "appear", "bip", "block", "bulletSmash",
			"bulletWave", "cells", "charge", "chargeTongue", "charging", "circles", "closeEye", "codeGuessed", "collide", "cornerAlert", "crystalBreak", "dash",
			"death", "deflect", "deflectBot", "deflectBullet", "die", "dig", "droidBounce", "droidExplode", "emergeRock", "explode", "eyeStrike", "heal",
			"healingVessel", "heavySmash", "heavySmashCharge", "hide", "highlightNode", "hit", "hitGround", "impact", "islandAppear", "islandSwallow", "jetpack",
			"jump", "land", "laser", "laserShoot", "levelUp", "lightningStrike", "lineShoot", "mark", "maxCharge", "multiHit", "mutation", "openEye", "orbit",
			"pause", "placeSkill", "rangedHit", "recallOrbs", "recoverBoomerang", "ring", "ringAlert", "rockBreak", "roll", "run", "secondPhase", "shield",
			"shoot", "shootChaseBullet", "shootFist", "shootHalfWaves", "shootRing", "shootTongue", "shootWave", "sinkRock", "slash", "snakes", "spawn",
			"spikeRise", "spikeStorm", "spikesAlert", "spikesHit", "spin", "startCharge", "strike", "strikeGround", "suck", "throwBoomerang", "throwDroid",
			"throwEye", "throwSword", "thurst", "turnOff", "unPause", "unlockSkill", "updateAttribute", "upgradeSkill", "walk", "wall", "web", "wormRoar",
		};
		static AudioPackage entitySounds;

		public static AudioPackage EntitySounds () {
			// The package is built on the first call and kept in a static field, so later calls
			// get the same object.
			if (entitySounds != null) return entitySounds;
			entitySounds = ScriptableObject.CreateInstance<AudioPackage>();
			entitySounds.sounds = new List<SoundGroup>();
			foreach (string name in EntitySoundNames)
				entitySounds.sounds.Add(new SoundGroup { name = name, sounds = new List<Sound> { new Sound { clip = AudioClip.Create(name, 22050, 1, 44100, false) } } });
			return entitySounds;
		}
	}
}
