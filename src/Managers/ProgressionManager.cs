using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dorradex.Managers {

    public class ProgressionManager : MonoBehaviour {
        private const string SaveFileName = "SaveData";
        private const int MaxVirusStrainLvl = 5; // top strain level, as FinalBossRoomController checks it

        private BinarySaver<SaveData> saver;
        private SaveData save;
        private IEventBus eventBus;
        private StatsManager stats;
        private DnaUpgrades dnaUpgrades;
        private Challenges challenges;

        private int cells;
        private int survivalScore;
        private bool currentRunCompleted;
        private GameStage currentStageCompleted;

        public int NumberOfRuns => save.gameStats.runs;

        #region INIT
        public void InitializeManager () {
            stats = AppController.Instance.GetStatsManager();
            eventBus = AppController.Instance.GetEventManager();

            saver = new BinarySaver<SaveData>(SaveFileName);
            save = saver.LoadData();
            if (save.saveDate == default) NewSave();
            else saver.SaveBackUpData(save);
            if (CheckRunSaved()) cells = save.runSaveData.cells;

            eventBus.Subscribe<OnRunStarted>(OnRunStarted);
            eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
            eventBus.Subscribe<OnUpgradePurchased>(OnUpgradePurchased);
            eventBus.Subscribe<OnRoomFinished>(OnRoomFinished);
            eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
            eventBus.Subscribe<OnBossBattleFinished>(OnBossBattleFinished);
            eventBus.Subscribe<OnSkillEquipped>(OnSkillEquipped);

            dnaUpgrades = GetComponentInChildren<DnaUpgrades>();
            challenges = GetComponentInChildren<Challenges>();
            dnaUpgrades.Init();
            challenges.Init();
        }

        private void NewSave () {
            save = new SaveData();
            save.stage = (int)GameStage.Zero;
            save.gameStats = new GameStats();
            for (int i = 0; i < save.progressionChallenges.Length; i++) save.progressionChallenges[i] = new ProgressionChallenge();
            SaveGame();
        }
        #endregion

        #region GAME STAGE
        public GameStage GetGameStage () => (GameStage)save.stage;
        public GameStage GetCurrentStageCompleted () => currentStageCompleted;
        public bool GetCurrentRunCompleted () => currentRunCompleted;
        public GameStats GetRunStats () => save.gameStats;
        #endregion

        #region CURRENCIES
        public int GetCells () => cells;
        public void EarnCells (int amount) { cells += amount; UpdateHud(); }

        public bool SpendCells (int amount) {
            if (amount > cells) return false;
            cells -= amount;
            UpdateHud();
            eventBus.Publish(new OnCellsSpent(amount));
            return true;
        }

        public int GetRunDNA () => save.refundDNA;
        public void EarnRunDNA (int amount) { save.refundDNA += amount; UpdateHud(); }

        // The run's HUD shows its cells and DNA
        private void UpdateHud () {
            if (AppController.Instance.GetCurrentScene() == Scene.Run) RunManager.Instance.GetUIManager().GetHudUI().UpdateCurrencies();
        }
        public int GetTotalDNA () => save.dnaCurrency;

        public void UseDNA (int amount) {
            save.dnaCurrency -= amount;
            eventBus.Publish(new OnDnaSpent(amount, save.dnaCurrency, save.refundDNA));
            SaveGame();
        }

        // The reward of a finished room; the samples (ParticlesDNA) credit it to the run
        public int GetCurrencyQuantity (CurrencyType currency, RoomType room, int worldsCompleted) {
            var reward = RoomReward(room);
            if (reward == null) return 0;
            List<int> values = currency == CurrencyType.Cells ? reward.cells : reward.dna;
            return values[Mathf.Min(worldsCompleted, values.Count - 1)];
        }

        private GeneralLibrary.RoomRewardData RoomReward (RoomType room) => stats.GetGeneralLibrary().roomRewards.Find(r => r.room == room);

        public void ClearRunRewards () {
            save.refundDNA = 0;
            save.refundResearch = 0;
            SaveGame();
        }
        #endregion

        #region RESEARCH
        private List<int> ResearchLevels => stats.GetUnlocksLibrary().researchLevels;

        public int GetResearchLevel () => save.researchLevel;
        public int GetResearchMaxLevel () => ResearchLevels.Count;
        public bool IsResearchMaxLevel () => save.researchLevel >= GetResearchMaxLevel();
        public string GetResearchLevelString () => save.researchLevel.ToString();
        public int GetResearchPointsReferentToLevel () => save.researchPoints - PointsToReachLevel(save.researchLevel);
        public int GetNextLevelResearchPoints () => ResearchLevels[Mathf.Min(save.researchLevel, GetResearchMaxLevel() - 1)];

        public float GetNextResearchLevelPercentage (bool withoutRunPoints = false) {
            if (IsResearchMaxLevel()) return 1f;
            int points = GetResearchPointsReferentToLevel() + (withoutRunPoints ? 0 : save.refundResearch);
            return Mathf.Clamp01((float)points / GetNextLevelResearchPoints());
        }

        public void IncreaseRunResearchPoints (RoomType room) {
            var reward = RoomReward(room);
            if (reward != null) save.refundResearch += reward.research;
        }

        // Banks the run's research points and returns the levels they reach, to be taken one by one with IncreaseResearchLevel
        public Queue<int> LevelUpResearchLevel () {
            save.researchPoints += save.refundResearch;
            save.refundResearch = 0;
            Queue<int> levels = new Queue<int>();
            for (int level = save.researchLevel + 1; level <= GetResearchMaxLevel() && save.researchPoints >= PointsToReachLevel(level); level++) {
                levels.Enqueue(level);
            }
            SaveGame();
            return levels;
        }

        public void IncreaseResearchLevel () {
            if (IsResearchMaxLevel()) return;
            save.researchLevel++;
            if (IsResearchMaxLevel()) eventBus.Publish(new OnMaxResearchReached());
            SaveGame();
        }

        public Tuple<int, SkillType> GetResearchRewardForLevel (int level) {
            return new Tuple<int, SkillType>(stats.GetUnlocksLibrary().researchRewards[level - 1], SkillType.Mutation);
        }

        private int PointsToReachLevel (int level) {
            int points = 0;
            for (int i = 0; i < level && i < ResearchLevels.Count; i++) points += ResearchLevels[i];
            return points;
        }
        #endregion

        #region UNLOCKS
        // Characters and skills that a challenge or a research level unlocks are locked until then; the rest are free
        public bool IsCharacterUnlocked (CharacterType character) {
            return save.characters[(int)character, 0] == 1 || !IsChallengeUnlock(UnlockType.Character, (int)character);
        }

        public void UnlockCharacter (CharacterType character) {
            save.characters[(int)character, 0] = 1;
            eventBus.Publish(new OnCharacterUnlocked());
            SaveGame();
        }

        public bool HasAnySkinUnlocked (CharacterType character) {
            for (int skin = 1; skin < save.characters.GetLength(1); skin++) {
                if (save.characters[(int)character, skin] == 1) return true;
            }
            return false;
        }

        public bool IsCharacterSkinUnlocked (CharacterType character, int skin) {
            return skin == 0 ? IsCharacterUnlocked(character) : save.characters[(int)character, skin] == 1;
        }

        public void UnlockCharacterSkin (CharacterType character, int skin) {
            save.characters[(int)character, skin] = 1;
            SaveGame();
        }

        public bool IsSkillUnlocked (SkillType type, int id) {
            if (GetSkillUnlocks(type)[id] == 1) return true;
            if (type == SkillType.Specimen) return !IsChallengeUnlock(UnlockType.SpecimenSkill, id);
            if (type == SkillType.Essence) return !IsChallengeUnlock(UnlockType.Essence, id);
            return !stats.GetUnlocksLibrary().researchRewards.Contains(id);
        }

        public void UnlockSkill (SkillType type, int id, bool saveGame) {
            GetSkillUnlocks(type)[id] = 1;
            if (saveGame) SaveGame();
        }

        public List<int> GetUnlockedSkills (SkillType type) {
            DataLibrary data = stats.GetDataLibrary();
            List<SkillData> skills = type == SkillType.Specimen ? data.specimenSkills : type == SkillType.Essence ? data.essenceSkills : data.neutralSkills;
            List<int> ids = new List<int>();
            foreach (SkillData skill in skills) {
                if (IsSkillUnlocked(type, skill.id)) ids.Add(skill.id);
            }
            return ids;
        }

        private int[] GetSkillUnlocks (SkillType type) {
            if (type == SkillType.Specimen) return save.specimenSkills;
            if (type == SkillType.Essence) return save.essences;
            return save.neutralSkills;
        }

        private bool IsChallengeUnlock (UnlockType type, int unlock) {
            foreach (ChallengeData challenge in stats.GetUnlocksLibrary().challenges) {
                if (challenge.type == type && challenge.unlock == unlock) return true;
            }
            return false;
        }
        #endregion

        #region DNA UPGRADES
        public DnaUpgrades GetDnaUpgrades () => dnaUpgrades;
        public bool IsUpgradeUnlocked (int id) => save.upgrades[id] > 0;
        public bool IsUpgradeEquipped (int id) => save.enhancementsEquipped[id] == 1;

        public List<int> LoadEquippedUpgrades () {
            List<int> ids = new List<int>();
            for (int i = 0; i < save.enhancementsEquipped.Length; i++) {
                if (save.enhancementsEquipped[i] == 1) ids.Add(i);
            }
            return ids;
        }

        public void SaveEquippedUpgrades (List<int> ids) {
            for (int i = 0; i < save.enhancementsEquipped.Length; i++) save.enhancementsEquipped[i] = ids.Contains(i) ? 1 : 0;
            SaveGame();
        }
        #endregion

        #region PROFICIENCY, NARRATIVE, VIRUS STRAIN, SURVIVAL
        public int GetProficiencyLvl (CharacterType character) => save.proficiencyLvls[(int)character];

        // A completed run raises the character's proficiency, up to the number of its proficiencies
        public bool IncreaseProficiencyLvl () {
            CharacterType character = AppController.Instance.GetSceneCharacter();
            int maxLvl = 0;
            foreach (ProficiencySO proficiency in Resources.LoadAll<ProficiencySO>("Late Game/Proficiency")) {
                if (proficiency.character == character) maxLvl++;
            }
            if (!currentRunCompleted || save.proficiencyLvls[(int)character] >= maxLvl) return false;

            save.proficiencyLvls[(int)character]++;
            if (save.proficiencyLvls[(int)character] == maxLvl) challenges.CompleteMaxProficiency(character);
            SaveGame();
            return true;
        }

        public bool IsNarrativeShown (int id) => save.narrativeVars[id] == 1;

        public void SetNarrativeToShown (int id) {
            save.narrativeVars[id] = 1;
            SaveGame();
        }

        public int GetVirusStrainLvl () => save.virusStrainLvl;

        public void SaveSurvivalScore (int score) { survivalScore = score; }
        public int GetSurvivalScore () => survivalScore;
        #endregion

        #region DIFFICULTY
        public float GetDifficultyProgression (string key) => GetCurrentWorldValue(stats.GetGeneralLibrary().difficultyProgression.Find(v => v.key == key)?.values);
        public int GetTreeMapValuesOnCurrentWorld (string key) => (int)GetCurrentWorldValue(stats.GetGeneralLibrary().treeMapValues.Find(v => v.key == key)?.values);

        // Values by world: the entry for the worlds completed in this run, the last one past its end
        private float GetCurrentWorldValue (List<float> values) {
            return values == null ? 0 : values[Mathf.Min(RunManager.Instance.GetWorldsCompleted(), values.Count - 1)];
        }
        #endregion

        #region RUN SAVE
        public bool CheckRunSaved () => save.runSaveData != null;
        public RunSaveData GetRunSaveData () => save.runSaveData;

        public void ResetRunSaveData () {
            save.runSaveData = null;
            SaveGame();
        }

        public void SaveRunData () {
            RunManager run = RunManager.Instance;
            DnaBoardManager board = run.GetDnaBoardManager();
            VirusStrainsManager virusStrains = run.GetVirusStrainsManager();
            PlayerBehaviour player = run.GetActivePlayer();
            RunSaveData old = save.runSaveData;

            RunSaveData data = new RunSaveData();
            data.currentWorld = AppController.Instance.GetCurrentAdditiveScene();
            data.listWorldCompleted = run.GetWorldsCompletedList().Copy();
            data.worldsCompleted = run.GetWorldsCompleted();
            data.nodesCompleted = run.GetNodesCompleted();
            data.runTime = run.GetRunTimerInSeconds();
            data.cells = cells;
            data.virusStrainLvl = AppController.Instance.GetSelectedVirusStrainLvl();
            data.totalMaxHealthRed = virusStrains.TotalMaxHealthRed;
            data.virusStrains = virusStrains.GetInstancedVirusStrainIds();
            data.skills = board.SaveInventories();
            data.attackLevel = board.GetAttributeLevel(MutationFamily.Damage);
            data.deflectLevel = board.GetAttributeLevel(MutationFamily.Deflect);
            data.healthLevel = board.GetAttributeLevel(MutationFamily.Support);
            data.revive = player.HasRevive();
            data.currentHealth = player.GetCurrentHealth();
            data.corruptedActiveLvl = player is Corrupted corrupted ? corrupted.GetActiveLvl() : 0;

            // The tree map is kept only while its world is shown; a world not yet drawn keeps the map saved for it
            TreeMapNode node = run.GetTreeMapManager().GetCurrentNode();
            if (node != null && node.gameObject.activeInHierarchy) {
                data.currentNodeId = node.GetId();
                data.treeMap = run.GetTreeMapManager().SaveCurrentTreeMap();
            } else if (old != null && old.currentWorld == data.currentWorld && old.worldsCompleted == data.worldsCompleted) {
                data.currentNodeId = old.currentNodeId;
                data.treeMap = old.treeMap;
            } else {
                data.treeMap = new List<TreeNodeSaveData>();
            }

            save.runSaveData = data;
            SaveGame();
        }
        #endregion

        #region SAVE
        public Challenges GetChallenges () => challenges;
        public string GetUserDataId () => SystemInfo.deviceUniqueIdentifier;
        public SaveData GetDataToSave () => save;

        public void SaveGame () {
            save.saveDate = DateTime.Now;
            saver.SaveData(save);
        }
        #endregion

        #region EVENTS
        private void OnRunStarted (OnRunStarted eventData) {
            if (CheckRunSaved()) return;
            cells = 0;
            save.refundDNA = 0;
            save.refundResearch = 0;
            save.gameStats = new GameStats { runs = save.gameStats.runs };
            UpdateHud();
        }

        private void OnRunCompleted (OnRunCompleted eventData) {
            currentRunCompleted = !eventData.PlayerIsDead;
            currentStageCompleted = eventData.gameStage;

            if (currentRunCompleted && eventData.gameStage == GameStage.Zero) {
                save.stage = (int)GameStage.One;
            } else if (currentRunCompleted && eventData.gameStage == GameStage.One) {
                save.stage = (int)GameStage.Two;
            } else if (currentRunCompleted && eventData.gameStage == GameStage.Two) {
                int strainLvl = AppController.Instance.GetSelectedVirusStrainLvl();
                if (strainLvl >= save.virusStrainLvl && strainLvl < MaxVirusStrainLvl) save.virusStrainLvl = strainLvl + 1;
            }

            save.gameStats.timePlayed = eventData.GetTimeInSeconds();
            save.gameStats.runs++;
            save.dnaCurrency += save.refundDNA;
            save.runSaveData = null;
            SaveGame();
        }

        private void OnUpgradePurchased (OnUpgradePurchased eventData) {
            save.upgrades[eventData.Id] = 1;
            SaveGame();
            eventBus.Publish(new OnUpgradeUnlocked(eventData.Id));
        }

        private void OnRoomFinished (OnRoomFinished eventData) {
            save.gameStats.roomsCleared++;
            IncreaseRunResearchPoints(eventData.Room.GetRoomType());
        }

        private void OnEnemyDeath (OnEnemyDeath eventData) => save.gameStats.enemiesKilled++;
        private void OnBossBattleFinished (OnBossBattleFinished eventData) => save.gameStats.bossesKilled++;

        private void OnSkillEquipped (OnSkillEquipped eventData) {
            if (eventData.PlacementOption == SkillPlacementOption.Add) save.gameStats.mutationsAcquired++;
        }
        #endregion
    }
}
