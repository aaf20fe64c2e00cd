/*
 * A tabbed settings screen with video, audio, controls and accessibility panels that applies
 * numeric setting values by id. GetScannedValue supplies first-launch defaults derived from the
 * display. ActivateSettingByValue maps an id to an engine or game call, stores the value under a
 * per-id PlayerPrefs key and publishes OnSettingsChanged. A PlayerPrefs flag is read before Start
 * initializes every ArrowSettings and written after, so the display-based defaults are available
 * only during that first launch. Opening the screen shows the video tab and subscribes to
 * key-rebind events; closing hides every tab and unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Dorradex.Managers;

public class SettingsMenu : UIScreen
{
    //0 --> video
    //1 --> audio
    //2 --> controls
    //3 --> accessibility
    private enum SettingsScreen {Video, Audio, Controls, Accessibility, No_screen};
    /// <summary>
    /// Written by each ChangeTo method and by OnScreenDisabled. Read by OnKeyRebinded and
    /// OnInputChanged to decide button state and focus.
    /// </summary>
    private SettingsScreen currentScreen = SettingsScreen.No_screen;
    /// <summary>
    /// False only until Start has run on a launch where the PlayerPrefs flag was missing. Once it
    /// is true, GetScannedValue just returns the default it is given.
    /// </summary>
    private bool settingsScanned = false;

    //Setting general controller
    [SerializeField]
    private List<ArrowSettings> allSettings;

    [Header("CANVAS GROUPS")]
    [SerializeField]
    private CanvasGroup videoCanvas;
    [SerializeField]
    private CanvasGroup audioCanvas;
    [SerializeField]
    private CanvasGroup controlsCanvas;
    [SerializeField]
    private CanvasGroup accessibilityCanvas;

    [Header("BUTTONS")]
    [SerializeField]
    private Button videoButton;
    [SerializeField]
    private Button audioButton;
    [SerializeField]
    private Button controlsButton;
    [SerializeField]
    private Button accessibilityButton;

    [SerializeField]
    private Image videoImage;
    [SerializeField]
    private Image audioImage;
    [SerializeField]
    private Image controlsImage;
    [SerializeField]
    private Image accessibilityImage;

    [Header("VIDEO")]
    [SerializeField]
    private List<ArrowSettings> videoSettings;
    /// <summary>
    /// The resolution setting value is an index into this list, and GetInitialResolution returns
    /// positions in it.
    /// </summary>
    [SerializeField]
    private List<Vector2Int> resolutions;
    /// <summary>
    /// The fps setting value is an index into this list. Any index at or past its end means no cap.
    /// </summary>
    [SerializeField]
    private List<int> fpsCaps;

    [Header("CONTROLS")]
    [SerializeField]
    private List<KeyBinder> keybinders;
    [SerializeField]
    private List<GameObject> onlyKeyboardOptions;

    //INITIALIZATION RELATED FUNCTIONS
    private void Start()
    {
        // Read before the Init loop, so any GetScannedValue call made during the loop sees whether
        // this is the first launch. The flag is only written once every setting is initialized.
        settingsScanned = PlayerPrefs.GetInt("settingsScanned", 0) != 0;

        //Init all the settings and activates them
        foreach (ArrowSettings s in allSettings)
        {
            s.Init();
        }

        PlayerPrefs.SetInt("settingsScanned", 1);
        settingsScanned = true;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Returns early when eventBus is null. Otherwise the rebind handlers are removed here as
        // well, which covers a screen destroyed while still enabled without passing through
        // OnScreenDisabled.
        if (eventBus == null)
            return;

        //Unregister any events here
        eventBus.Unsubscribe<OnKeyRebindStarted>(OnKeyRebindStarted);
        eventBus.Unsubscribe<OnKeyRebinded>(OnKeyRebinded);
    }

    protected override void OnScreenEnabled()
    {
        base.OnScreenEnabled();

        //All settings need to be checked in case the user changed something in game
        ChangeToVideo();
        CheckSettingOptions();

        //Register any events here
        eventBus.Subscribe<OnKeyRebindStarted>(OnKeyRebindStarted);
        eventBus.Subscribe<OnKeyRebinded>(OnKeyRebinded);
    }

    protected override void OnScreenDisabled()
    {
        base.OnScreenDisabled();

        //Close the current and disable it
        ChangeToScreen(null);
        // ChangeToScreen(null) matched none of the tabs, so it faded all four out and reset their
        // images. currentScreen is cleared to match.
        currentScreen = SettingsScreen.No_screen;

        //Unregister any events here
        eventBus.Unsubscribe<OnKeyRebindStarted>(OnKeyRebindStarted);
        eventBus.Unsubscribe<OnKeyRebinded>(OnKeyRebinded);

        // ChangeToScreen(null) has already published OnVideoSettingsClosed, so listeners receive
        // it twice when the screen closes.
        AppController.Instance.GetEventManager().Publish<OnVideoSettingsClosed>(new OnVideoSettingsClosed());
    }

    private void CheckSettingOptions()
    {
        // Keyboard-only options are hidden while a controller is in use. This runs on every open
        // and on every input change.
        foreach (GameObject g in onlyKeyboardOptions)
        {
            g.SetActive(!input.UsingController());
        }
    }

    //GENERAL CONTROLLER
    public void ChangeToVideo()
    {
        ChangeToScreen(videoCanvas);
        currentScreen = SettingsScreen.Video;
        // The open tab's image is dimmed to 40% alpha, while ChangeToScreen resets the images of
        // the other tabs to white.
        videoImage.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);

        AppController.Instance.GetEventManager().Publish<OnVideoSettingsOpened>(new OnVideoSettingsOpened());
    }

    public void ChangeToAudio()
    {
        ChangeToScreen(audioCanvas);
        currentScreen = SettingsScreen.Audio;
        audioImage.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
    }

    public void ChangeToControls()
    {
        ChangeToScreen(controlsCanvas);
        currentScreen = SettingsScreen.Controls;
        controlsImage.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
    }

    public void ChangeToAccessibility()
    {
        ChangeToScreen(accessibilityCanvas);
        currentScreen = SettingsScreen.Accessibility;
        accessibilityImage.color = new Color(1.0f, 1.0f, 1.0f, 0.4f);
    }

    /// <summary>
    /// Fades the target in and every other tab out, so after any call at most one tab is visible,
    /// and null fades them all out. Example: ChangeToAudio passes audioCanvas. Video, controls and
    /// accessibility are faded to 0 and reset to white, and OnVideoSettingsClosed is published
    /// because video is not the target.
    /// </summary>
    private void ChangeToScreen(CanvasGroup newScreen)
    {
        //Control of screen fading
        if (newScreen != null)
            AppController.Instance.FadeScreen(newScreen, 1.0f, 0.0f, 0.0f, true);

        if (newScreen != videoCanvas)
        {
            AppController.Instance.FadeScreen(videoCanvas, 0.0f, 0.0f, 0.0f, true);
            videoImage.color = Color.white;
            // Sent whenever the target is not the video tab, including a switch between two
            // non-video tabs, so listeners can get it while video was already closed.
            AppController.Instance.GetEventManager().Publish<OnVideoSettingsClosed>(new OnVideoSettingsClosed());
        }

        if (newScreen != audioCanvas)
        {
            AppController.Instance.FadeScreen(audioCanvas, 0.0f, 0.0f, 0.0f, true);
            audioImage.color = Color.white;
        }

        if (newScreen != controlsCanvas)
        {
            AppController.Instance.FadeScreen(controlsCanvas, 0.0f, 0.0f, 0.0f, true);
            controlsImage.color = Color.white;
        }

        if (newScreen != accessibilityCanvas)
        {
            AppController.Instance.FadeScreen(accessibilityCanvas, 0.0f, 0.0f, 0.0f, true);
            accessibilityImage.color = Color.white;
        }
    }

    /// <summary>
    /// Only ids 0 (resolution) and 2 (fps cap) have display-derived values. Any other id, or any
    /// call after the first-launch scan, returns defaultValue unchanged.
    /// </summary>
    public int GetScannedValue(int settingId, int defaultValue)
    {
        int ret = defaultValue;

        //Only check if it is the first time this scene is loaded (app opened)
        if (settingsScanned == false)
        {
            switch (settingId)
            {
                //RESOLUTION OPTION: generates an index according to the initial resolutions
                case 0:
                    ret = GetInitialResolution();
                    break;

                //FPS CAP OPTION: generates an index depending on the refresh rate
                case 2:
                    ret = GetInitialFpsCap();
                    break;

                default:
                    break;
            }
        }

        return ret;
    }

    /// <summary>
    /// Ids are grouped by tens: 0-5 video, 10-13 audio, 20-22 controls, 30-32 accessibility. An
    /// unknown id skips the switch but is still stored and still raises OnSettingsChanged. Example:
    /// id 11 with value 7 sets the music track to 0.7 and stores setting_11 = 7.
    /// </summary>
    public void ActivateSettingByValue(int settingId, int newValue)
    {
        switch (settingId)
        {
            //VIDEO SETTINGS
            case 0:
                ChangeResolution(newValue);
                break;

            case 1:
                ChangeScreenMode(newValue);
                break;

            case 2:
                ChangeFpsCap(newValue);
                break;

            case 3:
                ChangeGraphics(newValue);
                break;

            case 4:
                ChangeAntialiasing(newValue);
                break;

            case 5:
                ChangeVSync(newValue);
                break;

            //AUDIO SETTINGS
            case 10:
                ChangeGeneralVolume((float)newValue);
                break;

            case 11:
                ChangeMusicVolume((float)newValue);
                break;

            case 12:
                ChangeSFXVolume((float)newValue);
                break;

            case 13:
                ChangeUIVolume((float)newValue);
                break;

            //CONTROL SETTINGS
            case 20:
                ChangeMouseSensibility((float)newValue);
                break;

            case 21:
                ChangeControllerRumbler(newValue);
                break;

            case 22:
                ChangeCameraSensitivity((float)newValue);
                break;

            //ACCESIBILITY SETTINGS
            case 30:
                ChangeLanguage(newValue);
                break;

            case 31:
                ChangePreferedController(newValue);
                break;

            case 32:
                ChangeColorblindMode(newValue);
                break;

            default:
                break;
        }

        // Saved after the change is applied, keyed by id; for example, id 3 writes "setting_3".
        PlayerPrefs.SetInt("setting_" + settingId.ToString(), newValue);
        eventBus.Publish<OnSettingsChanged>(new OnSettingsChanged());
    }

    #region SCANNING_SETTINGS
    /// <summary>
    /// Returns the index of the last entry in resolutions that matches any display mode. The inner
    /// break only ends the scan of display modes, and later matches overwrite earlier ones.
    /// Example: with entries 1280x720, 1920x1080 and 2560x1440, on a display that lists the first
    /// two, the result is 1. With no match the result is 5, which ChangeResolution then uses as an
    /// index.
    /// </summary>
    private int GetInitialResolution()
    {
        int newValue = 5;
        Resolution[] res = Screen.resolutions;

        for (int i = 0; i < resolutions.Count; i++)
        {
            for (int j = 0; j < res.Length; j++)
            {
                if (resolutions[i].x == res[j].width && resolutions[i].y == res[j].height)
                {
                    newValue = i;
                    break;
                }
            }
        }

        return newValue;
    }

    /// <summary>
    /// Same scan as for resolutions, matching refresh rates, with 0 when nothing matches. Example:
    /// caps 30, 60, 120 and 144 on a display with 60 Hz and 144 Hz modes give 3.
    /// </summary>
    private int GetInitialFpsCap()
    {
        int newValue = 0;
        Resolution[] res = Screen.resolutions;

        for (int i = 0; i < fpsCaps.Count; i++)
        {
            for (int j = 0; j < res.Length; j++)
            {
                if (fpsCaps[i] == res[j].refreshRate)
                {
                    newValue = i;
                    break;
                }
            }
        }

        return newValue;
    }
    #endregion

    #region VIDEO_SETTINGS
    private void ChangeResolution(int id)
    {
        // Keeps the current fullscreen mode. id must be a valid index into resolutions, or the
        // list access throws.
        Screen.SetResolution(resolutions[id].x, resolutions[id].y, Screen.fullScreenMode);
    }

    private void ChangeFpsCap(int id)
    {
        // An id at or past the end of the list removes the cap. -1 makes Unity use the platform's
        // default frame rate; for example, with 4 caps, id 4 uncaps.
        if (id >= fpsCaps.Count)
        {
            Application.targetFrameRate = -1;
            return;
        }

        Application.targetFrameRate = fpsCaps[id];
    }

    private void ChangeScreenMode(int newState)
    {
        // 0 selects fullscreen and 1 windowed; any other value changes nothing.
        switch (newState)
        {
            case 0:
                Screen.fullScreen = true;
                break;

            case 1:
                Screen.fullScreen = false;
                break;

            default:
                break;
        }
    }

    private void ChangeGraphics(int newState)
    {
        // Only levels 0-5 are applied. Any other value leaves the quality level unchanged.
        if (newState >= 0 && newState < 6)
            QualitySettings.SetQualityLevel(newState);
    }

    private void ChangeAntialiasing(int newState)
    {
        // Maps 0-3 to 0, 2, 4 or 8 samples (1 << 1 = 2, 1 << 2 = 4, 1 << 3 = 8). Values outside
        // 0-3 are ignored.
        if (newState >= 0 && newState < 4)
            QualitySettings.antiAliasing = newState == 0 ? 0 : 1 << newState;
    }

    private void ChangeVSync(int newState)
    {
        // Passed through unchecked. In Unity, 0 turns vsync off and 1 waits for every vertical
        // blank.
        QualitySettings.vSyncCount = newState;
    }

    //Applies all the video settings
    public void ApplyVideoSettings()
    {
        // Only the videoSettings list is applied here. Audio, control and accessibility settings
        // are not touched by this call.
        foreach (ArrowSettings s in videoSettings)
        {
            s.ApplySetting();
        }
    }
    #endregion

    #region AUDIO_SETTINGS
    //Changes the main audio player
    private void ChangeGeneralVolume(float newValue)
    {
        // Stored values are tenths of full volume: a value of 10 gives 1.0 and 5 gives 0.5.
        AppController.Instance.GetSoundtrackManager().SetTrackVolume(MoreMountains.Tools.MMSoundManager.MMSoundManagerTracks.Master, newValue * 0.1f);
    }

    private void ChangeMusicVolume(float newValue)
    {
        // Same tenths scale as the master track.
        AppController.Instance.GetSoundtrackManager().SetTrackVolume(MoreMountains.Tools.MMSoundManager.MMSoundManagerTracks.Music, newValue * 0.1f);
    }

    private void ChangeSFXVolume(float newValue)
    {
        AppController.Instance.GetSoundtrackManager().SetTrackVolume(MoreMountains.Tools.MMSoundManager.MMSoundManagerTracks.Sfx, newValue * 0.1f);
    }

    private void ChangeUIVolume(float newValue)
    {
        AppController.Instance.GetSoundtrackManager().SetTrackVolume(MoreMountains.Tools.MMSoundManager.MMSoundManagerTracks.UI, newValue * 0.1f);
    }
    #endregion

    #region CONTROLS_SETTINGS
    private void ChangeMouseSensibility(float newValue)
    {

    }

    private void ChangeCameraSensitivity(float newValue)
    {

    }

    //Changes the rumbler strength of an attached controller
    private void ChangeControllerRumbler(int newState)
    {
        // 0 enables vibration and 1 disables it; any other value leaves it as it is.
        switch (newState)
        {
            case 0:
                input.EnableVibration(true);
                break;
            case 1:
                input.EnableVibration(false);
                break;
            default:
                break;
        }
    }

    //Key re-binder
    private void OnKeyRebindStarted(OnKeyRebindStarted eventData)
    {
        // Locks every rebind button while one rebind runs, so no second rebind can start from this
        // screen until OnKeyRebinded re-enables them.
        for (int i = 0; i < keybinders.Count; i++)
            keybinders[i].GetButton().interactable = false;
    }

    private void OnKeyRebinded(OnKeyRebinded eventData)
    {
        // Buttons are re-enabled only when this screen is active and on the controls tab. A rebind
        // that ends while another tab is shown leaves them non-interactable.
        if (IsActiveAndInteractable() && currentScreen == SettingsScreen.Controls)
        {
            for (int i = 0; i < keybinders.Count; i++)
                keybinders[i].GetButton().interactable = true;

            //Add selection to controls button again
            if (input.UsingController())
            {
                // Controller navigation needs a selected object, so focus goes back to the
                // controls tab button.
                input.GetEventSystem().SetSelectedGameObject(controlsButton.gameObject);
            }
        }
    }
    #endregion

    #region ACCESIBILITY_SETTINGS
    private void ChangeLanguage(int newValue)
    {
        // The case order fixes what each stored language value means, from 0 English to 8
        // Japanese. Any other value keeps the current language.
        switch (newValue)
        {
            case 0:
                Localization.LocalizeBase.SetCurrentLanguage(SystemLanguage.English);
                break;

            case 1:
                Localization.LocalizeBase.SetCurrentLanguage(SystemLanguage.Spanish);
                break;

            case 2:
                Localization.LocalizeBase.SetCurrentLanguage(SystemLanguage.Russian);
                break;

            case 3:
                Localization.LocalizeBase.SetCurrentLanguage(SystemLanguage.French);
                break;

            case 4:
                Localization.LocalizeBase.SetCurrentLanguage(SystemLanguage.German);
                break;

            case 5:
                Localization.LocalizeBase.SetCurrentLanguage(SystemLanguage.Portuguese);
                break;

            case 6:
                Localization.LocalizeBase.SetCurrentLanguage(SystemLanguage.ChineseTraditional);
                break;

            case 7:
                Localization.LocalizeBase.SetCurrentLanguage(SystemLanguage.ChineseSimplified);
                break;

            case 8:
                Localization.LocalizeBase.SetCurrentLanguage(SystemLanguage.Japanese);
                break;

            default:
                break;
        }
    }

    private void ChangePreferedController(int newValue)
    {
        // Values 0-2 map to the three ControllerType entries in this order. Any other value
        // changes nothing.
        switch (newValue)
        {
            case 0:
                input.SetPreferedController(ControllerType.XBOX);
                break;

            case 1:
                input.SetPreferedController(ControllerType.PS4);
                break;

            case 2:
                input.SetPreferedController(ControllerType.Switch);
                break;

            default:
                break;
        }
    }

    //Changes the colorblindness setting of the current shader
    private void ChangeColorblindMode(int newValue)
    {
        // The value is passed on as a preset index, with no range check here.
        AppController.Instance.GetColorblindVolume().UpdateCurrentPreset(newValue);
    }
    #endregion

    /// <summary>
    /// Keyboard-only options are refreshed on every input switch, but focus only moves while the
    /// screen is active and interactable. With a controller, the open tab's button is selected (the
    /// video button when no tab is open) so navigation has a starting point. With keyboard or
    /// mouse, the selection is cleared.
    /// </summary>
    protected override void OnInputChanged(OnInputChanged eventData)
    {
        base.OnInputChanged(eventData);
        CheckSettingOptions();

        if (IsActiveAndInteractable())
        {
            if (eventData.IsController())
            {
                switch (currentScreen)
                {
                    case SettingsScreen.Video:
                        input.GetEventSystem().SetSelectedGameObject(videoButton.gameObject);
                        break;
                    case SettingsScreen.Audio:
                        input.GetEventSystem().SetSelectedGameObject(audioButton.gameObject);
                        break;
                    case SettingsScreen.Controls:
                        input.GetEventSystem().SetSelectedGameObject(controlsButton.gameObject);
                        break;
                    case SettingsScreen.Accessibility:
                        input.GetEventSystem().SetSelectedGameObject(accessibilityButton.gameObject);
                        break;
                    case SettingsScreen.No_screen:
                        input.GetEventSystem().SetSelectedGameObject(videoButton.gameObject);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                input.GetEventSystem().SetSelectedGameObject(null);
            }
        }
    }
}
