/*
 * Menu screen base that switches input to the Menu action map while shown and back to Game when
 * hidden. While shown, it routes the Cancel action to Back, which fades the screen out over 0.1
 * seconds.
 */
using UnityEngine.InputSystem;

public class UIMainScreen : UIScreen
{
    protected override void OnScreenEnabled()
    {
        base.OnScreenEnabled();
        input.SwitchInputMap("Menu");
        input.GetInputMap("Menu").FindAction("Cancel").performed += Cancel;
    }

    protected override void OnScreenDisabled()
    {
        base.OnScreenDisabled();
        input.SwitchInputMap("Game");
        input.GetInputMap("Menu").FindAction("Cancel").performed -= Cancel;
    }

    protected virtual void Cancel(InputAction.CallbackContext obj)
    {
        if (obj.performed)
        {
            Back();
        }
    }

    public virtual void Back()
    {
        DisableScreen(0.1f);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (input != null)
        {
            // Removes the Cancel handler again in case the screen is destroyed while still shown.
            input.GetInputMap("Menu").FindAction("Cancel").performed -= Cancel;
        }
    }
}
