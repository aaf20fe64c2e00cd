/*
 * Drives whole playthroughs of the game through Host and EngineHost. Each test starts a fresh save
 * and run, feeds actions from the "Game" input map, and waits game time with Host.Frames. It then
 * asserts on player state, on HUD and component fields read by name through Host.Get, and on
 * events collected by Heard. Every specimen test chains the same checks: Moves, Target, Hits,
 * Parries, Dashes, UsesActive, then Dies. Dies comes last among the checks because it ends the
 * run. NoExceptions follows it so it sees every exception the game threw during the test.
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
using Xunit.Abstractions;
using Scene = Dorradex.Managers.Scene;

public class PlayerTests : IDisposable {
	readonly ITestOutputHelper output;
	/// <summary>
	/// Set by StartRun and by the input test. Dispose removes this gamepad after each test, so the
	/// next test does not start with the device already present.
	/// </summary>
	Gamepad pad;
	public PlayerTests (ITestOutputHelper output) { this.output = output; }
	public void Dispose () {
		if (pad != null) InputSystem.RemoveDevice(pad);
	}

	// From the start into a run with the chosen specimen (and DNA upgrades), played on a gamepad: a combat room
	// of the first world, or the run hub.
	PlayerBehaviour StartRun (CharacterType type, bool combat = true, params int[] dnaUpgrades) {
		// StartNew points the game at a new, empty save folder, so no earlier test's progress or
		// rebinds carry over.
		Game.StartNew();
		Host.Frames(4f);
		// Upgrades are equipped before the run scene loads; the revive test relies on the spawned
		// player already having them.
		Host.App.GetProgressionManager().GetDnaUpgrades().EquipUpgrades(dnaUpgrades.ToList());
		Host.App.GetProgressionManager().SetNarrativeToShown(4);
		Host.App.GetInputManager().SwitchInputMap("None");
		Host.App.SetSceneCharacter(type);
		Host.App.SetGameMode(GameMode.Standard);
		Host.App.Load(Scene.Run);
		Host.Frames(5f);
		if (combat) {
			// The room picked below is random, but Game.Restart fixes the seed, so each run of a
			// test gets the same room and enemies.
			RunManager.Instance.LoadWorld(Scene.World1, 0.1f);
			Host.Frames(5f);
			WorldManager.Instance.TeleportToRoom(WorldManager.Instance.GetRandomRoom(RoomType.Cells), RewardItemType.Attribute);
			Host.Frames(3f);
		}
		// Adding the gamepad and pushing its axis for one step makes the input manager switch to
		// the controller scheme (the input test asserts this). Setting the axis back to 0 keeps
		// the player from drifting.
		pad = InputSystem.AddDevice<Gamepad>();
		UnityEngine.Input.SetAxis("Controller Horizontal", 1);
		Host.Frames(0.1f);
		UnityEngine.Input.SetAxis("Controller Horizontal", 0);
		return RunManager.Instance.GetActivePlayer();
	}

	// A specimen in a combat room whose enemies can't kill it before its test is done (Dies takes that back).
	PlayerBehaviour Fighter (CharacterType type) {
		PlayerBehaviour player = StartRun(type);
		// God mode keeps the specimen alive through every check; Dies turns it off before testing
		// death.
		player.SetGodMode(true);
		return player;
	}

	static InputAction Action (string name) => Host.App.GetInputManager().GetInputMap("Game").FindAction(name);

	// The right stick toward a point on the floor, through the camera's axes as PlayerControllerAim reads them.
	static void AimAt (PlayerBehaviour player, Vector3 point) {
		// Solves d = a·right + b·up on the floor plane (x and z) by Cramer's rule, and the stick
		// gets (a, b). For example, with right (1,0,0) and up (0,0,1), det = 1, and d = (3,0,4)
		// gives a stick of (3,4). If det is 0, the camera axes do not span the floor, so only d.x
		// is used.
		Vector3 d = point - player.transform.position, u = Camera.main.transform.up, r = Camera.main.transform.right;
		float det = r.x * u.z - u.x * r.z;
		Action("Aim").SetValue(det == 0 ? new Vector2(d.x, 0) : new Vector2((d.x * u.z - u.x * d.z) / det, (r.x * d.z - d.x * r.z) / det));
	}

	/// <summary>
	/// The hold time lets an action that reads its press length see the button held. Gunslinger and
	/// Spark pass longer holds for their charged attacks and deflect.
	/// </summary>
	static void Press (string action, float hold = 0.05f) {
		Action(action).Trigger();
		Host.Frames(hold);
		Action(action).Release();
	}

	// The room's first enemy that stays hittable (not a burrowing Mole nor a Flipbug), put beside the player; in
	// another room when this one (random) has none.
	static EnemyBehaviour Target (PlayerBehaviour player, Vector3 offset) {
		// Up to four teleports to other random rooms. If none of them has a hittable enemy, First
		// below throws and the test fails there.
		for (int i = 0; i < 4 && !WorldManager.Instance.GetWaveManager().GetActiveEnemies().Any(Hittable); i++) {
			WorldManager.Instance.TeleportToRoom(WorldManager.Instance.GetRandomRoom(RoomType.Cells), RewardItemType.Attribute);
			Host.Frames(3f);
		}
		EnemyBehaviour enemy = WorldManager.Instance.GetWaveManager().GetActiveEnemies().First(Hittable);
		// The enemy keeps its own height and takes the player's floor position plus the offset.
		// Each specimen test picks an offset on x that fits its attack's reach.
		enemy.transform.position = new Vector3(player.transform.position.x, enemy.transform.position.y, player.transform.position.z) + offset;
		return enemy;
	}

	static bool Hittable (EnemyBehaviour e) => !(e is Mole) && !(e is Flipbug);

	/// <summary>
	/// The field is unboxed as float, so it must actually hold a float.
	/// </summary>
	static float ActiveCharge (PlayerBehaviour player) => (float)Host.Get(player, "currActiveCharge");

	static object Hud (string field) => Host.Get(RunManager.Instance.GetUIManager().GetHudUI(), field);

	// An enemy's area on the floor at the player with an altered state (no damage).
	static DamageSource Puddle (PlayerBehaviour player, Effect effect, EffectType type) {
		// The prefab is put on the "Damage Source" layer with a sphere collider, and its
		// AreaBehaviour is marked as an enemy source that applies the given effect in the given
		// way (on stay or on hit).
		GameObject prefab = EngineHost.Prefab("Puddle", go => {
			go.layer = LayerMask.NameToLayer("Damage Source");
			go.AddComponent<SphereCollider>();
			AreaBehaviour area = go.AddComponent<AreaBehaviour>();
			Host.Set(area, "initialSource", Source.Enemy);
			Host.Set(area, "initialEffect", effect);
			Host.Set(area, "effectType", type);
		});
		// The tests move the returned object 10 units away to end the player's contact with the
		// area.
		return UnityEngine.Object.Instantiate(prefab, player.transform.position, Quaternion.identity).GetComponent<DamageSource>();
	}

	// Moving changes the position.
	static void Moves (PlayerBehaviour player) {
		Vector3 start = player.transform.position;
		Action("Movement").SetValue(new Vector2(1, 0));
		Host.Frames(0.3f);
		Action("Movement").Release();
		// A full-right stick held for 0.3 s must carry the player more than one unit along x.
		Assert.True(player.transform.position.x > start.x + 1);
	}

	// An enemy bullet shot at the player comes back as the player's (OnPlayerParry).
	static void Parries (PlayerBehaviour player, float hold = 0.05f) {
		Host.Frames(1f);
		List<DamageSource> parried = new List<DamageSource>();
		// The subscription comes before the shot, so the parry event is recorded when it fires.
		Host.App.GetEventManager().Subscribe<OnPlayerParry>(e => parried.Add(e.DamageSource));
		Vector3 from = player.transform.position + new Vector3(0, 0, 4);
		// The bullet spawns 4 units along z and is shot straight at the player. The player aims
		// back at its origin and deflects before it arrives.
		ProjectileBehaviour bullet = UnityEngine.Object.Instantiate(Host.Bullet("EnemyShot")).GetComponent<ProjectileBehaviour>();
		bullet.Shoot(from, player.transform.position - from, 10, 20);
		AimAt(player, from);
		Press("Deflect", hold);
		Host.Frames(0.4f);
		// The bullet converts to DamageSource; the parry event must name this same object.
		Assert.Contains(bullet, parried);
	}

	// A dash spends a charge that comes back.
	static void Dashes (PlayerBehaviour player) {
		int charges = player.GetDashStats().currCharges;
		Press("Dash");
		// The press spends a charge at once. 2.5 s is enough for the regen, which the dash-charge
		// test times more closely.
		Assert.Equal(charges - 1, player.GetDashStats().currCharges);
		Host.Frames(2.5f);
		Assert.Equal(charges, player.GetDashStats().currCharges);
	}

	// Healed to full, a hit takes HP; at 0 the run finishes and the death screen loads.
	static void Dies (PlayerBehaviour player) {
		player.SetGodMode(false);
		// Healing 1000 caps at max health, so the exact 30-point check below starts from a known
		// value.
		player.Heal(1000);
		Assert.Equal(player.GetMaxHealth(), player.GetCurrentHealth());
		player.ForceReceiveDamage(30, true);
		Assert.Equal(player.GetMaxHealth() - 30, player.GetCurrentHealth());
		bool finished = false;
		// finished stays false if OnRunCompleted never fires, and also if it fires without the
		// player being dead.
		Host.App.GetEventManager().Subscribe<OnRunCompleted>(e => finished = e.PlayerIsDead);
		player.ForceReceiveDamage(1000, true);
		// Four seconds gives the death scene time to load before the scene check.
		Host.Frames(4f);
		Assert.True(finished);
		Assert.Equal(Scene.Death, Host.App.GetCurrentScene());
	}

	// The attack's weapon reaches the enemy: its HP goes down and the hit charges the active.
	static void Hits (PlayerBehaviour player, EnemyBehaviour enemy, Action attack) {
		// Both values are read before aiming, so any drop in health or rise in charge comes from
		// this attack.
		float hp = enemy.GetCurrentHealth(), charge = ActiveCharge(player);
		AimAt(player, enemy.transform.position);
		attack();
		Host.Frames(0.3f);
		Assert.True(enemy.GetCurrentHealth() < hp);
		Assert.True(ActiveCharge(player) > charge);
	}

	// The active charged to full and used.
	static void UsesActive (PlayerBehaviour player) {
		// Fills the charge so the press below can fire the active; UsesActive passes only if
		// OnPlayerActiveUsed is published within 0.1 s.
		player.ChargeActive(true);
		bool used = false;
		Host.App.GetEventManager().Subscribe<OnPlayerActiveUsed>(e => used = true);
		Press("Active");
		Host.Frames(0.1f);
		Assert.True(used);
	}

	// No exception from the game's callbacks, but the shop room's unload (rooms area: the world's shop clears
	// items it never made when the initial room unloads), which is not on the player's chain.
	void NoExceptions () {
		// Unload errors from the shop controller are dropped by matching their stack trace text;
		// everything else fails the test.
		List<Exception> thrown = EngineHost.Exceptions.Where(e => !e.StackTrace.Contains("ShopController.DeleteShopItems")).ToList();
		// Prints at most eight exceptions, six lines each, to the test output, so a failure shows
		// where the game threw.
		foreach (var e in thrown.Take(8)) output.WriteLine(e.ToString().Split('\n').Take(6).Aggregate((a, b) => a + "\n" + b));
		Assert.Empty(thrown);
	}

	[Fact]
	public void Eradicator () {
		Eradicator player = (Eradicator)Fighter(CharacterType.Eradicator);
		Moves(player);
		EnemyBehaviour enemy = Target(player, new Vector3(5, 0, 0));
		Hits(player, enemy, () => Press("Attack"));
		// The boomerang is still out right after the hit and is back within 1.5 s.
		Assert.Equal(1, player.GetCurrBoomerangsActive());
		Host.Frames(1.5f);
		Assert.Equal(0, player.GetCurrBoomerangsActive());
		Parries(player);
		Dashes(player);
		UsesActive(player);
		// After the active is used, two throws 0.7 s apart are both out at once.
		AimAt(player, enemy.transform.position);
		Press("Attack");
		Host.Frames(0.7f);
		Press("Attack");
		Host.Frames(0.2f);
		Assert.Equal(2, player.GetCurrBoomerangsActive());
		Dies(player);
		NoExceptions();
	}

	[Fact]
	public void Slasher () {
		Slasher player = (Slasher)Fighter(CharacterType.Slasher);
		Moves(player);
		EnemyBehaviour enemy = Target(player, new Vector3(2, 0, 0));
		Hits(player, enemy, () => Press("Attack"));
		Assert.True(player.GetCurrentRage() > 0);
		Parries(player);
		Dashes(player);
		// A new target is fetched because the first enemy may have moved or died during the parry
		// and dash.
		enemy = Target(player, new Vector3(2, 0, 0));
		float hp = enemy.GetCurrentHealth();
		UsesActive(player);
		// The active must hurt the nearby enemy within 1.5 s without any attack being pressed.
		Host.Frames(1.5f);
		Assert.True(enemy.GetCurrentHealth() < hp);
		Dies(player);
		NoExceptions();
	}

	[Fact]
	public void Gunslinger () {
		Gunslinger player = (Gunslinger)Fighter(CharacterType.Gunslinger);
		Moves(player);
		EnemyBehaviour enemy = Target(player, new Vector3(5, 0, 0));
		// A 0.3 s hold for the attack and 0.5 s for the deflect. After the deflect is released,
		// the protective wall must be down again.
		Hits(player, enemy, () => Press("Attack", 0.3f));
		Parries(player, 0.5f);
		Assert.False(player.GetWall().protectiveWall.activeSelf);
		Dashes(player);
		UsesActive(player);
		// Using the active must switch on at least one turret.
		Assert.Contains(player.GetTurrets(), t => t.gameObject.activeSelf);
		Dies(player);
		NoExceptions();
	}

	[Fact]
	public void Spark () {
		Spark player = (Spark)Fighter(CharacterType.Spark);
		Moves(player);
		EnemyBehaviour enemy = Target(player, new Vector3(3, 0, 0));
		Hits(player, enemy, () => Press("Attack", 1f));
		// Listening starts after the hit, so only orbs shot from the parry on are counted.
		List<OnSparkShootOrb> shot = Heard<OnSparkShootOrb>();
		List<OnSparkGrabOrb> grabbed = Heard<OnSparkGrabOrb>();
		Parries(player);
		Assert.NotEmpty(shot);
		Host.Frames(0.5f);
		// A press 0.5 s after the parry must grab back every orb shot since, so both counts match.
		Press("Attack");
		Host.Frames(1f);
		Assert.Equal(shot.Count, grabbed.Count);
		Dashes(player);
		enemy = Target(player, new Vector3(2, 0, 0));
		float hp = enemy.GetCurrentHealth();
		UsesActive(player);
		Host.Frames(1f);
		Assert.True(enemy.GetCurrentHealth() < hp);
		Dies(player);
		NoExceptions();
	}

	[Fact]
	public void Lightfist () {
		Lightfist player = (Lightfist)Fighter(CharacterType.Lightfist);
		Moves(player);
		EnemyBehaviour enemy = Target(player, new Vector3(4, 0, 0));
		Hits(player, enemy, () => Press("Attack"));
		Parries(player);
		Dashes(player);
		UsesActive(player);
		// The active marks each enemy active in the room.
		Assert.Equal(WorldManager.Instance.GetWaveManager().GetActiveEnemies().Count, player.GetMarkedEnemiesLeft());
		Dies(player);
		NoExceptions();
	}

	[Fact]
	public void Corrupted () {
		Corrupted player = (Corrupted)Fighter(CharacterType.Corrupted);
		Moves(player);
		EnemyBehaviour enemy = Target(player, new Vector3(2.5f, 0, 0));
		Hits(player, enemy, () => Press("Attack"));
		Parries(player);
		Dashes(player);
		// Listening starts just before the active, so the single event seen is the one the active
		// raises.
		var reached = Heard<OnCorruptedActiveLevelReached>(); // an enemy's next hit takes the level back down
		UsesActive(player);
		Assert.Equal(1, Assert.Single(reached).Level);
		Dies(player);
		NoExceptions();
	}

	// ---------- The rules under them ----------

	[Fact]
	public void DashChargesComeBackAllTogetherAfterTheRegenTime () {
		// The run hub (combat false) has no enemies to hit the player or interrupt the dashes.
		PlayerBehaviour player = StartRun(CharacterType.Eradicator, false);
		List<OnPlayerDash> dashes = Heard<OnPlayerDash>();
		Press("Dash");
		Host.Frames(0.3f);
		Press("Dash");
		Host.Frames(0.3f);
		// The third press comes after both charges are spent, so it adds no dash and no event.
		Press("Dash");
		Assert.Equal(0, player.GetDashStats().currCharges);
		Assert.Equal(2, dashes.Count);
		// None are back 1.2 s after the last press, and both are back 0.6 s later. They return
		// together, not one at a time.
		Host.Frames(1.2f);
		Assert.Equal(0, player.GetDashStats().currCharges);
		Host.Frames(0.6f);
		Assert.Equal(2, player.GetDashStats().currCharges);
		// With the regen cut by 50, 1.1 s is enough, where 1.2 s was not before.
		player.ReduceDashRegen(50);
		Press("Dash");
		Host.Frames(1.1f);
		Assert.Equal(2, player.GetDashStats().currCharges);
		// While rooted, the dash press spends no charge.
		player.GetAlteredStates().ApplyRoot();
		Press("Dash");
		Assert.Equal(2, player.GetDashStats().currCharges);
		NoExceptions();
	}

	// An enemy's body reaching the player's hit box hurts the player (OnEnemyPlayerCollide).
	[Fact]
	public void AnEnemysBodyHurtsThePlayerOnContact () {
		PlayerBehaviour player = StartRun(CharacterType.Eradicator);
		List<OnEnemyPlayerCollide> collided = Game.Heard<OnEnemyPlayerCollide>();
		float hp = player.GetCurrentHealth();
		// An offset of 0.2 puts the enemy's body inside the player's hit box.
		Target(player, new Vector3(0.2f, 0, 0));
		Host.Frames(0.2f);
		Assert.NotEmpty(collided);
		Assert.True(player.GetCurrentHealth() < hp);
		NoExceptions();
	}

	[Fact]
	public void DamageMeetsTheForceFieldThenTheReductionThenInvincibility () {
		PlayerBehaviour player = StartRun(CharacterType.Slasher, false);
		List<OnPlayerHit> hits = Heard<OnPlayerHit>();
		List<OnPlayerHeal> heals = Heard<OnPlayerHeal>();
		// The field takes the whole 40-damage hit, breaks, and publishes no OnPlayerHit.
		player.GetAlteredStates().ApplyForceField(0);
		player.ForceReceiveDamage(40, false);
		Host.Frames(0.1f);
		Assert.Equal(100, player.GetCurrentHealth());
		Assert.False(player.GetAlteredStates().HasForceField);
		Assert.Empty(hits);
		// A second hit right after the field breaks still takes nothing. The 1.1 s wait then lets
		// that window pass before the reduction is tested.
		player.ForceReceiveDamage(40, false);
		Assert.Equal(100, player.GetCurrentHealth());
		Host.Frames(1.1f);
		player.ReduceDamageTaken(50);
		// With damage taken cut by 50, 45 becomes 22.5, and health reads 78 both in the value and
		// in the HUD text.
		player.ForceReceiveDamage(45, false);
		Assert.Equal(78, player.GetCurrentHealth());
		Assert.Equal("<color=#ff0d57>78</color>/100", ((TMPro.TextMeshProUGUI)Hud("healthText")).text);
		// This hit comes right after the previous one but passes true and lands: 20 halved is 10,
		// so 78 falls to 68. The hits that landed are the 45 and the 20, so two OnPlayerHit
		// events.
		player.ForceReceiveDamage(20, true);
		Host.Frames(0.1f);
		Assert.Equal(68, player.GetCurrentHealth());
		Assert.Equal(2, hits.Count);
		// Healing 200 caps at 100 and publishes one OnPlayerHeal.
		player.Heal(200);
		Host.Frames(0.1f);
		Assert.Equal(100, player.GetCurrentHealth());
		Assert.Single(heals);
		NoExceptions();
	}

	[Fact]
	public void TheReviveUpgradeBringsThePlayerBackOnce () {
		PlayerBehaviour player = StartRun(CharacterType.Gunslinger, false, (int)DNAEffect.Revive);
		Assert.True(player.HasRevive());
		player.ForceReceiveDamage(1000, true);
		Host.Frames(4f);
		// The revive brings the player back to 50 health, uses up the upgrade, and keeps the run
		// scene. The second lethal hit then loads the death scene.
		Assert.Equal(50, player.GetCurrentHealth());
		Assert.False(player.HasRevive());
		Assert.Equal(Scene.Run, Host.App.GetCurrentScene());
		player.ForceReceiveDamage(1000, true);
		Host.Frames(4f);
		Assert.Equal(Scene.Death, Host.App.GetCurrentScene());
		NoExceptions();
	}

	[Fact]
	public void TheActiveChargesByHitsToFullThenLastsItsDuration () {
		PlayerBehaviour player = StartRun(CharacterType.Eradicator, false);
		List<OnPlayerActiveReach> reached = Heard<OnPlayerActiveReach>();
		List<OnPlayerActiveFinished> finished = Heard<OnPlayerActiveFinished>();
		// Pressing before any charge does nothing.
		Press("Active");
		Assert.False(player.IsActiveAbilityEnabled());
		player.IncreaseActiveCharge(50);
		player.ChargeActive();
		// After a 50 increase, one ChargeActive fills the HUD bar to 0.15 (checked to three
		// decimals); eight in all leave the charge at 105.
		Assert.Equal(0.15f, ((UnityEngine.UI.Image)Hud("activeSkillBar")).fillAmount, 3);
		for (int i = 0; i < 7; i++) player.ChargeActive();
		Assert.Equal(105, ActiveCharge(player));
		Host.Frames(0.1f);
		Assert.Single(reached);
		Press("Active");
		Assert.True(player.IsActiveAbilityEnabled());
		// Charging while the active runs does not keep it: when the active ends, the charge is 0.
		player.ChargeActive(true);
		// The active is still on after 5.5 s and off by 6.1 s, with exactly one
		// OnPlayerActiveFinished.
		Host.Frames(5.5f);
		Assert.True(player.IsActiveAbilityEnabled());
		Host.Frames(0.6f);
		Assert.False(player.IsActiveAbilityEnabled());
		Assert.Equal(0, ActiveCharge(player));
		Assert.Single(finished);
		Assert.Equal(0, ((UnityEngine.UI.Image)Hud("activeSkillBar")).fillAmount);
		NoExceptions();
	}

	[Fact]
	public void EnemyAreasSlowPoisonAndRootThePlayer () {
		PlayerBehaviour player = StartRun(CharacterType.Lightfist, false);
		PlayerAlteredStates states = player.GetAlteredStates();
		// The slow applies while the player stands in the area and lifts within 0.1 s once the
		// area is moved away.
		DamageSource slow = Puddle(player, Effect.Slow, EffectType.OnStay);
		Host.Frames(0.1f);
		Assert.True(states.IsSlowed);
		slow.transform.position += new Vector3(10, 0, 0);
		Host.Frames(0.1f);
		Assert.False(states.IsSlowed);

		DamageSource poison = Puddle(player, Effect.Poison, EffectType.OnStay);
		// After 5.2 s in the area the player is poisoned and the HUD bar stands at about half
		// (checked to one decimal). After 5.5 s more, a trap whose name starts with "WorldPoison"
		// exists in the scene.
		Host.Frames(5.2f);
		Assert.True(states.IsPoisoned);
		Assert.Equal(0.5f, ((MoreMountains.Tools.MMProgressBar)Hud("poisonBar")).BarProgress, 1);
		Host.Frames(5.5f);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<TrapBehaviour>(), t => t.name.StartsWith("WorldPoison"));
		poison.transform.position += new Vector3(10, 0, 0);
		Host.Frames(3f);
		Assert.False(states.IsPoisoned);

		// The root applies on hit. A full-right stick held for 0.5 s leaves the position
		// unchanged, and the root lifts within 1.1 s of being applied.
		Puddle(player, Effect.Root, EffectType.OnHit);
		Host.Frames(0.1f);
		Assert.True(states.IsRooted());
		Vector3 at = player.transform.position;
		Action("Movement").SetValue(new Vector2(1, 0));
		Host.Frames(0.5f);
		Assert.Equal(at, player.transform.position);
		Host.Frames(0.6f);
		Assert.False(states.IsRooted());
		Action("Movement").Release();
		NoExceptions();
	}

	// ---------- Input ----------

	static void ToHub () {
		Game.StartNew();
		// The stage is written to the save before Play is clicked, so the start menu's Play acts
		// on stage One.
		SaveData save = Host.App.GetProgressionManager().GetDataToSave();
		save.stage = (int)GameStage.One;
		Host.App.GetProgressionManager().SaveGame();
		Host.Frames(4f);
		Host.Click(UnityEngine.Object.FindObjectOfType<StartMenu>(), "PlayButton");
		Host.Frames(2f);
	}

	/// <summary>
	/// First throws if no prompt shows this interaction.
	/// </summary>
	static UIShowKey Prompt (InputInteraction interaction) => UnityEngine.Object.FindObjectsOfType<UIShowKey>().First(k => (InputInteraction)Host.Get(k, "interaction") == interaction);

	static string PromptText (InputInteraction interaction) => ((TMPro.TextMeshProUGUI)Host.Get(Prompt(interaction), "keyUItext")).text;

	[Fact]
	public void InputMapsSwitchAndTheSchemeFollowsTheDevice () {
		ToHub();
		InputManager input = Host.App.GetInputManager();
		List<OnInputMapSwitched> switched = Heard<OnInputMapSwitched>();
		List<OnInputChanged> changed = Heard<OnInputChanged>();
		// Listening starts before the switch, so the events seen are the ones this test causes.
		input.SwitchInputMap("Menu");
		Host.Frames(0.1f);
		Assert.True(input.IsInputMapEnabled("Menu"));
		Assert.True(input.GetInputMap("Menu").enabled);
		Assert.False(input.GetInputMap("Game").enabled);
		Assert.Equal("Menu", switched.Last().NewInputMap);

		pad = InputSystem.AddDevice<Gamepad>();
		UnityEngine.Input.SetAxis("Controller Horizontal", 1);
		Host.Frames(0.1f);
		UnityEngine.Input.SetAxis("Controller Horizontal", 0);
		Assert.True(input.UsingController());
		Assert.Equal("Gamepad", input.GetPlayerInput().currentControlScheme);
		Assert.True(((UnityEngine.UI.Image)Host.Get(Prompt(InputInteraction.MoveUp), "controllerImage")).gameObject.activeSelf);

		// A keyboard key after the gamepad switches the scheme back, and the prompt shows the
		// key's text again.
		UnityEngine.Input.SetKey(KeyCode.W, true);
		Host.Frames(0.1f);
		UnityEngine.Input.SetKey(KeyCode.W, false);
		Assert.False(input.UsingController());
		Assert.Equal("Keyboard", input.GetPlayerInput().currentControlScheme);
		Assert.Equal("W", PromptText(InputInteraction.MoveUp));
		UnityEngine.Input.SetAxis("Controller Horizontal", 1);
		Host.Frames(0.1f);
		Assert.True(input.UsingController());
		// One OnInputChanged per device change, in order: gamepad, keyboard, gamepad.
		Assert.Equal(new[] { InputType.Controller, InputType.MouseKeyboard, InputType.Controller }, changed.Select(c => c.NewInputType));
		NoExceptions();
	}

	[Fact]
	public void KeysRebindFromTheControlsScreenAndResetAll () {
		ToHub();
		InputManager input = Host.App.GetInputManager();
		KeyBinder up = UnityEngine.Object.FindObjectsOfType<KeyBinder>().First(k => (InputInteraction)Host.Get(k, "interaction") == InputInteraction.MoveUp);
		List<OnKeyRebindStarted> started = Heard<OnKeyRebindStarted>();
		up.GetButton().onClick.Invoke();
		Host.Frames(0.1f);
		Assert.Single(started);
		// Completes the rebind started by the button with the up-arrow key.
		UnityEngine.InputSystem.InputActionRebindingExtensions.RebindingOperation.inProgress.Press("<Keyboard>/upArrow");
		Host.Frames(0.1f);
		InputAction movement = input.GetInputMap("Game").FindAction("Movement");
		// The rebind lands on binding 0 of Movement, the MoveUp part. It is written to the
		// "rebinds" player pref, which the reset then clears.
		Assert.Equal("<Keyboard>/upArrow", movement.bindings[0].effectivePath);
		Assert.Equal("arrowUp", PromptText(InputInteraction.MoveUp));
		Assert.Contains("upArrow", PlayerPrefs.GetString("rebinds"));

		Host.Click(UnityEngine.Object.FindObjectOfType<SettingsMenu>(), "ResetBindings");
		Host.Frames(0.1f);
		Assert.Equal("<Keyboard>/w", movement.bindings[0].effectivePath);
		Assert.Equal("W", PromptText(InputInteraction.MoveUp));
		Assert.DoesNotContain("upArrow", PlayerPrefs.GetString("rebinds"));
		NoExceptions();
	}

	[Fact]
	public void PromptsShowTheKeysReboundBeforeARestart () {
		ToHub();
		InputAction movement = Host.App.GetInputManager().GetInputMap("Game").FindAction("Movement");
		movement.ApplyBindingOverride(0, "<Keyboard>/i"); // MoveUp
		movement.ApplyBindingOverride(3, "<Keyboard>/l"); // MoveRight
		Host.App.GetInputManager().SaveRebinds();
		// Restart, unlike StartNew, keeps the same save folder, so the rebinds saved above are
		// loaded again.
		Game.Restart();
		Host.Frames(4f);
		Host.Click(UnityEngine.Object.FindObjectOfType<StartMenu>(), "PlayButton");
		Host.Frames(2f);
		Assert.Equal(("I", "L"), (PromptText(InputInteraction.MoveUp), PromptText(InputInteraction.MoveRight)));
		NoExceptions();
	}

	// A fruit in the room, deflected toward an enemy: it flies, bursts on the enemy and the explosion hurts it;
	// the fruit shows again after its cooldown.
	[Fact]
	public void ADeflectedFruitExplodesOnTheEnemy () {
		PlayerBehaviour player = StartRun(CharacterType.Eradicator);
		EnemyBehaviour enemy = Target(player, new Vector3(6, 0, 0));
		// The fruit is placed 1 unit from the player and the enemy 6 units away, so the deflect
		// sends the fruit toward the enemy.
		FruitDeflectable fruit = UnityEngine.Object.Instantiate(EngineHost.Prefab("Tree", go => Host.FruitDeflectable(go)), player.transform.position + new Vector3(1, 0, 0), Quaternion.identity).GetComponentInChildren<FruitDeflectable>();
		AreaBehaviour explosion = (AreaBehaviour)Host.Get(fruit, "explosion");
		List<OnDamageSourceEnemyCollide> hits = Heard<OnDamageSourceEnemyCollide>();
		float hp = enemy.GetCurrentHealth();
		Host.Frames(0.1f);
		AimAt(player, enemy.transform.position);
		Press("Deflect");
		Host.Frames(1f);
		// The hit must come from the fruit's own explosion, not from the fruit.
		Assert.Contains(hits, h => h.DamageSource == explosion);
		Assert.True(enemy.GetCurrentHealth() < hp);
		// The mesh stays hidden until the fruit's cooldown has passed.
		Assert.False(((GameObject)Host.Get(fruit, "mesh")).activeSelf);
		Host.Frames((float)Host.Get(fruit, "cooldown"));
		Assert.True(((GameObject)Host.Get(fruit, "mesh")).activeSelf);
		NoExceptions();
	}

	[Fact]
	public void AHitRumblesTheGamepad () {
		PlayerBehaviour player = StartRun(CharacterType.Spark, false);
		// pad was added by StartRun; vibration must be on for the hit to reach it.
		Host.App.GetInputManager().EnableVibration(true);
		player.ForceReceiveDamage(10, true);
		Host.Frames(0.1f);
		// The hit sets the low-frequency motor to full within 0.1 s, and the high-frequency motor
		// is at 0 0.3 s later.
		Assert.Equal(1, pad.lowFrequencyMotorSpeed);
		Host.Frames(0.3f);
		Assert.Equal(0, pad.highFrequencyMotorSpeed);
		NoExceptions();
	}
}
