/*
 * Leaves its rays object as placed until the waves finish, then deactivates it. It unsubscribes
 * only when Start has set the event bus, which avoids a null call if Start never ran.
 */
using Dorradex.Managers;
using UnityEngine;

public class LaserTrap : MonoBehaviour
{
    [SerializeField] 
    private GameObject rays;
    private IEventBus eventBus;

    void Start()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnWavesFinished>(this.OnWavesFinished);
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        rays.SetActive(false);
    }

    void OnDestroy()
    {
        if (eventBus != null)
            eventBus.Unsubscribe<OnWavesFinished>(this.OnWavesFinished);
    }
}
