using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerInputActions {

    public InputActionAsset asset { get; }

    public PlayerInputActions() {
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.AddActionMap("None");
        AddActions(asset.AddActionMap("Game"), "Movement", "Aim", "Attack", "Deflect", "Dash", "Active", "Interact", "Pause", "DNA");
        AddActions(asset.AddActionMap("Menu"), "Movement", "Aim", "DPadMovement", "Submit", "Cancel", "Close", "LeftClick", "PrimaryLeft", "PrimaryRight", "ShowTable", "DNA");
    }

    private static void AddActions(InputActionMap map, params string[] names) {
        foreach (string name in names) {
            map.AddAction(name);
        }
    }
}
