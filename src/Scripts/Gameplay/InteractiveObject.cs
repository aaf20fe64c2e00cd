/*
 * Base component for things the player interacts with on approach. While the player's collider
 * stays in the trigger, the object either asks the InteractionManager whether it is the closest
 * candidate or, when isTrigger is set, calls Interact automatically. SetCanInteract is the one
 * switch that toggles the prompt message, outline layers and optional camera waypoint, and it only
 * acts when the state changes. The Interact input action is bound in Start when the Game map is
 * enabled and rebound or unbound whenever the input map switches. Overrides of Interact call
 * base.Interact to disable the trigger, or disable it themselves.
 */
using UnityEngine;
using Dorradex.Managers;
using UnityEngine.InputSystem;

[RequireComponent(typeof(Collider))]
public class InteractiveObject : MonoBehaviour
{
    protected InteractionManager interactionManager;
    protected GameCamera gameCamera;
    /// <summary>
    /// Assigned in Start and null until then, which is why OnDestroy and subclasses check it before
    /// unsubscribing.
    /// </summary>
    protected IEventBus eventBus;

    /// <summary>
    /// Current prompt state; changed only through SetCanInteract so the message, outline and camera
    /// stay in step with it.
    /// </summary>
    protected bool canInteract;
    /// <summary>
    /// True while the player is in the trigger and either isTrigger is set or the
    /// InteractionManager chose this object as closest.
    /// </summary>
    protected bool closeToInteract;

    [Header("INTERACTIVE OBJECT")]
    [SerializeField]
    protected string messageKey = "interaction_base";
    [SerializeField]
    protected bool isTrigger;

    [Header("CAMERA")]
    [SerializeField]
    protected bool changeCamera;
    [SerializeField]
    protected float cameraSpeed = 4;

    [Header("REFERENCES")]
    [SerializeField]
    protected GameObject highlightRoot;
    [SerializeField]
    protected Collider trigger;
    [SerializeField]
    protected GameObject interactionRay;
    [SerializeField]
    protected Transform cameraWaypoint;

    protected virtual void Start()
    {
        interactionManager = AppController.Instance.GetInteractionManager();
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnInputMapSwitched>(OnInputMapSwitched);
        gameCamera = FindObjectOfType<GameCamera>();

        // If the Game map is not enabled yet, OnInputMapSwitched binds the handler once it
        // switches to Game.
        if (AppController.Instance.GetInputManager().IsInputMapEnabled("Game"))
        {
            AppController.Instance.GetInputManager().GetInputMap("Game").FindAction("Interact").performed += InteractButton;
        }
    }

    protected virtual void OnDestroy()
    {
        if (eventBus != null)
        {
            eventBus.Unsubscribe<OnInputMapSwitched>(OnInputMapSwitched);
        }

        if (AppController.Instance != null)
        {
            // Removing a handler that was never added leaves a C# event unchanged.
            AppController.Instance.GetInputManager().GetInputMap("Game").FindAction("Interact").performed -= InteractButton;
        }

    }

    protected void InteractButton(InputAction.CallbackContext obj)
    {
        // Trigger-type objects fire from OnTriggerStay instead, so the button does nothing for
        // them.
        if (!isTrigger && canInteract && obj.performed)
        {
            Interact();
        }
    }

    /// <summary>
    /// Runs every physics step while the player overlaps, so the closest check is redone as the
    /// player moves between nearby candidates.
    /// </summary>
    protected virtual void OnTriggerStay(Collider other)
    {
        if (trigger.enabled && other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            if (isTrigger)
            {
                closeToInteract = true;
            }
            else
            {
                closeToInteract = interactionManager.SetClosestInteractable(this);
            }
            SetCanInteract(closeToInteract);

            //Interact automatically if it is a trigger and closeToInteract is true
            if (closeToInteract && isTrigger)
            {
                // With base Interact this disables the trigger, so it fires once until interaction
                // is enabled again.
                Interact();
            }

            return;
        }
    }

