// The host's part for the rooms beside combat: each world's shop, health shop, camp (healer; the quests of
// World1-3 in their camps), champion nest (arena with traps), the traps of the combat rooms, the survival chamber
// scene; the anomalies in the run's handicaps library and the "+N" reward pop-ups; the RunHub's prisoner NPC and
// healer; the challenges' pop-up.
using System;
using System.Collections.Generic;
using Dorradex.Managers;
using MoreMountains.Tools;
using UnityEngine;
using Scene = Dorradex.Managers.Scene;

namespace DorradexExample {
	public static partial class Host {
		static readonly Scene[] RoomWorlds = { Scene.World1, Scene.World2, Scene.World3, Scene.World4 };

		static partial void RegisterRooms () {
			// A foreach variable is fresh on each pass, so every part's lambda keeps its own
			// world. The part is keyed by the scene's name, such as "World2".
			foreach (Scene scene in RoomWorlds) AddPart(scene.ToString(), root => WorldRooms(root, scene));
			AddPart("Run", Anomalies);
			AddPart("Run", RewardNums);
			AddPart("RunHub", root => Prisoner(root, new Vector3(8, 0, 0)));
			AddPart("RunHub", root => RunHubHealer(root, new Vector3(-8, 0, 0)));
			AddPart("Boot", ChallengePopUp);
			// The chamber scene is registered only when Scenes does not already contain it, so
			// registering twice still adds it once.
			if (!Scenes.Contains((int)Scene.SurvivalChamber)) RegisterScene(Scene.SurvivalChamber, SurvivalScene);
		}

		static void WorldRooms (GameObject root, Scene scene) {
			WorldManager world = root.GetComponentInChildren<WorldManager>();
			// Prefab names carry the world, such as "World3Shop", so each world builds its own
			// rooms.
			Set(world, "shopRoomPrefab", ShopRoom(scene + "Shop", false));
			Set(world, "healthShopRoomPrefab", ShopRoom(scene + "HealthShop", true));
			// Worlds 1 to 3 each get their own quest camp, and World4 gets the plain camp.
			Set(world, "safePointRoomPrefab", scene == Scene.World1 ? W1Camp(scene + "Camp") : scene == Scene.World2 ? W2Camp(scene + "Camp") : scene == Scene.World3 ? W3Camp(scene + "Camp") : Camp(scene + "Camp"));
			Set(world, "nestRoomPrefab", Arena(scene + "Nest"));
			CombatTraps(world, scene);
		}

		// ---------- Shops ----------
		// A shop room: shops with forced items (health, attribute) and mutation shops, an extra shop (DNA upgrade 31),
		// the refresh device (34), the altered-state transformer (35) and the pet to leave.
		static GameObject ShopRoom (string name, bool health) => EngineHost.Prefab(name, go => {
			RoomController room = go.AddComponent<RoomController>();
			GameObject baseRoom = RoomBase(room, go, new List<InstantiableAssets>());
			GameObject shopRoot = Child(baseRoom, "ShopRoot");
			// A health shop has two forced shops. A normal shop has four, and the last two (None)
			// force no item. Stepping by 4 from x -6, the shops stand at -6, -2, 2 and 6.
			RewardItemType[] items = health ? new[] { RewardItemType.Mutation, RewardItemType.Cells } : new[] { RewardItemType.Health, RewardItemType.Attribute, RewardItemType.None, RewardItemType.None };
			for (int i = 0; i < items.Length; i++) Shop(shopRoot, "Shop" + i, new Vector3(-6 + i * 4, 0, 6), items[i], health, false);
			Shop additional = Shop(shopRoot, "AdditionalShop", new Vector3(0, 0, 10), RewardItemType.None, health, true);
			// The additional shop starts hidden, and the controller receives it below.
			additional.gameObject.SetActive(false);
			ShopController controller = RunMake<ShopController>(baseRoom, "ShopController", c => {
				Set(c, "rooomOwner", room);
				Set(c, "shopRoot", shopRoot);
				Set(c, "additionalShop", additional);
			});
			ShopRefresh refresh = RunInteractable<ShopRefresh>(baseRoom, "RefreshDevice", new Vector3(6, 0, 0), 1.5f);
			Set(refresh, "price", 30);
			Set(refresh, "shopOwner", controller);
			Set(controller, "refreshDevice", refresh.gameObject);
			AlteredStateTransformer transformer = RunInteractable<AlteredStateTransformer>(baseRoom, "AlteredStateTransformer", new Vector3(-6, 0, 0), 1.5f);
			// The transformer and its UI point at each other: the UI's interactive is the
			// transformer, and the transformer's controller is this UI.
			Set(transformer, "controller", RunMake<AlteredStateTransformerUIController>(baseRoom, "AlteredStateTransformerUI", ui => { Set(ui, "interactive", transformer); TransformerScreen(ui); }));
			Set(controller, "alteredStateTransformer", transformer.gameObject);
			RoomPet(baseRoom);
		});

