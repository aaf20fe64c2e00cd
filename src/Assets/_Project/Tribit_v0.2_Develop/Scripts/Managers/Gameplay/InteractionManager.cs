/*
 * Keeps track of the single interactive object closest to a reference object and passes prompt
 * changes on to an InteractionMessage. Objects compete through SetClosestInteractable. Only the
 * closest object may change the prompt, unless the closest one does not display messages, in which
 * case any object may. When a scene or room unloads, the closest object is cleared and the prompt
 * is hidden.
 */
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;

public class InteractionManager : MonoBehaviour
{
    [Header("INTERACTION OBJECTS")]
    private InteractiveObject closestInteractable;
    private GameObject referencePoint;

    [Header("INTERACTION POP UP REF")]
    [SerializeField] private InteractionMessage interactionMessage;

    private IEventBus eventBus;


    private void Start()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnSceneUnloaded>(OnSceneUnloaded);
        eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
    }

    #region API Functions
    public bool SetClosestInteractable(InteractiveObject interactiveObject)
    {
        // With no current closest object, the candidate is adopted and the call returns true.
        if(closestInteractable == null)
        {
            closestInteractable = interactiveObject;
        }
        if (closestInteractable == interactiveObject)
        {
            return true;
        }
        // Needs referencePoint to be set. A strictly closer trigger wins: if the current one is 3
        // away and the candidate 2, the candidate replaces it. On a tie the current one stays.
        float previousDistance =  Vector3.Distance(referencePoint.transform.position, closestInteractable.GetTrigger().transform.position);
        if (Vector3.Distance(referencePoint.transform.position, interactiveObject.GetTrigger().transform.position) < previousDistance)
        {
            closestInteractable = interactiveObject;
            return true;
        }
        return false;
    }

    public void ClearClosestInteractable()
    {
        closestInteractable = null;
    }

    public InteractiveObject GetClosestInteractable()
    {
        return closestInteractable;
    }

    public void SetInteractionReferenceObject(GameObject refernce)
    {
        referencePoint = refernce;
    }

    public void SetInteractionMessage(InteractiveObject interactiveObj, bool state, string customMessage)
    {
        if (closestInteractable == null)
        {
            return;
        }
        // An object that is not the closest one is ignored unless the closest one does not display
        // messages.
        if (closestInteractable != interactiveObj && closestInteractable.DisplaysMessage())
        {
            return;
        }
        interactionMessage.SetInteractionMessage(state, customMessage, referencePoint);
    }

    #endregion

    private void OnDestroy()
    {
        if (eventBus != null)
        {
            eventBus.Unsubscribe<OnSceneUnloaded>(OnSceneUnloaded);
            eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
        }
    }

    private void OnSceneUnloaded(OnSceneUnloaded eventData)
    {
        ClearClosestInteractable();
        // Hides the prompt, passing no reference object.
        interactionMessage.SetInteractionMessage(false, "", null);
    }

    private void OnRoomUnloaded(OnRoomUnloaded eventData)
    {
        ClearClosestInteractable();
        interactionMessage.SetInteractionMessage(false, "", null);
    }
}
