/*
 * Drives the end-of-run screen. On enable it fills the run statistics, then a coroutine shows a
 * proficiency level-up panel when one applies and afterwards fades in the summary. In Standard
 * mode the summary animates the research bar through each gained level, then walks a queue of
 * newly reached levels and shows one unlock panel per click. There the continue buttons appear
 * only once that queue is empty; in other modes they appear at once. In Survival the score texts
 * are completed by leaderboard events, and controller focus follows the current sub-screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using MoreMountains.Feedbacks;
using UnityEngine.UI;
using Dorradex.Managers;
using UnityEngine.InputSystem;

using Localization;

public class DeathUIController : UIMainScreen
{
    /// <summary>
    /// Tracks the focused sub-screen; only Summary gets handling, in OnInputChanged, and NoScreen
    /// is set when the screen is disabled.
    /// </summary>
    private enum DeathScreen
    {
        Summary,
        Promo,
        Message,
        NoScreen
    }

    private DeathScreen currentScreen;
    private ProgressionManager progression;
    private GameStats runStats;
    /// <summary>
    /// Levels reached this run, assigned only in UpdateResearchData and dequeued one at a time by
    /// TriggerNewResearchUnlocks, which therefore expects UpdateResearchData to have run first.
    /// </summary>
    private Queue<int> newResearchLevels;
    /// <summary>
    /// Set in Start; UpdateRunData reads this field rather than AppController to decide whether to
    /// show survival scores and request leaderboards.
    /// </summary>
    private GameMode gameMode;

    /// <summary>
    /// Start toggles both lists from the game mode, so in a mode that is neither Survival nor
    /// Standard both lists are hidden.
    /// </summary>
    [Header("ASSETS")]
    [SerializeField]
    private List<GameObject> survivalInfo;
    [SerializeField]
    private List<GameObject> standardInfo;

    [Header("SUMMARY")]
    [SerializeField]
    private CanvasGroup summaryScreen;
    [SerializeField]
    private GameObject summaryFirstElement;
    [SerializeField]
    private Button continueButton;
    [SerializeField]
    private Button quickRestartButton;

    [Header("RESEARCH")]
    [SerializeField]
    private TextMeshProUGUI researchLevelNum;
    [SerializeField]
    private TextMeshProUGUI researchLevelExpNum;
    [SerializeField]
    private Image researchLevelBar;
    [SerializeField]
    private Image researchNextRewardIcon;
    [SerializeField]
    private List<Image> researchNextRewardColors;
    [SerializeField]
    private CanvasGroup researchUnlockScreen;
    [SerializeField]
    private Image researchUnlockImage;
    [SerializeField]
    private List<Image> researchUnlockColor;
    [SerializeField]
    private LocalizeTM researchUnlockTitle;
    [SerializeField]
    private LocalizeTM researchUnlockDescription;
    [SerializeField]
    private Button researchUnlockButton;
    [SerializeField]
    private CanvasGroup rewardCanvasGroup;
    [SerializeField]
    private Animator rewardCanvasAnim;

    private const float ResearchBarSpeed = 1f;
    /// <summary>
    /// Steps per level in ResearchBarAnimation; 50 steps of 0.02 fill add up to one full bar.
    /// </summary>
    private const float ResearchBarIntervals = 50f;

    [Header("DATA")]
    [SerializeField]
    private TextMeshProUGUI genericDNA;
    [SerializeField]
    private LocalizeTM charName;
    [SerializeField]
    private TextMeshProUGUI duration;
    [SerializeField]
    private TextMeshProUGUI runs;
    [SerializeField]
    private TextMeshProUGUI threats;
    [SerializeField]
    private TextMeshProUGUI letalThreats;
    [SerializeField]
    private TextMeshProUGUI mutations;
    [SerializeField]
    private TextMeshProUGUI areas;

    [Header("SURVIVAL")]
    [SerializeField]
    private TextMeshProUGUI score;
    [SerializeField]
    private TextMeshProUGUI historicScore;
    [SerializeField]
    private TextMeshProUGUI monthlyScore;
    [SerializeField]
    private TextMeshProUGUI weeklyScore;

    [Header("PROFICIENCY")]
    [SerializeField]
    private CanvasGroup proficiencyScreen;
    [SerializeField]
    private LocalizeTM characterNameText;
    [SerializeField]
    private TextMeshProUGUI proficiencyLevelText;
    [SerializeField]
    private MMFeedbacks levelupFeedback;

    private AudioEntity audioEntity;

    protected override void Awake()
    {
        base.Awake();

        audioEntity = GetComponent<AudioEntity>();

        progression = AppController.Instance.GetProgressionManager();

        // Both buttons stay hidden until ActivateContinueButtons runs, so the player cannot leave
        // before the flow (and in Standard mode the unlock queue) has finished.
        continueButton.gameObject.SetActive(false);
        quickRestartButton.gameObject.SetActive(false);

        // Each click on the unlock panel's button shows the next queued unlock, or closes the
        // panel when none remain.
        researchUnlockButton.onClick.AddListener(TriggerNewResearchUnlocks);

        // Leaderboard replies arrive as events after UpdateRunData requests them; the subscription
        // is dropped in OnScreenDisabled.
        eventBus.Subscribe<OnLeaderboardGet>(OnLeaderboardGet);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
    }

    // Start is called before the first frame update
    void Start()
    {
        gameMode = AppController.Instance.GetGameMode();

        foreach (GameObject go in survivalInfo) {
            go.SetActive(gameMode == GameMode.Survival);
        }

        foreach (GameObject go in standardInfo) {
            go.SetActive(gameMode == GameMode.Standard);
        }

        EnableScreen(interactable: true);
    }

    protected override void OnScreenEnabled()
    {
        base.OnScreenEnabled();

        UpdateRunData();


        // Standard mode sets the research bar to its starting state here and animates it later
        // from OpenDeathSummary; every other mode has no research step, so its continue buttons
        // are shown straight away.
        if (AppController.Instance.GetGameMode() == GameMode.Standard) {
            InitResearchData();
        } else {
            ActivateContinueButtons();

        }

        StartCoroutine(DeathScreenFlow());
    }

    protected override void OnScreenDisabled()
    {
        base.OnScreenDisabled();

        currentScreen = DeathScreen.NoScreen;

        eventBus.Unsubscribe<OnLeaderboardGet>(OnLeaderboardGet);
    }

    /// <summary>
    /// Left empty, so the cancel input does nothing on this screen.
    /// </summary>
    protected override void Cancel(InputAction.CallbackContext obj)
    {

    }

    private IEnumerator DeathScreenFlow()
    {
        // After the 0.3 s pause, the nested coroutine blocks until the proficiency sequence ends:
        // about five seconds when a level is gained, immediate otherwise.
        yield return new WaitForSeconds(0.3f);

        yield return StartCoroutine(OpenProficiencyScreen());

        OpenDeathSummary();
    }

    public void OpenDeathSummary()
    {
        // Only Standard mode has research progress; this starts the bar animation, which in turn
        // opens the unlock panels.
        if (AppController.Instance.GetGameMode() == GameMode.Standard) {
            UpdateResearchData();
        }

        AppController.Instance.GetInputManager().SwitchInputMap("Menu");

        AppController.Instance.FadeScreen(summaryScreen, 1, 0.5f, interactable: true);

        currentScreen = DeathScreen.Summary;

        // With a controller a first element is selected for navigation; with other input nothing
        // is preselected here.
        if (AppController.Instance.GetInputManager().UsingController()) {
            AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(summaryFirstElement);
        }
    }

    private void UpdateRunData()
    {
        runStats = AppController.Instance.GetProgressionManager().GetRunStats();

        // Builds the key from the lowercased enum name, so a character value Foo gives
        // characters_foo_name.
        charName.SetLocalizationKey("characters_" + AppController.Instance.GetSceneCharacter().ToString().ToLower() + "_name");

        runs.text = GetNumberMerged(AppController.Instance.GetProgressionManager().NumberOfRuns);

        threats.text = GetNumberMerged(runStats.enemiesKilled);
        letalThreats.text = GetNumberMerged(runStats.bossesKilled);
        mutations.text = GetNumberMerged(runStats.mutationsAcquired);
        areas.text = GetNumberMerged(runStats.roomsCleared);

        if (gameMode == GameMode.Survival) {
            // The local score is shown at once and doubles as the historic value until a reply
            // arrives; the three requests are answered through OnLeaderboardGet.
            PlayfabManager pfManager = AppController.Instance.GetPlayfabManager();
            score.text = AppController.Instance.GetProgressionManager().GetSurvivalScore().ToString();
            historicScore.text = score.text;
            pfManager.GetLeaderboardAroundPlayer(1, LeaderboardType.Historic);
            pfManager.GetLeaderboardAroundPlayer(1, LeaderboardType.Weekly);
            pfManager.GetLeaderboardAroundPlayer(1, LeaderboardType.Monthly);
        }

        // Time played calculation
        float timePlayed = runStats.timePlayed;
        // Splits seconds into h:m:s; for 3725.4 s: hours 1, minutes floor(125.4/60) = 2, seconds
        // floor(5.4) = 5, shown as 01:02:05.
        int hours = Mathf.FloorToInt(timePlayed / 3600);
        int minutes = Mathf.FloorToInt((timePlayed - (hours * 3600)) / 60);
        int seconds = Mathf.FloorToInt((timePlayed - ((hours * 3600) + (minutes * 60))));
        string stringHours = hours < 10 ? "0" + hours : hours.ToString();
        string stringMinutes = minutes < 10 ? "0" + minutes : minutes.ToString();
        string stringSeconds = seconds < 10 ? "0" + seconds : seconds.ToString();

        // Zero hours and zero minutes are wrapped in a color tag so they are drawn in a different
        // color from the other fields.
        if (hours == 0) {
            stringHours = "<color=#292B3C>" + stringHours + "</color>";
        }

        if (minutes == 0) {
            stringMinutes = "<color=#292B3C>" + stringMinutes + "</color>";
        }

        // The mspace tag makes TextMeshPro give every character the same width.
        duration.text = "<mspace=0.65em>" + stringHours + ":" + stringMinutes + ":" + stringSeconds;

        int dna = AppController.Instance.GetProgressionManager().GetRunDNA();

        genericDNA.text = dna.ToString();
    }

    public void OnLeaderboardGet(OnLeaderboardGet eventData)
    {
        // Empty replies are ignored and leave the previous text, so the historic field keeps the
        // local score set in UpdateRunData.
        if (eventData.Entries.Count <= 0) return;

        if (eventData.LeaderboardType == LeaderboardType.Weekly) {
            weeklyScore.text = GetNumberMerged(eventData.Entries[0].StatValue);
        } else if (eventData.LeaderboardType == LeaderboardType.Monthly) {
            monthlyScore.text = GetNumberMerged(eventData.Entries[0].StatValue);
        } else if (eventData.LeaderboardType == LeaderboardType.Historic) {
            historicScore.text = GetNumberMerged(eventData.Entries[0].StatValue);
        }
    }

    private string GetNumberMerged(int num)
    {
        return "<mspace=0.65em>" + IStringExtension.MergeStrings("000000", num.ToString(), "FFFFFF");
    }

    private void InitResearchData()
    {
        researchLevelNum.text = progression.GetResearchLevelString();

        researchLevelBar.fillAmount = progression.GetNextResearchLevelPercentage(true);

        SetNextResearchUnlock(progression.GetResearchLevel());

        // Adjust values if level is max
        if (!progression.IsResearchMaxLevel()) {
            researchLevelExpNum.text = string.Format("{0}/{1}", progression.GetResearchPointsReferentToLevel(), progression.GetNextLevelResearchPoints());
        } else {
            researchLevelExpNum.enabled = false;
            rewardCanvasGroup.alpha = 0;
        }
    }
    
    private void UpdateResearchData()
    {
        // The returned queue serves twice: its count sets how many full bar cycles play, and its
        // contents later feed the unlock panels.
        newResearchLevels = progression.LevelUpResearchLevel();
        StartCoroutine(ResearchBarAnimation(newResearchLevels.Count));
    }

    private IEnumerator ResearchBarAnimation(int numOfLevelsUp)
    {
        yield return new WaitForSeconds(0.4f);

        // Each step adds 0.02 fill every 0.02 s, so one level takes about one second.
        float timeBetweenIntervals = 0.02f;
        float barFillQuantity = 0.02f;

        for (int i = 0; i < numOfLevelsUp; i++) {
            for (int j = 0; j < ResearchBarIntervals; j++) {
                // The label is derived from the bar, not from stored points: with 200 points
                // needed and fill 0.5 it reads 100/200.
                researchLevelExpNum.text = string.Format("{0}/{1}", (int)(progression.GetNextLevelResearchPoints() * researchLevelBar.fillAmount), progression.GetNextLevelResearchPoints());
                researchLevelBar.fillAmount += barFillQuantity;

                if (j < ResearchBarIntervals) {
                    yield return new WaitForSeconds(timeBetweenIntervals);
                }
            }

            // After each full bar the fill resets, the level rises and the label and next-reward
            // preview follow the new level.
            researchLevelBar.fillAmount = 0;

            progression.IncreaseResearchLevel();
            audioEntity.Play("levelUp");

            researchLevelNum.text = progression.GetResearchLevelString();

            SetNextResearchUnlock(progression.GetResearchLevel());
        }

        if (progression.IsResearchMaxLevel()) {
            researchLevelBar.fillAmount = 1;
        }

        // The remaining progress is filled in 0.02 steps, so the bar can pass the target by less
        // than one step.
        float finalBarValue = progression.GetNextResearchLevelPercentage();

        while (researchLevelBar.fillAmount < finalBarValue) {
            researchLevelBar.fillAmount += barFillQuantity;
            researchLevelExpNum.text = string.Format("{0}/{1}", (int)(progression.GetNextLevelResearchPoints() * researchLevelBar.fillAmount), progression.GetNextLevelResearchPoints());
            yield return new WaitForSeconds(timeBetweenIntervals);
        }

        // Adjust bar if level is max
        if (progression.IsResearchMaxLevel()) {
            researchLevelExpNum.enabled = false;
            researchLevelBar.fillAmount = 1;
        } else {
            // The label is finally set from stored points, replacing the approximation derived
            // from the bar.
            researchLevelExpNum.text = string.Format("{0}/{1}", progression.GetResearchPointsReferentToLevel(), progression.GetNextLevelResearchPoints());
        }

        yield return new WaitForSeconds(0.4f);

        // Opens the first unlock panel, or closes it and shows the continue buttons when no level
        // was gained.
        TriggerNewResearchUnlocks();
    }

    private void ActivateContinueButtons()
    {
        continueButton.gameObject.SetActive(true);

        // Quick restart is offered only after four or more runs and only when the current run was
        // not completed.
        if (progression.NumberOfRuns >= 4 && !progression.GetCurrentRunCompleted()) {
            quickRestartButton.gameObject.SetActive(true);
        }
    }

    public void TriggerNewResearchUnlocks()
    {
        // An empty queue closes the panel and reveals the continue buttons, which is what the last
        // click on the unlock button does.
        if (newResearchLevels.Count <= 0) {
            DeactivateUnlockScreen();
            return;
        }

        ActivateUnlockScreen(newResearchLevels.Dequeue());
    }

    private void SetNextResearchUnlock(int currentLevel)
    {
        // Previews the reward for the following level, e.g. at level 3 the level 4 reward; at max
        // level the preview is hidden instead.
        if (currentLevel >= progression.GetResearchMaxLevel()) {
            rewardCanvasGroup.alpha = 0;
            return;
        }

        Tuple<int, SkillType> rewardData = progression.GetResearchRewardForLevel(currentLevel + 1);
        SkillSO skillSO = AppController.Instance.GetStatsManager().GetSkillSO(rewardData.Item1);

        researchNextRewardIcon.sprite = skillSO.icon;
        // The skill color is applied while each image keeps its own alpha.
        foreach (Image i in researchNextRewardColors) {
            Color skillColor = skillSO.GetSkillColor();
            skillColor.a = i.color.a;
            i.color = skillColor;
        }
    }

    private void ActivateUnlockScreen(int level)
    {
        Tuple<int, SkillType> rewardData = progression.GetResearchRewardForLevel(level);
        SkillSO skillSO = AppController.Instance.GetStatsManager().GetSkillSO(rewardData.Item1);
        SkillData skillData = AppController.Instance.GetStatsManager().GetSkillData(skillSO.id, SkillType.Mutation);
        // The reward is unlocked as a mutation when its panel is shown, one per queued level.
        progression.UnlockSkill(SkillType.Mutation, skillSO.id, true);

        SkillObject aux = new SkillObject(skillSO, skillData);
        researchUnlockImage.sprite = skillSO.icon;
        foreach (Image i in researchUnlockColor) {
            Color skillColor = skillSO.GetSkillColor();
            skillColor.a = i.color.a;
            i.color = skillColor;
        }
        aux.SetNameToLocalizedText(researchUnlockTitle);
        aux.SetDescLocalizedText(researchUnlockDescription);

        // Appear restarts from normalized time 0 for every unlock, while the fade runs only if the
        // panel is not fully visible, so back-to-back unlocks just replay the animation.
        rewardCanvasAnim.Play("Appear", -1, 0);
        audioEntity.Play("unlockSkill");

        if (researchUnlockScreen.alpha != 1) {
            AppController.Instance.FadeScreen(researchUnlockScreen, 1, 0.2f, 0, true);
        }

        // Selecting the button lets a controller confirm advance to the next unlock.
        AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(researchUnlockButton.gameObject);
    }

    private void DeactivateUnlockScreen()
    {
        if (researchUnlockScreen.alpha != 0) {
            AppController.Instance.FadeScreen(researchUnlockScreen, 0, 0.2f, 0, true);
        }

        ActivateContinueButtons();

        // Returns focus to the summary; unlike OpenDeathSummary this selects it whatever the input
        // device.
        AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(summaryFirstElement);
    }

    private IEnumerator OpenProficiencyScreen()
    {
        // Shows the level before the increase, so the panel first displays the old value and
        // switches to the new one 1.5 s later.
        proficiencyLevelText.text = AppController.Instance.GetProgressionManager().GetProficiencyLvl(AppController.Instance.GetSceneCharacter()).ToString();

        // The panel sequence runs only when IncreaseProficiencyLvl returns true; otherwise the
        // coroutine ends at once.
        if (AppController.Instance.GetProgressionManager().IncreaseProficiencyLvl()) {
            AppController.Instance.FadeScreen(proficiencyScreen, 1, 0.3f, 0, true);

            characterNameText.SetLocalizationKey("characters_" + AppController.Instance.GetSceneCharacter().ToString().ToLower() + "_name");

            yield return new WaitForSeconds(1.5f);

            proficiencyLevelText.text = AppController.Instance.GetProgressionManager().GetProficiencyLvl(AppController.Instance.GetSceneCharacter()).ToString();

            levelupFeedback.PlayFeedbacks();

            yield return new WaitForSeconds(3);

            AppController.Instance.FadeScreen(proficiencyScreen, 0, 0.3f, 0, true);

            yield return new WaitForSeconds(0.5f);
        }
    }

    public void GoToHubButton(bool quickRestart)
    {
        DisableScreen();

        // Run rewards are cleared before either load; quickRestart loads a new run directly,
        // otherwise the hub.
        AppController.Instance.GetProgressionManager().ClearRunRewards();

        if (quickRestart) {
            AppController.Instance.Load(Scene.Run);
        } else {
            AppController.Instance.Load(Scene.Hub);
        }
    }

    protected override void OnInputChanged(OnInputChanged eventData)
    {
        base.OnInputChanged(eventData);

        // With a controller on the summary, focus returns to its first element; any other case,
        // including controller input while inactive, clears the selection.
        if (eventData.IsController() && IsActive()) {
            switch (currentScreen)
            {
                case DeathScreen.Summary:
                    AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(summaryFirstElement);
                    break;
                default:
                    break;
            }
        } else {
            AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(null);
        }
    }
}
