/*
 * Arrow selector that steps through a fixed list of states for one setting, keyed by id. Init
 * restores the stored index, lets the settings menu adjust it, applies it and shows its label.
 * With autoSave on, each arrow click applies the new state at once. With it off, clicks only
 * change the label until ApplySetting is called, and closing video settings reverts the label to
 * the stored index.
 */
using System.Collections.Generic;
using UnityEngine;
using Localization;
using Dorradex.Managers;

public class ArrowSettings : MonoBehaviour
{    
    private IEventBus eventBus;
    
    [Header("SETTINGS OWNER")]
    [SerializeField]
    private SettingsMenu settings;

    [Header("ARROWS SPECIFICS")]
    [SerializeField]
    private int id;

    [SerializeField]
    private List<string> states;

    [SerializeField]
    private int currentState;

    [SerializeField]
    private bool autoSave = true;

    [Header("UI")]
    [SerializeField]
    private bool localized;
    [SerializeField]
    private LocalizeTM currentStateText;

    public void Init()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnVideoSettingsClosed>(OnVideoSettingsClosed);
        
        // Falls back to the serialized state when nothing is stored. A stored index at or beyond
        // states.Count is ignored, so with three states a stored 5 keeps the default.
        var x = PlayerPrefs.GetInt("setting_" + id, currentState);

        if(x < states.Count)
            currentState = x;

        currentState = settings.GetScannedValue(id, currentState);

        PlayerPrefs.SetInt("setting_" + id, x);

        ApplySetting();
        
        UpdateCurrentStateText();
    }

    private void OnDestroy()
    {
        if(eventBus != null)
        eventBus.Unsubscribe<OnVideoSettingsClosed>(OnVideoSettingsClosed);
    }

    public void RightArrowClicked()
    {
        // Clamped at both ends rather than wrapping.
        if(currentState < states.Count-1)
        {
            currentState ++;
            if(autoSave)
                ApplySetting();
            UpdateCurrentStateText();
        }
    }

    public void LeftArrowClicked()
    {
        if(currentState > 0)
        {
            currentState --;
            if(autoSave)
                ApplySetting();
            UpdateCurrentStateText();
        }
    }

    private void UpdateCurrentStateText()
    {
        // Each state string is either a localization key or the literal text to show.
        if(localized)
            currentStateText.SetLocalizationKey(states[currentState]);
        else
            currentStateText.OverrideText(states[currentState]);
    }

    private void OnVideoSettingsClosed(OnVideoSettingsClosed eventData)
    {
        if(!autoSave)
        {
            currentState = PlayerPrefs.GetInt("setting_" + id);
            UpdateCurrentStateText();
        }
    }

    public void ApplySetting()
    {
        settings.ActivateSettingByValue(id, currentState);
    }

    public int GetId()
    {
        return id;
    }

    public int GetCurrState()
    {
        return currentState;
    }

    public void SetCurrState(int currState)
    {
        currentState = currState;
    }
}
