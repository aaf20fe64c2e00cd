// The host's part for the DNA board and skills: the SkillSO, ProficiencySO and VirusStrainSO assets (one per
// entry of the data file, made on its class) with their prefabs, under the Resources paths the code loads, and
// the DNA board's objects in the Run scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Dorradex.Managers;
using UnityEngine;

namespace DorradexExample {
	public static partial class Host {
		/// <summary>
		/// Resource folders for the three skill kinds. Asset registers each skill under
		/// folder/name, such as Skills/Neutral/NeutralSkill07.
		/// </summary>
		public const string NeutralSkillsPath = "Skills/Neutral", EssencesPath = "Skills/Essence", SpecimenSkillsPath = "Skills/Specimen";
		public const string ProficienciesPath = "Late Game/Proficiency", VirusStrainsPath = "Late Game/Virus Strains";

		// The mutation family each neutral skill's asset holds: the family its code deals damage with; the passive ones Special
		static readonly Dictionary<MutationFamily, int[]> SkillFamilies = new Dictionary<MutationFamily, int[]> {
			[MutationFamily.Damage] = new[] { 1, 6, 9, 11, 14, 16, 19, 21, 26, 31, 36, 39, 41, 44, 46, 51, 56, 61, 66, 74 },
			[MutationFamily.Deflect] = new[] { 2, 3, 4, 7, 8, 22, 24, 27, 29, 32, 34, 37, 42, 43, 47, 52, 54, 57, 62, 67, 72, 78 },
			[MutationFamily.Support] = new[] { 13, 18, 23, 28, 33, 48, 49, 53, 59, 64, 68, 69, 73, 76, 77, 79 },
			[MutationFamily.Special] = new[] { 12, 17, 38, 58, 63, 71 },
		};
		// Damage sources the skills shoot as projectiles (the rest are areas, or lasers by name)
		static readonly HashSet<string> ProjectileSources = new HashSet<string> {
			"bulletDS", "spinningBoomerangDS", "bombDS", "fallingLineBonesDS", "boneClawDS", "shurikenDS", "deflectDiscDS",
			"stickyBotDS", "giantBoneDS", "spiderDS", "gunBulletDS", "fistDS", "crystalShardDS", "NeutralSkill42.waveDS",
		};

		/// <summary>
		/// Reads the game data and registers one asset with a prefab per neutral, essence and
		/// specimen skill, proficiency and virus strain entry. It then adds the DNA board as a Run
		/// part.
		/// </summary>
		static partial void RegisterSkills () {
			DataLibrary data = LoadGameData().dataLibrary;
			RegisterSkillAssets(data.neutralSkills, "Neutral", SkillType.Mutation, NeutralSkillsPath);
			RegisterSkillAssets(data.essenceSkills, "Essence", SkillType.Essence, EssencesPath);
			RegisterSkillAssets(data.specimenSkills, "Specimen", SkillType.Specimen, SpecimenSkillsPath);
			foreach (SkillData proficiency in data.proficiencies) {
				// The id is padded to two digits, so id 7 gives Proficiency07. SkillPrefab also
				// uses that same name as the class to put on the prefab.
				ProficiencySO so = Asset<ProficiencySO>("Proficiency" + proficiency.id.ToString("00"), ProficienciesPath);
				so.id = proficiency.id;
				// Seven proficiencies per character: id 15 / 7 = 2, the character type whose value
				// is 2.
				so.character = (CharacterType)(proficiency.id / 7);
				so.prefab = SkillPrefab(so.name);
			}
			foreach (SkillData strain in data.virusStrains) {
				VirusStrainSO so = Asset<VirusStrainSO>("VirusStrain" + strain.id.ToString("00"), VirusStrainsPath);
				so.id = strain.id;
				so.prefab = SkillPrefab(so.name);
			}
			AddPart("Run", DnaBoard);
		}

