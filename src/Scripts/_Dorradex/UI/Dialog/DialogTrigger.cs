/*
 * Publishes a dialog-triggered event when a Player-layer collider enters its trigger (if
 * useTrigger is set) or when TriggerDialog is called, optionally destroying its object afterwards;
 * GetDialog exposes the stored sentence list.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class DialogTrigger : MonoBehaviour
{
    private IEventBus eventBus;
    [SerializeField]
    private bool useTrigger;
    [SerializeField]
    private bool autoDelete;
    [SerializeField]
    private List<Sentence> dialog;

    void Start()
    {
        eventBus = AppController.Instance.GetEventManager();
    }

    void OnTriggerEnter(Collider other)
    {
        if (useTrigger && other.gameObject.layer == LayerMask.NameToLayer("Player")) TriggerDialog();
    }

    public void TriggerDialog()
    {
        eventBus.Publish(new OnDialogTriggered());
        if (autoDelete) Destroy(gameObject);
    }

    public List<Sentence> GetDialog()
    {
        return dialog;
    }
}
