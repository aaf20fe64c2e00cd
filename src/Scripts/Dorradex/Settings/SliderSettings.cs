/*
 * Binds a UI slider to an integer setting: on wake it restores the saved PlayerPrefs value (or the
 * initial value), and on each change it shows the value and passes it to the settings menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderSettings : MonoBehaviour
{
    [Header("SETTINGS OWNER")]
    [SerializeField]
    private SettingsMenu settings;

    [Header("SLIDER SPECIFICS")]
    [SerializeField]
    private int id;
    [SerializeField]
    private float initialValue;
    [SerializeField]
    private float maxValue;
    [SerializeField]
    private float minValue;

    [SerializeField]
    private Slider slider;

    [Header("UI")]
    [SerializeField]
    private Text valueText;

    private float oldValue;
    private float currentValue;

    private void Awake()
    {
        // Setting the maximum first keeps the restored value from being clamped to the slider's
        // previous maximum.
        slider.maxValue = maxValue;
        slider.value = PlayerPrefs.GetInt("setting_" + id, (int)initialValue);
        slider.minValue = minValue;
    }

    public void ChangeValue()
    {
        valueText.text = slider.value.ToString();
        // The cast drops any fraction, so 2.7 is sent as 2.
        settings.ActivateSettingByValue(id, (int)slider.value);
    }
}
