/*
 * Owns the main UI canvas and five panel canvas groups, and caches each panel's controller for
 * other systems to fetch. The pause and DNA screens are gated by canPause, which world, room and
 * dialog events switch on and off through the event bus. Handlers for the pause, DNA and close
 * actions are hooked when the input map switches to "Game" or "Menu" and unhooked for any other
 * map, not at startup. A completed run turns pausing off and drops every event subscription, and
 * OnDestroy unhooks both the input handlers and the events.
 */
using System.Runtime.CompilerServices;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine;

namespace Dorradex.Managers
{
    public class UIManager : MonoBehaviour
    {
        //COMPONENTS
        [Header("MAIN CANVAS")]
        [SerializeField] private Canvas canvas;
        /// <summary>
        /// Root group whose blocksRaycasts is set by ForceBlockRaycast and, while the pause panel
        /// is hidden, by OnInputChanged.
        /// </summary>
        [SerializeField] private CanvasGroup canvasGroup;

        /// <summary>
        /// Awake fetches each panel's controller from that group's GameObject with GetComponent, so
        /// a group without its matching controller leaves the controller field null.
        /// </summary>
        [Header("COMPONENTS")]
        [SerializeField] private CanvasGroup hudCanvasGroup;
        [SerializeField] private CanvasGroup pauseCanvasGroup;
        [SerializeField] private CanvasGroup treeMapCanvasGroup;
        [SerializeField] private CanvasGroup popUpsCanvasGroup;
        [SerializeField] private CanvasGroup dialogCanvasGroup;

        //UI CONTROLLERS
        private DialogController dialogUI;
        private HudUIController hudUI;
        private PauseUIController pauseUI;
        private TreeMapUIController treeMapUI;
        private PopUpsUIController popUpsUI;
        private RectTransform dnaCanvasRt;

        //INPUT
        private bool canPause;
        private InputManager inputManager;
        private IEventBus eventBus;

        /// <summary>
        /// AppController.Instance must already exist here, because the input manager is fetched
        /// from it; eventBus is fetched later, in Start.
        /// </summary>
        private void Awake()
        {
            //Cache UI controllers
            dialogUI = dialogCanvasGroup.gameObject.GetComponent<DialogController>();
            hudUI = hudCanvasGroup.gameObject.GetComponent<HudUIController>();
            pauseUI = pauseCanvasGroup.gameObject.GetComponent<PauseUIController>();
            treeMapUI = treeMapCanvasGroup.gameObject.GetComponent<TreeMapUIController>();
            popUpsUI = popUpsCanvasGroup.gameObject.GetComponent<PopUpsUIController>();

            //Cache managers
            inputManager = AppController.Instance.GetInputManager();
        }

        /// <summary>
        /// Only event subscriptions happen here; the input action handlers wait for an
        /// OnInputMapSwitched event naming "Game" or "Menu".
        /// </summary>
        private void Start()
        {
            //Cache managers
            eventBus = AppController.Instance.GetEventManager();

            //Subscribe to events
            eventBus.Subscribe<OnInputChanged>(OnInputChanged);
            eventBus.Subscribe<OnInputMapSwitched>(OnInputMapSwitched);
            eventBus.Subscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Subscribe<OnRoomLoaded>(OnRoomLoaded);
            eventBus.Subscribe<OnDialogTriggered>(OnDialogTriggered);
            eventBus.Subscribe<OnDialogFinished>(OnDialogFinished);
            eventBus.Subscribe<OnRunCompleted>(OnRunCompleted);
        }

