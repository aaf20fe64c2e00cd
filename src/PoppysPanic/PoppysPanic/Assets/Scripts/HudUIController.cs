/*
 * Drives the in-game HUD: the run clock, currencies, player health and poison bars, active-skill
 * charge, the wave and survival countdown panel, the boss bar and its altered-state icons. Start
 * applies the current character's skill icon and color, shows currencies, initializes the three
 * MMProgressBars and subscribes to four event-bus events, which OnDestroy removes again. Every
 * FixedUpdate rebuilds the run clock text and, while waveTimer is positive, counts down the
 * survival timer. Wave events feed EnableWaveInfo and DisableWaveInfo, which share waveTimer with
 * that countdown; other values arrive through the public Update and Set methods.
 */
using Dorradex.Managers;
using MoreMountains.Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HudUIController : MonoBehaviour
{
    /// <summary>
    /// Seconds left on the survival countdown; zero or below means no countdown is running.
    /// EnableWaveInfo sets it, UpdateWaveTimer lowers it and DisableWaveInfo resets it to zero.
    /// </summary>
    private float waveTimer;

    /// <summary>
    /// Kept from Start so OnDestroy can unsubscribe; it stays null if Start never ran.
    /// </summary>
    private IEventBus eventManager;

    [Header("HUDS")]
    [SerializeField] private CanvasGroup enemyHud;
    [SerializeField] private CanvasGroup playerHud;

    [Header("HEALTH BARS")]
    [SerializeField] private Transform enemyHudRoot;
    [SerializeField] private MMProgressBar poisonBar;
    [SerializeField] private MMProgressBar healthBar;
    [SerializeField] private TextMeshProUGUI healthText;
    [SerializeField] private GameObject reviveIcon;

    [Header("SKILLS")]
    [SerializeField] private Image activeSkillIcon;
    [SerializeField] private Image activeSkillBar;

    [Header("OTHER")]
    [SerializeField] private TextMeshProUGUI cellsText;
    [SerializeField] private TextMeshProUGUI dnaText;
    [SerializeField] private TextMeshProUGUI timerText;

    [Header("WAVE INFO")]
    [SerializeField] private CanvasGroup waveInfo;
    [SerializeField] private GameObject waveIcon;
    [SerializeField] private GameObject survieIcon;
    [SerializeField] private TextMeshProUGUI waveInfoText;
    [SerializeField] private Localization.LocalizeTM waveInfoType;

    [Header("BOSS")]
    [SerializeField] private CanvasGroup bossHealthBarCanvas;
    [SerializeField] private MMProgressBar bossHealthBar;

    [SerializeField] private GameObject bossIcon;
    [SerializeField] private GameObject minibossIcon;
    [SerializeField] private Localization.LocalizeTM bossName;

    /// <summary>
    /// Each entry pairs an effect with a GameObject; SetAlteredState matches on the effect, and the
    /// boss bar methods hide them all.
    /// </summary>
    [SerializeField] private System.Collections.Generic.List<AlteredStateInfo> alteredStates;

    void Start()
    {
        SetActiveIconsBasedOnCharacter();
        UpdateCurrencies();

        healthBar.Initialization();
        poisonBar.Initialization();
        bossHealthBar.Initialization();
        eventManager = AppController.Instance.GetEventManager();
        eventManager.Subscribe<OnWaveStarted>(OnWaveStarted);
        eventManager.Subscribe<OnWavesFinished>(OnWavesFinished);
        eventManager.Subscribe<OnPlayerActiveReach>(OnPlayerActiveReach);
        eventManager.Subscribe<OnPlayerActiveFinished>(OnPlayerActiveFinished);
    }

    void FixedUpdate()
    {
        LevelTimer();
        UpdateWaveTimer();
    }

    private void OnDestroy()
    {
        // Start may not have run, for example when the object is destroyed while still inactive,
        // so there is nothing to unsubscribe.
        if (eventManager == null)
            return;

        eventManager.Unsubscribe<OnWaveStarted>(OnWaveStarted);
        eventManager.Unsubscribe<OnWavesFinished>(OnWavesFinished);
        eventManager.Unsubscribe<OnPlayerActiveReach>(OnPlayerActiveReach);
        eventManager.Unsubscribe<OnPlayerActiveFinished>(OnPlayerActiveFinished);
    }

    private void LevelTimer()
    {
        // GetRunTimer packs the run time as x = seconds, y = minutes, z = hours; each part is
        // truncated to an int and padded to two digits, e.g. 7.9 becomes "07" and 12 stays "12".
        var timer = RunManager.Instance.GetRunTimer();

        //SECONDS
        string seconds = timer.x < 10 ? "0" + ((int)timer.x).ToString() : ((int)timer.x).ToString();
        string minutes = timer.y < 10 ? "0" + ((int)timer.y).ToString() : ((int)timer.y).ToString();
        string hours = timer.z < 10 ? "0" + ((int)timer.z).ToString() : ((int)timer.z).ToString();


        // A seconds or minutes part of zero is wrapped in a color tag so it is drawn differently
        // from the live digits.
        if (timer.x == 0)
            seconds = $"<color=#3F455C>{seconds}</color>";

        if (timer.y == 0)
            minutes = $"<color=#3F455C>{minutes}</color>";

        // The text is laid out seconds first, then minutes, then hours.
        timerText.text = $"{seconds} : {minutes} : {hours}";
    }

    public string GetTimerText()
    {
        return timerText.text;
    }

    public void UpdateCurrencies()
    {
        var cells = AppController.Instance.GetProgressionManager().GetCells();

        cellsText.text = cells.ToString();

        var dna = AppController.Instance.GetProgressionManager().GetRunDNA();

        dnaText.text = dna.ToString();
    }

    public void UpdateReviveIcon(bool newState)
    {
        reviveIcon.SetActive(newState);
    }

    /// <summary>
    /// Boss and miniboss rooms return before the panel is touched. Survival rooms start a countdown
    /// of time + 1 seconds, but only when none is running, so a repeated start does not reset it;
    /// with the extra second a 60 s start first shows 01 : 00 rather than 00 : 59. Other rooms show
    /// the wave 1-based: currentWave 0 and maxWaves 3 give "1 / 3".
    /// </summary>
    public void EnableWaveInfo(RoomType roomType, float time = 0, int currentWave = 0, int maxWaves = 1)
    {
        if(roomType == RoomType.Miniboss || roomType == RoomType.Boss)
            return;

        waveInfo.alpha = 1;

        if(roomType == RoomType.Survival)
        {
            if (waveTimer > 0)
                return;

            survieIcon.SetActive(true);
            waveTimer = time + 1;
            return;
        }

        waveIcon.SetActive(true);
        waveInfoText.text = $"<color=#3F455C>{(currentWave + 1).ToString()}</color> / {maxWaves.ToString()}";
    }

    /// <summary>
    /// Zeroing waveTimer stops UpdateWaveTimer and lets the next survival EnableWaveInfo start a
    /// fresh countdown.
    /// </summary>
    public void DisableWaveInfo()
    {
        waveInfo.alpha = 0;
        waveTimer = 0;
        survieIcon.SetActive(false);
        waveIcon.SetActive(false);
    }

    private void UpdateWaveTimer()
    {
        if (waveTimer > 0)
        {
            // Called from FixedUpdate, where Time.deltaTime is the fixed step. Trace for waveTimer
            // 125.7: hours 125 / 3600 = 0, minutes (int)125.7 / 60 = 2, seconds (int)(125.7 % 60)
            // = 5, shown as "02 : 05"; the hours value is computed but not displayed.
            waveTimer -= Time.deltaTime;
            Vector3 timer = Vector3.zero;

            timer.x = (int)waveTimer / 3600;
            timer.y = (int)(waveTimer % 3600) / 60;
            timer.z = (int)(waveTimer % 60);

            string minutes = timer.y < 10 ? "0" + ((int)timer.y).ToString() : ((int)timer.y).ToString();
            string seconds = timer.z < 10 ? "0" + ((int)timer.z).ToString() : ((int)timer.z).ToString();


            if (timer.y == 0)
                minutes = $"<color=#3F455C>{minutes}</color>";

            waveInfoText.text = $"{minutes} : {seconds}";
        }
    }

    public Transform GetEnemyHudRoot()
    {
        return enemyHudRoot;
    }

    public void UpdateHealthBar(float currHealth, float maxHealth)
    {
        healthBar.UpdateBar(currHealth, 0, maxHealth);
        // The bar runs from 0 to maxHealth; the text shows the raw float values with the current
        // one inside a color tag.
        healthText.text = $"<color=#ff0d57>{currHealth}</color>/{maxHealth}";
    }

    public void UpdatePoisonBar(float currPoison, float maxPoison)
    {
        // Each update also activates the bar, so the first poison value makes it appear until
        // DisablePoisonBar hides it.
        poisonBar.gameObject.SetActive(true);
        poisonBar.UpdateBar(currPoison, 0, maxPoison);
    }

    public void DisablePoisonBar()
    {
        poisonBar.gameObject.SetActive(false);
    }

    /// <summary>
    /// Shows the bar, picks the boss or miniboss icon, sets the name from the key boss_{bossId}
    /// (e.g. boss_3) and hides altered-state icons left from an earlier fight.
    /// </summary>
    public void InitBossBar(int bossId, bool isMiniboss)
    {
        bossHealthBarCanvas.alpha = 1;
        bossIcon.SetActive(!isMiniboss);
        minibossIcon.SetActive(isMiniboss);
        bossName.SetLocalizationKey($"boss_{bossId}");

        for(int i = 0; i < alteredStates.Count; i ++)
        {
            alteredStates[i].gameObject.SetActive(false);
        }
    }

    public void DisableBossBar()
    {
        bossHealthBarCanvas.alpha = 0;

        for (int i = 0; i < alteredStates.Count; i++)
        {
            alteredStates[i].gameObject.SetActive(false);
        }
    }

    public void UpdateBossHealthBar(float currHealth, float maxHealth)
    {
        bossHealthBar.UpdateBar(currHealth, 0, maxHealth);
        // At zero or negative health the bar and its altered-state icons are hidden through
        // DisableBossBar.
        if (currHealth <= 0)
            DisableBossBar();
    }

    /// <summary>
    /// Every entry whose effect matches is toggled, not only the first; an effect with no entry
    /// changes nothing.
    /// </summary>
    public void SetAlteredState(Effect effect, bool state)
    {
        for (int i = 0; i < alteredStates.Count; i++)
        {
            if(effect == alteredStates[i].effect)
            {
                alteredStates[i].gameObject.SetActive(state);
            }
        }
    }

    private void SetActiveIconsBasedOnCharacter()
    {
        var characterData = AppController.Instance.GetCurrentCharacterData();

        activeSkillIcon.sprite = characterData.activeSkillIcon;
        activeSkillBar.color = characterData.characterColor;
    }

    public void UpdateActiveBar(float currentCharge, float maxCharge)
    {
        // fillAmount takes the charge ratio, e.g. 25 of 100 gives 0.25.
        activeSkillBar.fillAmount = currentCharge / maxCharge;
    }

    void OnPlayerActiveReach(OnPlayerActiveReach eventData)
    {
        // Full opacity marks the active skill as ready; OnPlayerActiveFinished dims the icon back
        // to alpha 0.3.
        var color = activeSkillIcon.color;
        color.a = 1;
        activeSkillIcon.color = color;
    }

    void OnPlayerActiveFinished(OnPlayerActiveFinished eventData)
    {
        var color = activeSkillIcon.color;
        color.a = 0.3f;
        activeSkillIcon.color = color;
    }

    void OnWaveStarted(OnWaveStarted eventData)
    {
        // In the Survival game mode wave starts leave the panel alone; otherwise the active room's
        // type decides which panel EnableWaveInfo shows.
        if (AppController.Instance.GetGameMode() == GameMode.Survival)
            return;

        EnableWaveInfo(

            WorldManager.Instance.GetActiveRoom().GetRoomType(),
            
            eventData.SurvivalTime,

            eventData.CurrentWave,
            
            eventData.MaxWaves
        );
    }

    void OnWavesFinished(OnWavesFinished eventData)
    {
        DisableWaveInfo();
    }

    public CanvasGroup GetPlayerHUD()
    {
        return playerHud;
    }

    public CanvasGroup GetEnemeyHUD()
    {
        return enemyHud;
    }
}
