/*
 * Plays its feedback when a player-combat collider enters its trigger or a damage-source object
 * collides with it, then stays quiet for cooldown seconds. After the waves finish it never fires
 * again.
 */
using Dorradex.Managers;
using MoreMountains.Feedbacks;
using UnityEngine;

public class UrchinTrap : MonoBehaviour
{
    [SerializeField]
    private MMFeedbacks feedback;
    [SerializeField]
    private float cooldown = 4;
    private bool ready = true;
    private bool disabled;

    void Start()
    {
        AppController.Instance.GetEventManager().Subscribe<OnWavesFinished>(this.OnWavesFinished);   
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        disabled = true;
    }

    private void OnTriggerEnter(Collider collider)
    {
        // Layers are looked up by name, so renaming them in the project settings stops the trap
        // from reacting.
        if(collider.gameObject.layer == LayerMask.NameToLayer("Player Combat") && ready && !disabled)
        {
            feedback.PlayFeedbacks();
            // SetReady is invoked by name. Ready is cleared in the same frame to block repeats
            // until SetReady runs.
            Invoke("SetReady", cooldown);
            ready = false;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if(collision.gameObject.layer == LayerMask.NameToLayer("Damage Source") && ready && !disabled)
        {
            feedback.PlayFeedbacks();
            Invoke("SetReady", cooldown);
            ready = false;
        }
    }

    private void SetReady()
    {
        ready = true;
    }

    private void OnDestroy()
    {
        AppController.Instance.GetEventManager().Unsubscribe<OnWavesFinished>(this.OnWavesFinished);
    }
}
