/*
 * When a collider on the "Player" layer enters, publishes OnCutsceneTriggered carrying this
 * object's collider, then deactivates itself so the trigger fires once; other layers are ignored.
 */
using Dorradex.Managers;
using UnityEngine;

public class CutsceneTrigger : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer != LayerMask.NameToLayer("Player")) return;
        AppController.Instance.GetEventManager().Publish(new OnCutsceneTriggered(GetComponent<Collider>()));
        gameObject.SetActive(false);
    }
}