		static void RegisterSkillAssets (List<SkillData> skills, string kind, SkillType type, string path) {
			foreach (SkillData skill in skills) {
				// The name is the kind plus Skill plus a two-digit id, such as EssenceSkill03. The
				// localization prefix is the lower-cased kind plus Skill_, such as essenceSkill_.
				SkillSO so = Asset<SkillSO>(kind + "Skill" + skill.id.ToString("00"), path);
				so.id = skill.id;
				so.type = type;
				so.localizationKeyPattern = kind.ToLower() + "Skill_";
				so.prefab = SkillPrefab(so.name);
				// Eight essences per world: id 17 / 8 = 2. Specimens come ten per character: id 23
				// / 10 = 2.
				if (type == SkillType.Essence) so.essenceFamily = (World)(skill.id / 8);
				if (type == SkillType.Specimen) so.character = (CharacterType)(skill.id / 10);
				// Only mutation skills are matched. An id found in a family's list sets both
				// mutationFamily and damageType to that family, so id 12 gets Special. An id in no
				// list keeps the asset's defaults.
				foreach (KeyValuePair<MutationFamily, int[]> family in SkillFamilies) {
					if (type == SkillType.Mutation && Array.IndexOf(family.Value, skill.id) >= 0) so.mutationFamily = so.damageType = family.Key;
				}
			}
		}

		static T Asset<T> (string name, string path) where T : ScriptableObject {
			// Creates the asset, names it, gives it a blank icon sprite and registers it under
			// path/name.
			T so = ScriptableObject.CreateInstance<T>();
			so.name = name;
			Set(so, "icon", new Sprite());
			EngineHost.RegisterResource(path + "/" + name, so);
			return so;
		}

		// A skill's prefab: its component, with the prefabs and children its serialized fields name (the items of its
		// lists, marks or orbiting weapons, shown by the skill when it uses them)
		static GameObject SkillPrefab (string className) {
			// Looks up the type whose full name is the given class name, such as NeutralSkill07,
			// in the assembly that holds Skill. The prefab gets its AudioEntity before that
			// component is added and filled.
			Type type = typeof(Skill).Assembly.GetType(className);
			return EngineHost.Prefab(className, go => {
				SkillAudio(go);
				SkillFill(go.AddComponent(type));
			});
		}

