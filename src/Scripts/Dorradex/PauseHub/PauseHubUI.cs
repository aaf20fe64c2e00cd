/*
 * Pause hub that shows the pause panel and announces the pause when opened. When closed it hides
 * both panels and announces the unpause. The settings and pause panels swap, so only one is shown
 * at a time.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Dorradex.Managers;

public class PauseHubUI : UIMainScreen
{
    [SerializeField]
    private UIScreen pause;
    [SerializeField]
    private UIScreen settings;

    protected override void OnScreenEnabled()
    {
        base.OnScreenEnabled();
        pause.EnableScreen(0.1f, true);
        AppController.Instance.GetEventManager().Publish(new OnGamePaused());
    }

    /// <summary>
    /// Cancel from the settings panel goes back to the pause panel; otherwise the hub's usual
    /// cancel handling applies.
    /// </summary>
    protected override void Cancel(InputAction.CallbackContext obj)
    {
        if(obj.performed)
        {
            if(settings.IsActive())
                CloseSettingsButton();
            else
                base.Cancel(obj);
        }
    }

    protected override void OnScreenDisabled()
    {
        base.OnScreenDisabled();
        settings.DisableScreen(0.1f);
        pause.DisableScreen(0.1f);
        AppController.Instance.GetEventManager().Publish(new OnGameUnpaused());
    }

    public void OpenSettingsButton()
    {
        settings.EnableScreen(0.1f, true);
        pause.DisableScreen(0.1f);
    }

    public void CloseSettingsButton()
    {
        settings.DisableScreen(0.1f);
        pause.EnableScreen(0.1f, true);
    }
}
