/*
 * An interactive object that plays a DialogSO through the scene's DialogController and switches
 * its Animator between an idle state and a speaking state. Start finds the controller and
 * subscribes to the dialog-finished and answer-chosen events. Interacting stores the dialog as
 * current, and both handlers ignore events for any other dialog. When that dialog ends, the
 * event's flag decides whether interaction comes back or the object is disabled.
 */
using Dorradex.Managers;
using UnityEngine;

public class InteractiveDialog : InteractiveObject
{
    [SerializeField] protected string startAnimName = "Idle";
    [SerializeField] protected string interactAnimName = "Speak";
    
    DialogSO currentDialog;
    DialogController dialogController;

    [Header("DIALOGS")]
    [SerializeField] protected bool disableIfShown = false;
    [SerializeField] protected DialogSO dialog;
    
    [Header("ANIMATIONS")]
    [SerializeField] protected Animator anim;

    protected override void Start()
    {
        base.Start();
        
        // A dialog that was already shown disables the object only when disableIfShown is set; a
        // null dialog skips the check.
        if (dialog != null && AppController.Instance.GetProgressionManager().IsNarrativeShown(dialog.id) && disableIfShown)
        {
            DisableInteractiveObject();
        }

        dialogController = FindObjectOfType<DialogController>();

        eventBus.Subscribe<OnDialogFinished>(OnDialogFinished);
        eventBus.Subscribe<OnAnswerChosen>(OnAnswerChosen);

        if (anim != null)
        {
            anim.Play(startAnimName, 0, -1);
        }
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (eventBus != null)
        {
            eventBus.Unsubscribe<OnDialogFinished>(OnDialogFinished);
            eventBus.Unsubscribe<OnAnswerChosen>(OnAnswerChosen);
        }
    }

    protected override void Interact()
    {
        base.Interact();
        
        StartDialog(dialog);
    }

    protected virtual void StartDialog(DialogSO dialog)
    {
        // The handlers compare events against currentDialog, so dialogs started by other objects
        // don't affect this one.
        currentDialog = dialog;
        dialogController.StartDialog(dialog);
        
        if (anim != null)
        {
            anim.Play(interactAnimName, 0, -1);
        }
    }


    protected virtual void OnDialogFinished(OnDialogFinished eventData)
    {
        // In case the finished dialog is the same that the callback
        if (eventData.Dialog == currentDialog)
        {
            if (anim != null)
            {
                anim.Play(startAnimName, 0, -1);
            }
            
            if (eventData.InteractableAfter)
            {
                EnableInteraction();
            }
            else
            {
                DisableInteractiveObject();
            }
        }
    }

    protected virtual void OnAnswerChosen(OnAnswerChosen eventData)
    {
        if (eventData.Answer.CallFunction && currentDialog == eventData.Dialog)
        {
            // The answer names a method, and Invoke with zero delay calls that method by name on
            // this component.
            Invoke(eventData.Answer.function, 0);
        }
    }
}