		static void SkillFill (Component component) {
			// Walks from the component's class up through its base classes. It stops at the first
			// class from GameObject's assembly, so only the game's own fields are visited.
			for (Type t = component.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					object value = f.GetValue(component);
					// Fills a field only if it is public or marked SerializeField, and only if it
					// is null, an empty list or array, or a ProtectiveWall with no shield.
					// Anything already set is kept.
					if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || value != null && !(value is IList empty && empty.Count == 0) && !(value is ProtectiveWall unset && unset.shield == null)) continue;
					Type ft = f.FieldType;
					// element is the item type of an array or List<T> field, and null for any
					// other field.
					Type element = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
					// GameObject fields get a prefab named after the skill class and the field,
					// such as NeutralSkill07.bombDS. ParticleSystem fields use the field name plus
					// FX.
					if (ft == typeof(GameObject)) f.SetValue(component, SkillAsset(component.GetType().Name, f.Name));
					else if (ft == typeof(ParticleSystem)) f.SetValue(component, SkillAsset(component.GetType().Name, f.Name + "FX").GetComponent<ParticleSystem>());
					else if (ft == typeof(AudioEntity)) f.SetValue(component, SkillAudio(component.gameObject));
					else if (typeof(DamageSource).IsAssignableFrom(ft)) f.SetValue(component, SkillSource(Child(component.gameObject, f.Name), ft));
					else if (ft == typeof(ProtectiveWall)) f.SetValue(component, new ProtectiveWall {
						protectiveWall = Child(component.gameObject, "Wall"), wallFX = Child(component.gameObject, "WallFX").AddComponent<ParticleSystem>(),
						startWall = Child(component.gameObject, "StartWall").AddComponent<MoreMountains.Feedbacks.MMFeedbacks>(),
						endWall = Child(component.gameObject, "EndWall").AddComponent<MoreMountains.Feedbacks.MMFeedbacks>(), shield = SkillDeflector(component.gameObject),
					});
					else if (element != null && typeof(Component).IsAssignableFrom(element)) {
						// Component lists and arrays get four items on inactive children named
						// after the field, such as orbs0 to orbs3. Items of a damage-source type
						// are built through SkillSource.
						IList items = ft.IsArray ? (IList)Array.CreateInstance(element, 4) : (IList)Activator.CreateInstance(ft);
						for (int i = 0; i < 4; i++) {
							GameObject child = Child(component.gameObject, f.Name + i);
							Component item = typeof(DamageSource).IsAssignableFrom(element) ? SkillSource(child, element) : child.AddComponent(element);
							child.SetActive(false);
							if (ft.IsArray) items[i] = item; else items.Add(item);
						}
						f.SetValue(component, items);
					}
				}
			}
			// Fill runs on the component after the typed fields above have been set.
			Fill(component);
		}

		// A prefab a skill instantiates: damage sources (DS) by their kind, the dome, the shield, else an effect
		static GameObject SkillAsset (string owner, string field) {
			// Picks the prefab's content from the lower-cased field name. A name ending in ds is a
			// damage source; otherwise a dome, a shield or an effect.
			string name = field.ToLower();
			return EngineHost.Prefab(owner + "." + field, go => {
				if (name.EndsWith("ds")) {
					// Laser is checked before tentacle, and tentacle before projectile, with area
					// as the fallback. bulletDS is in ProjectileSources, so it becomes a
					// ProjectileBehaviour; an explosionDS would become an AreaBehaviour. The set
					// is checked with the field's original case, alone or prefixed by the owner,
					// as in NeutralSkill42.waveDS.
					Type kind = name.Contains("laser") ? typeof(LaserBehaviour) : name.Contains("tentacle") ? null
						: ProjectileSources.Contains(field) || ProjectileSources.Contains(owner + "." + field) ? typeof(ProjectileBehaviour) : typeof(AreaBehaviour);
					// A tentacle source gets an Animator and a TentacleEssence, filled through
					// SkillFill like a skill, rather than a DamageSource.
					if (kind == null) {
						go.AddComponent<Animator>();
						SkillFill(go.AddComponent<TentacleEssence>());
					} else SkillSource(go, kind);
				} else if (name.Contains("dome")) {
					GameObject dome = Child(go, "Dome");
					// Set returns its target, so the controller first gets the Dome child and then
					// that dome's deflector collider.
					Set(Set(go.AddComponent<ProtectiveDomeController>(), "dome", dome), "domeCollider", SkillDeflector(dome));
				} else if (name.Contains("shield") && !name.EndsWith("ps")) {
					go.layer = LayerMask.NameToLayer("Deflectors");
					go.AddComponent<SphereCollider>();
				} else {
					go.AddComponent<ParticleSystem>();
					// Effect names containing root get eight empty children, Item0 to Item7; other
					// effects get none.
					for (int i = 0; name.Contains("root") && i < 8; i++) Child(go, "Item" + i);
				}
			});
		}

		// A skill's damage source, as the projectile and area prefabs hold them; the passing ones (explosions, waves,
		// strikes) end after a moment, the heal orb collides with the player, the bombs are anyone's until parried.
		static DamageSource SkillSource (GameObject go, Type kind) {
			// A field typed as the base DamageSource is built as an AreaBehaviour.
			if (kind == typeof(DamageSource)) kind = typeof(AreaBehaviour);
			string name = go.name.ToLower();
			go.layer = LayerMask.NameToLayer("Damage Source");
			go.AddComponent<SphereCollider>();
			go.AddComponent<AudioSource>();
			SkillAudio(go);
			DamageSource ds = (DamageSource)go.AddComponent(kind);
			// The starting source comes from the lower-cased object name: healorb gives Enemy,
			// bombds gives None, and anything else gives Player.
			Set(ds, "initialSource", name.Contains("healorb") ? Source.Enemy : name.Contains("bombds") ? Source.None : Source.Player);
			// Projectiles get a Mesh child with a renderer and a new material, an empty trail list
			// and a lifetime of 5.
			if (ds is ProjectileBehaviour) {
				GameObject mesh = Child(go, "Mesh");
				MeshRenderer renderer = mesh.AddComponent<MeshRenderer>();
				renderer.material = new Material((Shader)null);
				Set(ds, "meshRoot", mesh);
				Set(ds, "meshRenderer", renderer);
				Set(ds, "visualTrails", new List<TrailRenderer>());
				Set(ds, "lifeTime", 5f);
			}
			// An area whose name contains one of these words gets a lifetime of 0.5, as an
			// explosionds would. Projectiles keep their 5.
			foreach (string passing in new[] { "explosion", "wave", "strike", "slash", "burst", "rain", "spike" })
				if (ds is AreaBehaviour && name.Contains(passing)) Set(ds, "lifeTime", 0.5f);
			if (ds is LaserBehaviour) {
				// Each laser gets LaserHit and LaserShoot prefabs, each holding only a
				// ParticleSystem.
				Set(ds, "laserHitPrefab", EngineHost.Prefab("LaserHit", g => g.AddComponent<ParticleSystem>()));
				Set(ds, "laserShootPrefab", EngineHost.Prefab("LaserShoot", g => g.AddComponent<ParticleSystem>()));
			}
			// Names containing deflect, such as deflectdiscds, get a Deflector child collider.
			if (name.Contains("deflect")) Set(ds, "deflector", SkillDeflector(go));
			Fill(ds);
			return ds;
		}

		static Collider SkillDeflector (GameObject parent) {
			// Makes a child named Deflector on the Deflectors layer with a SphereCollider and
			// returns that collider.
			GameObject deflector = Child(parent, "Deflector");
			deflector.layer = LayerMask.NameToLayer("Deflectors");
			return deflector.AddComponent<SphereCollider>();
		}

		static AudioEntity SkillAudio (GameObject go) {
			// Reuses an AudioEntity already on the object, so repeated calls add only one. The
			// sound package is set again on every call.
			AudioEntity audio = go.TryGetComponent(out AudioEntity entity) ? entity : go.AddComponent<AudioEntity>();
			Set(audio, "audioPackage", EntitySounds());
			return audio;
		}

		// ---------- The DNA board in the Run scene ----------
		static readonly Effect[] AlteredStates = { Effect.Purify, Effect.Weakness, Effect.Volatile, Effect.Freeze };
		/// <summary>
		/// Indexed in parallel with AlteredStates: Purify pairs with PoisonSkill, then Weakness,
		/// Volatile and Freeze with their own. Each has three bonus prefabs, such as PoisonSkill0
		/// to PoisonSkill2.
		/// </summary>
		static readonly string[] BonusSkills = { "PoisonSkill", "WeaknessSkill", "VolatileSkill", "FreezeSkill" };
		/// <summary>
		/// The board's mutation slot count. The mutation inventory's second group and each replace
		/// list hold one more, seven.
		/// </summary>
		public const int MutationSlots = 6;

		// The board: an inventory per skill type with its slots, the board screen (the pause menu's DNA tab) with the
		// choices, attributes, altered-state counters and upgrades, and the altered-state bonuses.
		static void DnaBoard (GameObject root) {
			// Finds the board and reaches its UI manager through the board's field, hanging every
			// new piece under that UI's object. It then gives the altered-states manager its
			// bonuses and points the pause menu's DNA tab at the board UI.
			DnaBoardManager board = root.GetComponentInChildren<DnaBoardManager>();
			DnaBoardUIManager ui = (DnaBoardUIManager)Get(board, "dnaBoardUIManager");
			// The mutation inventory has two groups of 6 and 7 slots. Essences get one group of
			// one slot; specimens get one group of three.
			Set(board, "skillInventories", new List<SkillInventory> {
				Inventory(ui.gameObject, SkillType.Mutation, NeutralSkillsPath, MutationSlots, MutationSlots + 1),
				Inventory(ui.gameObject, SkillType.Essence, EssencesPath, 1),
				Inventory(ui.gameObject, SkillType.Specimen, SpecimenSkillsPath, 3),
			});

			Set(ui, "mutationSelection", MutationSelection(board.gameObject)); // beside the board's screen, which it leaves uninteractable under it
			Set(ui, "enhancementsUIManager", Enhancements(ui.gameObject));
			Set(ui, "attackAttribute", Add<AttributeCounter>(Child(ui.gameObject, "AttackAttribute", typeof(Animator))));
			Set(ui, "deflectAttribute", Add<AttributeCounter>(Child(ui.gameObject, "DeflectAttribute", typeof(Animator))));
			Set(ui, "healthAttribute", Add<AttributeCounter>(Child(ui.gameObject, "HealthAttribute", typeof(Animator))));
			// The counters' Animators were added with their children above, so anim and audio can
			// only be set after Add.
			foreach (string attribute in new[] { "attackAttribute", "deflectAttribute", "healthAttribute" }) {
				AttributeCounter counter = (AttributeCounter)Get(ui, attribute);
				Set(Set(counter, "anim", counter.GetComponent<Animator>()), "audioEntity", SkillAudio(counter.gameObject));
			}
			AlteredStateCounterPopUp popUp = Add<AlteredStateCounterPopUp>(Child(ui.gameObject, "AlteredStatePopUp", typeof(RectTransform), typeof(CanvasGroup)));
			List<GameObject> panels = new List<GameObject>();
			foreach (Effect effect in AlteredStates) panels.Add(Child(popUp.gameObject, effect + "Panel"));
			Set(popUp, "alteredStateInfoPanels", panels);
			// Makes three bonus groups, Bonus0 to Bonus2, each with its CanvasGroup and a Text
			// child.
			Set(popUp, "bonus", Structs(typeof(AlteredStateCounterPopUp), "EffectGroup", 3, i => {
				GameObject bonus = Child(popUp.gameObject, "Bonus" + i, typeof(CanvasGroup));
				return new Dictionary<string, object> { ["canvasGroup"] = bonus.GetComponent<CanvasGroup>(), ["effectText"] = Text(bonus, "Text") };
			}));
			List<AlteredStateCounter> counters = new List<AlteredStateCounter>();
			foreach (Effect effect in AlteredStates) {
				AlteredStateCounter counter = Add<AlteredStateCounter>(Child(ui.gameObject, effect + "Counter"));
				Set(Set(counter, "alteredState", effect), "infoPopUp", popUp);
				counters.Add(counter);
			}
			Set(ui, "alteredStatesCounters", counters);
			SkillDetailsPopUp details = Add<SkillDetailsPopUp>(Child(ui.gameObject, "SkillDetails", typeof(RectTransform), typeof(CanvasGroup)));
			Set(details, "alteredStateLibrary", AlteredStateLibrary());

			AlteredStatesManager states = (AlteredStatesManager)Get(board, "alteredStatesManager");
			Set(states, "dnaBoardUIManager", ui);
			List<AlteredStateBonus> bonuses = new List<AlteredStateBonus>();
			// Bonus prefab names join BonusSkills[i] with 0, 1 or 2, so Freeze's third bonus is
			// FreezeSkill2.
			for (int i = 0; i < AlteredStates.Length; i++) bonuses.Add(new AlteredStateBonus {
				alteredState = AlteredStates[i], firstBonusPrefab = SkillPrefab(BonusSkills[i] + 0), secondBonusPrefab = SkillPrefab(BonusSkills[i] + 1), thirdBonusPrefab = SkillPrefab(BonusSkills[i] + 2),
			});
			Set(states, "bonuses", bonuses);

			PauseUIController pause = root.GetComponentInChildren<PauseUIController>(true);
			// Runs only when a PauseUIController exists under the root, and replaces whatever
			// dnaBoardScreen held.
			if (pause != null) Set(pause, "dnaBoardScreen", ui);
		}

		static SkillInventory Inventory (GameObject parent, SkillType type, string path, params int[] groupSizes) {
			// Makes one slot group per size given. Only group 0's object starts active, so with
			// sizes 6 and 7 the group of seven starts hidden.
			SkillInventory inventory = Child(parent, type + "Inventory").AddComponent<SkillInventory>();
			inventory.inventoryType = type;
			Set(inventory, "skillSOpath", path);
			Set(inventory, "skillSlotGroups", Structs(typeof(SkillInventory), "InventroySkillGroup", groupSizes.Length, i => {
				GameObject groupObject = Child(inventory.gameObject, "Slots" + i);
				groupObject.SetActive(i == 0);
				List<SkillSlot> slots = new List<SkillSlot>();
				for (int s = 0; s < groupSizes[i]; s++) slots.Add(Slot(groupObject, "Slot" + s));
				return new Dictionary<string, object> { ["groupObject"] = groupObject, ["skillSlots"] = slots };
			}));
			return inventory;
		}

		// A skill's slot on the board: frame by tier, altered-state marks, its animation and audio
		static SkillSlot Slot (GameObject parent, string name) {
			GameObject go = Child(parent, name, typeof(RectTransform), typeof(Animator), typeof(UnityEngine.EventSystems.EventTrigger));
			// The AudioEntity is added first so the slot can be given the one on its own object.
			SkillAudio(go);
			SkillSlot slot = go.AddComponent<SkillSlot>();
			Set(slot, "audioEntity", go.GetComponent<AudioEntity>());
			Set(slot, "tierFrames", new List<Sprite> { new Sprite(), new Sprite(), new Sprite() });
			List<UnityEngine.UI.Image> marks = new List<UnityEngine.UI.Image>();
			// The marks follow AlteredStates order, starting with PurifyMark.
			foreach (Effect effect in AlteredStates) marks.Add(Child(go, effect + "Mark").AddComponent<UnityEngine.UI.Image>());
			Set(slot, "statusImages", marks);
			Fill(slot);
			return slot;
		}

		// The choices screen: three mutation choices, the three attributes, discard, and the replace screen
		static MutationSelectUIController MutationSelection (GameObject parent) {
			GameObject go = Child(parent, "MutationSelection", typeof(RectTransform), typeof(CanvasGroup));
			go.GetComponent<CanvasGroup>().alpha = 0;
			MutationSelectUIController selection = go.AddComponent<MutationSelectUIController>();
			List<MutationChoice> choices = new List<MutationChoice>(), attributes = new List<MutationChoice>();
			// The three mutation choices carry family None; the three attribute choices carry
			// Damage, Deflect and Support.
			for (int i = 0; i < 3; i++) choices.Add(Choice(go, "Choice" + i, MutationFamily.None));
			foreach (MutationFamily family in new[] { MutationFamily.Damage, MutationFamily.Deflect, MutationFamily.Support }) attributes.Add(Choice(go, family + "Attribute", family));
			Set(selection, "mutationChoices", choices);
			Set(selection, "attributeChoices", attributes);
			GameObject replace = Child(go, "ReplaceScreen", typeof(RectTransform), typeof(CanvasGroup));
			Set(selection, "replaceScreen", replace.AddComponent<UIScreen>());
			Set(selection, "skillSlotToReplace", Slot(replace, "SlotToReplace"));
			List<SkillSlot> replaceSlots = new List<SkillSlot>();
			for (int i = 0; i < MutationSlots + 1; i++) replaceSlots.Add(Slot(replace, "ReplaceSlot" + i));
			Set(selection, "replaceSkillSlots", replaceSlots);
			Fill(selection);
			// Fill runs before the discard button is read. The button's click is wired and its
			// object is hidden at the start.
			OnClick((GameObject)Get(selection, "discardButton"), selection.DiscardChoicesButton).gameObject.SetActive(false);
			return selection;
		}

		static MutationChoice Choice (GameObject parent, string name, MutationFamily family) {
			GameObject go = Child(parent, name, typeof(RectTransform));
			MutationChoice choice = Add<MutationChoice>(go);
			Set(choice, "attributeFamily", family);
			return choice;
		}

		// The DNA upgrades equipped, by type, on the board
		static EnhancementsUIManager Enhancements (GameObject parent) {
			EnhancementsUIManager enhancements = Child(parent, "Enhancements").AddComponent<EnhancementsUIManager>();
			UpgradesLibrary library = ScriptableObject.CreateInstance<UpgradesLibrary>();
			library.enhancementItems = new List<EnhancementItem>();
			int count = LoadGameData().unlocksLibrary.upgrades.Count;
			// Enhancement types cycle by id: i % 3 gives 0, 1, 2, 0, and so on, so id 4 is type 1.
			for (int i = 0; i < count; i++) library.enhancementItems.Add(new EnhancementItem { id = i, type = (EnhancemenType)(i % 3), icon = new Sprite() });
			Set(enhancements, "upgradesLibrary", library);
			foreach (string block in new[] { "damageBlock", "defenseBlock", "utilityBlock" }) {
				// Each block gets count / 3 slots, rounded up: with 10 upgrades, (10 + 2) / 3 = 4,
				// enough for type 0's ids 0, 3, 6 and 9.
				EnhancementDnaBoardSlot[] slots = new EnhancementDnaBoardSlot[(count + 2) / 3];
				for (int i = 0; i < slots.Length; i++) slots[i] = Set(Add<EnhancementDnaBoardSlot>(Child(enhancements.gameObject, block + i)), "enhancementsUIManager", enhancements);
				Set(enhancements, block, slots);
			}
			Fill(enhancements);
			return enhancements;
		}

		// The camp's altered-state transformer screen: the mutations' slots, the picked one, the generate button and the two
		// new effects offered, each button picking its effect
		public static void TransformerScreen (AlteredStateTransformerUIController screen) {
			// Gives the transformer its own altered-state library, its generate and close buttons,
			// seven mutation slots, the selected slot and two options.
			Set(screen, "alteredStateLib", AlteredStateLibrary());
			Set(screen, "generateButton", OnClick(Child(screen.gameObject, "GenerateButton"), screen.GeneratePossibleAlteredStatesButton));
			OnClick(Child(screen.gameObject, "CloseButton"), screen.CloseScreenButton);
			List<SkillSlot> slots = new List<SkillSlot>();
			for (int i = 0; i < MutationSlots + 1; i++) slots.Add(Slot(screen.gameObject, "MutationSlot" + i));
			Set(screen, "mutationSlots", slots);
			Set(screen, "selectedMutationSlot", Slot(screen.gameObject, "SelectedSlot"));
			// Makes two options, Option0 and Option1. Clicking one passes its index to
			// PickNewAlteredState.
			Set(screen, "options", Structs(typeof(AlteredStateTransformerUIController), "AlteredStateOption", 2, i => {
				GameObject go = Child(screen.gameObject, "Option" + i, typeof(Animator));
				OnClick(go, screen.PickNewAlteredState, i);
				return new Dictionary<string, object> {
					["icon"] = Child(go, "Icon").AddComponent<UnityEngine.UI.Image>(), ["alteredStateNameKey"] = Text(go, "Name"),
					["colorAssets"] = new List<UnityEngine.UI.Image> { Child(go, "Frame").AddComponent<UnityEngine.UI.Image>() }, ["anim"] = go.GetComponent<Animator>(), ["button"] = go,
				};
			}));
		}

		public static AlteredStateLibrary AlteredStateLibrary () {
			AlteredStateLibrary library = ScriptableObject.CreateInstance<AlteredStateLibrary>();
			library.alteredStateDataList = new List<AlteredStateData>();
			foreach (Effect effect in AlteredStates)
				library.alteredStateDataList.Add(new AlteredStateData { alteredState = effect, icon = new Sprite(), nameKey = "alteredState_" + effect.ToString().ToLower(), color = Color.white });
			return library;
		}

		// A list of a class's private serialized struct, each made from its fields' values
		static IList Structs (Type owner, string name, int count, Func<int, Dictionary<string, object>> values) {
			// Finds the owner's private nested type by name and makes count items of it. values is
			// called once per item with its index, and each key it returns names the field set to
			// that value.
			Type type = owner.GetNestedType(name, BindingFlags.NonPublic);
			IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
			for (int i = 0; i < count; i++) {
				object item = Activator.CreateInstance(type);
				foreach (KeyValuePair<string, object> value in values(i)) type.GetField(value.Key).SetValue(item, value.Value);
				list.Add(item);
			}
			return list;
		}
	}
}
