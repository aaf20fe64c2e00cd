/*
 * Checks that progression and control rebinds written in one boot are read back after
 * Game.Restart, and that the cells and research counters follow their spending and level-up rules.
 * Each test begins with Game.StartNew. Tests that restart fetch the managers from Host.App again
 * after the restart rather than reusing the reference from before it.
 */
using Dorradex.Managers;
using DorradexExample;
using UnityEngine;
using Xunit;

public class SaveTests {
	[Fact]
	public void ProgressIsKeptAcrossTwoBoots () {
		Game.StartNew();
		ProgressionManager progression = Host.App.GetProgressionManager();
		Assert.Equal(GameStage.Zero, progression.GetGameStage());
		Assert.False(progression.IsCharacterUnlocked(CharacterType.Slasher));
		// DNA is written straight into the save data. 500 minus the 120 used leaves the 380
		// checked after the restart.
		progression.GetDataToSave().dnaCurrency = 500;
		progression.UseDNA(120);
		progression.UnlockCharacter(CharacterType.Slasher);
		// The upgrade is unlocked by publishing the purchase event, not by a direct call. The
		// frames that follow run before the restart.
		Host.App.GetEventManager().Publish(new OnUpgradePurchased(4));
		Host.Frames(0.1f);

		Game.Restart();
		progression = Host.App.GetProgressionManager();
		Assert.Equal(380, progression.GetTotalDNA());
		Assert.True(progression.IsCharacterUnlocked(CharacterType.Slasher));
		Assert.True(progression.IsUpgradeUnlocked(4));
		Assert.Empty(EngineHost.Exceptions);
	}

	// A key rebound and saved (as the controls screen does) is still bound after a restart.
	[Fact]
	public void RebindsAreKeptAcrossTwoBoots () {
		Game.StartNew();
		UnityEngine.InputSystem.InputAction movement = Host.App.GetInputManager().GetInputMap("Game").FindAction("Movement");
		movement.ApplyBindingOverride(2, "<Keyboard>/j"); // MoveLeft
		Host.App.GetInputManager().SaveRebinds();

		Game.Restart();
		movement = Host.App.GetInputManager().GetInputMap("Game").FindAction("Movement");
		Assert.Equal("<Keyboard>/j", movement.bindings[2].effectivePath);
		// Binding 0 keeps its default path, so only the overridden binding changed.
		Assert.Equal("<Keyboard>/w", movement.bindings[0].effectivePath);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void SpendCellsRefusesWhenShort () {
		Game.StartNew();
		ProgressionManager progression = Host.App.GetProgressionManager();
		progression.EarnCells(50);
		// 80 is more than the 50 held, so the spend is refused and the balance stays at 50. The 30
		// that follows fits and leaves 20.
		Assert.False(progression.SpendCells(80));
		Assert.Equal(50, progression.GetCells());
		Assert.True(progression.SpendCells(30));
		Assert.Equal(20, progression.GetCells());
	}

	[Fact]
	public void ResearchPointsLevelUpThroughTheQueue () {
		Game.StartNew();
		ProgressionManager progression = Host.App.GetProgressionManager();
		int firstLevel = progression.GetNextLevelResearchPoints();
		// Setting refundResearch to exactly the next level's cost makes LevelUpResearchLevel
		// report a single level. IncreaseResearchLevel then brings the research level to 1.
		progression.GetDataToSave().refundResearch = firstLevel;
		var levels = progression.LevelUpResearchLevel();
		Assert.Single(levels);
		progression.IncreaseResearchLevel();
		Assert.Equal(1, progression.GetResearchLevel());
	}
}