    protected virtual void Interact()
    {
        DisableInteraction();
    }

    protected virtual void OnTriggerExit(Collider other)
    {
        // Only an object that currently holds the prompt clears it when the player leaves.
        if (trigger.enabled && other.gameObject.layer == LayerMask.NameToLayer("Player") && closeToInteract)
        {
            SetCanInteract(false);
        }
    }

    protected virtual void SetCanInteract(bool state, bool canChangeCam = true)
    {
        // Acting only on a change avoids resending the message and moving the camera on every
        // physics step from OnTriggerStay.
        if (canInteract != state)
        {
            canInteract = state;

            if (messageKey != "")
            {
                interactionManager.SetInteractionMessage(this, state, messageKey);
            }
            HighlightObjects(canInteract);

            if (changeCamera && canChangeCam)
            {
                // Showing the prompt moves the camera to cameraWaypoint at cameraSpeed; hiding it
                // returns the camera to Follow mode.
                if (state)
                {
                    gameCamera.SetNewWaypoint(cameraWaypoint, cameraSpeed);
                }
                else
                {
                    gameCamera.SetCameraType(CameraMode.Follow);
                }
            }
        }
    }

    /// <summary>
    /// Enable the functionality of the object
    /// </summary>
    protected virtual void EnableInteraction()
    {
        if (trigger != null)
        {
            trigger.enabled = true;
        }
        if (interactionRay != null)
        {
            interactionRay.SetActive(true);
        }
        // Starts with the prompt off; the next OnTriggerStay turns it on if the player is still in
        // range.
        SetCanInteract(false);
    }

    /// <summary>
    /// Disable the functionality of the object
    /// </summary>
    protected void DisableInteraction()
    {
        if (trigger != null)
        {
            trigger.enabled = false;
        }
        if (interactionRay != null)
        {
            interactionRay.SetActive(false);
        }
        // Passing false keeps the camera where it is; DisableInteractiveObject additionally resets
        // it to Follow.
        SetCanInteract(false, false);
    }

    public void EnableInteractiveObject()
    {
        EnableInteraction();
    }

    public void DisableInteractiveObject()
    {
        DisableInteraction();

        if (gameCamera != null)
        {
            gameCamera.SetCameraType(CameraMode.Follow);
        }
    }

    /// <summary>
    /// Method used to modify the interactive object when it shows the prompt
    /// </summary>
    /// <param name="newState">True: modify visual assets, False: Revert visual assets to default</param>
    protected void HighlightObjects(bool newState)
    {
        //Highlight
        if (highlightRoot)
        {
            if (newState)
            {
                // Only direct children move to the Outlines layer; deeper descendants keep their
                // layer.
                for (int i = 0; i < highlightRoot.transform.childCount; i++)
                {
                    highlightRoot.transform.GetChild(i).gameObject.layer = LayerMask.NameToLayer("Outlines");
                }
            }
            else
            {
                for (int i = 0; i < highlightRoot.transform.childCount; i++)
                {
                    highlightRoot.transform.GetChild(i).gameObject.layer = LayerMask.NameToLayer("Interactables");
                }
            }
        }
    }

    //Event Methods
    private void OnInputMapSwitched(OnInputMapSwitched eventData)
    {
        // Binding on a switch to Game and unbinding otherwise keeps the button inert while any
        // other map is active.
        if (eventData.NewInputMap == "Game")
        {
            AppController.Instance.GetInputManager().GetInputMap("Game").FindAction("Interact").performed += InteractButton;
        }
        else
        {
            AppController.Instance.GetInputManager().GetInputMap("Game").FindAction("Interact").performed -= InteractButton;
        }
    }

    public Transform GetWaypoint()
    {
        return cameraWaypoint;
    }

    public bool DisplaysMessage()
    {
        return messageKey != "";
    }

    public Collider GetTrigger()
    {
        return trigger;
    }
}
