/*
 * One panel in the strain list. Initializing it puts it into the layout and sets its localized
 * title and description from the strain id. Numbered tags in the description are then filled with
 * values from the stats manager. Desinitialize hides the panel and dims its background, and
 * Highlight brightens it.
 */
using Localization;
using UnityEngine;
using UnityEngine.UI;

public class VirusStrainUIRef : MonoBehaviour
{
    #region PRIVATE FIELDS

    private Color backgroundColor;
    private StatsManager statsManager;

    public CanvasGroup canvasGroup;
    public LayoutElement layout;

    public LocalizeTM title, description;
    public Image icon, background;

    #endregion

    #region UNITY METHODS

    private void Start()
    {
        // The colour is cached once so later alpha changes keep its RGB; every panel then starts
        // hidden.
        backgroundColor = background.color;
        Desinitialize();
    }

    #endregion

    #region PUBLIC METHODS

    public void InitializeVirusStrainPanel(VirusStrainSO virusSO, StatsManager statsManager)
    {
        this.statsManager = statsManager;

        layout.ignoreLayout = false;
        canvasGroup.alpha = 1;
        // Keys follow the pattern virusStrain_<id>_name and virusStrain_<id>_desc; id 3 gives
        // "virusStrain_3_name".
        title.SetLocalizationKey("virusStrain_" + virusSO.id.ToString() + "_name");

        description.SetLocalizationKey("virusStrain_" + virusSO.id.ToString() + "_desc");
        // This uses the statsManager stored above, so that assignment must come first.
        UpdateLocalizedTextVariables(description, virusSO.id);

        icon.sprite = virusSO.icon;
    }

    public void Desinitialize()
    {
        // ignoreLayout takes a hidden panel out of its layout group so it leaves no gap.
        layout.ignoreLayout = true;
        canvasGroup.alpha = 0;
        backgroundColor.a = 0.02f;
        background.color = backgroundColor;

    }

    public void Highlight()
    {
        // Highlight uses 0.06 alpha against the 0.02 that Desinitialize sets.
        backgroundColor.a = 0.06f;
        background.color = backgroundColor;
    }

    #endregion

    #region PRIVATE METHODS

    /// <summary>
    /// Replaces the indexed tags with the values defined in the VirusStrainData.
    /// </summary>
    private void UpdateLocalizedTextVariables(LocalizeTM localizedText, int id)
    {
        // Tag i is "<i>", filled with the i-th variable. For example, variables [10, 0.5] turn
        // "<0>" into "10" and "<1>" into "0.5".
        for (int i = 0; i < statsManager.GetVirusStrainData(id).variables.Count; i++)
        {
            string tempTag = "<" + i + ">";
            string tempValue = statsManager.GetVirusStrainData(id).variables[i].ToString();
            localizedText.ReplaceText(tempTag, tempValue);
        }
    }

    #endregion
}
