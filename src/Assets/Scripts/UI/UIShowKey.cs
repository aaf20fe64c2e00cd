/*
 * Shows the prompt for one input interaction: a controller sprite when a controller is in use,
 * otherwise a key label over a sprite. Awake caches the input manager, draws once, then subscribes
 * to input-change and rebind events, which OnDestroy unsubscribes. The prompt redraws on any
 * input-type change, on a rebind of this interaction only, or when a new interaction is assigned.
 */
using Dorradex.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIShowKey : MonoBehaviour
{
    private InputManager input;

    /// <summary>
    /// Interaction whose binding is displayed; rebind events for any other interaction are ignored.
    /// </summary>
    [SerializeField] private InputInteraction interaction;

    [Header("UI")]
    [SerializeField] private CanvasGroup canvas;
    [SerializeField] private TextMeshProUGUI keyUItext;
    [SerializeField] private Image textImage;
    [SerializeField] private Image controllerImage;

    /// <summary>
    /// When set, controller mode shows the right-joystick sprite whatever the interaction is.
    /// </summary>
    [Header("CONTROLLER SPECIFICS")]
    [SerializeField] private bool rightJoystick;


    private void Awake()
    {
        input = AppController.Instance.GetInputManager();

        // Drawn before subscribing so the prompt is correct from the first frame.
        UpdateImage();

        AppController.Instance.GetEventManager().Subscribe<OnInputChanged>(OnInputChanged);
        AppController.Instance.GetEventManager().Subscribe<OnKeyRebinded>(OnKeyRebinded);
    }

    private void OnDestroy()
    {
        AppController.Instance.GetEventManager().Unsubscribe<OnInputChanged>(OnInputChanged);
        AppController.Instance.GetEventManager().Unsubscribe<OnKeyRebinded>(OnKeyRebinded);
    }

    public void SetCanvas(bool state)
    {
        // Only alpha changes, so a hidden prompt still keeps its layout and raycast settings.
        canvas.alpha = state ? 1 : 0;
    }

    private void UpdateImage()
    {
        // If either image is unassigned, nothing is updated, including the key text.
        if (controllerImage == null || textImage == null)
            return;

        if (input.UsingController())
        {
            textImage.gameObject.SetActive(false);
            controllerImage.gameObject.SetActive(true);

             // Definimos el GO de la información del joystick
             if (rightJoystick)
                 controllerImage.sprite = AppController.Instance.GetInputManager().GetInputUI().GetRightJoystickSprite();
             else if (IsMovement())
                 controllerImage.sprite = AppController.Instance.GetInputManager().GetInputUI().GetLeftJoystickSprite();
             else
                 controllerImage.sprite = AppController.Instance.GetInputManager().GetInputUI().GetSpriteDependingOnInputType(interaction, true);

         }
        else
        {
            controllerImage.gameObject.SetActive(false);
            textImage.gameObject.SetActive(true);

            // Sino es una imagen es un texto
            keyUItext.text = AppController.Instance.GetInputManager().GetInputUI().GetButtonDependingOnInputType(interaction, false);
            textImage.sprite = AppController.Instance.GetInputManager().GetInputUI().GetSpriteDependingOnInputType(interaction, false);
        }
    }
    
    public void SetNewInteraction(InputInteraction interaction)
    {
        this.interaction = interaction;
            UpdateImage();
    }

    private void OnInputChanged(OnInputChanged eventData)
    {
        UpdateImage();
    }

    private void OnKeyRebinded(OnKeyRebinded eventData)
    {
        // A rebind of a different interaction leaves this prompt unchanged.
        if (eventData.Interaction == interaction)
            UpdateImage();
    }


    private bool IsMovement() => interaction == InputInteraction.MoveUp || interaction == InputInteraction.MoveDown || interaction == InputInteraction.MoveRight || interaction == InputInteraction.MoveLeft;
}
