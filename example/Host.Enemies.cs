// The enemies' part of the host: the regular enemies' and bosses' prefabs (Host.EnemyPrefabs by EnemyData id),
// their bullets and areas, the damage number and the enemies library, built as the game's prefabs hold them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.AI;

namespace DorradexExample {
	public static partial class Host {
		static readonly Dictionary<string, string> EnemyClasses = new Dictionary<string, string> {
			{ "RoboBoss", "RoboBot" }, { "Corrupted", "CorruptedBoss" }, { "CrystalEye", "EnemyBehaviour" }
		};
		static readonly Effect[] HudEffects = { Effect.Freeze, Effect.Weakness, Effect.Purify, Effect.Volatile, Effect.Root };

		/// <summary>
		/// Order matters: FillEnemyFields looks up EnemyPrefabs for the enemies a class spawns, so
		/// the spawned types in the first list are built before the rest. A later assignment to the
		/// same id replaces an earlier one.
		/// </summary>
		static partial void RegisterEnemies () {
			// the enemies others spawn first
			foreach (EnemyType type in new[] { EnemyType.Larve, EnemyType.RamblerJr, EnemyType.Cell, EnemyType.ShootingTentacle, EnemyType.ObeliskTurret, EnemyType.CrystalEye })
				EnemyPrefabs[(int)type] = Enemy(type, EnemyDifficulty.Normal);
			// The jellyfish are built smallest first. Each size stores the one before it, so only
			// the Big prefab ends up in EnemyPrefabs, and the smaller ones are reachable through
			// it.
			GameObject jelly = null;
			foreach (Jellyfish.JellySize size in new[] { Jellyfish.JellySize.Small, Jellyfish.JellySize.Medium, Jellyfish.JellySize.Big }) {
				// A fresh local for each iteration fixes the previous size for the lambda whenever
				// it runs, because `jelly` itself is reassigned by this very call. Trace: Small
				// gets null; Medium gets Small as smallJellyPrefab; Big gets Medium as
				// mediumJellyPrefab.
				GameObject smaller = jelly;
				jelly = Enemy(EnemyType.Jellyfish, EnemyDifficulty.Normal, go => {
					Set(go.GetComponent<Jellyfish>(), "size", size);
					if (smaller != null) Set(go.GetComponent<Jellyfish>(), size == Jellyfish.JellySize.Medium ? "smallJellyPrefab" : "mediumJellyPrefab", smaller);
				});
			}
			EnemyPrefabs[(int)EnemyType.Jellyfish] = jelly;
			// the blood leech's tongue stops at the player's hit box or an obstacle
			EnemyPrefabs[(int)EnemyType.BloodLeech] = Enemy(EnemyType.BloodLeech, EnemyDifficulty.Normal, go =>
				Set(go.GetComponent<BloodLeech>(), "collisionLayer", (LayerMask)LayerMask.GetMask("Player Combat", "Obstacles")));
			// Every enum value under 100 that is still missing gets a plain Normal enemy. Values
			// of 100 and above are left out here, matching the `< 100` filter in EnemiesLibrary.
			foreach (EnemyType type in Enum.GetValues(typeof(EnemyType)))
				if ((int)type < 100 && !EnemyPrefabs.ContainsKey((int)type)) EnemyPrefabs[(int)type] = Enemy(type, EnemyDifficulty.Normal);
			// The bosses are built last and overwrite any entry already made for their type.
			foreach (EnemyType type in BossAttackNames.Keys) EnemyPrefabs[(int)type] = BossPrefab(type);
			// each world's boss and miniboss rooms; the boss rush scene and its tree
			AddPart("World1", root => BossRooms(root, () => Room(EnemyType.HornedGiant), BastionRoom));
			AddPart("World2", root => BossRooms(root, TentaclesRoom, () => Room(EnemyType.Serpent)));
			AddPart("World3", root => BossRooms(root, () => Room(EnemyType.McQueen), () => Room(EnemyType.Obelisk)));
			AddPart("World4", root => BossRooms(root, CentipedeRoom, SpiderRoom));
			AddPart("WorldFinal", root => BossRooms(root, FinalRoom, null));
			AddPart("TrainingWorld", root => BossRooms(root, () => Room(EnemyType.RoboBoss), null));
			// The boss rush scene is registered only when no builder is already registered for it.
			if (!Scenes.Contains((int)Dorradex.Managers.Scene.BossRush)) RegisterScene(Dorradex.Managers.Scene.BossRush, BossRushScene);
			AddPart("Run", BossRushTree);
		}

		/// <summary>
		/// The class is looked up by name in the assembly that holds EnemyBehaviour, using the
		/// EnemyClasses mapping when the type has one. For example, RoboBoss resolves to RoboBot
		/// and CrystalEye to plain EnemyBehaviour. Assembly.GetType returns null when no type
		/// carries that name.
		/// </summary>
		static Type EnemyClass (EnemyType type) {
			string name = EnemyClasses.TryGetValue(type.ToString(), out string n) ? n : type.ToString();
			return typeof(EnemyBehaviour).Assembly.GetType(name);
		}

