/*
 * Fills a list of virus strain panels with the strains the run's strain manager gives, either for
 * a world or for the instanced set, and highlights the first few. As a pop-up, it is shown through
 * alpha and filled per world on demand. With pauseMenuDisplay set, it instead fills itself when
 * strains are instanced and clears every panel when a world finishes.
 */
using Dorradex.Managers;
using Localization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VirusStrainScreen : MonoBehaviour
{
    #region PRIVATE FIELDS

    private VirusStrainsManager virusStrainsManager;
    private StatsManager statsManager;

    [SerializeField] private bool pauseMenuDisplay = false;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private List<VirusStrainUIRef> virusStrainPanels;

    #endregion

    #region UNITY METHODS

    private void Awake()
    {
        statsManager = AppController.Instance.GetStatsManager();
        virusStrainsManager = RunManager.Instance.GetVirusStrainsManager();

        if (pauseMenuDisplay)
        {
            AppController.Instance.GetEventManager().Subscribe<OnVirusStrainsInstanced>(OnVirusStrainsInstanced);
            AppController.Instance.GetEventManager().Subscribe<OnWorldFinished>(OnWorldFinished);
        }
    }

    #endregion

    #region PUBLIC METHODS

    public void DisplayPopUp(World world)
    {
        // Only alpha changes; the canvas group's interaction settings stay as they are.
        canvasGroup.alpha = 1;

        CreateVirusStrainPanels(virusStrainsManager.GetWorldVirusStrainSOs(world));
    }

    private void CreateVirusStrainPanels(VirusStrainSO[] selectedSOs)
    {
        // Panel i shows strain i, so the panel list needs at least as many entries as the array.
        // Panels whose index is below GetAmountEqualStrainsValue are highlighted: with a value of
        // 2, panels 0 and 1 get the brighter background.
        for (int i = 0; i < selectedSOs.Length; i++)
        {
            virusStrainPanels[i].InitializeVirusStrainPanel(selectedSOs[i], statsManager);

            if (i < virusStrainsManager.GetAmountEqualStrainsValue())
            {
                virusStrainPanels[i].Highlight();
            }
        }
    }

    public void HidePopUp()
    {
        canvasGroup.alpha = 0;
    }

    private void OnDestroy()
    {
        AppController.Instance.GetEventManager().Unsubscribe<OnVirusStrainsInstanced>(OnVirusStrainsInstanced);
        AppController.Instance.GetEventManager().Unsubscribe<OnWorldFinished>(OnWorldFinished);
    }

    #endregion

    private void OnVirusStrainsInstanced(OnVirusStrainsInstanced eventData)
    {
        CreateVirusStrainPanels(virusStrainsManager.GetInstancedVirusStrainSOs());
    }

    private void OnWorldFinished(OnWorldFinished eventData)
    {
        // Every panel is hidden and dimmed, whatever number was filled.
        for (int i = 0; i < virusStrainPanels.Count; i++)
        {

            virusStrainPanels[i].Desinitialize();
        }
    }
}