        /// <summary>
        /// Skips all unhooking when AppController.Instance is gone. Otherwise it removes the five
        /// action handlers and the seven event subscriptions, and removing a handler that was never
        /// added leaves the action unchanged.
        /// </summary>
        private void OnDestroy()
        {
            //Unsubscribe from managers
            if (AppController.Instance == null)
                return;

            inputManager.GetInputMap("Game").FindAction("Pause").performed -= OpenPauseMenu;
            inputManager.GetInputMap("Game").FindAction("DNA").performed -= OpenDNAMenu;
            inputManager.GetInputMap("Menu").FindAction("Close").performed -= CloseMenu;
            inputManager.GetInputMap("Menu").FindAction("Cancel").performed -= CloseMenu;
            inputManager.GetInputMap("Menu").FindAction("DNA").performed -= InMenuDNAButton;

            //Unsubscribe from events
            eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
            eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
            eventBus.Unsubscribe<OnInputMapSwitched>(OnInputMapSwitched);
            eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Unsubscribe<OnRoomLoaded>(OnRoomLoaded);
            eventBus.Unsubscribe<OnDialogTriggered>(OnDialogTriggered);
            eventBus.Unsubscribe<OnDialogFinished>(OnDialogFinished);
        }

        /// <summary>
        /// Opens the General pause screen only when pausing is allowed, the action has reached its
        /// performed phase and no pause screen is showing.
        /// </summary>
        private void OpenPauseMenu(InputAction.CallbackContext obj)
        {
            if (canPause && obj.performed && !pauseUI.IsActive())
                pauseUI.EnablePauseScreen(PauseScreen.General);
        }

        /// <summary>
        /// Uses the same three checks as OpenPauseMenu, but opens the DnaBoard screen directly.
        /// </summary>
        private void OpenDNAMenu(InputAction.CallbackContext obj)
        {
            if (canPause && obj.performed && !pauseUI.IsActive())
                pauseUI.EnablePauseScreen(PauseScreen.DnaBoard);
        }

        /// <summary>
        /// Bound to both the Close and Cancel actions and reused by InMenuDNAButton. After hiding
        /// the pause screen, it switches input back to the "Menu" map when the tree map is enabled.
        /// </summary>
        private void CloseMenu(InputAction.CallbackContext obj)
        {
            if (obj.performed && pauseUI.IsActive())
            {
                pauseUI.DisablePauseScreen();

                if (RunManager.Instance.GetTreeMapManager().IsTreeMapEnabled())
                    inputManager.SwitchInputMap("Menu", true);
            }
        }

        /// <summary>
        /// Toggles the DNA board from the Menu map. With DnaBoard showing, it closes through
        /// CloseMenu; otherwise it opens DnaBoard if pausing is allowed, so a press on the General
        /// screen switches straight to the board.
        /// </summary>
        private void InMenuDNAButton(InputAction.CallbackContext obj)
        {
            if (obj.performed)
            {
                if (pauseUI.GetCurrentScreen() == PauseScreen.DnaBoard)
                    CloseMenu(obj);
                else if (canPause)
                    pauseUI.EnablePauseScreen(PauseScreen.DnaBoard);
            }
        }

        /// <summary>
        /// Manual override: a later OnInputChanged, while the pause panel is hidden, sets this flag
        /// again.
        /// </summary>
        public void ForceBlockRaycast(bool newState)
        {
            canvasGroup.blocksRaycasts = newState;
        }

        public Canvas GetUICanvas()
        {
            return canvas;
        }

        public RectTransform GetDnaCanvasRt()
        {
            return dnaCanvasRt;
        }

        public bool CanPause()
        {
            return canPause;
        }

        /// <summary>
        /// canPause is switched on by world loads, room loads and finished dialogs, and off by
        /// triggered dialogs and run completion. Within this class, only the handlers that open
        /// screens read it.
        /// </summary>
        public void SetCanPause(bool newState)
        {
            canPause = newState;
        }

        public HudUIController GetHudUI()
        {
            return hudUI;
        }

        public PauseUIController GetPauseUI()
        {
            return pauseUI;
        }

        public TreeMapUIController GetTreeMapUI()
        {
            return treeMapUI;
        }

        public PopUpsUIController GetPopUpsUI()
        {
            return popUpsUI;
        }