		// An enemy as its prefab holds it: the behaviour with its mesh (animator and animation events, the generic
		// DummyBot ones for the enemies without their own), body collider, hitbox,
		// altered states, HUD bar, visual effects, NavMesh agent and bullets.
		public static GameObject Enemy (EnemyType type, EnemyDifficulty difficulty, Action<GameObject> extra = null) {
			Type cls = EnemyClass(type);
			return EngineHost.Prefab(type.ToString(), go => {
				go.AddComponent<Rigidbody>();
				go.AddComponent<SphereCollider>();
				go.AddComponent<NavMeshAgent>();
				Set(go.AddComponent<AudioEntity>(), "audioPackage", Package());
				Set(go.AddComponent<EnemyVisualEffects>(), "mainMaterial", new Renderer[0]);
				Fill(go.GetComponent<EnemyVisualEffects>());
				// The looked-up class must derive from EnemyBehaviour, or this cast fails.
				EnemyBehaviour enemy = (EnemyBehaviour)go.AddComponent(cls);
				Set(enemy, "enemyType", type);
				Set(enemy, "enemyDifficulty", difficulty);
				Set(enemy, "numInstances", 5);
				// Each enemy's default damage source is a bullet prefab named after its type, for
				// example "BloodLeechBullet".
				Set(enemy, "damageSource", Bullet(type + "Bullet"));

				// The hitbox is a child collider on the Enemy Combat layer, kept apart from the
				// body SphereCollider on the root. BossPrefab later reads it back through
				// GetHitBox.
				GameObject hitbox = Child(go, "Hitbox", typeof(SphereCollider));
				hitbox.layer = LayerMask.NameToLayer("Enemy Combat");
				Set(enemy, "hitBox", hitbox.GetComponent<Collider>());

				GameObject mesh = Child(go, "Mesh", typeof(Animator));
				// The events class is looked up in three steps: class name + "AnimationEvents",
				// then class name + "AnimatonEvents", then DummyBotAnimationEvents. For RoboBot
				// the first attempt is "RoboBotAnimationEvents".
				Type events = typeof(EnemyBehaviour).Assembly.GetType(cls.Name + "AnimationEvents") ?? typeof(EnemyBehaviour).Assembly.GetType(cls.Name + "AnimatonEvents")
					?? typeof(DummyBotAnimationEvents);
				Component ev = mesh.AddComponent(events);
				// The events component is wired to the enemy through the first field whose type
				// can hold the enemy class. If the events type has no such field, First throws and
				// this prefab's build stops.
				events.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).First(f => f.FieldType.IsAssignableFrom(cls)).SetValue(ev, enemy);
				Set(enemy, "mesh", mesh);

				EnemyAlteredStates states = go.AddComponent<EnemyAlteredStates>();
				// All six altered-state flags are switched on for every enemy.
				foreach (string allow in new[] { "allowFreeze", "allowWeak", "allowPurify", "allowVolatile", "allowRoot", "allowKnock" }) Set(states, allow, true);
				// The volatile blast is an area whose source is Player, not Enemy.
				Set(states, "volatileDS", Area("VolatileArea", source: Source.Player));
				Fill(states);
				Set(enemy, "alteredStates", states);
				Set(enemy, "enemyHud", Hud(go));

				// This runs before Fill, while the class's own fields are still unset.
				// FillEnemyFields skips any field that already holds a value other than an empty
				// list.
				FillEnemyFields(enemy, cls);
				Fill(enemy);
				// EnemyClips sits on the mesh with the Animator and the events component, so its
				// Awake can find both with GetComponent.
				mesh.AddComponent<EnemyClips>();
				// The extra hook runs last, so it can override anything set above. The jelly
				// sizes, the leech's layer mask and all of BossPrefab's setup depend on this.
				extra?.Invoke(go);
			});
		}

		// The bosses' attacks by phase (the BossAttacks each one handles) and their difficulty.
		static readonly Dictionary<EnemyType, string[]> BossAttackNames = new Dictionary<EnemyType, string[]> {
			{ EnemyType.HornedGiant, new[] { "b1Ring", "b1ArmSmash", "b1SpikeRise", "b1HeavySmash" } },
			{ EnemyType.Bastion, new[] { "m1Charge", "m1Discs", "m1Snakes" } },
			{ EnemyType.ToxicTentacles, new[] { "b2SpiralTentacles", "b2IslandDodge", "b2SpinningTentacles", "b2BulletWave" } },
			{ EnemyType.Serpent, new[] { "m2Rings", "m2GrowCircles", "m2IslandStrike" } },
			{ EnemyType.McQueen, new[] { "b3Spinning", "b3ComboSlash", "b3RangedHit", "b3PixelWall" } },
			{ EnemyType.Obelisk, new[] { "m3Rings", "m3Corners", "m3Fireworks" } },
			{ EnemyType.Centipede, new[] { "b4HalfWaves", "b4Circles", "b4Jump", "b4TravelingRings", "b4Chase", "b4Cobwebs" } },
			{ EnemyType.Spider, new[] { "m4Jump", "m4SpikesWave", "m4Lines" } },
			{ EnemyType.RoboBoss, new[] { "b0Wave", "b0BombSpawn" } },
			{ EnemyType.CrystalShell, new[] { "b5Rings", "b5FastRealloc", "b5Circles", "b5BouncingBullets" } },
			{ EnemyType.Corrupted, new[] { "b6RainSpread", "b6Circles" } },
		};

