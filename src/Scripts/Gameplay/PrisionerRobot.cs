/*
 * HQ prisoner robot that is freed by spending cells through its dialog. TryBuyFreedom starts one
 * of two dialogs depending on whether SpendCells succeeds, and FreeRobot runs a cutscene that
 * fades to black, hides the mesh behind the fade, fades back and then disables and deactivates the
 * whole object.
 */
using UnityEngine;
using System.Collections;
using Dorradex.Managers;

/// <summary>
/// Class that manages the HQ Prisioner
/// </summary>
public class PrisionerRobot : InteractiveDialog
{
    private int cellsToFree = 800;
    [SerializeField]
    private GameObject mesh;
    [SerializeField]
    private DialogSO enoughMoneyDialog;
    [SerializeField]
    private DialogSO notEnoughMoneyDialog;

    private IEnumerator OnDialogFinishedCoroutine()
    {
        eventBus.Publish(new OnCutsceneStarted());

        AppController.Instance.FadeToBlack(1f);

        // Waiting the fade duration plus 0.25 s lets the screen turn fully black before the mesh
        // disappears.
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.25f);

        mesh.SetActive(false);

        AppController.Instance.FadeToBlack(0f);

        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.1f);

        DisableInteractiveObject();
        gameObject.SetActive(false);

        eventBus.Publish(new OnCutsceneFinished("Game"));
    }

    private void TryBuyFreedom()
    {
        if (AppController.Instance.GetProgressionManager().SpendCells(cellsToFree))
        {
            StartDialog(enoughMoneyDialog);
        }
        else
        {
            StartDialog(notEnoughMoneyDialog);
        }
    }

    /// <summary>
    /// Called from Dialog
    /// </summary>
    private void FreeRobot()
    {
        StartCoroutine(OnDialogFinishedCoroutine());
    }
}