        public DialogController GetDialogUI()
        {
            return dialogUI;
        }

        public CanvasGroup GetDialogCanvasGroup()
        {
            return dialogCanvasGroup;
        }

        public CanvasGroup GetHudCanvasGroup()
        {
            return hudCanvasGroup;
        }

        public CanvasGroup GetPauseCanvasGroup()
        {
            return pauseCanvasGroup;
        }

        public CanvasGroup GetTreeMapCanvasGroup()
        {
            return treeMapCanvasGroup;
        }

        /// <summary>
        /// Acts only while the pause panel's alpha is exactly 0: controller input turns raycast
        /// blocking off, and any other input turns it on.
        /// </summary>
        private void OnInputChanged(OnInputChanged eventData)
        {
            if (pauseCanvasGroup.alpha == 0f)
                canvasGroup.blocksRaycasts = !eventData.IsController();
        }

        /// <summary>
        /// Map names are matched exactly. Each switch to "Game" or "Menu" adds the five handlers,
        /// and a switch to any other map removes them.
        /// </summary>
        private void OnInputMapSwitched(OnInputMapSwitched eventData)
        {
            if (eventData.NewInputMap == "Game" || eventData.NewInputMap == "Menu")
            {
                inputManager.GetInputMap("Game").FindAction("Pause").performed += OpenPauseMenu;
                inputManager.GetInputMap("Game").FindAction("DNA").performed += OpenDNAMenu;
                inputManager.GetInputMap("Menu").FindAction("Close").performed += CloseMenu;
                inputManager.GetInputMap("Menu").FindAction("Cancel").performed += CloseMenu;
                inputManager.GetInputMap("Menu").FindAction("DNA").performed += InMenuDNAButton;
            }
            else
            {
                inputManager.GetInputMap("Game").FindAction("Pause").performed -= OpenPauseMenu;
                inputManager.GetInputMap("Game").FindAction("DNA").performed -= OpenDNAMenu;
                inputManager.GetInputMap("Menu").FindAction("Close").performed -= CloseMenu;
                inputManager.GetInputMap("Menu").FindAction("Cancel").performed -= CloseMenu;
                inputManager.GetInputMap("Menu").FindAction("DNA").performed -= InMenuDNAButton;
            }
        }

        /// <summary>
        /// Re-enables pausing and shows the entry pop-up for the world carried in the event.
        /// </summary>
        private void OnWorldLoaded(OnWorldLoaded eventData)
        {
            SetCanPause(true);

            GetPopUpsUI().ShowWorldEnterPopUp(eventData.WorldLoaded);
        }

        private void OnRoomLoaded(OnRoomLoaded eventData)
        {
            SetCanPause(true);
        }

        /// <summary>
        /// Blocks the pause and DNA screens from opening during dialog; closing a pause screen that
        /// is already open is not gated.
        /// </summary>
        private void OnDialogTriggered(OnDialogTriggered eventData)
        {
            SetCanPause(false);
        }

        private void OnDialogFinished(OnDialogFinished eventData)
        {
            SetCanPause(true);
        }

        /// <summary>
        /// Ends pausing and drops all seven event subscriptions, so later world, room or dialog
        /// events no longer change canPause. The input action handlers stay hooked until OnDestroy,
        /// because OnInputMapSwitched is unsubscribed as well.
        /// </summary>
        private void OnRunCompleted(OnRunCompleted eventData)
        {
            SetCanPause(false);

            eventBus.Unsubscribe<OnRunCompleted>(OnRunCompleted);
            eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
            eventBus.Unsubscribe<OnInputMapSwitched>(OnInputMapSwitched);
            eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Unsubscribe<OnRoomLoaded>(OnRoomLoaded);
            eventBus.Unsubscribe<OnDialogTriggered>(OnDialogTriggered);
            eventBus.Unsubscribe<OnDialogFinished>(OnDialogFinished);
        }
    }
}