		// A boss: the enemy with its attack lists, its hitboxes and the boss bar in place of its HUD bar.
		static GameObject BossPrefab (EnemyType type) {
			string[] attacks = BossAttackNames[type];
			// Difficulty comes from the first letter of the first attack: 'm' means Miniboss and
			// anything else means Boss. For example, Bastion's "m1Charge" gives Miniboss and
			// HornedGiant's "b1Ring" gives Boss.
			return Enemy(type, attacks[0][0] == 'm' ? EnemyDifficulty.Miniboss : EnemyDifficulty.Boss, go => {
				Boss boss = go.GetComponent<Boss>();
				// BossAttacks is a non-public nested enum, so the typed List<BossAttacks> is built
				// and filled through reflection. Enum.Parse throws on any name that is not a
				// member.
				Type attack = typeof(Boss).GetNestedType("BossAttacks", BindingFlags.NonPublic);
				// Both phases get the same attacks, but each phase receives its own list instance.
				foreach (string phase in new[] { "firstPhaseAttacks", "secondPhaseAttacks" }) {
					System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(attack));
					foreach (string name in attacks) list.Add(Enum.Parse(attack, name));
					Set(boss, phase, list);
				}
				// The boss's hitbox list holds only the single hitbox collider that Enemy created.
				Set(boss, "hitboxes", new List<Collider> { boss.GetHitBox() });
				Set(go.GetComponent<EnemyVisualEffects>(), "dissolveInSpawn", false);
				Set(Get(boss, "enemyHud"), "hideHealthBar", true);
				// Only the Corrupted gets the eye prefab, the two line telegraphs (LineTelegraph0
				// and LineTelegraph1, each with a Pivot and a Line) and the two tentacle meshes.
				if (type == EnemyType.Corrupted) {
					Set(boss, "corruptedEye", EngineHost.Prefab("CorruptedEye", eye => {
						CorruptedEye e = eye.AddComponent<CorruptedEye>();
						Set(e, "anim", eye.AddComponent<Animator>());
						Set(e, "corruptedCrystal", Bullet("EyeCrystal").GetComponent<DamageSource>());
					}));
					SpriteRenderer[] lines = new SpriteRenderer[2];
					for (int i = 0; i < 2; i++) lines[i] = Child(Child(Child(go, "LineTelegraph" + i), "Pivot"), "Line").AddComponent<SpriteRenderer>();
					Set(boss, "lineTelegraphs", lines);
					Set(boss, "tentacleMeshes", new List<GameObject> { Child(go, "Tentacles0"), Child(go, "Tentacles1") });
				}
			});
		}

		// A boss room: its base with the cutscene trigger at the entrance, the bosses waiting inactive ahead, the
		// cutscene waypoint, the one-way door and the exit pod.
		public static GameObject BossRoom<T> (string name, EnemyType[] bosses, Action<T, List<Boss>> build = null) where T : BossRoomController => EngineHost.Prefab(name, go => {
			T room = go.AddComponent<T>();
			GameObject baseRoom = Child(go, "Base");
			Set(room, "baseRoom", baseRoom);
			Set(room, "instantiableAssets", new List<InstantiableAssets>());
			GameObject spawn = Child(go, "PlayerSpawn");
			// The player spawns at z -10 and crosses the cutscene trigger at z -6 while walking
			// toward the bosses placed at z 6.
			spawn.transform.localPosition = new Vector3(0, 0, -10);
			Set(room, "playerSpawningPoint", spawn.transform);
			GameObject trigger = Child(baseRoom, "CutsceneTrigger", typeof(BoxCollider), typeof(CutsceneTrigger));
			trigger.transform.localPosition = new Vector3(0, 0, -6);
			Set(room, "cutsceneTrigger", trigger.GetComponent<Collider>());
			GameObject door = Child(baseRoom, "OneWayDoor", typeof(BoxCollider));
			door.layer = LayerMask.NameToLayer("Obstacles");
			// The one-way door on the Obstacles layer starts inactive.
			door.SetActive(false);
			Set(room, "oneWayCollider", door.GetComponent<Collider>());
			GameObject pod = Child(baseRoom, "ExitPod");
			pod.layer = LayerMask.NameToLayer("Interactables");
			// The exit pod is an interactable with a collider of radius 1.5, holds the recall
			// capsule and the hunter, and starts inactive.
			pod.AddComponent<SphereCollider>().radius = 1.5f;
			RunMake<RecallCapsule>(pod, null, capsule => Set(capsule, "hunterInteractive", Hunter(pod)));
			pod.SetActive(false);
			Set(room, "exitPod", pod);
			Set(room, "bossSpawnDuration", 3f);
			List<Boss> list = new List<Boss>();
			for (int i = 0; i < bosses.Length; i++) {
				GameObject boss = BossPrefab(bosses[i]);
				boss.transform.SetParent(go.transform);
				// The bosses are centred in a row 6 units apart: x = (i - (n - 1) / 2) * 6. With
				// two bosses that gives -3 and 3; with three, -6, 0 and 6; with one, 0. The float
				// 2f keeps the half step, which integer division would drop.
				boss.transform.localPosition = new Vector3((i - (bosses.Length - 1) / 2f) * 6, 0, 6);
				// Each boss waits inactive. The list keeps the Boss components in the same order
				// as the `bosses` array.
				boss.SetActive(false);
				list.Add(boss.GetComponent<Boss>());
			}
			Set(room, "bosses", list);
			// The room-specific build runs after `bosses` is set and before Fill, so it can wire
			// each Boss while Fill still comes last.
			build?.Invoke(room, list);
			Fill(room);
		});

		// The hunter beside the exit pod, shown until the player has met it: its dialog 11 brings the reward orb.
		static GameObject Hunter (GameObject pod) {
			// The hunter stands 3 units to the pod's side with an interaction radius of 1.5.
			InteractiveDialog hunter = RunInteractable<InteractiveDialog>(pod, "Hunter", new Vector3(3, 0, 0), 1.5f);
			DialogSO dialog = Dialog(11, "hunter");
			// Dialog 11 is not interactable again after it is shown, and its narrative is saved as
			// shown.
			dialog.interactableAfter = false;
			dialog.SaveNarrativeShown = true;
			Set(hunter, "dialog", dialog);
			hunter.gameObject.SetActive(false);
			return hunter.gameObject;
		}

		// The boss rush: the minibosses' and bosses' rooms in turn, a shop between stages, the final room last.
		static void BossRushScene () {
			GameObject root = new GameObject("BossRush");
			BossRushWorldManager world = RunWorldManager<BossRushWorldManager>(root);
			GameObject rewardSpawn = Child(root, "RewardSpawn");
			BossRushManager rush = Child(root, "BossRushManager").AddComponent<BossRushManager>();
			Set(rush, "rewardSpawn", rewardSpawn.transform);
			// The reward orb comes from the first entry of the rewards library; an empty rewards
			// list would make this index throw.
			Set(rush, "rewardOrbPrefab", RewardsLibrary().rewards[0].rewardPrefab.GetComponent<RewardOrb>());
			Set(world, "initialRoomPrefab", InitialRoom("BossRushInitial"));
			Set(world, "shopRoomPrefab", ShopRoom("BossRushShop", false));
			// The final room is the rush's last boss room. In the two lists below, the minibosses
			// and bosses line up index by index with the Blood, Poison, Laser and Nest worlds.
			Set(world, "bossRoomPrefab", RushRoom(FinalRoom(), World.Final));
			Set(world, "miniBossRoomPrefabs", new List<GameObject> { RushRoom(BastionRoom(), World.Blood), RushRoom(Room(EnemyType.Serpent), World.Poison), RushRoom(Room(EnemyType.Obelisk), World.Laser), RushRoom(SpiderRoom(), World.Nest) });
			Set(world, "bossRoomPrefabs", new List<GameObject> { RushRoom(Room(EnemyType.HornedGiant), World.Blood), RushRoom(TentaclesRoom(), World.Poison), RushRoom(Room(EnemyType.McQueen), World.Laser), RushRoom(CentipedeRoom(), World.Nest) });
			GameObject poison = Child(root, "Poison");
			// The Poison child starts inactive.
			poison.SetActive(false);
			Set(world, "poison", poison);
			Set(world, "bossRushManager", rush);
			// BuildParts runs after every field above is set.
			BuildParts("BossRush", root);
		}

		// The boss rush's tree: initial, four stages of miniboss, boss and shop, then the final boss — one node after the other.
		static void BossRushTree (GameObject runRoot) {
			// Passing true finds the TreeMapManager even under an inactive object.
			TreeMapManager manager = runRoot.GetComponentInChildren<TreeMapManager>(true);
			GameObject tree = Child(((GameObject)Get(manager, "treeMapRoot")), "BossRushTree");
			tree.SetActive(false);
			GameObject line = EngineHost.Prefab("Line", l => l.AddComponent<LineRenderer>());
			// The room types give 14 nodes: Initial, then four stages of Miniboss, Boss and Shop,
			// then one more Boss. Index 0 is Initial, index 3 is the first Shop, index 12 the last
			// Shop and index 13 the final Boss.
			List<RoomType> types = new List<RoomType> { RoomType.Initial };
			for (int stage = 0; stage < 4; stage++) types.AddRange(new[] { RoomType.Miniboss, RoomType.Boss, RoomType.Shop });
			types.Add(RoomType.Boss);
			List<TreeMapNode> nodes = new List<TreeMapNode>();
			for (int i = 0; i < types.Count; i++) {
				// Nodes are spaced 6 units apart along z, so the last node sits at z 78.
				nodes.Add(TreeNode(tree, i, new Vector3(0, 0, i * 6), line));
				Set(nodes[i], "roomType", types[i]);
				// Each node is linked from its predecessor only, with one LineRenderer child named
				// "Line" + i. The last node gets no connections here.
				if (i == 0) continue;
				Set(nodes[i - 1], "connectedNodes", new List<TreeMapNode> { nodes[i] });
				Set(nodes[i - 1], "connectionLines", new List<LineRenderer> { Child(nodes[i - 1].gameObject, "Line" + i).AddComponent<LineRenderer>() });
			}
			// WorldTree and NodeCluster are non-public nested types, so the world's tree is built
			// through reflection. GetField(string) finds public fields only, so those fields must
			// be public on WorldTree.
			Type worldTreeType = typeof(TreeMapManager).GetNestedType("WorldTree", BindingFlags.NonPublic);
			object worldTree = Activator.CreateInstance(worldTreeType);
			worldTreeType.GetField("world").SetValue(worldTree, World.BossRush);
			worldTreeType.GetField("worldTree").SetValue(worldTree, tree);
			worldTreeType.GetField("firstNode").SetValue(worldTree, nodes[0]);
			worldTreeType.GetField("initialSafePoint").SetValue(worldTree, new List<TreeMapNode>());
			// nodeClusters starts as an empty List<NodeCluster> and initialSafePoint as an empty
			// list.
			worldTreeType.GetField("nodeClusters").SetValue(worldTree, Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(TreeMapManager).GetNestedType("NodeCluster", BindingFlags.NonPublic))));
			((System.Collections.IList)Get(manager, "worlds")).Add(worldTree);
		}

		static GameObject RushRoom (GameObject room, World world) {
			// This sets the room's world and returns the same object so it can be used inline in
			// the lists above.
			Set(room.GetComponent<BossRoomController>(), "world", world);
			return room;
		}

		static void BossRooms (GameObject worldRoot, Func<GameObject> boss, Func<GameObject> miniboss) {
			// Each world root is expected to hold a WorldManager among its children.
			WorldManager world = worldRoot.GetComponentInChildren<WorldManager>();
			Set(world, "bossRoomPrefab", boss());
			if (miniboss != null) Set(world, "miniBossRoomPrefab", miniboss());
		}

		// Two Bastions: when one falls the other spawns cells; the bar shows their health together.
		public static GameObject BastionRoom () => BossRoom<BastionBossRoomController>("BastionRoom", new[] { EnemyType.Bastion, EnemyType.Bastion });

		/// <summary>
		/// The room is named after the boss, for example "SerpentRoom", and holds that single boss.
		/// </summary>
		public static GameObject Room (EnemyType boss) => BossRoom<BossRoomController>(boss + "Room", new[] { boss });

		// The spider's nest holds an egg to deflect (Host.EggDeflectable).
		public static GameObject SpiderRoom () => BossRoom<SpiderBossRoomController>("SpiderRoom", new[] { EnemyType.Spider }, (room, bosses) =>
			EggDeflectable(room.gameObject).transform.localPosition = new Vector3(5, 0, 0));

		// Three Centipedes sharing one health pool; the second and third come out as it falls.
		public static GameObject CentipedeRoom () => BossRoom<CentipedeBossRoomController>("CentipedeRoom", new[] { EnemyType.Centipede, EnemyType.Centipede, EnemyType.Centipede }, (room, bosses) => {
			// The second and third centipedes come out at 66 and 33 on the shared health pool.
			Set(room, "secondBossPercent", 66);
			Set(room, "thirdBossPercent", 33);
			Transform center = Child(room.gameObject, "Center").transform;
			List<Transform> corners = new List<Transform>();
			for (int i = 0; i < 4; i++) {
				Transform corner = Child(room.gameObject, "Corner" + i).transform;
				// The corners sit at ±10: i=0 at (-10,-10), i=1 at (10,-10), i=2 at (-10,10) and
				// i=3 at (10,10) in x and z.
				corner.localPosition = new Vector3(i % 2 == 0 ? -10 : 10, 0, i < 2 ? -10 : 10);
				corners.Add(corner);
			}
			// All three centipedes share the same room controller, centre, corner list and radius
			// of 10.
			foreach (Boss boss in bosses) {
				Set(boss, "roomController", room);
				Set(boss, "roomCenter", center);
				Set(boss, "roomCorners", corners);
				Set(boss, "roomRadius", 10f);
			}
		});

		// The toxic tentacles in their lake: the hallway and path islands that sink, the centre island whose fire point
		// turns the spiral, the side islands they swallow, the spinning tentacles and the shooting tentacles' spawns.
		public static GameObject TentaclesRoom () => BossRoom<TentaclesBossRoomController>("TentaclesRoom", new[] { EnemyType.ToxicTentacles }, (room, bosses) => {
			GameObject go = room.gameObject;
			Boss boss = bosses[0];
			Set(room, "hallway", Islands(go, "Hallway"));
			List<GameObject> decor = new List<GameObject>();
			// The three decorative tentacles start inactive.
			for (int i = 0; i < 3; i++) { GameObject t = Child(go, "Tentacle" + i); t.SetActive(false); decor.Add(t); }
			Set(room, "tentacles", decor);
			IslandSwallow center = Island(go, "CenterIsland", true);
			GameObject firePoint = Child(center.gameObject, "CenterFirePoint");
			Curve(firePoint);
			Set(boss, "centerFirePoint", firePoint.transform);
			Set(boss, "centerIsland", center);
			Set(boss, "pathIsland", Islands(go, "Path"));
			List<IslandSwallow> sides = new List<IslandSwallow>();
			List<SpinningTentacle> spinning = new List<SpinningTentacle>();
			List<Transform> spawns = new List<Transform>();
			for (int i = 0; i < 4; i++) {
				// The side islands sit 8 units out at 90° steps around the up axis: (0,0,8),
				// (8,0,0), (0,0,-8) and (-8,0,0).
				Vector3 side = Quaternion.AngleAxis(90 * i, Vector3.up) * new Vector3(0, 0, 8);
				IslandSwallow island = Island(go, "SideIsland" + i, false);
				island.transform.localPosition = side;
				sides.Add(island);
				GameObject spin = Child(go, "SpinningTentacle" + i);
				// Each spinning tentacle sits halfway to its island, for example (0,0,4), starts
				// inactive and fires SpinBullet.
				spin.transform.localPosition = side * 0.5f;
				SpinningTentacle tentacle = spin.AddComponent<SpinningTentacle>();
				Set(tentacle, "damageSource", Bullet("SpinBullet"));
				Set(tentacle, "anim", spin.AddComponent<Animator>());
				Set(tentacle, "rotationRoot", Curve(Child(spin, "RotationRoot")));
				spin.SetActive(false);
				spinning.Add(tentacle);
			}
			// Eight shooting-tentacle spawns sit on a radius of 11 at 45° steps.
			for (int i = 0; i < 8; i++) {
				Transform spawn = Child(go, "TentacleSpawn" + i).transform;
				spawn.localPosition = Quaternion.AngleAxis(45 * i, Vector3.up) * new Vector3(0, 0, 11);
				spawns.Add(spawn);
			}
			Set(boss, "sideIslands", sides);
			Set(boss, "spinningTentacles", spinning);
			Set(boss, "spawnPoints", spawns);
		});

		// The final room: the Crystal Shell first, then the Corrupted on the second scenario, with their dialogs.
		public static GameObject FinalRoom () => BossRoom<FinalBossRoomController>("FinalRoom", new[] { EnemyType.CrystalShell, EnemyType.Corrupted }, (room, bosses) => {
			// Scenario1 starts inactive. `scenarios` holds Scenario0 and then Scenario1, in that
			// order.
			GameObject second = Child(room.gameObject, "Scenario1");
			second.SetActive(false);
			Set(room, "scenarios", new[] { Child(room.gameObject, "Scenario0"), second });
			// Five dialogs use ids 13, 14, 15, 16 and 19. Each text key is "finalBoss_" followed
			// by the field name, for example "finalBoss_endDialog".
			foreach ((string field, int id) in new[] { ("changePhaseDialog", 13), ("endDialog", 14), ("endRepeatDialog", 15), ("virusStrainCompletedDialog", 16), ("apexRushCompletedDialog", 19) }) {
				DialogSO dialog = ScriptableObject.CreateInstance<DialogSO>();
				dialog.id = id;
				dialog.dialogTextKey = "finalBoss_" + field;
				dialog.dialogAudioName = "";
				dialog.SaveNarrativeShown = true;
				dialog.characterImage = new Sprite();
				// Each dialog has a single block with no answers.
				dialog.dialogBlocks = new List<DialogBlock> { new DialogBlock { decisions = new List<Answer>() } };
				Set(room, field, dialog);
			}
		});

		/// <summary>
		/// The rotation turns around the up axis with a flat intensity of 1 from time 0 to 1. The
		/// component is returned so callers can store it in a field.
		/// </summary>
		static CurveRotation Curve (GameObject go) {
			CurveRotation curve = go.AddComponent<CurveRotation>();
			Set(curve, "axis", Vector3.up);
			Set(curve, "intensityCurve", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1)));
			return curve;
		}

		/// <summary>
		/// Three islands, Island0 to Island2, are made as children, and they do not sink on start.
		/// </summary>
		static SinkingIslands Islands (GameObject room, string name) {
			GameObject go = Child(room, name);
			SinkingIslands islands = go.AddComponent<SinkingIslands>();
			Set(islands, "sinkOnStart", false);
			Set(islands, "islands", new List<Transform> { Child(go, "Island0").transform, Child(go, "Island1").transform, Child(go, "Island2").transform });
			return islands;
		}

		/// <summary>
		/// `center` marks the centre island. Each island swallows at speed 5 from a distance of 3,
		/// and has one centre tentacle and one swallow tentacle animator.
		/// </summary>
		static IslandSwallow Island (GameObject room, string name, bool center) {
			GameObject go = Child(room, name);
			IslandSwallow island = go.AddComponent<IslandSwallow>();
			Set(island, "centerIsland", center);
			Set(island, "swallowSpeed", 5f);
			Set(island, "swallowDistance", 3f);
			Set(island, "centerTentacles", new List<Animator> { Child(go, "CenterTentacle", typeof(Animator)).GetComponent<Animator>() });
			Set(island, "swallowTentacles", new List<Animator> { Child(go, "SwallowTentacle", typeof(Animator)).GetComponent<Animator>() });
			Set(island, "audioEntity", Child(go, "Audio").AddComponent<AudioEntity>());
			// The package goes to the AudioEntity on the island's Audio child.
			Set(island.GetComponentInChildren<AudioEntity>(), "audioPackage", Package());
			return island;
		}

		static EnemyHud Hud (GameObject owner) {
			GameObject go = Child(owner, "EnemyHud", typeof(RectTransform));
			EnemyHud hud = go.AddComponent<EnemyHud>();
			Set(hud, "billboard", Child(go, "Billboard", typeof(RectTransform)).AddComponent<Billboard>());
			List<AlteredStateInfo> icons = new List<AlteredStateInfo>();
			// One icon child is made per HudEffects entry, in that order, for example
			// "FreezeIcon".
			foreach (Effect effect in HudEffects) {
				AlteredStateInfo icon = Child(go, effect + "Icon", typeof(RectTransform)).AddComponent<AlteredStateInfo>();
				icon.effect = effect;
				icons.Add(icon);
			}
			Set(hud, "alteredStates", icons);
			Set(hud, "normalColor", Color.white);
			Set(hud, "eliteColor", Color.yellow);
			Set(hud, "championColor", new Color(1f, 0.2f, 0.2f, 1f));
			Fill(hud);
			return hud;
		}

		// The enemies that others spawn, by the field that holds them.
		static readonly Dictionary<string, EnemyType> SpawnedEnemies = new Dictionary<string, EnemyType> {
			{ "larvePrefab", EnemyType.Larve }, { "rablerJrPrefab", EnemyType.RamblerJr }, { "cellPrefab", EnemyType.Cell }, { "hivePrefab", EnemyType.Hive },
			{ "shootTentaclePrefab", EnemyType.ShootingTentacle }, { "turretPrefab", EnemyType.ObeliskTurret }, { "eyePrefab", EnemyType.CrystalEye }, { "botPrefab", EnemyType.ExplosiveBot },
		};

		// The fields of an enemy's own class: bullets and areas (…DS), the enemies it spawns (…Prefab), lists.
		static void FillEnemyFields (EnemyBehaviour enemy, Type cls) {
			// The walk goes from the enemy's class up to, but not including, EnemyBehaviour.
			// DeclaredOnly reads each level's own fields once. For a class that is EnemyBehaviour
			// itself, such as CrystalEye's, nothing is filled here.
			for (Type t = cls; t != typeof(EnemyBehaviour) && t != null; t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					object current = f.GetValue(enemy);
					// Only public or [SerializeField] fields are considered. A field is filled
					// when it is null or holds an empty list that is not an array. A field already
					// holding any other value, or an empty array, is skipped.
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || (current != null && !(current is System.Collections.IList { Count: 0 } && !f.FieldType.IsArray))) continue;
					object value = null;
					// The first matching rule wins, so the name-specific cases come before the
					// general rules based on suffixes and types.
					if (f.Name == "suckBloodDS") value = EngineHost.Prefab(f.Name, laser => {
						laser.AddComponent<LineRenderer>();
						LaserBehaviour l = laser.AddComponent<LaserBehaviour>();
						Set(l, "initialSource", Source.Enemy);
						Set(l, "hitType", HitType.Tick);
					});
					else if (f.Name == "autoRotateRoot") value = Bullet(f.Name, build: root => root.AddComponent<CFX_AutoRotate>());
					else if (f.Name == "cobwebDS" || f.Name == "cobwebEggDsPrefab") value = EngineHost.Prefab(f.Name, egg => {
						CobwebEggBehaviour e = egg.AddComponent<CobwebEggBehaviour>();
						Set(e, "initialSource", Source.Enemy);
						Set(e, "cobwebArea", Area("CobwebArea", egg, effect: Effect.Slow).GetComponent<AreaBehaviour>());
						Fill(e);
					});
					else if (SpawnedEnemies.TryGetValue(f.Name, out EnemyType spawned))
						value = f.FieldType == typeof(GameObject) ? (object)EnemyPrefabs[(int)spawned] : EnemyPrefabs[(int)spawned].GetComponent(f.FieldType);
					else if (f.FieldType == typeof(AreaBehaviour)) value = Area(f.Name, enemy.gameObject).GetComponent<AreaBehaviour>();
					else if (f.FieldType == typeof(GameObject) && f.Name == "enemyExplosion") value = Area(f.Name);
					else if (f.Name == "poisonPuddleDS") value = Area(f.Name, effect: Effect.Poison);
					else if (f.FieldType == typeof(GameObject) && (f.Name.EndsWith("PS") || f.Name.EndsWith("FX") || f.Name.Contains("Ps") || f.Name == "markPrefab" || f.Name == "moleSpawnPrefab"))
						value = Child(enemy.gameObject, f.Name, typeof(ParticleSystem));
					else if (f.FieldType == typeof(GameObject) && (f.Name.EndsWith("DS") || f.Name.Contains("Ds") || f.Name == "autoRotateRoot" || f.Name == "corruptedCrystal")) value = Bullet(f.Name);
					else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) {
						// Every List<> field gets a new list instance. Only lists of components
						// from the engine's own assembly are filled, with four children named
						// after the field: a List<Transform> named "points" would get points0 to
						// points3.
						System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(f.FieldType);
						Type item = f.FieldType.GetGenericArguments()[0];
						if (typeof(Component).IsAssignableFrom(item) && item.Assembly == typeof(GameObject).Assembly)
							for (int i = 0; i < 4; i++) list.Add(item == typeof(Transform) ? Child(enemy.gameObject, f.Name + i).transform : Child(enemy.gameObject, f.Name + i).AddComponent(item));
						value = list;
					}
					// A null value leaves the field as it was, for example plain numbers or lists
					// filled elsewhere.
					if (value != null) f.SetValue(enemy, value);
				}
			}
		}

		/// <summary>
		/// Each call asks EntitySounds for the package again.
		/// </summary>
		static AudioPackage Package () => EntitySounds();

		// A bullet as the projectile prefabs hold it: trigger, mesh, deflector; enemy bullets by default.
		public static GameObject Bullet (string name, Source source = Source.Enemy, float lifeTime = 5f, Action<GameObject> build = null) => EngineHost.Prefab(name, go => {
			// Bullets live on the Damage Source layer and can be deflected by default.
			go.layer = LayerMask.NameToLayer("Damage Source");
			go.AddComponent<SphereCollider>();
			ProjectileBehaviour p = go.AddComponent<ProjectileBehaviour>();
			Set(p, "visualTrails", new List<TrailRenderer>());
			Set(p, "initialSource", source);
			Set(p, "initialDeflectable", true);
			Set(p, "lifeTime", lifeTime);
			// The Mesh child carries the renderer that the projectile stores as both meshRoot and
			// meshRenderer.
			GameObject mesh = Child(go, "Mesh");
			MeshRenderer renderer = mesh.AddComponent<MeshRenderer>();
			renderer.material = new Material((Shader)null);
			Set(p, "meshRoot", mesh);
			Set(p, "meshRenderer", renderer);
			Fill(p);
			// The build hook runs after Fill, so it adds to a finished projectile.
			build?.Invoke(go);
		});

		// An area damage source (explosions, auras); a child when the owner holds it in place. One with an effect (cobwebs,
		// puddles) lasts until its owner ends it, holds its effect on whoever stands in it and is sized by its range.
		public static GameObject Area (string name, GameObject owner = null, Source source = Source.Enemy, Effect effect = Effect.None) {
			Action<GameObject> build = go => {
				go.layer = LayerMask.NameToLayer("Damage Source");
				go.AddComponent<SphereCollider>();
				AreaBehaviour a = go.AddComponent<AreaBehaviour>();
				Set(a, "initialSource", source);
				Set(a, "initialEffect", effect);
				// An effect area applies on stay, with a radius of 1 and a lifeTime of 0. A plain
				// area lasts 0.5. For example, Area("CobwebArea", egg, effect: Effect.Slow) gives
				// an inactive Slow child of the egg.
				if (effect != Effect.None) {
					Set(a, "effectType", EffectType.OnStay);
					go.GetComponent<SphereCollider>().radius = 1;
				}
				Set(a, "lifeTime", effect == Effect.None ? 0.5f : 0f);
				Fill(a);
			};
			// Without an owner the area becomes a standalone prefab. With one, it is built at once
			// as a child and left inactive.
			if (owner == null) return EngineHost.Prefab(name, build);
			GameObject child = Child(owner, name);
			build(child);
			child.SetActive(false);
			return child;
		}

		// The damage number the ParticleManager pools.
		public static GameObject DamageNumberPrefab () => EngineHost.Prefab("DamageNumber", go => {
			go.AddComponent<Rigidbody>();
			go.AddComponent<Animator>();
			Add<DamageNumber>(go);
		});

		// The enemies library WaveManager pools from: every regular enemy, looked up by id in each world's list.
		public static EnemiesLibrary EnemiesLibrary () {
			EnemiesLibrary library = ScriptableObject.CreateInstance<EnemiesLibrary>();
			// The `< 100` filter matches RegisterEnemies, so the enemies library holds the regular
			// enemies and none of the entries with ids of 100 or above.
			List<EnemyBehaviour> all = EnemyPrefabs.Where(e => e.Key < 100).Select(e => e.Value.GetComponent<EnemyBehaviour>()).ToList();
			// All five worlds share one list instance, so a change made through any one world's
			// field shows in all of them.
			library.bloodWorldEnemies = all;
			library.poisonWorldEnemies = all;
			library.laserWorldEnemies = all;
			library.nestWorldEnemies = all;
			library.trainingWorldEnemies = all;
			return library;
		}
	}

	// The enemies' animation clips: as the Animator enters a state (by the shoot trigger or by Play), the clip's
	// events reach the mesh's animation events component a moment later, as Unity calls them.
	public class EnemyClips : MonoBehaviour {
		/// <summary>
		/// Events are spaced by EventTime after a state is entered: the first name fires 0.3 later,
		/// the second 0.6 and the third 0.9.
		/// </summary>
		public const float EventTime = 0.3f;
		/// <summary>
		/// Keys are events class names without "AnimationEvents". A plain state is either a bool
		/// parameter set on entry or a state name matched against CurrentState.
		/// </summary>
		static readonly Dictionary<string, (string state, string[] events)[]> Clips = new Dictionary<string, (string, string[])[]> {
			{ "BloodBomb", new[] { ("isShooting", new[] { "SetDistanceEvent", "JumpEvent" }) } },
			{ "Mole", new[] { ("isShooting", new[] { "ShootEvent" }), ("Hide", new[] { "DisableHitbox" }), ("Appear", new[] { "EnableHitbox" }) } },
			{ "BloodLeech", new[] { ("isShooting", new[] { "ShootEvent" }), ("Shoot Tongue", new[] { "ShootTongueEvent" }) } },
			{ "Creeper", new[] { ("isShooting", new[] { "ShootEvent" }), ("ThrowEgg", new[] { "ThrowEggEvent" }) } },
			{ "Blob", new[] { ("isShooting", new[] { "JumpEvent" }), ("Land", new[] { "ShootEvent" }) } },
			{ "ShootingTentacle", new[] { ("isShooting", new[] { "ShootEvent" }), ("Hide", new[] { "DisableEntityEvent" }) } },
			{ "ObeliskTurret", new[] { ("Shoot Ring", new[] { "ShootRingEvent" }), ("Shoot Fireworks", new[] { "ShootFireworksEvent" }), ("Hide", new[] { "DisableEntityEvent" }) } },
			{ "Bastion", new[] { ("StartCharge", new[] { "ChargeEvent" }), ("Land", new[] { "BreakGroundEvent", "ShootDiscsEvent" }), ("ShootDisc", new[] { "ShootDiscEvent" }),
				("SnakeStart", new[] { "ShootRingsEvent" }), ("SnakeShoot", new[] { "ShootSnakesEvent" }) } },
			{ "HornedGiant", new[] { ("SpikeRise", new[] { "SpikeRiseEvent" }), ("ArmSmash", new[] { "ArmSmashMarkerEvent", "ArmSmashEvent" }), ("HoldHeavySmash", new[] { "HoldHeavySmashEvent" }),
				("FinishHeavySmash", new[] { "HeavySmashEvent" }), ("HeavySmash", new[] { "HeavySmashEvent" }), ("StartBulletRing", new[] { "SpawnRingEvent" }), ("SecondPhase", new[] { "EndSecondPhaseEvent" }) } },
			{ "Spider", new[] { ("Shoot Spikes", new[] { "ShootSpikesEvent" }), ("Jump", new[] { "JumpEvent" }), ("Land", new[] { "LandEvent" }), ("Shoot", new[] { "ShootLineEvent" }) } },
			{ "Centipede", new[] { ("Appear", new[] { "PlaySpawnFXEvent", "EndSpawnEvent" }), ("WaveShoot", new[] { "ShootHalfWaveEvent" }), ("Fall", new[] { "ShootJumpEvent" }),
				("ShootRing", new[] { "ShootRingEvent" }), ("Chase", new[] { "ShootChaseEvent" }), ("Spawn", new[] { "PlaySpawnFXEvent" }) } },
			{ "Turret", new[] { ("+turretMode", new[] { "ShootEvent" }) } },
			{ "Serpent", new[] { ("Shoot", new[] { "ShootCirclesEvent" }), ("Enter Island", new[] { "SplashEvent" }), ("Strike", new[] { "StrikeShootEvent" }),
				("SecondPhase", new[] { "EndSecondPhaseEvent" }) } },
			// "!bool"/"+bool": the clip the animator enters as the bool turns false/true
			{ "McQueen", new[] { ("Appear", new[] { "SpawnSmashEvent" }), ("StartSpin", new[] { "StartSpinEvent" }), ("RightSlash", new[] { "RightSlashEvent", "LeftSlashEvent", "StabEvent" }),
				("RangeHit", new[] { "RangeHitEvent" }), ("FloorJump", new[] { "LandEvent", "PixelWallEvent" }), ("!isFlying", new[] { "LandEvent", "SpawnSmashEvent" }), ("ShootBounceBall", new[] { "ShootBounceBallEvent" }) } },
			{ "RoboBot", new[] { ("Appear", new[] { "SpawnEffectEvent", "StartMoveEvent" }), ("!canRoll", new[] { "ChooseAttackEvent" }), ("ShootWaveStart", new[] { "ShootEvent" }),
				("BombSpawn", new[] { "SpawnEffectEvent", "BombSpawnEvent" }), ("HideLegs", new[] { "StartMoveEvent" }) } },
		};
		/// <summary>
		/// This default is used for any events class that has no entry in Clips.
		/// </summary>
		static readonly (string, string[])[] Shoot = { ("isShooting", new[] { "ShootEvent" }) };
		Animator anim;
		MonoBehaviour events;
		(string state, string[] events)[] clips;
		/// <summary>
		/// The Plays count from the previous LateUpdate, used to notice a fresh Play of a state.
		/// </summary>
		int plays;
		/// <summary>
		/// The prefixed states whose bool was last seen at the opposite value.
		/// </summary>
		readonly HashSet<string> wasOther = new HashSet<string>();
		/// <summary>
		/// Pending events, each with the Time.time at which it is due.
		/// </summary>
		readonly List<(float time, string name)> due = new List<(float, string)>();

		void Awake () {
			anim = GetComponent<Animator>();
			// The events component is the first MonoBehaviour on the mesh whose type name ends in
			// "Events". Without one, the clip list is empty and nothing is scheduled.
			events = GetComponents<MonoBehaviour>().FirstOrDefault(m => m.GetType().Name.EndsWith("Events"));
			clips = events == null ? new (string, string[])[0] : Clips.GetValueOrDefault(events.GetType().Name.Replace("AnimationEvents", ""), Shoot);
		}

		/// <summary>
		/// Pending events are dropped on disable so they do not fire after a later re-enable.
		/// </summary>
		void OnDisable () => due.Clear();

		bool Turned (string state) {
			// This returns true once per change to the target value. Trace for "!isFlying":
			// isFlying is true, so the state is added and the call returns false; when isFlying
			// turns false, Remove returns true and the events fire; on later frames with isFlying
			// still false, Remove returns false. A bool already at its target value from the start
			// never fires.
			if (anim.GetBool(state.Substring(1)) == (state[0] == '+')) return wasOther.Remove(state);
			wasOther.Add(state);
			return false;
		}

		void LateUpdate () {
			foreach ((string state, string[] names) in clips) {
				// A plain state counts as entered while its bool or trigger is set, or when
				// CurrentState equals it and Plays has changed since the last frame.
				bool entered = state[0] == '!' || state[0] == '+' ? Turned(state) : anim.GetBool(state) || (anim.CurrentState == state && anim.Plays != plays);
				if (!entered) continue;
				// The set parameter is reset so the next LateUpdate does not count the same entry
				// again.
				if (anim.GetBool(state)) anim.ResetTrigger(state);
				for (int i = 0; i < names.Length; i++) due.Add((Time.time + EventTime * (i + 1), names[i]));
			}
			// Plays is stored after the loop so every entry compares against the same previous
			// frame.
			plays = anim.Plays;
			// The due entries are copied with ToList because `due` is changed inside the loop.
			foreach ((float time, string name) in due.Where(d => d.time <= Time.time).ToList()) {
				due.Remove((time, name));
				// The method is looked up by name on the events component; a name the events class
				// lacks is skipped.
				events.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(events, null);
			}
		}
	}
}
