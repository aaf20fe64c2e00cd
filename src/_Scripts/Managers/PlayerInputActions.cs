/*
 * Builds an input action asset in code: an empty None map, a Game map with nine actions and
 * default bindings, and a Menu map with eleven actions and no bindings. Actions are added before
 * bindings because bindings find their action by name.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerInputActions {

    public InputActionAsset asset { get; }

    public PlayerInputActions() {
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.AddActionMap("None");
        AddActions(asset.AddActionMap("Game"), "Movement", "Aim", "Attack", "Deflect", "Dash", "Active", "Interact", "Pause", "DNA");
        AddActions(asset.AddActionMap("Menu"), "Movement", "Aim", "DPadMovement", "Submit", "Cancel", "Close", "LeftClick", "PrimaryLeft", "PrimaryRight", "ShowTable", "DNA");

        // FindAction returns null for a name not added above, and AddBindings would then throw.
        InputActionMap game = asset.FindActionMap("Game");
        // Five plain bindings, not a composite; binding indexes follow this order, so index 2 is
        // the A key and 4 the left stick.
        AddBindings(game.FindAction("Movement"), "<Keyboard>/w", "<Keyboard>/s", "<Keyboard>/a", "<Keyboard>/d", "<Gamepad>/leftStick");
        AddBindings(game.FindAction("Aim"), "<Gamepad>/rightStick");
        AddBindings(game.FindAction("Attack"), "<Mouse>/leftButton", "<Gamepad>/rightTrigger");
        AddBindings(game.FindAction("Deflect"), "<Mouse>/rightButton", "<Gamepad>/leftTrigger");
        AddBindings(game.FindAction("Dash"), "<Keyboard>/space", "<Gamepad>/buttonSouth");
        AddBindings(game.FindAction("Active"), "<Keyboard>/leftShift", "<Gamepad>/rightShoulder");
        AddBindings(game.FindAction("Interact"), "<Keyboard>/e", "<Gamepad>/buttonWest");
        AddBindings(game.FindAction("DNA"), "<Keyboard>/i", "<Gamepad>/select");
        AddBindings(game.FindAction("Pause"), "<Keyboard>/escape", "<Gamepad>/start");
    }

    private static void AddBindings(InputAction action, params string[] paths) {
        foreach (string path in paths) {
            action.AddBinding(path);
        }
    }

    private static void AddActions(InputActionMap map, params string[] names) {
        foreach (string name in names) {
            map.AddAction(name);
        }
    }
}
