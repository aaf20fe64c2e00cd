/*
 * Keeps the button prompts shown for each InputInteraction: one binding list for mouse and
 * keyboard and one per controller family (Xbox, PS4, Switch). Rebinding code calls
 * SetButtonAndSpriteOfInput, which rewrites the matching entries with a sprite from spriteGallery
 * and, for keys without their own sprite, a text label; the Get methods read those entries back.
 * Controller lookups follow the input manager's preferred controller, fetched in Awake, so they
 * rely on Awake having run. TranslateKey turns control display names into localized or short
 * labels.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class InputSprites : MonoBehaviour
{
    private InputManager input;


    /// <summary>
    /// emptyKey is the blank keycap a text label is drawn on; noneKey marks an unbound action.
    /// </summary>
    [SerializeField] private SpriteGallery spriteGallery;
    /// <summary>
    /// Localized strings returned by TranslateKey.
    /// </summary>
    [SerializeField] private InputTranslations translations;

    /// <summary>
    /// Bindings for mouse and keyboard; the three lists below hold the same per controller family,
    /// and all are edited in place by the Set methods.
    /// </summary>
    [SerializeField] private List<InputActionSprite> mkUI;
    [SerializeField] private List<InputActionSprite> xboxUI;
    [SerializeField] private List<InputActionSprite> ps4UI;
    [SerializeField] private List<InputActionSprite> switchUI;

    void Awake()
    {
        input = AppController.Instance.GetInputManager();
    }

    /// <summary>
    /// Gives the text to draw on a keyboard prompt. Only the first mouse-and-keyboard entry for the
    /// interaction is checked: when its sprite is a real image (anything but emptyKey or null) the
    /// image is the whole prompt and null comes back, otherwise its button text does. Controllers
    /// and interactions without an entry also give null.
    /// </summary>
    public string GetButtonDependingOnInputType(InputInteraction interaction , bool controller)
    {
        if (!controller)
        {
            for (int i = 0; i < mkUI.Count; i++)
            {
                if (mkUI[i].interaction == interaction)
                {
                    if (mkUI[i].sprite != spriteGallery.emptyKey && mkUI[i].sprite != null)
                    {
                        return null;
                    }
                    return mkUI[i].button;
                }
            }
        }

        return null;
    }

    public void SetButtonAndSpriteOfInput(InputInteraction interaction, bool controller , string translatedButton, string buttonName)
    {
        // Controllers use the raw buttonName only; the keyboard path also takes the translated
        // label shown on a blank keycap.
        if (controller)
        {
            SetButtonAndSpriteOfController(interaction, buttonName);
        }
        else
        {
            SetButtonAndSpriteOfKeyboard(interaction, buttonName, translatedButton);
        }
    }

    private void SetButtonAndSpriteOfKeyboard(InputInteraction interaction , string newButton , string translatedButton)
    {
        // Every entry for the interaction is updated, since the loop does not stop at the first
        // match. Left and right mouse buttons and Space get their own sprites and no text; an
        // empty name marks the action unbound with noneKey; any other key gets the blank keycap
        // with translatedButton, e.g. "Q" shows its label on emptyKey.
        for(int i = 0; i < mkUI.Count; i++)
        {
            if(mkUI[i].interaction == interaction)
            {
                switch (newButton)
                {
                    case "Left Button":
                        mkUI[i].button = null;
                        mkUI[i].sprite = spriteGallery.leftMouse;
                        break;
                    case "Right Button":
                        mkUI[i].button = null;
                        mkUI[i].sprite = spriteGallery.rightMouse;
                        break;
                    case "Space":
                        mkUI[i].button = null;
                        mkUI[i].sprite = spriteGallery.space;
                        break;
                    case "":
                        mkUI[i].button = null;
                        mkUI[i].sprite = spriteGallery.noneKey;
                        break;
                    default:
                        mkUI[i].button = translatedButton;
                        mkUI[i].sprite = spriteGallery.emptyKey;
                        break;
                }

            }
        }
    }

    private void SetButtonAndSpriteOfController(InputInteraction interaction, string newButton)
    {
        // Starts as an empty list, so a preferred controller outside the three cases below leaves
        // every binding untouched.
        List<InputActionSprite> controllerUI = new List<InputActionSprite>();
        SpritesController controller = new SpritesController();
        ControllerType type = input.GetPreferedController();

        switch (type)
        {
            case ControllerType.XBOX:
                controllerUI = xboxUI;
                controller = spriteGallery.xbox;
                break;
            case ControllerType.PS4:
                controllerUI = ps4UI;
                controller = spriteGallery.ps4;
                break;
            case ControllerType.Switch:
                controllerUI = switchUI;
                controller = spriteGallery.switchPro;
                break;
        }

        // controllerUI refers to the field's own list, so sprite changes land directly in xboxUI,
        // ps4UI or switchUI. Names without a case fall back to noneKey, and button is cleared
        // because controller prompts use sprites only.
        for (int i = 0; i < controllerUI.Count; i++)
        {
            if (controllerUI[i].interaction == interaction)
            {
                switch (newButton)
                {
                    case "Button South":
                        controllerUI[i].sprite = controller.buttonSouth;
                        break;
                    case "Button North":
                        controllerUI[i].sprite = controller.buttonNorth;
                        break;
                    case "Button West":
                        controllerUI[i].sprite = controller.buttonWest;
                        break;
                    case "Button East":
                        controllerUI[i].sprite = controller.buttonEast;
                        break;
                    case "Left Shoulder":
                        controllerUI[i].sprite = controller.leftShoulder;
                        break;
                    case "Right Shoulder":
                        controllerUI[i].sprite = controller.rightShoulder;
                        break;
                    case "Left Trigger":
                        controllerUI[i].sprite = controller.leftTrigger;
                        break;
                    case "Right Trigger":
                        controllerUI[i].sprite = controller.rightTrigger;
                        break;
                    case "Left Stick":
                        controllerUI[i].sprite = controller.leftStick;
                        break;
                    case "Right Stick":
                        controllerUI[i].sprite = controller.rightStick;
                        break;
                    case "Start":
                        controllerUI[i].sprite = controller.start;
                        break;
                    default:
                        controllerUI[i].sprite = spriteGallery.noneKey;
                        break;

                }

                controllerUI[i].button = null;
            }
        }

        // Stores the same list back into the field of the preferred controller.
        switch (input.GetPreferedController())
        {
            case ControllerType.XBOX:
                xboxUI = controllerUI;
                break;
            case ControllerType.PS4:
                ps4UI = controllerUI;
                break;
            case ControllerType.Switch:
                switchUI = controllerUI;
                break;
        }
    }

    

    public Sprite GetSpriteDependingOnInputType(InputInteraction interaction, bool controller)
    {
        if (!controller)
        {
            return GetMouseKeyboardSprite(interaction);
        }
        else
        {
            return GetControllerSprite(interaction);
        }
    }

    public Sprite GetRightJoystickSprite()
    {
        // Stick sprites come from the preferred controller's set; GetLeftJoystickSprite works the
        // same way, and both return null for any other controller type.
        switch (input.GetPreferedController())
        {
            case ControllerType.XBOX:
                return spriteGallery.xbox.rightStick;
            case ControllerType.PS4:
                return spriteGallery.ps4.rightStick;
            case ControllerType.Switch:
                return spriteGallery.switchPro.rightStick;
        }

        return null;
    }

    public Sprite GetLeftJoystickSprite()
    {
        switch (input.GetPreferedController())
        {
            case ControllerType.XBOX:
                return spriteGallery.xbox.leftStick;
            case ControllerType.PS4:
                return spriteGallery.ps4.leftStick;
            case ControllerType.Switch:
                return spriteGallery.switchPro.leftStick;
        }

        return null;
    }

    private Sprite GetMouseKeyboardSprite(InputInteraction interaction)
    {
        // Returns the first matching entry's sprite. The == false test uses UnityEngine.Object's
        // bool conversion, so a missing or destroyed sprite falls back to emptyKey; an interaction
        // with no entry returns null.
        for(int i= 0; i < mkUI.Count; i++)
        {
            if (mkUI[i].interaction == interaction)
            {
                if (mkUI[i].sprite == false)
                {
                    return spriteGallery.emptyKey;
                }


                return mkUI[i].sprite;
            }
        }
        return null;
    }

    private Sprite GetControllerSprite(InputInteraction interaction)
    {
        List<InputActionSprite> controllerUI = new List<InputActionSprite>();
        // Only the preferred controller's list is searched, and the first matching entry's sprite
        // is returned; no match, or a controller type without a case, returns null.
        ControllerType type = input.GetPreferedController();

        switch (type)
        {
            case ControllerType.XBOX:
                controllerUI = xboxUI;

                for (int i = 0; i < controllerUI.Count; i++)
                {
                    if (controllerUI[i].interaction == interaction)
                    {
                        return controllerUI[i].sprite;
                    }
                }
                break;
            case ControllerType.PS4:
                controllerUI = ps4UI;
                for (int i = 0; i < controllerUI.Count; i++)
                {
                    if (controllerUI[i].interaction == interaction)
                    {
                        return controllerUI[i].sprite;
                    }
                }
                break;
            case ControllerType.Switch:
                controllerUI = switchUI;

                for (int i = 0; i < controllerUI.Count; i++)
                {
                    if (controllerUI[i].interaction == interaction)
                    {
                        return controllerUI[i].sprite;
                    }
                }
                break;
        }

        return null;
    }

    public string TranslateKey(string button)
    {
        // Keyboard and mouse names map to the localized strings in translations, controller names
        // to short letters (Left Shoulder gives "LB", Button South gives "A"); both Alt keys share
        // one label. Any other name comes back unchanged, e.g. "Q" stays "Q".
        switch (button)
        {
            case "Space":
                return translations.spacebar;
            case "Left Button":
                return translations.leftMouse;
            case "Right Button":
                return translations.rightMouse;
            case "Middle Button":
                return translations.centralMouse;
            case "Right Shift":
                return translations.rightShift;
            case "Left Shift":
                return translations.leftShift;
            case "Right Control":
                return translations.rightControl;
            case "Left Control":
                return translations.leftControl;
            case "Up Arrow":
                return translations.arrowUp;
            case "Down Arrow":
                return translations.arrowDown;
            case "Left Arrow":
                return translations.arrowLeft;
            case "Right Arrow":
                return translations.arrowRight;
            case "Left Alt":
                return translations.alt;
            case "Right Alt":
                return translations.alt;
            case "Enter":
                return translations.enter;
            case "Tab":
                return translations.tab;
            case "Delete":
                return translations.delete;
            case "End":
                return translations.end;
            case "Page Down":
                return translations.pageDown;
            case "Page Up":
                return translations.pageUp;
            case "Insert":
                return translations.insert;
            case "Home":
                return translations.home;
            case "Back":
                return translations.back;
            case "Context Menu":
                return translations.contextMenu;
            case "Print Screen":
                return translations.printScreen;
            case "Scroll Lock":
                return translations.scrollLock;
            case "Pause":
                return translations.pause;
            case "Num Lock":
                return translations.numLock;
            case "Numpad Enter":
                return translations.numpadEnter;
            case "Numpad":
                return translations.numpad;
            case "Numpad 0":
                return translations.numpad0;
            case "Numpad 1":
                return translations.numpad1;
            case "Numpad 2":
                return translations.numpad2;
            case "Numpad 3":
                return translations.numpad3;
            case "Numpad 4":
                return translations.numpad4;
            case "Numpad 5":
                return translations.numpad5;
            case "Numpad 6":
                return translations.numpad6;
            case "Numpad 7":
                return translations.numpad7;
            case "Numpad 8":
                return translations.numpad8;
            case "Numpad 9":
                return translations.numpad9;
            case "Left Shoulder":
                return "LB";
            case "Right Shoulder":
                return "RB";
            case "Left Trigger":
                return "LT";
            case "Right Trigger":
                return "RT";
            case "Button South":
                return "A";
            case "Button North":
                return "Y";
            case "Button East":
                return "B";
            case "Button West":
                return "X";
        }

        return button;
    }

    /// <summary>
    /// One prompt binding: the interaction, an optional text label and the sprite to show,
    /// overwritten by the Set methods.
    /// </summary>
    [System.Serializable]
    private class InputActionSprite
    {
        public InputInteraction interaction;
        public string button;
        public Sprite sprite;
    }

    [System.Serializable]
    private class SpriteGallery
    {
        public Sprite noneKey;
        
        [Header("MOUSE & KEYBOARD")]
        public Sprite emptyKey;
        public Sprite rightMouse;
        public Sprite leftMouse;
        public Sprite space;

        [SerializeField] public SpritesController xbox;
        [SerializeField] public SpritesController ps4;
        [SerializeField] public SpritesController switchPro;
    }

    /// <summary>
    /// Sprites for one controller family, chosen by control name in SetButtonAndSpriteOfController
    /// and by the stick getters.
    /// </summary>
    [System.Serializable]
    public class SpritesController
    {
        public Sprite buttonSouth;
        public Sprite buttonNorth;
        public Sprite buttonWest;
        public Sprite buttonEast;
        public Sprite leftShoulder;
        public Sprite rightShoulder;
        public Sprite leftTrigger;
        public Sprite rightTrigger;
        public Sprite start;
        public Sprite select;
        public Sprite leftStick;
        public Sprite rightStick;
    }

    [System.Serializable]
    private class InputTranslations
    {
        public string spacebar;
        public string rightMouse;
        public string leftMouse;
        public string centralMouse;
        public string rightShift;
        public string leftShift;
        public string rightControl;
        public string leftControl;
        public string arrowUp;
        public string arrowDown;
        public string arrowLeft;
        public string arrowRight;
        public string alt;
        public string enter;
        public string tab;
        public string delete;
        public string end;
        public string pageDown;
        public string pageUp;
        public string insert;
        public string home;
        public string back;
        public string contextMenu;
        public string printScreen;
        public string scrollLock;
        public string pause;
        public string numLock;
        public string numpadEnter;
        public string numpad;
        public string numpad0;
        public string numpad1;
        public string numpad2;
        public string numpad3;
        public string numpad4;
        public string numpad5;
        public string numpad6;
        public string numpad7;
        public string numpad8;
        public string numpad9;
    }

}