		static Shop Shop (GameObject parent, string name, Vector3 position, RewardItemType item, bool health, bool additional) {
			Shop shop = RunInteractable<Shop>(parent, name, position, 1.5f);
			Set(shop, "forceItem", item != RewardItemType.None);
			Set(shop, "type", item);
			Set(shop, "healthShop", health);
			Set(shop, "additionalShop", additional);
			return shop;
		}

		// The pet (Oogles) that lands in the room and takes the player out.
		static Pet RoomPet (GameObject baseRoom) {
			Pet pet = RunInteractable<Pet>(baseRoom, "Pet", new Vector3(0, 0, -4), 1.5f);
			RunAudio(pet.gameObject);
			((GameObject)Get(pet, "mesh")).AddComponent<Animator>();
			// initialAnimation is a non-public instance field whose enum type is only reached
			// through reflection, so the value is built from its underlying number. If the field
			// is renamed, GetField returns null and SetValue then throws while the prefab is
			// built.
			System.Reflection.FieldInfo anim = typeof(Pet).GetField("initialAnimation", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			anim.SetValue(pet, Enum.ToObject(anim.FieldType, 1));
			return pet;
		}

		// ---------- Camps ----------
		static GameObject Camp (string name) => EngineHost.Prefab(name, go => {
			CampController room = go.AddComponent<CampController>();
			CampBase(RoomBase(room, go, new List<InstantiableAssets>()));
		});

		/// <summary>
		/// The camp's pet is returned so W2Camp can hand it to its room as oogles.
		/// </summary>
		static Pet CampBase (GameObject baseRoom) {
			CampHealer healer = RunInteractable<CampHealer>(baseRoom, "HealingVessel", new Vector3(-6, 0, 6), 1.5f);
			healer.gameObject.AddComponent<Animation>();
			Set(healer, "audioEntity", RunAudio(healer.gameObject));
			return RoomPet(baseRoom);
		}

		// World1's camp: the waterfall (its trigger on the room hides the roof) and Saps, who talks.
		static GameObject W1Camp (string name) => EngineHost.Prefab(name, go => {
			W1Quest00RoomController room = go.AddComponent<W1Quest00RoomController>();
			GameObject baseRoom = RoomBase(room, go, new List<InstantiableAssets>());
			CampBase(baseRoom);
			BoxCollider waterfall = go.AddComponent<BoxCollider>();
			waterfall.size = new Vector3(4, 2, 4);
			// The collider sits on the room itself rather than a child and is centred on the
			// healing vessel's spot (-6, 0, 6).
			waterfall.center = new Vector3(-6, 0, 6);
			InteractiveDialog saps = RunInteractable<InteractiveDialog>(baseRoom, "Saps", new Vector3(6, 0, 6), 1.5f);
			Set(saps, "dialog", Dialog(23, "saps"));
			Set(room, "waterfallTrigger", waterfall);
			Set(room, "saps", saps);
			Set(room, "roof", Child(baseRoom, "Roof"));
		});

		// World2's camp: the egg eater blocks the fisherman's home until the answer that moves it.
		static GameObject W2Camp (string name) => EngineHost.Prefab(name, go => {
			W2Quest01RoomController room = go.AddComponent<W2Quest01RoomController>();
			GameObject baseRoom = RoomBase(room, go, new List<InstantiableAssets>());
			Pet oogles = CampBase(baseRoom);
			EggEater eggEater = RunInteractable<EggEater>(baseRoom, "EggEater", new Vector3(6, 0, 6), 1.5f);
			Set(eggEater, "dialog", Dialog(24, "eggEater", new Answer { answerKey = "eggEater_move" }, new Answer { answerKey = "eggEater_stay" }));
			// This must equal the answerKey of the first answer above, because only that answer
			// moves the egg eater.
			Set(eggEater, "answerForMoving", "eggEater_move");
			// One instance serves both the fisherman in his home and the room's
			// fishermanHomeDialog.
			DialogSO homeDialog = Dialog(26, "fisherman_home");
			InteractiveDialog inHome = RunInteractable<InteractiveDialog>(baseRoom, "FishermanInHome", new Vector3(8, 0, 10), 1.5f);
			Set(inHome, "dialog", homeDialog);
			// The fisherman inside and his reward both start inactive, and the room keeps
			// references to both.
			inHome.gameObject.SetActive(false);
			GameObject reward = Child(baseRoom, "FishermanReward");
			reward.SetActive(false);
			Set(room, "eggEater", eggEater.gameObject);
			Set(room, "fishermanOutHome", Child(baseRoom, "FishermanOutHome"));
			Set(room, "fishermanInHome", inHome.gameObject);
			Set(room, "fishermanDoor", Child(baseRoom, "FishermanDoor"));
			Set(room, "homeCeiling", Child(baseRoom, "HomeCeiling"));
			Set(room, "fishermanReward", reward);
			Set(room, "fishermanThanksDialog", Dialog(25, "fisherman_thanks"));
			Set(room, "fishermanHomeDialog", homeDialog);
			Set(room, "oogles", oogles);
		});

		// World3's camp: the code buttons (7-2-9-3) that free Spark.
		static GameObject W3Camp (string name) => EngineHost.Prefab(name, go => {
			W3CampRoomController room = go.AddComponent<W3CampRoomController>();
			GameObject baseRoom = RoomBase(room, go, new List<InstantiableAssets>());
			CampBase(baseRoom);
			GameObject quest = Child(baseRoom, "QuestAssets");
			GameObject spark = Child(baseRoom, "SparkAsset");
			spark.SetActive(false);
			List<CodeButton> buttons = new List<CodeButton>();
			for (int i = 0; i < 4; i++) {
				CodeButton button = RunInteractable<CodeButton>(quest, "CodeButton" + i, new Vector3(-6 + i * 4, 0, 10), 1f);
				Set(button, "room", room);
				// The id is the button's index in the list handed to the room, from 0 to 3.
				Set(button, "id", i);
				Set(button, "audioEntity", RunAudio(button.gameObject));
				buttons.Add(button);
			}
			Set(room, "buttons", buttons);
			Set(room, "audioEntity", RunAudio(go));
			Set(room, "questAssets", quest);
			Set(room, "sparkAsset", spark);
		});

		// ---------- Champion nest (arena) ----------
		// Two arena waves (the second brings a champion); a door closes it while they last and its reward appears
		// after; the arena's assets hold the enemy spawns and its traps a spike trap.
		static GameObject Arena (string name) => EngineHost.Prefab(name, go => {
			ArenaRoomController room = go.AddComponent<ArenaRoomController>();
			GameObject assets = EngineHost.Prefab(name + "Assets", a => {
				// i % 2 picks the side and i < 2 the row, giving spawns at (-5, 5), (5, 5), (-5,
				// 10) and (5, 10) in x and z.
				for (int i = 0; i < 4; i++) Child(a, "EnemySpawn" + i, typeof(EnemySpawn)).transform.localPosition = new Vector3(i % 2 == 0 ? -5 : 5, 0, i < 2 ? 5 : 10);
			});
			// The arena's single assets entry carries both the enemy spawns and the spike trap
			// layout.
			GameObject baseRoom = RoomBase(room, go, new List<InstantiableAssets> { new InstantiableAssets { assets = assets, traps = new[] { SpikeTraps(name + "Traps") } } });
			Set(room, "arenaWaves", new List<ArenaWave> {
				new ArenaWave { hardPercentage = 10, pointsPercentage = 100, champions = 0 },
				new ArenaWave { hardPercentage = 20, pointsPercentage = 120, champions = 1 },
			});
			GameObject door = Child(baseRoom, "Door");
			door.SetActive(false);
			GameObject reward = Child(baseRoom, "ArenaReward");
			reward.SetActive(false);
			ArenaStartInteractive start = RunInteractable<ArenaStartInteractive>(baseRoom, "ArenaStart", new Vector3(0, 0, 3), 1.5f);
			Set(start, "arena", room);
			Set(room, "roomCentre", Child(baseRoom, "Centre").transform);
			Set(room, "door", door);
			Set(room, "arenaReward", reward);
			// The exit is parented to the inactive reward, so it only shows once the reward does.
			RunInteractable<ExitRoomInteractiveObject>(reward, "Exit", new Vector3(0, 0, 12), 1.5f);
		});

		// The room's traps as one layout: a spike trap whose spikes (a trap damage source) stand out.
		static GameObject SpikeTraps (string name) => EngineHost.Prefab(name, go => {
			GameObject spikes = Child(go, "Spikes");
			RunAudio(spikes);
			BoxCollider alert = spikes.AddComponent<BoxCollider>();
			alert.size = new Vector3(3, 1, 3);
			((Animator)Get(RunMake<SpikesTrap>(spikes, null, t => Set(t, "trigger", alert)), "anim")).ClipLengths["SpikesAppear"] = 1f;
			TrapDamage(Child(spikes, "SpikesDamage"), Vector3.zero);
			spikes.transform.localPosition = new Vector3(6, 0, 0);
		});

		// A trap's hurting part: an enemy damage source with its collider (a sphere unless it has one).
		static T TrapDamage<T> (GameObject go, Vector3 position, float damage = 10f) where T : DamageSource {
			go.layer = LayerMask.NameToLayer("Damage Source");
			go.transform.localPosition = position;
			// Only an object with no collider gets the default one-unit sphere. Callers that want
			// a box add it before calling, as the rays and matrix cells do; a box added afterwards
			// would sit beside the sphere.
			if (go.GetComponent<Collider>() == null) go.AddComponent<SphereCollider>().radius = 1f;
			return RunMake<T>(go, null, t => {
				Set(t, "initialSource", Source.Enemy);
				Set(t, "damage", damage);
				Set(t, "tickTime", 1f);
			});
		}

		static TrapBehaviour TrapDamage (GameObject go, Vector3 position) => TrapDamage<TrapBehaviour>(go, position);

		// ---------- Combat rooms' traps ----------
		// A trap layout for each of a world's two combat rooms, by its world (beside the room's fight, x 9 to 14): World2's
		// poison puddle and urchin, World3's lasers and rotating rays, World4's worm, and spike blocks with the cell matrix
		// from a second world on (a room's second trap comes with difficulty 2).
		static void CombatTraps (WorldManager world, Scene scene) {
			GameObject[][] traps = scene == Scene.World2 ? new[] { new[] { PoisonTraps(scene + "PoisonTraps") }, new[] { UrchinTraps(scene + "UrchinTraps") } }
				: scene == Scene.World3 ? new[] { new[] { LaserTraps(scene + "LaserTraps") }, new[] { RotatingRayTraps(scene + "RotatingRayTraps") } }
				: scene == Scene.World4 ? new[] { new[] { WormTraps(scene + "WormTraps") }, new[] { SpikeBlockTraps(scene + "SpikeBlockTraps"), MatrixTraps(scene + "MatrixTraps") } }
				: null;
			List<GameObject> rooms = (List<GameObject>)Get(world, "combatRoomPrefabs");
			// Combat room i takes traps[i], so the world should hold at most two combat room
			// prefabs, each with at least one instantiable assets entry. A third room would index
			// past the array. World1 leaves traps null, so the loop never runs and its rooms keep
			// the traps they already have.
			for (int i = 0; traps != null && i < rooms.Count; i++) ((List<InstantiableAssets>)Get(rooms[i].GetComponent<RoomController>(), "instantiableAssets"))[0].traps = traps[i];
		}

		/// <summary>
		/// The puddle hurts for 5 rather than the default 10, and it applies poison while the
		/// player stays in it.
		/// </summary>
		static GameObject PoisonTraps (string name) => EngineHost.Prefab(name, go =>
			Set(Set(TrapDamage<PoisonTrap>(Child(go, "PoisonPuddle"), new Vector3(11, 0, 6), 5f), "initialEffect", Effect.Poison), "effectType", EffectType.OnStay));

		// The urchin: it bursts (its feedback) on the player's touch or a projectile's hit, then waits its cooldown.
		static GameObject UrchinTraps (string name) => EngineHost.Prefab(name, go => {
			GameObject urchin = Child(go, "Urchin");
			urchin.transform.localPosition = new Vector3(11, 0, 6);
			urchin.AddComponent<SphereCollider>().radius = 1f;
			RunMake<UrchinTrap>(urchin, null);
		});

		// The lasers: two rays across the room's side, off when the waves end.
		static GameObject LaserTraps (string name) => EngineHost.Prefab(name, go => {
			GameObject rays = Child(go, "Rays");
			for (int i = 0; i < 2; i++) {
				GameObject ray = Child(rays, "Ray" + i);
				// The box is added before TrapDamage so it is this ray's only collider and no
				// sphere is added.
				ray.AddComponent<BoxCollider>().size = new Vector3(0.5f, 1, 8);
				TrapDamage(ray, new Vector3(10 + i * 4, 0, 6));
			}
			RunMake<LaserTrap>(go, null, t => Set(t, "rays", rays));
		});

		// The rotating rays: four rays around the root that CFX_AutoRotate turns, two of them lit.
		static GameObject RotatingRayTraps (string name) => EngineHost.Prefab(name, go => {
			GameObject root = Child(go, "RotationRoot");
			root.transform.localPosition = new Vector3(12, 0, 6);
			List<GameObject> rays = new List<GameObject>();
			for (int i = 0; i < 4; i++) {
				GameObject ray = Child(root, "Ray" + i);
				// The rays point at 0, 90, 180 and 270 degrees. Each box is 3 long and centred 1.5
				// along its ray, so it runs from the root outward.
				ray.transform.localRotation = Quaternion.Euler(0, 90 * i, 0);
				BoxCollider box = ray.AddComponent<BoxCollider>();
				box.size = new Vector3(0.5f, 1, 3);
				box.center = new Vector3(0, 0, 1.5f);
				TrapDamage(ray, Vector3.zero);
				// Only ray 0 starts active.
				ray.SetActive(i == 0);
				rays.Add(ray);
			}
			RunMake<RotatingRayTrap>(go, null, t => {
				Set(t, "raysList", rays);
				// This is the ray count handed to the trap, set apart from how many rays start
				// active above.
				Set(t, "rays", 2);
				Set(t, "rotationRoot", root.AddComponent<CFX_AutoRotate>());
			});
		});

		// The worm: from time to time it roars, bursts out towards its end point and crawls back.
		static GameObject WormTraps (string name) => EngineHost.Prefab(name, go => {
			GameObject worm = Child(go, "Worm");
			worm.transform.localPosition = new Vector3(12, 0, 0);
			TrapDamage(Child(worm, "WormDamage"), Vector3.zero);
			GameObject end = Child(go, "WormEnd");
			end.transform.localPosition = new Vector3(12, 0, 12);
			RunMake<WormTrap>(worm, null, t => {
				Set(t, "endPoint", end.transform);
				Set(t, "backwardSpeed", 4f);
				Set(t, "audioEntity", RunAudio(worm));
			});
		});

		// The spike blocks: their animators raise and sink their spikes in turn.
		static GameObject SpikeBlockTraps (string name) => EngineHost.Prefab(name, go => {
			Animator[] blocks = new Animator[2];
			for (int i = 0; i < blocks.Length; i++) {
				GameObject block = Child(go, "SpikeBlock" + i);
				block.transform.localPosition = new Vector3(10 + i * 3, 0, 4);
				blocks[i] = block.AddComponent<Animator>();
				TrapDamage(Child(block, "Spikes"), Vector3.zero);
			}
			RunMake<SpikeBlockTrap>(go, null, t => Set(t, "anims", blocks));
		});

		// The matrix: a grid of cells, two of which warn (first particle) then hurt (their collider, second particle) in turn.
		static GameObject MatrixTraps (string name) => EngineHost.Prefab(name, go => {
			List<GameObject> cells = new List<GameObject>();
			for (int i = 0; i < 6; i++) {
				GameObject cell = Child(go, "Cell" + i);
				// This follows the same order as the rays: the 2 x 1 x 2 box comes first, so
				// TrapDamage adds no sphere.
				cell.AddComponent<BoxCollider>().size = new Vector3(2, 1, 2);
				Child(cell, "Warning").AddComponent<ParticleSystem>();
				Child(cell, "Burst").AddComponent<ParticleSystem>();
				// The cells form two columns and three rows: x is 10 or 12 by i % 2, and z is 6, 8
				// or 10 by i / 2. Cell 5 lands at (12, 0, 10).
				TrapDamage(cell, new Vector3(10 + i % 2 * 2, 0, 6 + i / 2 * 2));
				cells.Add(cell);
			}
			RunMake<MatrixTrap>(go, null, t => t.trapCells = cells);
		});

		// ---------- Reward quantities ----------
		// The "+N" pop-ups the particle manager shows over a picked reward; each is free while its visual is off.
		static void RewardNums (GameObject root) {
			RewardsLibrary rewards = (RewardsLibrary)Get(root.GetComponent<RunManager>(), "rewardsLibrary");
			ParticleManager particles = root.GetComponentInChildren<ParticleManager>();
			List<RewardQuantityNum> nums = (List<RewardQuantityNum>)Get(particles, "rewardNums");
			// This is a pool of three pop-ups, and all start free because each visual is off.
			for (int i = 0; i < 3; i++) {
				GameObject go = Child(particles.gameObject, "RewardNum" + i);
				Child(go, "Visual").SetActive(false);
				nums.Add(RunMake<RewardQuantityNum>(go, null, n => Set(n, "rewardsLib", rewards)));
			}
		}

		// ---------- Anomalies ----------
		// The run's handicaps library: each anomaly's prefab with its tier, worlds and boss compatibility; its id
		// is its entry in the data's challenge rooms.
		static void Anomalies (GameObject root) {
			HandicapsLibrary library = (HandicapsLibrary)Get(root.GetComponent<RunManager>(), "handicapsLibrary");
			void Add<T> (int id, HandicapTier tier, bool boss, World[] worlds, Action<T> build = null) where T : RoomHandicap {
				// The handicap comes from RunMake, and the next line reads it back as a
				// RoomHandicap. build may be null for anomalies that have nothing to set.
				GameObject prefab = EngineHost.Prefab("Anomaly" + id, go => RunMake(go, null, build));
				// Anomaly 6 is the one entry kept in the library but disabled. Each entry copies
				// the worlds array into a list of its own, so the entries never share a list, even
				// when they all pass the empty "any" array.
				library.handicaps.Add(new HandicapData { id = id, prefab = prefab.GetComponent<RoomHandicap>(), tier = tier, enabled = id != 6, bossCompatible = boss, exclusiveWorlds = new List<World>(worlds) });
			}
			World[] any = new World[0];
			GameObject Ps (string name) => EngineHost.Prefab(name, go => go.AddComponent<ParticleSystem>());
			Add<BloodbombHandicap>(4, HandicapTier.One, false, new[] { World.Blood }, h => {
				Set(h, "bloodbombPrefab", EnemyPrefabs[(int)EnemyType.BloodBomb].GetComponent<BloodBomb>());
				Set(h, "bloodBombInstances", 3);
			});
			Add<Anomaly6>(6, HandicapTier.One, false, any);
			Add<HomingShootsHandicap>(8, HandicapTier.One, true, any, h => Set(h, "followBulletDS", Bullet("HomingBullet")));
			Add<HealingOnDeathHandicap>(10, HandicapTier.One, false, any, h => Set(h, "healingWaveFX", Ps("HealingWave")));
			Add<ElectroballsHandicap>(11, HandicapTier.Two, false, new[] { World.Laser }, h => {
				Set(h, "electroballPrefab", EngineHost.Prefab("Electroball"));
				Set(h, "laserDS", EngineHost.Prefab("ElectroLaser", go => {
					go.AddComponent<LineRenderer>();
					RunMake<LaserBehaviour>(go, null, l => {
						Set(l, "initialSource", Source.Enemy);
						Set(l, "laserShootPrefab", Ps("ElectroLaserShoot"));
						Set(l, "laserHitPrefab", Ps("ElectroLaserHit"));
					});
				}));
			});
			Add<EnemiesExplodeHandicap>(14, HandicapTier.One, true, any, h => {
				Set(h, "explosionDS", Area("AnomalyExplosion"));
				Set(h, "explosionBlinkPS", Ps("ExplosionBlink").GetComponent<ParticleSystem>());
			});
			Add<DashDoesDamageHandicap>(18, HandicapTier.One, true, any);
			Add<CloseCombatHandicap>(19, HandicapTier.One, true, any);
			Add<BulletOnDeathHandicap>(20, HandicapTier.One, false, any, h => Set(h, "bulletDS", Bullet("DeathBullet")));
			Add<Anomaly21>(21, HandicapTier.Two, true, any, h => Set(h, "rocketDS", Bullet("HomingRocket")));
			Add<Anomaly22>(22, HandicapTier.Two, true, new[] { World.Poison }, h => Set(h, "puddleDS", Area("PoisonPuddle")));
			Add<Anomaly23>(23, HandicapTier.Two, false, new[] { World.Nest }, h => {
				Set(h, "larvePrefab", EnemyPrefabs[(int)EnemyType.Larve].GetComponent<Larve>());
				Set(h, "larveInstances", 3);
			});
			Add<DeathRootHandicap>(24, HandicapTier.Two, false, new[] { World.Nest }, h => Set(h, "cobwebDS", Area("Cobweb")));
		}

		// ---------- RunHub healer ----------
		// The healing vessel: there with DNA upgrade 40, of use once a world is done; it heals by upgrades 40, 42 and 43.
		static void RunHubHealer (GameObject root, Vector3 position) {
			HubHealer healer = RunInteractable<HubHealer>(root, "HubHealer", position, 1.5f);
			healer.gameObject.AddComponent<Animator>();
			Set(healer, "audioEntity", RunAudio(healer.gameObject));
		}

		// ---------- RunHub prisoner ----------
		// The prisoner robot: pay 800 cells to free it (answer → TryBuyFreedom), then let it go (→ FreeRobot).
		static void Prisoner (GameObject root, Vector3 position) {
			PrisionerRobot robot = RunInteractable<PrisionerRobot>(root, "PrisonerRobot", position, 1.5f);
			// The function strings name methods on the robot that these answers call. Renaming
			// those methods means renaming these strings too.
			Set(robot, "dialog", Dialog(20, "prisoner", new Answer { answerKey = "prisoner_pay", CallFunction = true, function = "TryBuyFreedom" }, new Answer { answerKey = "prisoner_leave" }));
			Set(robot, "enoughMoneyDialog", Dialog(21, "prisoner_paid", new Answer { answerKey = "prisoner_free", CallFunction = true, function = "FreeRobot" }));
			Set(robot, "notEnoughMoneyDialog", Dialog(22, "prisoner_poor"));
		}

		// A dialog of one block; its answers, if any, are the block's decisions.
		public static DialogSO Dialog (int id, string key, params Answer[] answers) {
			DialogSO dialog = ScriptableObject.CreateInstance<DialogSO>();
			dialog.id = id;
			dialog.dialogTextKey = key;
			dialog.dialogAudioName = "";
			dialog.interactableAfter = true;
			dialog.characterImage = new Sprite();
			// The dialog has a single block, and the answers are copied into a new list. With no
			// answers, its decisions list is empty.
			dialog.dialogBlocks = new List<DialogBlock> { new DialogBlock { decisions = new List<Answer>(answers) } };
			return dialog;
		}

		// ---------- Challenges ----------
		static void ChallengePopUp (GameObject root) {
			Challenges challenges = root.GetComponentInChildren<Challenges>();
			ChallengeLibrary library = ScriptableObject.CreateInstance<ChallengeLibrary>();
			library.challengeAssets = new List<ChallengeAssets>();
			// There is one asset for every challenge in the game data, matched by id, each with an
			// empty sprite.
			foreach (ChallengeData data in LoadGameData().unlocksLibrary.challenges) library.challengeAssets.Add(new ChallengeAssets { challengeId = data.id, icon = new Sprite() });
			Set(challenges, "challengeLibrary", library);
			Fill(challenges);
			((CanvasGroup)Get(challenges, "challengePopUp")).alpha = 0;
		}

		// ---------- Survival chamber ----------
		// The chamber is the survival world's initial room: the nexus at its centre, bombs launched from four
		// points, the score text and the nexus bar.
		static void SurvivalScene () {
			GameObject root = new GameObject("SurvivalChamber");
			WorldManager world = RunWorldManager<WorldManager>(root);
			Set(world, "initialRoomPrefab", Chamber("Chamber"));
			// The world manager and its initial room prefab are set before the scene's parts are
			// built on the root.
			BuildParts("SurvivalChamber", root);
		}

		static GameObject Chamber (string name) => EngineHost.Prefab(name, go => {
			SurvivalChamber chamber = go.AddComponent<SurvivalChamber>();
			GameObject assets = EngineHost.Prefab(name + "Assets", a => {
				// The spawns sit at the four corners (-8, -8), (8, -8), (-8, 8) and (8, 8) in x
				// and z.
				for (int i = 0; i < 4; i++) Child(a, "EnemySpawn" + i, typeof(EnemySpawn)).transform.localPosition = new Vector3(i % 2 == 0 ? -8 : 8, 0, i < 2 ? -8 : 8);
			});
			GameObject baseRoom = RoomBase(chamber, go, new List<InstantiableAssets> { new InstantiableAssets { assets = assets, traps = new GameObject[0] } });
			((Transform)Get(chamber, "playerSpawningPoint")).localPosition = new Vector3(0, 0, -4);
			List<Transform> bombPoints = new List<Transform>();
			for (int i = 0; i < 4; i++) {
				Transform point = Child(baseRoom, "BombSpawn" + i).transform;
				// Turning (0, 0, 9) by 0, 90, 180 and 270 degrees puts the points at (0, 0, 9),
				// (9, 0, 0), (0, 0, -9) and (-9, 0, 0), each 9 from the room's origin.
				point.localPosition = Quaternion.Euler(0, 90 * i, 0) * new Vector3(0, 0, 9);
				bombPoints.Add(point);
			}
			Set(chamber, "nexus", Child(baseRoom, "Nexus"));
			Set(chamber, "nexusHealth", 100);
			Set(chamber, "bombDamage", 100);
			Set(chamber, "explosionDamage", 20f);
			Set(chamber, "enemyBombDS", SurvivalBombPrefab());
			Set(chamber, "bombSpawnPoints", bombPoints);
			Fill(chamber);
			((MMProgressBar)Get(chamber, "bossHealthBar")).Initialization();
		});

		// The bomb launched at the nexus: an enemy projectile the player can deflect; its explosion hurts around it.
		static GameObject SurvivalBombPrefab () => EngineHost.Prefab("SurvivalBomb", go => {
			go.layer = LayerMask.NameToLayer("Damage Source");
			go.AddComponent<SphereCollider>();
			SurvivalBomb bomb = go.AddComponent<SurvivalBomb>();
			Set(bomb, "visualTrails", new List<TrailRenderer>());
			Set(bomb, "initialSource", Source.Enemy);
			Set(bomb, "initialDeflectable", true);
			Set(bomb, "playerExplosionDS", Area("BombExplosion"));
			GameObject mesh = Child(go, "Mesh");
			MeshRenderer renderer = mesh.AddComponent<MeshRenderer>();
			renderer.material = new Material((Shader)null);
			Set(bomb, "meshRoot", mesh);
			Set(bomb, "meshRenderer", renderer);
			Fill(bomb);
		});
	}
}
