/*
 * Lets the player rebind one binding of one named action: clicking the button runs an interactive
 * rebind, and EndRebind restores the action, republishes the key's display name through
 * OnKeyRebinded and, only on completion, saves the rebinds through InputManager.
 */
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class KeyBinder : MonoBehaviour
{
    [SerializeField] private string actionMap = "Game";
    [SerializeField] private string actionName;
    [SerializeField] private int bindingIndex;
    [SerializeField] private InputInteraction interaction;
    [SerializeField] private Button button;

    private InputManager input;
    private InputAction action;
    private InputActionRebindingExtensions.RebindingOperation rebinding;

    private void Awake()
    {
        input = AppController.Instance.GetInputManager();
        // action stays null if the map lacks actionName, and every later method uses it unchecked.
        action = input.GetInputMap(actionMap).FindAction(actionName);
        button.onClick.AddListener(StartRebind);
    }

    private void Start()
    {
        InitRebindKey();
    }

    public Button GetButton()
    {
        return button;
    }

    public void StartRebind()
    {
        AppController.Instance.GetEventManager().Publish(new OnKeyRebindStarted());

        // The action is disabled for the rebind and re-enabled in EndRebind only if it was enabled
        // before.
        bool wasEnabled = action.enabled;
        action.Disable();
        // Escape cancels; both outcomes call EndRebind, but only completion saves.
        rebinding = action.PerformInteractiveRebinding(bindingIndex)
            .WithCancelingThrough("<Keyboard>/escape")
            .OnComplete(op => EndRebind(wasEnabled, true))
            .OnCancel(op => EndRebind(wasEnabled, false))
            .Start();
    }

    private void EndRebind(bool wasEnabled, bool save)
    {
        rebinding.Dispose();
        if (wasEnabled) action.Enable();

        InitRebindKey();
        if (save) SaveRebind();
    }

    public void InitRebindKey()
    {
        // effectivePath prefers an override, so the text shows the current key.
        string buttonName = InputControlPath.ToHumanReadableString(action.bindings[bindingIndex].effectivePath,
            InputControlPath.HumanReadableStringOptions.OmitDevice);
        AppController.Instance.GetEventManager().Publish(new OnKeyRebinded(interaction, input.GetInputUI().TranslateKey(buttonName), buttonName));
    }

    public void SaveRebind()
    {
        input.SaveRebinds();
    }
}
