/*
 * Base for canvas screens that fade in and out through a CanvasGroup. EnableScreen and
 * DisableScreen start realtime coroutines that call AppController's fade, fire the subclass hooks
 * and the public events, and subscribe to input changes only while the screen is shown. The
 * screenEnabled and fading flags together reject overlapping or repeated requests. Once a screen
 * is enabled, a controller user gets the first element selected, and this repeats whenever the
 * input type changes.
 */
using Dorradex.Managers;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The top most level UI interface class.
/// Manages the behaviours of a general screen UI Canvas.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UIScreen : MonoBehaviour
{
    #region EVENTS

    public delegate void UIScreenEventSystem();

    public event UIScreenEventSystem OnEnable;
    public event UIScreenEventSystem OnDisable;

    #endregion

    #region PROTECTED FIELDS

    /// <summary>
    /// These references are filled in Awake, so subclasses that override Awake must call the base
    /// first.
    /// </summary>
    protected InputManager input;
    protected CanvasGroup canvasGroup;
    protected IEventBus eventBus;

    /// <summary>
    /// EnableScreen is accepted only when the screen is hidden and not fading; DisableScreen only
    /// when it is shown and not fading.
    /// </summary>
    protected bool screenEnabled = false;
    protected bool fading = false;

    [SerializeField] protected GameObject firstElement;

    #endregion

    #region PROTECTED METHODS

    protected virtual void Awake()
    {
        input = AppController.Instance.GetInputManager();
        canvasGroup = GetComponent<CanvasGroup>();
        eventBus = AppController.Instance.GetEventManager();
    }

    protected virtual void OnDestroy()
    {
        eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
    }

    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// Fades in the screen UI.
    /// </summary>
    /// <param name="duration">Transition speed</param>
    public void EnableScreen(float duration = 0.1f, bool interactable = true)
    {
        if (screenEnabled || fading) { return; }
        StartCoroutine(EnableScreenCoroutine(duration, interactable));
    }

    private IEnumerator EnableScreenCoroutine(float duration, bool interactable)
    {
        // OnScreenEnabled and OnEnable run at the start of the fade, while screenEnabled is still
        // false.
        AppController.Instance.FadeScreen(canvasGroup, 1, duration, 0, interactable);
        OnScreenEnabled();
        OnEnable?.Invoke();
        eventBus.Subscribe<OnInputChanged>(OnInputChanged);

        fading = true;
        // WaitForSecondsRealtime ignores Time.timeScale, so the wait ends after duration seconds
        // even when game time is stopped.
        yield return new WaitForSecondsRealtime(duration);
        fading = false;
        screenEnabled = true;
        // Selection comes after screenEnabled is set, because SelectFirstElement requires
        // IsActiveAndInteractable.
        SelectFirstElement();
    }

    protected virtual void OnScreenEnabled() { }

    /// <summary>
    /// Fades out the screen UI.
    /// </summary>
    /// <param name="duration">Transition speed</param>
    public void DisableScreen(float duration = 0.1f)
    {
        if (!screenEnabled || fading) { return; }
        StartCoroutine(DisableScreenCoroutine(duration));
    }

    private IEnumerator DisableScreenCoroutine(float duration)
    {
        // Selection is freed before the fade, while screenEnabled is still true, because
        // FreeSelectedElement has the same guard.
        FreeSelectedElement();
        AppController.Instance.FadeScreen(canvasGroup, 0, duration, 0, true);

        fading = true;
        yield return new WaitForSecondsRealtime(duration);
        // Unlike enabling, the hooks, event and unsubscribe run only after the fade wait.
        OnScreenDisabled();
        OnDisable?.Invoke();
        eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);

        fading = false;
        screenEnabled = false;
    }

    protected virtual void OnScreenDisabled() { }

    public void EnableInteraction(bool selectFirstElement = false)
    {
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
        if (selectFirstElement)
        {
            SelectFirstElement();
        }
    }

    public void DisableInteraction()
    {
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }

    protected virtual void SelectFirstElement()
    {
        // A selection is made only for a controller user on a shown, interactable screen that has
        // a first element set.
        if (!IsActiveAndInteractable() || !input.UsingController() || firstElement == null) { return; }
        AppController.Instance.GetInputManager().GetEventSystem().SetSelectedGameObject(firstElement);
    }

    private void FreeSelectedElement()
    {
        if (!IsActiveAndInteractable() || !input.UsingController() || firstElement == null) { return; }
        input.GetEventSystem().SetSelectedGameObject(null);
    }

    protected virtual void OnInputChanged(OnInputChanged eventData)
    {
        SelectFirstElement();
    }

    public CanvasGroup GetCanvasGroup() { return canvasGroup; }

    public bool IsActive() { return screenEnabled; }

    public bool IsActiveAndInteractable() { return screenEnabled && canvasGroup.interactable && canvasGroup.blocksRaycasts; }

    public bool IsInteractable() { return canvasGroup.interactable; }

    #endregion
}
