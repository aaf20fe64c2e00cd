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

		static partial void RegisterEnemies () {
			// the enemies others spawn first
			foreach (EnemyType type in new[] { EnemyType.Larve, EnemyType.RamblerJr, EnemyType.Cell, EnemyType.ShootingTentacle, EnemyType.ObeliskTurret, EnemyType.CrystalEye })
				EnemyPrefabs[(int)type] = Enemy(type, EnemyDifficulty.Normal);
			GameObject jelly = null;
			foreach (Jellyfish.JellySize size in new[] { Jellyfish.JellySize.Small, Jellyfish.JellySize.Medium, Jellyfish.JellySize.Big }) {
				GameObject smaller = jelly;
				jelly = Enemy(EnemyType.Jellyfish, EnemyDifficulty.Normal, go => {
					Set(go.GetComponent<Jellyfish>(), "size", size);
					if (smaller != null) Set(go.GetComponent<Jellyfish>(), size == Jellyfish.JellySize.Medium ? "smallJellyPrefab" : "mediumJellyPrefab", smaller);
				});
			}
			EnemyPrefabs[(int)EnemyType.Jellyfish] = jelly;
			foreach (EnemyType type in Enum.GetValues(typeof(EnemyType)))
				if ((int)type < 100 && !EnemyPrefabs.ContainsKey((int)type)) EnemyPrefabs[(int)type] = Enemy(type, EnemyDifficulty.Normal);
			foreach (EnemyType type in BossAttackNames.Keys) EnemyPrefabs[(int)type] = BossPrefab(type);
			AddPart("World1", root => {
				WorldManager world = root.GetComponentInChildren<WorldManager>();
				Set(world, "bossRoomPrefab", BossRoom<BastionBossRoomController>("BastionRoom", EnemyType.Bastion, EnemyType.Bastion));
				Set(world, "miniBossRoomPrefab", BossRoom<BastionBossRoomController>("BastionMinibossRoom", EnemyType.Bastion, EnemyType.Bastion));
			});
		}

		static Type EnemyClass (EnemyType type) {
			string name = EnemyClasses.TryGetValue(type.ToString(), out string n) ? n : type.ToString();
			return typeof(EnemyBehaviour).Assembly.GetType(name);
		}

		// An enemy as its prefab holds it: the behaviour with its mesh (animator and animation events), hitbox,
		// altered states, HUD bar, visual effects, NavMesh agent and bullets.
		public static GameObject Enemy (EnemyType type, EnemyDifficulty difficulty, Action<GameObject> extra = null) {
			Type cls = EnemyClass(type);
			return EngineHost.Prefab(type.ToString(), go => {
				go.AddComponent<Rigidbody>();
				go.AddComponent<NavMeshAgent>();
				Set(go.AddComponent<AudioEntity>(), "audioPackage", Package());
				Set(go.AddComponent<EnemyVisualEffects>(), "mainMaterial", new Renderer[0]);
				Fill(go.GetComponent<EnemyVisualEffects>());
				EnemyBehaviour enemy = (EnemyBehaviour)go.AddComponent(cls);
				Set(enemy, "enemyType", type);
				Set(enemy, "enemyDifficulty", difficulty);
				Set(enemy, "numInstances", 5);
				Set(enemy, "damageSource", Bullet(type + "Bullet"));

				GameObject hitbox = Child(go, "Hitbox", typeof(SphereCollider));
				hitbox.layer = LayerMask.NameToLayer("Enemy Combat");
				Set(enemy, "hitBox", hitbox.GetComponent<Collider>());

				GameObject mesh = Child(go, "Mesh", typeof(Animator));
				Type events = typeof(EnemyBehaviour).Assembly.GetType(cls.Name + "AnimationEvents") ?? typeof(EnemyBehaviour).Assembly.GetType(cls.Name + "AnimatonEvents")
					?? typeof(DummyBotAnimationEvents);
				if (events != null) {
					Component ev = mesh.AddComponent(events);
					FieldInfo owner = events.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).FirstOrDefault(f => f.FieldType.IsAssignableFrom(cls));
					owner?.SetValue(ev, enemy);
				}
				Set(enemy, "mesh", mesh);

				EnemyAlteredStates states = go.AddComponent<EnemyAlteredStates>();
				foreach (string allow in new[] { "allowFreeze", "allowWeak", "allowPurify", "allowVolatile", "allowRoot", "allowKnock" }) Set(states, allow, true);
				Set(states, "volatileDS", Area("VolatileArea"));
				Fill(states);
				Set(enemy, "alteredStates", states);
				Set(enemy, "enemyHud", Hud(go));

				FillEnemyFields(enemy, cls);
				Fill(enemy);
				mesh.AddComponent<EnemyClips>();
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
			return Enemy(type, attacks[0][0] == 'm' ? EnemyDifficulty.Miniboss : EnemyDifficulty.Boss, go => {
				Boss boss = go.GetComponent<Boss>();
				Type attack = typeof(Boss).GetNestedType("BossAttacks", BindingFlags.NonPublic);
				foreach (string phase in new[] { "firstPhaseAttacks", "secondPhaseAttacks" }) {
					System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(attack));
					foreach (string name in attacks) list.Add(Enum.Parse(attack, name));
					Set(boss, phase, list);
				}
				Set(boss, "hitboxes", new List<Collider> { boss.GetHitBox() });
				Set(go.GetComponent<EnemyVisualEffects>(), "dissolveInSpawn", false);
				Set(Get(boss, "enemyHud"), "hideHealthBar", true);
				if (type == EnemyType.Bastion) Set(boss, "cellPrefab", EnemyPrefabs[(int)EnemyType.Cell]);
			});
		}

		// A boss room: its base with the cutscene trigger at the entrance, the bosses waiting inactive ahead, the
		// cutscene waypoint, the one-way door and the exit pod.
		public static GameObject BossRoom<T> (string name, params EnemyType[] bosses) where T : BossRoomController => EngineHost.Prefab(name, go => {
			T room = go.AddComponent<T>();
			GameObject baseRoom = Child(go, "Base");
			Set(room, "baseRoom", baseRoom);
			Set(room, "instantiableAssets", new List<InstantiableAssets>());
			GameObject spawn = Child(go, "PlayerSpawn");
			spawn.transform.localPosition = new Vector3(0, 0, -10);
			Set(room, "playerSpawningPoint", spawn.transform);
			GameObject trigger = Child(baseRoom, "CutsceneTrigger", typeof(BoxCollider), typeof(CutsceneTrigger));
			trigger.transform.localPosition = new Vector3(0, 0, -6);
			Set(room, "cutsceneTrigger", trigger.GetComponent<Collider>());
			GameObject door = Child(baseRoom, "OneWayDoor", typeof(BoxCollider));
			door.layer = LayerMask.NameToLayer("Obstacles");
			door.SetActive(false);
			Set(room, "oneWayCollider", door.GetComponent<Collider>());
			GameObject pod = Child(baseRoom, "ExitPod");
			pod.layer = LayerMask.NameToLayer("Interactables");
			pod.AddComponent<SphereCollider>().radius = 1.5f;
			RunMake<RecallCapsule>(pod, null);
			pod.SetActive(false);
			Set(room, "exitPod", pod);
			Set(room, "bossSpawnDuration", 3f);
			List<Boss> list = new List<Boss>();
			for (int i = 0; i < bosses.Length; i++) {
				GameObject boss = BossPrefab(bosses[i]);
				boss.transform.SetParent(go.transform);
				boss.transform.localPosition = new Vector3((i - (bosses.Length - 1) / 2f) * 6, 0, 6);
				boss.SetActive(false);
				list.Add(boss.GetComponent<Boss>());
			}
			Set(room, "bosses", list);
			Fill(room);
		});

		static EnemyHud Hud (GameObject owner) {
			GameObject go = Child(owner, "EnemyHud", typeof(RectTransform));
			EnemyHud hud = go.AddComponent<EnemyHud>();
			Set(hud, "billboard", Child(go, "Billboard", typeof(RectTransform)).AddComponent<Billboard>());
			List<AlteredStateInfo> icons = new List<AlteredStateInfo>();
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

		// The fields of an enemy's own class: bullets and areas (…DS), the enemies it spawns (…Prefab), lists.
		static void FillEnemyFields (EnemyBehaviour enemy, Type cls) {
			for (Type t = cls; t != typeof(EnemyBehaviour) && t != null; t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(enemy) != null) continue;
					object value = null;
					if (f.FieldType == typeof(AreaBehaviour)) value = Area(f.Name, enemy.gameObject).GetComponent<AreaBehaviour>();
					else if (f.FieldType == typeof(GameObject) && f.Name == "enemyExplosion") value = Area(f.Name);
					else if (f.FieldType == typeof(GameObject) && (f.Name.EndsWith("PS") || f.Name.EndsWith("FX") || f.Name.Contains("Ps") || f.Name == "markPrefab" || f.Name == "moleSpawnPrefab"))
						value = Child(enemy.gameObject, f.Name, typeof(ParticleSystem));
					else if (f.FieldType == typeof(GameObject) && (f.Name.EndsWith("DS") || f.Name.Contains("Ds") || f.Name == "autoRotateRoot" || f.Name == "corruptedCrystal")) value = Bullet(f.Name);
					else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(f.FieldType);
					else if (f.FieldType.IsArray) value = Array.CreateInstance(f.FieldType.GetElementType(), 0);
					if (value != null) f.SetValue(enemy, value);
				}
			}
			string spawned = new Dictionary<string, string> { { "Hive", "larvePrefab" }, { "Rambler", "rablerJrPrefab" } }.GetValueOrDefault(cls.Name);
			if (spawned != null) Set(enemy, spawned, EnemyPrefabs[cls.Name == "Hive" ? (int)EnemyType.Larve : (int)EnemyType.RamblerJr]);
		}

		static AudioPackage Package () {
			AudioPackage package = ScriptableObject.CreateInstance<AudioPackage>();
			package.sounds = new List<SoundGroup>();
			return package;
		}

		// A bullet as the projectile prefabs hold it: trigger, mesh, deflector; enemy bullets by default.
		public static GameObject Bullet (string name, Source source = Source.Enemy, float lifeTime = 5f) => EngineHost.Prefab(name, go => {
			go.layer = LayerMask.NameToLayer("Damage Source");
			go.AddComponent<SphereCollider>();
			ProjectileBehaviour p = go.AddComponent<ProjectileBehaviour>();
			Set(p, "visualTrails", new List<TrailRenderer>());
			Set(p, "initialSource", source);
			Set(p, "initialDeflectable", true);
			Set(p, "lifeTime", lifeTime);
			GameObject mesh = Child(go, "Mesh");
			MeshRenderer renderer = mesh.AddComponent<MeshRenderer>();
			renderer.material = new Material((Shader)null);
			Set(p, "meshRoot", mesh);
			Set(p, "meshRenderer", renderer);
			Fill(p);
		});

		// An area damage source (explosions, auras); a child when the owner holds it in place.
		public static GameObject Area (string name, GameObject owner = null, Source source = Source.Enemy) {
			Action<GameObject> build = go => {
				go.layer = LayerMask.NameToLayer("Damage Source");
				go.AddComponent<SphereCollider>();
				AreaBehaviour a = go.AddComponent<AreaBehaviour>();
				Set(a, "initialSource", source);
				Set(a, "lifeTime", 0.5f);
				Fill(a);
			};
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
			List<EnemyBehaviour> all = EnemyPrefabs.Where(e => e.Key < 100).Select(e => e.Value.GetComponent<EnemyBehaviour>()).ToList();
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
		public const float EventTime = 0.3f;
		static readonly Dictionary<string, (string state, string[] events)[]> Clips = new Dictionary<string, (string, string[])[]> {
			{ "BloodBomb", new[] { ("isShooting", new[] { "SetDistanceEvent", "JumpEvent" }) } },
			{ "Mole", new[] { ("isShooting", new[] { "ShootEvent" }), ("Hide", new[] { "DisableHitbox" }), ("Appear", new[] { "EnableHitbox" }) } },
			{ "BloodLeech", new[] { ("isShooting", new[] { "ShootEvent" }), ("Shoot Tongue", new[] { "ShootTongueEvent" }) } },
			{ "Creeper", new[] { ("isShooting", new[] { "ShootEvent" }), ("ThrowEgg", new[] { "ThrowEggEvent" }) } },
			{ "Blob", new[] { ("isShooting", new[] { "JumpEvent" }), ("Land", new[] { "ShootEvent" }) } },
			{ "ShootingTentacle", new[] { ("isShooting", new[] { "ShootEvent" }), ("Hide", new[] { "DisableEntityEvent" }), ("Drown", new[] { "DisableEntityEvent" }) } },
			{ "ObeliskTurret", new[] { ("Shoot Ring", new[] { "ShootRingEvent" }), ("Shoot Fireworks", new[] { "ShootFireworksEvent" }), ("Hide", new[] { "DisableEntityEvent" }) } },
		};
		static readonly (string, string[])[] Shoot = { ("isShooting", new[] { "ShootEvent" }) };
		Animator anim;
		MonoBehaviour events;
		(string state, string[] events)[] clips;
		int plays;
		readonly List<(float time, string name)> due = new List<(float, string)>();

		void Awake () {
			anim = GetComponent<Animator>();
			events = GetComponents<MonoBehaviour>().FirstOrDefault(m => m.GetType().Name.EndsWith("Events"));
			clips = events == null ? new (string, string[])[0] : Clips.GetValueOrDefault(events.GetType().Name.Replace("AnimationEvents", ""), Shoot);
		}

		void OnDisable () => due.Clear();

		void LateUpdate () {
			foreach ((string state, string[] names) in clips) {
				bool entered = anim.GetBool(state) || (anim.CurrentState == state && anim.Plays != plays);
				if (!entered) continue;
				if (anim.GetBool(state)) anim.ResetTrigger(state);
				for (int i = 0; i < names.Length; i++) due.Add((Time.time + EventTime * (i + 1), names[i]));
			}
			plays = anim.Plays;
			foreach ((float time, string name) in due.Where(d => d.time <= Time.time).ToList()) {
				due.Remove((time, name));
				events.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(events, null);
			}
		}
	}
}
