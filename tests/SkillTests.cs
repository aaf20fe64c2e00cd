/*
 * Drives the game end to end to test skills, essences, attributes and virus strains under xUnit.
 * Each test first calls StartRun, which resets the game, edits the progression save, loads the run
 * scene (optionally moving into a combat room) and adds a virtual gamepad that Dispose removes.
 * Tests then act through helpers that fire input actions (Press, AimAt, Parry) or grant rewards
 * (PickOrb, Equip, Choose), read private fields through Host.Get, and wait with Host.Frames so the
 * game can react between steps. The static properties look up the RunManager singleton and its
 * managers on every access, so none keeps a reference across Game.Restart. Each test ends with
 * NoExceptions, which fails if the engine host recorded any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorradex.Managers;
using DorradexExample;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Game;
using Scene = Dorradex.Managers.Scene;

public class SkillTests : IDisposable {
	/// <summary>
	/// The gamepad added by StartRun; xUnit disposes each test's instance, so Dispose removes it
	/// and devices don't pile up across tests.
	/// </summary>
	Gamepad pad;
	public void Dispose () {
		// Still null if the test never reached AddDevice in StartRun.
		if (pad != null) InputSystem.RemoveDevice(pad);
	}

	static RunManager Run => RunManager.Instance;
	static DnaBoardManager Board => Run.GetDnaBoardManager();
	static PlayerBehaviour Player => Run.GetActivePlayer();
	static MutationSelectUIController Selection => Board.GetDnaBoardUIManager().GetMutationSelection();

	// From the start into a run past the prologue (save changed first, as earlier runs left it), played on a gamepad:
	// a combat room of the first world, or the run hub.
	RunManager StartRun (bool combat = true, CharacterType character = CharacterType.Eradicator, Action<SaveData> save = null, int strainLevel = 0, params int[] upgrades) {
		// The progression edits come after the fresh start and before the scene load, so the run
		// loads with them in place.
		Game.StartNew();
		Host.Frames(4f);
		Host.App.SetVirusStrainLvl(strainLevel);
		ProgressionManager progression = Host.App.GetProgressionManager();
		progression.GetDnaUpgrades().EquipUpgrades(upgrades.ToList());
		progression.GetDataToSave().stage = (int)GameStage.Two;
		progression.SetNarrativeToShown(4);
		// Runs after the defaults above, so a test's own save edits win over them.
		save?.Invoke(progression.GetDataToSave());
		Host.App.GetInputManager().SwitchInputMap("None");
		// Host.Set writes the field named characterType, which has no public setter here.
		Host.Set(Host.App, "characterType", character);
		Host.App.SetGameMode(GameMode.Standard);
		Host.App.Load(Scene.Run);
		Host.Frames(5f);
		if (combat) {
			Run.LoadWorld(Scene.World1, 0.1f);
			Host.Frames(5f);
			// A random Cells room, entered with Attribute as its reward type.
			WorldManager.Instance.TeleportToRoom(WorldManager.Instance.GetRandomRoom(RoomType.Cells), RewardItemType.Attribute);
			Host.Frames(3f);
		}
		// Added only after the scenes have loaded, whether or not a combat room was entered.
		pad = InputSystem.AddDevice<Gamepad>();
		// The legacy axis is pushed for 0.1 s and set back to 0, so no stick input carries into
		// the test.
		UnityEngine.Input.SetAxis("Controller Horizontal", 1);
		Host.Frames(0.1f);
		UnityEngine.Input.SetAxis("Controller Horizontal", 0);
		return Run;
	}

	/// <summary>
	/// Looked up by name on the Game map on each call; an unknown name gives null and the caller
	/// throws.
	/// </summary>
	static InputAction Action (string name) => Host.App.GetInputManager().GetInputMap("Game").FindAction(name);

	static void Press (string action, float hold = 0.05f) {
		// Trigger, hold for the given time (0.05 s by default), then Release, so actions that fire
		// on release also fire.
		Action(action).Trigger();
		Host.Frames(hold);
		Action(action).Release();
	}

	// The right stick toward a point on the floor, through the camera's axes as PlayerControllerAim reads them.
	static void AimAt (Vector3 point) {
		Vector3 d = point - Player.transform.position, u = Camera.main.transform.up, r = Camera.main.transform.right;
		// Cramer's rule solves d = a·right + b·up on the floor plane (x and z only). For right
		// (1,0,0) and up (0,0,1), det is 1 and a point 4 ahead on z gives stick (0, 4),
		// unnormalised.
		float det = r.x * u.z - u.x * r.z;
		// When det is 0 the camera axes are parallel on the floor and cannot be solved, so only
		// the x offset is used.
		Action("Aim").SetValue(det == 0 ? new Vector2(d.x, 0) : new Vector2((d.x * u.z - u.x * d.z) / det, (r.x * d.z - d.x * r.z) / det));
	}

	// An enemy bullet shot at the player, deflected.
	static void Parry () {
		// Spawned 4 units along +z, the same axis Target uses to place enemies.
		Vector3 from = Player.transform.position + new Vector3(0, 0, 4);
		// The direction is the unnormalised player-minus-shooter vector, which points the bullet
		// straight at the player.
		UnityEngine.Object.Instantiate(Host.Bullet("EnemyShot")).GetComponent<ProjectileBehaviour>().Shoot(from, Player.transform.position - from, 10, 20);
		// Aiming back at the shooter comes before Deflect, so the deflection is aimed at the
		// bullet.
		AimAt(from);
		Press("Deflect");
		// Gives the bullet time to arrive and be deflected before the caller asserts.
		Host.Frames(0.4f);
	}

	/// <summary>
	/// The list holds every choice slot; slots whose choice field is null are dropped, so Count is
	/// the number actually offered.
	/// </summary>
	static List<MutationChoice> Choices => ((List<MutationChoice>)Host.Get(Selection, "mutationChoices")).Where(c => Host.Get(c, "choice") != null).ToList();
	/// <summary>
	/// Casts to SkillChoice, so this throws if the choice is of another kind.
	/// </summary>
	static SkillObject Offered (MutationChoice choice) => ((SkillChoice)Host.Get(choice, "choice")).skillObject;

	// A reward orb beside the player, picked (its choices show on the DNA board).
	static void PickOrb (RewardItemType type, World world = World.None) {
		RewardOrb orb = Run.CreateReward(type, Player.GetPosition(), false, world);
		// Lets the orb spawn before Interact reaches it; the later wait lets the board open its
		// choices.
		Host.Frames(0.2f);
		Interact(orb);
		Host.Frames(0.5f);
	}

	// A choice's button pressed, then the pause menu closed.
	static void Choose (MutationChoice choice) {
		((UnityEngine.UI.Button)Host.Get(choice, "button")).onClick.Invoke();
		// After the click the pause screen is closed here, so every Choose leaves the game in the
		// same state.
		Host.Frames(0.5f);
		Run.GetUIManager().GetPauseUI().DisablePauseScreen();
		Host.Frames(0.5f);
	}

	// The skill of that id offered alone on the board and chosen.
	static Skill Equip (int id, Effect effect = Effect.None, SkillType type = SkillType.Mutation) {
		// The generated skill is the only choice displayed, so Choices[0] is always it.
		Board.DisplaySkillChoices(Board.GetInventoryBasedOnType(type).GenerateSkillById(id, effect));
		Host.Frames(0.2f);
		Choose(Choices[0]);
		// Last with id and type finds the Skill for that id; picking an equipped id again upgrades
		// it and returns the same Skill, which the tier test relies on. It throws if none matches.
		return Skills().Last(s => s.GetSkillObject()?.skillSO.id == id && s.GetSkillType() == type);
	}

	static Skill[] Skills () => Run.GetPlayerRoot().GetComponentsInChildren<Skill>();
	static T[] Active<T> () where T : DamageSource => Run.GetPlayerRoot().GetComponentsInChildren<T>().Where(d => d.gameObject.activeInHierarchy).ToArray();

	// The room's first enemy, put beside the player.
	static EnemyBehaviour Target (float distance = 2) {
		// Index 0 throws when no enemy is active, as in the hub, so only combat runs can use this.
		EnemyBehaviour enemy = WorldManager.Instance.GetWaveManager().GetActiveEnemies()[0];
		// Placed along +z, the same axis as Parry's bullet.
		enemy.transform.position = Player.transform.position + new Vector3(0, 0, distance);
		return enemy;
	}

	/// <summary>
	/// The failure message carries the first three recorded exceptions.
	/// </summary>
	static void NoExceptions () => Assert.True(EngineHost.Exceptions.Count == 0, string.Join("\n", EngineHost.Exceptions.Take(3)));

	[Fact]
	public void AMutationOrbOffersChoicesAndThePickIsEquipped () {
		StartRun(combat: false);
		// Collected before the orb, so only events from this pick can be asserted.
		List<OnSkillEquipped> equipped = Heard<OnSkillEquipped>();
		PickOrb(RewardItemType.Mutation);
		Assert.True(Selection.IsEnabled());
		// An orb offers two or three choices.
		Assert.InRange(Choices.Count, 2, 3);
		SkillObject offered = Offered(Choices[0]);
		Choose(Choices[0]);
		// A hub run starts with no skills, so the pick must be the only one.
		Skill skill = Assert.Single(Skills());
		Assert.Same(offered, skill.GetSkillObject());
		Assert.Contains(offered, Board.GetInventoryBasedOnType(SkillType.Mutation).GetSkillObjectList());
		Assert.Equal(SkillPlacementOption.Add, Assert.Single(equipped).PlacementOption);
		NoExceptions();
	}

	[Fact]
	public void AnUpgradeOrbAndASecondPickRaiseTheTierAndAFullBoardReplaces () {
		StartRun(combat: false);
		List<OnSkillEquipped> equipped = Heard<OnSkillEquipped>();
		// The first equip of id 37; the orb and the second pick below raise its tier to 2 and then
		// 3.
		Skill skill = Equip(37);
		PickOrb(RewardItemType.MutationUpgrade);
		// With one mutation equipped, the upgrade orb offers a single Upgrade choice.
		Assert.Equal(SkillPlacementOption.Upgrade, ((SkillChoice)Host.Get(Assert.Single(Choices), "choice")).placementOption);
		Choose(Choices[0]);
		Assert.Equal(2, skill.GetSkillObject().tier);
		// Picking an equipped id again upgrades the existing Skill instead of adding one.
		Assert.Same(skill, Equip(37));
		Assert.Equal(3, skill.GetSkillObject().tier);
		// One event per pick, in order: the first add, then two upgrades.
		Assert.Equal(new[] { SkillPlacementOption.Add, SkillPlacementOption.Upgrade, SkillPlacementOption.Upgrade }, equipped.Select(e => e.PlacementOption));

		// Five more ids make six mutations, the number that fills the inventory.
		foreach (int id in new[] { 2, 3, 4, 7, 8 }) Equip(id);
		SkillInventory inventory = Board.GetInventoryBasedOnType(SkillType.Mutation);
		Assert.True(inventory.IsInventoyFull());
		Board.DisplaySkillChoices(inventory.GenerateSkillById(9));
		// On a full inventory, clicking the choice opens the replace slots instead of equipping.
		Host.Frames(0.2f);
		((UnityEngine.UI.Button)Host.Get(Choices[0], "button")).onClick.Invoke();
		// The first replace slot, which holds id 37, is clicked through its EventTrigger with no
		// pointer data.
		Host.Frames(0.5f);
		((List<SkillSlot>)Host.Get(Selection, "replaceSkillSlots"))[0].GetComponent<UnityEngine.EventSystems.EventTrigger>().OnPointerClick(null);
		Host.Frames(0.5f);
		// Unity's == reports a destroyed object as null, so this checks that the replaced Skill
		// was destroyed.
		Assert.True(skill == null);
		// Id 37 is gone and 9 follows the other five.
		Assert.Equal(new[] { 2, 3, 4, 7, 8, 9 }, inventory.GetSkillObjectList().Select(s => s.skillSO.id));
		Assert.Equal(6, Skills().Length);
		NoExceptions();
	}

	[Fact]
	public void NeutralSkillsActOnParryDashTimerAndActive () {
		StartRun();
		// Kept 10 away while the skills are equipped, then brought closer only where a test needs
		// it.
		EnemyBehaviour enemy = Target(10);
		Equip(37);
		Equip(56);
		Equip(46);
		Equip(17);
		Host.Frames(1f);
		List<OnPlayerParry> parries = Heard<OnPlayerParry>();
		List<OnProjectileDestroy> ended = Heard<OnProjectileDestroy>();
		Parry();
		Assert.NotEmpty(parries);
		// Claws may be destroyed before the check, so ended projectiles count along with active
		// ones.
		Assert.True(Active<ProjectileBehaviour>().Concat(ended.Select(e => e.Projectile)).Any(p => p.name.Contains("boneClaw")), "parry: bone claws shot");
		Host.Frames(1f);
		Press("Dash");
		Host.Frames(0.4f);
		Assert.Contains(Active<AreaBehaviour>(), a => a.name.Contains("dashWave"));
		// The wait after the dash lets the timed skill fire its bomb.
		Host.Frames(1.8f);
		Assert.Contains(Active<ProjectileBehaviour>(), p => p.name.Contains("bombDS"));
		Target(3); // the missiles of the active fall on enemies in range
		// Fills the active's charge, so Press("Active") doesn't wait on combat to build it.
		Player.ChargeActive(true);
		Press("Active");
		Host.Frames(0.2f);
		Assert.Contains(Active<AreaBehaviour>(), a => a.name.Contains("flyingProjectile"));
		NoExceptions();
	}

	[Fact]
	public void NeutralSkillsActOnDamageHitAndKill () {
		StartRun();
		EnemyBehaviour enemy = Target(10);
		Equip(18);
		Equip(79);
		Equip(64);
		Host.Frames(1f);
		// The damage taken here both triggers the health wave and leaves missing health for the
		// hit check below.
		Player.ForceReceiveDamage(30, true);
		Host.Frames(0.1f);
		Assert.Contains(Active<AreaBehaviour>(), a => a.name.Contains("healthCircleWave"));
		List<OnEnemyHit> hits = Heard<OnEnemyHit>();
		AimAt(Target(4).transform.position);
		// Measured before the attack; a Support hit must deal at least half of it, so 30 missing
		// requires 15 or more.
		float missing = Player.GetBaseMaxHealth() - Player.GetCurrentHealth();
		Press("Attack");
		Host.Frames(0.3f);
		Assert.Contains(hits, h => h.DamageSource.GetDamageFamily() == MutationFamily.Support && h.DamageReceived >= missing * 0.5f);
		float hp = Player.GetCurrentHealth();
		// One more than current health, so the kill happens in a single call.
		enemy.ForceReceiveDamage(enemy.GetCurrentHealth() + 1, MutationFamily.Damage);
		Host.Frames(0.1f);
		AreaBehaviour orb = Assert.Single(Active<AreaBehaviour>(), a => a.name.Contains("healOrb"));
		// Standing on the orb should heal; the message shows both health values and whether the
		// orb is still active.
		Player.SetPosition(orb.transform.position);
		Host.Frames(0.3f);
		Assert.True(Player.GetCurrentHealth() > hp, $"{hp} {Player.GetCurrentHealth()} {orb.gameObject.activeSelf}");

		Equip(13); // its hit goes on into the next wave
		// Copied with ToArray, since killing enemies can change the live list during the loop.
		foreach (EnemyBehaviour e in WorldManager.Instance.GetWaveManager().GetActiveEnemies().ToArray()) e.ForceReceiveDamage(e.GetCurrentHealth() + 1, MutationFamily.Damage);
		// Gives the next wave time to spawn.
		Host.Frames(3f);
		// Cleared, so only hits from this attack in the new wave are checked.
		hits.Clear();
		AimAt(Target(4).transform.position);
		Press("Attack");
		Host.Frames(0.3f);
		Assert.Contains(hits, h => h.DamageSource.name.StartsWith("PlayerForcedDS"));
		Assert.DoesNotContain(hits, h => h.DamageSource == null); // none hits from a destroyed source
		NoExceptions();
	}

	[Fact]
	public void AnEssenceFromANucleolusOrbFiresOnTheActive () {
		StartRun();
		PickOrb(RewardItemType.Nucleolus, World.Blood);
		SkillSO offered = Offered(Assert.Single(Choices)).skillSO;
		Assert.Equal((SkillType.Essence, World.Blood), (offered.type, offered.essenceFamily));
		Choose(Choices[0]);
		// Inactive areas are searched too, so a pooled but active areaBones before the active
		// would fail the test.
		Assert.DoesNotContain(Run.GetPlayerRoot().GetComponentsInChildren<AreaBehaviour>(true), a => a.gameObject.activeSelf && a.name.Contains("areaBones"));
		// Placed at 1.5, inside the area the active spawns.
		EnemyBehaviour enemy = Target(1.5f);
		float hp = enemy.GetCurrentHealth();
		Player.ChargeActive(true);
		Press("Active");
		Host.Frames(0.5f);
		Assert.Contains(Active<AreaBehaviour>(), a => a.name.Contains("areaBones"));
		Assert.True(enemy.GetCurrentHealth() < hp);
		NoExceptions();
	}

	// Rules: the equipped essence is offered one tier up, up to tier 3; past it, another essence takes its place at tier 3.
	[Fact]
	public void AnEssenceIsUpgradedUpToTierThreeAndNoFurther () {
		// The edited save entry at index 1 goes with the id-1 essence expected at the end.
		StartRun(save: s => s.essences[1] = 1);
		PickOrb(RewardItemType.Nucleolus, World.Blood);
		Choose(Choices.First(c => Offered(c).skillSO.id == 0));
		for (int tier = 2; tier <= 3; tier++) {
			PickOrb(RewardItemType.Nucleolus, World.Blood);
			// Single, so each orb must offer id 0 at exactly the next tier.
			Choose(Choices.Single(c => Offered(c).skillSO.id == 0 && Offered(c).tier == tier));
		}
		PickOrb(RewardItemType.Nucleolus, World.Blood);
		SkillObject offered = Offered(Assert.Single(Choices));
		// Id 0 is at tier 3, so the only offer is the other essence at tier 3.
		Assert.Equal((1, 3), (offered.skillSO.id, offered.tier));
		NoExceptions();
	}

	[Fact]
	public void ASpecimenSkillChangesItsCharactersWeapon () {
		StartRun();
		PickOrb(RewardItemType.Evolution);
		Assert.Equal(2, Choices.Count);
		// Both choices are Eradicator specimens, the character StartRun picks by default.
		Assert.All(Choices, c => Assert.Equal((SkillType.Specimen, CharacterType.Eradicator), (Offered(c).skillSO.type, Offered(c).skillSO.character)));
		// The offer is discarded so the test can equip a known specimen by id.
		Host.Click(Board.GetDnaBoardUIManager().GetMutationSelection(), "discardButton");
		Host.Frames(0.5f);
		Equip(2, type: SkillType.Specimen);
		AimAt(Target(6).transform.position);
		Press("Attack");
		// Waits between the two throws so both boomerangs are in flight at the check.
		Host.Frames(0.7f);
		Press("Attack");
		Host.Frames(0.2f);
		Assert.Equal(2, ((Eradicator)Player).GetCurrBoomerangsActive());
		NoExceptions();
	}

	[Fact]
	public void TwoMutationsOfOneEffectRaiseItsCounterAndApplyItsBonus () {
		StartRun(combat: false);
		AlteredStatesData data = Board.GetAlteredStatesManager().AlteredStatesData;
		float chance = data.eFreezeChance;
		Equip(2, Effect.Freeze);
		// One Freeze mutation doesn't create the bonus skill; the second does, raising the chance
		// by 8.
		Assert.Empty(Skills().OfType<FreezeSkill0>());
		Equip(3, Effect.Freeze);
		Assert.Single(Skills().OfType<FreezeSkill0>());
		Assert.Equal(chance + 8, data.eFreezeChance);
		AlteredStateCounter counter = Board.GetComponentsInChildren<AlteredStateCounter>().Single(c => c.AlteredState == Effect.Freeze);
		// The counter's text begins with the number of mutations carrying Freeze.
		Assert.StartsWith("2", ((TMPro.TextMeshProUGUI)Host.Get(counter, "amountText")).text);
		NoExceptions();
	}

	[Fact]
	public void TheCharactersProficienciesAreInstancedByLevelAndApply () {
		// Proficiency level 3 in the save should give three proficiency components.
		StartRun(save: s => s.proficiencyLvls[(int)CharacterType.Eradicator] = 3);
		Assert.Equal(new[] { "Proficiency00", "Proficiency01", "Proficiency02" }, Run.GetPlayerRoot().GetComponentsInChildren<Proficiency>().Select(p => p.GetType().Name));
		float deflect = Player.GetBaseDeflectDamage();
		AimAt(Target(6).transform.position);
		Press("Attack");
		Host.Frames(0.2f);
		// Compared to 3 decimals: after an attack, base deflect damage is 15% above its starting
		// value.
		Assert.Equal(deflect * 1.15f, Player.GetBaseDeflectDamage(), 3);
		NoExceptions();
	}

	[Fact]
	public void VirusStrainsOfTheChosenLevelAreRolledPerWorldAndRestoredFromTheSave () {
		StartRun(combat: false, strainLevel: 2);
		List<OnVirusStrainsInstanced> instanced = Heard<OnVirusStrainsInstanced>();
		// Entering a world through its selector rolls the strains for that world.
		Interact(UnityEngine.Object.FindObjectsOfType<WorldSelector>().First(s => s.name == "BloodSelector"));
		Host.Frames(6f);
		VirusStrainsManager strains = Run.GetVirusStrainsManager();
		Assert.Single(instanced);
		Assert.Equal(2, strains.GetInstancedVirusStrainIds().Count);
		// The rolled ids match the blood world's strains, in the same order.
		Assert.Equal(strains.GetWorldVirusStrainSOs(World.Blood).Select(v => v.id), strains.GetInstancedVirusStrainIds());
		Assert.Equal(2, Run.GetPlayerRoot().GetComponentsInChildren<VirusStrain>().Length);

		ProgressionManager progression = Host.App.GetProgressionManager();
		progression.SaveRunData();
		// The saved run is overwritten with a single strain id at level 1 before saving, so the
		// restart must restore that strain.
		progression.GetRunSaveData().virusStrains = new List<int> { 9 };
		progression.GetRunSaveData().virusStrainLvl = 1;
		progression.SaveGame();
		Game.Restart();
		Host.Frames(4f);
		Host.App.GetInputManager().SwitchInputMap("None");
		Host.App.Load(Scene.Run);
		Host.Frames(5f);
		Assert.IsType<VirusStrain09>(Assert.Single(Run.GetPlayerRoot().GetComponentsInChildren<VirusStrain>()));
		float hp = Player.GetCurrentHealth();
		Player.ForceReceiveDamage(20, true);
		// 20 damage in, 23 lost: the restored strain adds 3 to this hit.
		Assert.Equal(hp - 23, Player.GetCurrentHealth());
		NoExceptions();
	}

	// Rules: every skill, altered-state bonus and strain wakes and plays through the player's events without errors
	[Fact]
	public void EverySkillBonusAndStrainPlaysCleanInARoom () {
		StartRun();
		StatsManager stats = Host.App.GetStatsManager();
		// Specimens belong to characters, so only Eradicator's are created, matching the character
		// of this run.
		foreach (SkillSO so in Resources.LoadAll<SkillSO>("Skills").Where(so => so.type != SkillType.Specimen || so.character == CharacterType.Eradicator))
			Board.CreateSkill(new SkillObject(so, stats.GetSkillData(so.id, so.type), 2, Effect.Freeze));
		// Each of the four effects is set to 6, giving their bonus skills too.
		foreach (Effect effect in new[] { Effect.Purify, Effect.Weakness, Effect.Volatile, Effect.Freeze }) Board.GetAlteredStatesManager().UpdateAlteredStateValue(effect, 6);
		foreach (VirusStrainSO strain in Resources.LoadAll<VirusStrainSO>("Late Game/Virus Strains"))
			UnityEngine.Object.Instantiate(strain.prefab, Run.GetPlayerRoot()).GetComponent<VirusStrain>().InitData(stats.GetVirusStrainData(strain.id));
		Host.Frames(1f);
		// The total, 94, is checked against the Skill components found, so a skill that failed to
		// instantiate shows as a count mismatch.
		Assert.Equal(64 + 12 + 6 + 12, Skills().Length);
		// The steps below fire attack, parry, dash, active, damage taken and a kill in turn, so
		// each skill's hooks run once.
		AimAt(Target(5).transform.position);
		Press("Attack");
		Host.Frames(0.5f);
		Parry();
		Press("Dash");
		Host.Frames(0.5f);
		Player.ChargeActive(true);
		Press("Active");
		Host.Frames(2f);
		Player.ForceReceiveDamage(10, false);
		EnemyBehaviour enemy = Target(3);
		enemy.ForceReceiveDamage(enemy.GetCurrentHealth() + 1, MutationFamily.Damage);
		Host.Frames(3f);
		NoExceptions();
	}

	[Fact]
	public void DnaUpgradesGiveCellsAndAThirdAttributeAndTheChosenAttributeRises () {
		StartRun(combat: false, upgrades: new[] { (int)PermanentUpgradeType.AttributeBonus, 25 });
		// The cells held equal the value of upgrade 25 at index 0.
		Assert.Equal(Host.App.GetProgressionManager().GetDnaUpgrades().GetValue(25, 0), Host.App.GetProgressionManager().GetCells());
		Assert.Equal(2, Board.GetComponentsInChildren<EnhancementDnaBoardSlot>().Count(s => ((UnityEngine.UI.Button)Host.Get(s, "button")).interactable));
		List<OnAttributeIncreased> increased = Heard<OnAttributeIncreased>();
		float damage = Player.GetBaseAttackDamage();
		PickOrb(RewardItemType.Attribute);
		// Attribute slots without a controller are dropped, like empty mutation slots in Choices.
		List<MutationChoice> attributes = ((List<MutationChoice>)Host.Get(Selection, "attributeChoices")).Where(c => Host.Get(c, "controller") != null).ToList();
		Assert.Equal(3, attributes.Count);
		Choose(attributes.Single(c => (MutationFamily)Host.Get(c, "attributeFamily") == MutationFamily.Damage));
		// One Damage level raises base attack damage by 10%, which the board shows as "+ 10%".
		Assert.Equal(damage * 1.1f, Player.GetBaseAttackDamage(), 3);
		Assert.Equal((MutationFamily.Damage, 1), (increased.Single().Family, increased.Single().CurrLvl));
		AttributeCounter counter = (AttributeCounter)Host.Get(Board.GetDnaBoardUIManager(), "attackAttribute");
		Assert.Equal("+ 10%", ((TMPro.TextMeshProUGUI)Host.Get(counter, "bonus")).text);
		NoExceptions();
	}

	[Fact]
	public void ASavedRunReequipsItsSkillsAndAttributes () {
		StartRun(combat: false);
		Equip(37, Effect.Volatile);
		// A second pick upgrades id 37 to tier 2 and keeps the Volatile effect.
		Equip(37);
		Board.IncreaseAttribute(MutationFamily.Deflect);
		float deflect = Player.GetBaseDeflectDamage();
		// Run data is saved before the restart, so the restored run must rebuild the skill, its
		// tier and effect, and the attribute level.
		Host.App.GetProgressionManager().SaveRunData();
		Game.Restart();
		Host.Frames(4f);
		Host.App.GetInputManager().SwitchInputMap("None");
		Host.App.Load(Scene.Run);
		Host.Frames(5f);
		SkillObject restored = Assert.Single(Skills()).GetSkillObject();
		Assert.Equal((37, 2, Effect.Volatile), (restored.skillSO.id, restored.tier, restored.alteredState));
		Assert.Equal(1, Board.GetAttributeLevel(MutationFamily.Deflect));
		Assert.Equal(deflect, Player.GetBaseDeflectDamage(), 3);
		NoExceptions();
	}

	[Fact]
	public void TheTransformerRerollsAMutationsEffectForCells () {
		StartRun(save: s => s.upgrades[35] = 1);
		Equip(2, Effect.Freeze);
		Equip(3, Effect.Freeze);
		// The transformer is only looked for after moving into a shop room.
		WorldManager.Instance.TeleportToRoom(WorldManager.Instance.GetRandomRoom(RoomType.Shop), RewardItemType.None);
		Host.Frames(3f);
		AlteredStateTransformer transformer = UnityEngine.Object.FindObjectOfType<AlteredStateTransformer>();
		AlteredStateTransformerUIController screen = (AlteredStateTransformerUIController)Host.Get(transformer, "controller");
		// The 150 cells pay for the reroll; 0 left afterwards means it spent all the cells held.
		Host.App.GetProgressionManager().EarnCells(150);
		Interact(transformer);
		Host.Frames(0.5f);
		((List<SkillSlot>)Host.Get(screen, "mutationSlots"))[0].GetComponent<UnityEngine.EventSystems.EventTrigger>().OnPointerClick(null);
		// The possible effects are generated and the first one picked.
		screen.GeneratePossibleAlteredStatesButton();
		screen.PickNewAlteredState(0);
		Host.Frames(0.5f);
		Assert.NotEqual(Effect.Freeze, Board.GetInventoryBasedOnType(SkillType.Mutation).GetSkillObjectList()[0].alteredState);
		// The Freeze bonus skill is removed once fewer than two mutations carry Freeze.
		Assert.Empty(Skills().OfType<FreezeSkill0>());
		Assert.Equal(0, Host.App.GetProgressionManager().GetCells());
		NoExceptions();
	}
}
