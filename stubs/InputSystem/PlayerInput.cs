// Stand-in for the Input System's PlayerInput component: holds the actions asset, the current action map and control scheme, and its user.
using UnityEngine.InputSystem.Users;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        private InputActionMap currentMap;
        private InputUser inputUser;

        public InputActionAsset actions;

        public string currentControlScheme { get; private set; }
        public InputUser user => inputUser ??= new InputUser();

        // Switching the map disables the previous one and enables the new one, as Unity does.
        public InputActionMap currentActionMap
        {
            get => currentMap;
            set
            {
                currentMap?.Disable();
                currentMap = value;
                currentMap?.Enable();
            }
        }

        public void SwitchCurrentActionMap(string mapNameOrId) => currentActionMap = actions.FindActionMap(mapNameOrId, true);

        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            // Any scheme name is accepted here; Unity throws for one the actions asset lacks.
            currentControlScheme = controlScheme;
            foreach (var d in devices) InputUser.PerformPairingWithDevice(d, user);
            return true;
        }
    }
}
