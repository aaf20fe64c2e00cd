/*
 * Works out each frame whether the player is using a gamepad or mouse and keyboard, switches the
 * PlayerInput control scheme and action maps to match, and moves an on-screen cursor image. Update
 * polls legacy Input activity through UpdateInputChecker and then places the cursor from the real
 * or virtual mouse. Event bus handlers, subscribed in Awake and removed in OnDestroy, react to
 * pause, cutscene, damage and unload events by switching maps, toggling aim or rumbling. An
 * optional virtual mouse, fed by the gamepad left stick and south button after each input update,
 * lets a controller drive pointer-based UI. SwitchInputMap is refused while the cutscene flag is
 * set, so handlers must order flag changes around their map switches.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Users;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Dorradex.Managers {

    public class InputManager : MonoBehaviour {

        /// <summary>
        /// Starts as None. Only the controller branch of UpdateInputChecker can leave None, because
        /// the mouse branch runs only from Controller.
        /// </summary>
        [SerializeField]
        private InputType inputState = InputType.None;

        [Header("Input")]
        [SerializeField] private PlayerInput playerInput = null;

        /// <summary>
        /// Turned on only while a controller drives the Game map, and turned off on pause,
        /// cutscenes and unloads.
        /// </summary>
        [SerializeField] private PlayerControllerAim playerControllerAim = null;

        [Header("Mouse & Keyboard")]
        [SerializeField] private RectTransform cursorCanvas = null;
        [SerializeField] private RectTransform cursor = null;
        [SerializeField] private Sprite menuCursor = null;
        [SerializeField] private Sprite menuCursorClick = null;
        [SerializeField] private Sprite gameCursor = null;

        [Header("Controller")]
        [SerializeField] private float virtualMouseSpeed = 1000f;
        /// <summary>
        /// Keeps the virtual mouse at least this many pixels from every screen edge.
        /// </summary>
        [SerializeField] private float virtualMousePadding = 35f;

        private IEventBus eventBus;
        private EventSystem eventSystem;

        private Rumbler vibration;

        /// <summary>
        /// Records the action map that was current when a pause arrived outside the Menu map.
        /// </summary>
        private InputActionMap previousMapToPause;
        private InputSprites ui = null;
        private RectTransform rectTrans;

        /// <summary>
        /// Last south-button state, so the virtual left button is written only when it changes.
        /// </summary>
        private bool previousMouseState;
        private Mouse virtualMouse = null;

        private Image cursorImage;
        private ControllerType preferedController = ControllerType.AUTO;
        /// <summary>
        /// Defaults to false, so there is no damage rumble until EnableVibration(true) is called.
        /// </summary>
        private bool vibrationEnabled;

        private PlayerInputActions playerInputActions;

        /// <summary>
        /// Serialized so the current EventSystem selection, copied every frame, shows in the
        /// inspector.
        /// </summary>
        [SerializeField] private GameObject selected = null;

        /// <summary>
        /// While true, SwitchInputMap returns without doing anything.
        /// </summary>
        private bool onCutscene = false;

        private void Awake() {

            // The cursor object must carry an Image; cursorImage and cursor therefore share one
            // GameObject.
            cursorImage = cursor.GetComponent<Image>();
            rectTrans = cursor.GetComponent<RectTransform>();

            // AppController must already exist when this Awake runs, and this subscription list
            // must match the one in OnDestroy.
            eventBus = AppController.Instance.GetEventManager();
		    eventBus.Subscribe<OnPlayerDamageReceived>(OnPlayerDamageReceived);
            eventBus.Subscribe<OnGamePaused>(OnGamePaused);
            eventBus.Subscribe<OnGameUnpaused>(OnGameUnpaused);
            eventBus.Subscribe<OnCutsceneStarted>(OnCutsceneStarted);
            eventBus.Subscribe<OnCutsceneFinished>(OnCutsceneFinished);
            eventBus.Subscribe<OnSceneStartedUnloading>(OnSceneStartedUnloading);
            eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventBus.Subscribe<OnWorldUnloaded>(OnWorldUnloaded);

            playerInput = GetComponent<PlayerInput>();
            // Restores the action JSON written by SaveRebinds before any map is switched or looked
            // up.
            if (PlayerPrefs.HasKey("rebinds")) playerInput.actions.LoadFromJson(PlayerPrefs.GetString("rebinds"));
            eventSystem = GetComponent<EventSystem>();
            vibration = GetComponent<Rumbler>();
            ui = GetComponent<InputSprites>();

            // Built from its own definition, separate from playerInput.actions, so the rebinds
            // loaded above are not applied to this instance.
            playerInputActions = new PlayerInputActions();

            // The Menu map must define LeftClick; with throwIfNotFound false a missing action
            // comes back null. Both phases call CursorClick, so the sprite flips on press and
            // again on release.
            InputAction leftClick = GetInputMap("Menu").FindAction("LeftClick", false);
            leftClick.performed += CursorClick;
            leftClick.canceled += CursorClick;
        }

        private void Start() {
            // The OS cursor is hidden because the cursor Image stands in for it.
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Confined;

            // Input starts on the Keyboard scheme with the None map, so no gameplay actions fire
            // until SwitchInputMap is called.
            playerInput.SwitchCurrentControlScheme("Keyboard");
            playerInput.currentActionMap = playerInput.actions.FindActionMap("None");
        }

        private void Update() {

            selected = GetEventSystem().currentSelectedGameObject;

            // Releasing the mouse button outside controller mode clears the UI selection, so a
            // clicked button does not stay selected.
            if (Input.GetMouseButtonUp(0) && !UsingController()) {
                EventSystem.current.SetSelectedGameObject(null);
            }

            // The device check runs first so that cursor placement reads the updated inputState.
            UpdateInputChecker();
            UpdateCursorPosition();
        }

        void OnDestroy() {
            eventBus.Unsubscribe<OnPlayerDamageReceived>(OnPlayerDamageReceived);
            eventBus.Unsubscribe<OnGamePaused>(OnGamePaused);
            eventBus.Unsubscribe<OnGameUnpaused>(OnGameUnpaused);
            eventBus.Unsubscribe<OnCutsceneStarted>(OnCutsceneStarted);
            eventBus.Unsubscribe<OnCutsceneFinished>(OnCutsceneFinished);
            eventBus.Unsubscribe<OnSceneStartedUnloading>(OnSceneStartedUnloading);
            eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventBus.Unsubscribe<OnWorldUnloaded>(OnWorldUnloaded);

            // Removes the same handlers Awake attached, so the action does not keep references to
            // this object.
            InputAction leftClick = GetInputMap("Menu").FindAction("LeftClick", false);
            leftClick.performed -= CursorClick;
            leftClick.canceled -= CursorClick;
        }

        /// <summary>
        /// Does nothing during a cutscene, without a PlayerInput, or when the requested map is
        /// already current. With the default flag, all three maps are disabled before the new one
        /// is enabled. With false, other enabled maps stay active beside it.
        /// </summary>
        public void SwitchInputMap(string newInputMap, bool disableAllInputFirst = true) {
            if (onCutscene) {
                return;
            }

            if (playerInput != null) {
                if (playerInput.currentActionMap == null || playerInput.currentActionMap.name != newInputMap) {
                    if (disableAllInputFirst) {
                        SetEnableInputMap("None", false);
                        SetEnableInputMap("Game", false);
                        SetEnableInputMap("Menu", false);
                    }
                    // Published before the switch, so listeners still see the old
                    // currentActionMap.
                    eventBus.Publish(new OnInputMapSwitched(newInputMap));
                    playerInput.SwitchCurrentActionMap(newInputMap);
                    SetEnableInputMap(newInputMap, true);
                }
            }
        }

        /// <summary>
        /// Names that are not found are ignored silently.
        /// </summary>
        private void SetEnableInputMap(string inputMap, bool state) {
            InputActionMap map = GetInputMap(inputMap);

            if (map != null) {
                if (state) {
                    map.Enable();
                } else {
                    map.Disable();
                }
            }
        }

        /// <summary>
        /// Returns null when playerInput is unset or no map has that name.
        /// </summary>
        public InputActionMap GetInputMap(string newInputMap) {
            if (playerInput != null) {
                return playerInput.actions.FindActionMap(newInputMap);
            }
            return null;
        }

        /// <summary>
        /// Compares only the current map's name. A map left enabled through disableAllInputFirst
        /// false still reports false here.
        /// </summary>
        public bool IsInputMapEnabled(string mapToCheck) {
            return playerInput.currentActionMap.name == mapToCheck;
        }

        public void SaveRebinds() {
            // Reads the asset through AppController's InputManager rather than this object's
            // field, and stores it under the key Awake loads.
            string rebinds = AppController.Instance.GetInputManager().GetPlayerInput().actions.ToJson();
            PlayerPrefs.SetString("rebinds", rebinds);
        }

        /// <summary>
        /// Moving to controller needs both legacy joystick activity and a current Gamepad. Moving
        /// back happens on any keyboard or mouse activity, or as soon as no Gamepad remains.
        /// </summary>
        public void UpdateInputChecker() {

            if (inputState != InputType.Controller) {
                if (IsControllerInput() && Gamepad.current != null) {
                    playerInput.SwitchCurrentControlScheme("Gamepad");
                    inputState = InputType.Controller;

                    SetCursorActive(false);

                    // Aim turns on only if gameplay input is current. In menus it stays off until
                    // unpause or a cutscene ends.
                    if (playerControllerAim && IsInputMapEnabled("Game")) {
                        playerControllerAim.Activate();
                    }

                    eventBus.Publish(new OnInputChanged(inputState));
                    return;
                }
            } else if (inputState == InputType.Controller) {
                if ( (IsMouseKeyboard() || Gamepad.current == null) ) {
                    playerInput.SwitchCurrentControlScheme("Keyboard");
                    // Mouse users do not navigate by selection, so the controller's highlighted
                    // element is cleared.
                    EventSystem.current.SetSelectedGameObject(null);
                    inputState = InputType.MouseKeyboard;

                    SetCursorActive(true);
                    playerControllerAim.Deactivate();

                    eventBus.Publish(new OnInputChanged(InputType.MouseKeyboard));

                    // Losing the gamepad during gameplay opens the general pause screen.
                    if (Gamepad.current == null && IsInputMapEnabled("Game")) {
                        RunManager.Instance.GetUIManager().GetPauseUI().EnablePauseScreen(PauseScreen.General, 0.3f, true);
                    }
                }
            }
        }

        void UpdateCursorPosition() {
            // Because cursorImage is on the cursor object, this follows SetCursorActive. The
            // controller branch of GetCursorCanvasPosition runs here only if the cursor is
            // re-enabled in controller mode, which then needs virtualMouse set.
            if (cursorImage.gameObject.activeSelf) {
                rectTrans.anchoredPosition = GetCursorCanvasPosition();
            }
        }

        public void EnableVirtualMouse() {
 			// Reuses a device found under that name only if it is still added. Otherwise a new one
 			// is added.
 			InputDevice device = InputSystem.GetDevice("VirtualMouse");
            
 			if (device == null) {
                virtualMouse = (Mouse) InputSystem.AddDevice("VirtualMouse");
            }
 			else if (!device.added) {
                virtualMouse = (Mouse) InputSystem.AddDevice("VirtualMouse");
            }
 			else {
                virtualMouse = (Mouse) device;
            }

            // Pairing makes PlayerInput treat the virtual mouse as this player's device.
            InputUser.PerformPairingWithDevice(virtualMouse, playerInput.user);
            // Starts at screen centre, for example (960, 540) on 1920x1080.
            InputState.Change(virtualMouse.position, new Vector3(Screen.width * .5f, Screen.height * .5f, 0f));
            // Runs after every input system update until DisableVirtualMouse removes it.
            InputSystem.onAfterUpdate += UpdateVirtualMousePosition;
        }

        public void DisableVirtualMouse() {
            if (virtualMouse != null) {
                // The field keeps the removed device; the added check in
                // UpdateVirtualMousePosition stops further writes to it.
                InputSystem.RemoveDevice(virtualMouse);
            }
            InputSystem.onAfterUpdate -= UpdateVirtualMousePosition;
        }

        void UpdateVirtualMousePosition() {
            if (virtualMouse == null || !virtualMouse.added || Gamepad.current == null) {
                return;
            }

            Vector2 stickPos = Gamepad.current.leftStick.ReadValue();
            // Example: stick (1, 0), speed 1000 and a 0.02 s frame move the pointer 20 px right.
            // From x 1900 on a 1920-wide screen with padding 35, it is clamped to 1885.
            stickPos *= virtualMouseSpeed * Time.unscaledDeltaTime;

            Vector2 currentPos = virtualMouse.position.ReadValue() + stickPos;

            currentPos.x = Mathf.Clamp(currentPos.x, virtualMousePadding, Screen.width - virtualMousePadding);
            currentPos.y = Mathf.Clamp(currentPos.y, virtualMousePadding, Screen.height - virtualMousePadding);

            InputState.Change(virtualMouse.position, currentPos);
            // Delta receives the unclamped stick step, even when clamping stopped the position.
            InputState.Change(virtualMouse.delta, stickPos);

            bool aButtonPressed = Gamepad.current.buttonSouth.IsPressed();
            if (previousMouseState != aButtonPressed) {
                MouseState mouseState;
                // The full state is copied so that position and the other buttons survive the
                // left-button change.
                virtualMouse.CopyState<MouseState>(out mouseState);
                mouseState.WithButton(MouseButton.Left, aButtonPressed);
                InputState.Change(virtualMouse, mouseState);
                previousMouseState = aButtonPressed;
            }
        }

        public void ChangeToMenuCursor() {
            cursorImage.sprite = menuCursor;
            // The pivot puts the hotspot near the sprite's upper left, while the game cursor is
            // centred.
            cursorImage.rectTransform.pivot = new Vector2(0.2f, 0.8f);
        }

        public void ChangeToGameCursor() {
            cursorImage.sprite = gameCursor;
            cursorImage.rectTransform.pivot = new Vector2(0.5f, 0.5f);
        }

        private void CursorClick(InputAction.CallbackContext obj) {
            // Toggling relies on press and release arriving in pairs; the game cursor is left
            // alone.
            if (cursorImage.sprite == menuCursor || cursorImage.sprite == menuCursorClick) {
                cursorImage.sprite = cursorImage.sprite == menuCursor ? menuCursorClick : menuCursor;
            }
        }

        /// <summary>
        /// Polls fixed keys and legacy axes, not the rebindable actions. Each axis name must exist
        /// in the legacy input settings.
        /// </summary>
        private bool IsMouseKeyboard() {
            if (Input.GetKey(KeyCode.A) ||
                Input.GetKey(KeyCode.W) ||
                Input.GetKey(KeyCode.S) ||
                Input.GetKey(KeyCode.D) ||
                Input.GetKey(KeyCode.I) ||
                Input.GetKey(KeyCode.E) ||
                Input.GetKey(KeyCode.LeftShift) ||
                Input.GetKey(KeyCode.Space) ||
                Input.GetMouseButton(0) ||
                Input.GetMouseButton(1) ||
                Input.GetMouseButton(2) ||
                Input.GetAxis("Horizontal") != 0 ||
                Input.GetAxis("Vertical") != 0 ||
                Input.GetAxis("Mouse ScrollWheel") != 0) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any of joystick buttons 0–19, or any named controller axis away from zero, counts.
        /// </summary>
        private bool IsControllerInput() {
            if (Input.GetKey(KeyCode.JoystickButton0) ||
                Input.GetKey(KeyCode.JoystickButton1) ||
                Input.GetKey(KeyCode.JoystickButton2) ||
                Input.GetKey(KeyCode.JoystickButton3) ||
                Input.GetKey(KeyCode.JoystickButton4) ||
                Input.GetKey(KeyCode.JoystickButton5) ||
                Input.GetKey(KeyCode.JoystickButton6) ||
                Input.GetKey(KeyCode.JoystickButton7) ||
                Input.GetKey(KeyCode.JoystickButton8) ||
                Input.GetKey(KeyCode.JoystickButton9) ||
                Input.GetKey(KeyCode.JoystickButton10) ||
                Input.GetKey(KeyCode.JoystickButton11) ||
                Input.GetKey(KeyCode.JoystickButton12) ||
                Input.GetKey(KeyCode.JoystickButton13) ||
                Input.GetKey(KeyCode.JoystickButton14) ||
                Input.GetKey(KeyCode.JoystickButton15) ||
                Input.GetKey(KeyCode.JoystickButton16) ||
                Input.GetKey(KeyCode.JoystickButton17) ||
                Input.GetKey(KeyCode.JoystickButton18) ||
                Input.GetKey(KeyCode.JoystickButton19) ||
                Input.GetAxis("Controller Horizontal") != 0 ||
                Input.GetAxis("Controller Vertical") != 0 ||
                Input.GetAxis("Aim Horizontal") != 0 ||
                Input.GetAxis("Aim Vertical") != 0 ||
                Input.GetAxis("Left Trigger") != 0 ||
                Input.GetAxis("Right Trigger") != 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Normalizes to 0..1, shifts to -0.5..0.5 and scales by the canvas size. For example,
        /// mouse (1440, 270) on 1920x1080 gives (0.75, 0.25), then (0.25, -0.25), and (400, -225)
        /// on a 1600x900 canvas. That matches anchoredPosition only with the cursor anchored at the
        /// canvas centre.
        /// </summary>
        public Vector2 GetCursorCanvasPosition() {
            Vector2 point = Vector2.zero;

            if (inputState == InputType.Controller) {
                point = new Vector2(virtualMouse.position.ReadValue().x / Screen.width, virtualMouse.position.ReadValue().y / Screen.height);
            } else {
                point = new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);
            }
            
            Vector2 offset = point - new Vector2(0.5f, 0.5f);
            
            return Vector3.Scale(offset, cursorCanvas.sizeDelta);
        }

        public bool UsingController() {
            return inputState == InputType.Controller;
        }

        public PlayerInput GetPlayerInput() {
            return playerInput;
        }

        public PlayerInputActions GetPlayerInputActions() {
            return playerInputActions;
        }

        /// <summary>
        /// World position of the Image transform, not the canvas-relative value from
        /// GetCursorCanvasPosition.
        /// </summary>
        public Vector3 GetCursorPosition() {
            return cursorImage.transform.position;
        }

        public Image GetCursorImage() {
            return cursorImage;
        }

        public PlayerControllerAim GetPlayerAim() {
            return playerControllerAim;
        }

        public void SetCursorActive(bool active) {
            // Only calls SetActive when the state actually changes.
            if (active != cursor.gameObject.activeSelf) {
				cursor.gameObject.SetActive(active);
            }
        }

        public bool IsCursorActive() {
            return cursor.gameObject.activeSelf;
        }

        public EventSystem GetEventSystem() {
            return eventSystem;
        }

        public InputSprites GetInputUI() {
            return ui;
        }

        public ControllerType GetPreferedController() {
            return preferedController;
        }

        public void SetPreferedController(ControllerType newController) {
            preferedController = newController;
        }

        public void EnableVibration(bool newState) {
            vibrationEnabled = newState;
        }

        public Mouse GetVirtualMouse() {
            return virtualMouse;
        }

        private void OnPlayerDamageReceived(OnPlayerDamageReceived eventData) {
            // Rumbles only on a controller with vibration enabled.
            if (UsingController() && vibrationEnabled) {
                vibration.RumbleConstant(1f, 1f, 0.2f);
            }
        }

        private void OnSceneStartedUnloading(OnSceneStartedUnloading eventData) {
            // During a cutscene this switch is refused, leaving the map on None.
            SwitchInputMap("None", true);
        }

        private void OnGamePaused(OnGamePaused eventData) {
            // A pause arriving while the Menu map is current leaves the aim state and the stored
            // map unchanged.
            if (playerInput.currentActionMap.name != "Menu") {
                playerControllerAim.Deactivate();
                previousMapToPause = playerInput.currentActionMap;
            }
        }

        private void OnGameUnpaused(OnGameUnpaused eventData) {
            // Aim comes back on a controller whatever map is current.
            if (UsingController()) {
                playerControllerAim.Activate();
            }
        }

        private void OnCutsceneStarted(OnCutsceneStarted eventData) {
            // Player movement is stopped only when a RunManager exists.
            if (RunManager.Instance != null) {
                RunManager.Instance.GetActivePlayer().StopMovement();
            }
            // The map must switch before onCutscene is set, or SwitchInputMap would refuse it.
            SwitchInputMap("None");
            playerControllerAim.Deactivate();
            onCutscene = true;
        }

        private void OnCutsceneFinished(OnCutsceneFinished eventData) {
            // The flag is cleared first so the following switch is not refused.
            onCutscene = false;
            SwitchInputMap(eventData.NewInputMap);
            if (UsingController()) {
                playerControllerAim.Activate();
            }
        }

        private void OnRoomUnloaded(OnRoomUnloaded eventData) {
            // Aim is turned off whenever a room or world unloads.
            playerControllerAim.Deactivate();
        }

        private void OnWorldUnloaded(OnWorldUnloaded eventData) {
            playerControllerAim.Deactivate();
        }
    }
}
