/*
 * Runs the hub scene's UI: it shows the player's total DNA, gives other code access to the hub's
 * sub-screens, and opens the pause screen from input. In Start it reads the starting DNA and
 * subscribes to event-bus messages. DNA-spent messages refresh the counter, input-map switches
 * attach or detach the pause handler, and input-device changes toggle mouse raycasting on the
 * canvas. OnDestroy undoes these subscriptions.
 */
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

namespace Dorradex.Managers
{
    public class GameHubUIManager : MonoBehaviour
    {
        #region VARIABLES

        #region PRIVATE

        private IEventBus eventBus;

        private InputManager inputManager;
        /// <summary>
        /// Set only through ChangeCurrentHubScreen by whichever code switches hub screens.
        /// </summary>
        private HubScreen currentHubScreen;

        #endregion

        #region SERIALIZED PRIVATE

        [Header("GENERIC")]
        [SerializeField] private CanvasGroup canvas;
        [SerializeField] private TextMeshProUGUI dnaQuantity;

        [Header("DIALOG")]
        [SerializeField] private DialogController dialogController = null;

        [Header("PLAYER SELECTION")]
        [SerializeField] private HubUICharacterSelection characterSelection;

        [Header("COLLECTOR")]
        [SerializeField] private UIScreen collector = null;
        
        [Header("HUNTER")]
        [SerializeField] private UIScreen hunter = null;

        [Header("HUB UPGRADES")]
        [SerializeField] private HubUpgradesShopUI hubUpgrades = null;

        [Header("PAUSE")]
        [SerializeField] private PauseHubUI pauseScreen = null;

        [Header("SETTINGS")]
        [SerializeField] private UIScreen settings = null;

        #endregion

        #endregion

        #region PRIVATE METHODS

        private void Start()
        {
            inputManager = AppController.Instance.GetInputManager();

            int dna = AppController.Instance.GetProgressionManager().GetTotalDNA();
            // Shows the stored total straight away; later values arrive through OnDnaSpent.
            UpdateDNAQuantity(dna);

            // Get event manager
            eventBus = AppController.Instance.GetEventManager();
            eventBus.Subscribe<OnDnaSpent>(OnDnaSpent);
            eventBus.Subscribe<OnInputMapSwitched>(OnInputMapSwitched);
            eventBus.Subscribe<OnInputChanged>(OnInputChanged);
        }

        private void OnDestroy()
        {
            if (inputManager != null)
            {
                // The handler is removed from both the Menu Cancel and the Game Pause actions.
                // Removing a delegate that was never attached to a C# event has no effect, so this
                // holds whichever map was active.
                inputManager.GetInputMap("Menu").FindAction("Cancel").performed -= PauseButton;
                inputManager.GetInputMap("Game").FindAction("Pause").performed -= PauseButton;
            }

            // Relies on Start having assigned eventBus.
            eventBus.Unsubscribe<OnDnaSpent>(OnDnaSpent);
            eventBus.Unsubscribe<OnInputMapSwitched>(OnInputMapSwitched);
            eventBus.Unsubscribe<OnInputChanged>(OnInputChanged);
        }

        #endregion

        #region PUBLIC METHODS

        public void ChangeCurrentHubScreen(HubScreen newScreen)
        {
            currentHubScreen = newScreen;
        }

        public void UpdateDNAQuantity(int dna)
        {
            // The label text comes from the MergeStrings extension applied to the two literal
            // strings and the decimal digits of dna. The same path serves the initial total and
            // every OnDnaSpent update.
            dnaQuantity.text = "000000".MergeStrings(dna.ToString(), "FFFFFF");
        }

        public HubUICharacterSelection GetCharacterSelection()
        {
            return characterSelection;
        }

        public UIScreen GetCollectorUI()
        {
            return collector;
        }

        public UIScreen GetHunterUI()
        {
            return hunter;
        }

        public HubUpgradesShopUI GetHubUpgradesShopUI()
        {
            return hubUpgrades;
        }

        public DialogController GetDialogUI()
        {
            return dialogController;
        }

        private void PauseButton(InputAction.CallbackContext obj)
        {
            if (obj.performed)
            {
                // Pause is ignored while character selection is open, so the two screens are never
                // shown together from this input.
                if (!characterSelection.IsActive())
                {
                    pauseScreen.EnableScreen(0.1f, true);
                }
            }
        }

        #endregion

        #region BUTTONS

        public void GoToMainMenu()
        {
            // The second argument passed to Load is false; its meaning is defined by
            // AppController.
            AppController.Instance.Load(Scene.Logo, false);
        }

        public void QuitGame()
        {
            Application.Quit();
        }

        #endregion

        #region EVENTS

        private void OnDnaSpent(OnDnaSpent eventData)
        {
            UpdateDNAQuantity(eventData.CurrentDna);
        }

        private void OnInputMapSwitched(OnInputMapSwitched eventData)
        {
            if (eventData.NewInputMap == "Game")
            {
                // Pause is attached only while the Game map is active. Each switch to Game adds
                // the handler once, and switching to Menu removes it again.
                inputManager.GetInputMap("Game").FindAction("Pause").performed += PauseButton;
            }

            else if (eventData.NewInputMap == "Menu")
            {
                inputManager.GetInputMap("Game").FindAction("Pause").performed -= PauseButton;
            }
        }

        private void OnInputChanged(OnInputChanged eventData)
        {
            // With a controller, the canvas group stops receiving raycasts, so pointer clicks no
            // longer reach its UI; with mouse or keyboard, raycasts are restored.
            canvas.blocksRaycasts = !eventData.IsController();
        }

        #endregion

        public CanvasGroup GetCanvas() { return canvas; }
    }
}
