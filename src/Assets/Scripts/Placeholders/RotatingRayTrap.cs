/*
 * Sets the auto-rotate root's Y rotation to rotationSpeed and enables extra rays up to the
 * configured count. Every ray is turned off when the waves finish.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class RotatingRayTrap : MonoBehaviour
{
    private IEventBus eventBus;
    [SerializeField]
    private float rotationSpeed = 50;
    [SerializeField]
    private List<GameObject> raysList;
    [SerializeField][Range(1,4)]
    private int rays = 1;
    [SerializeField]
    private CFX_AutoRotate rotationRoot;

    void Start()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnWavesFinished>(this.OnWavesFinished);
        rotationRoot.rotation = new Vector3(0, rotationSpeed, 0);

        // Only entries 1 to 3 are enabled here, and entry 0 keeps its scene state. With rays set
        // to 3, raysList[1] and raysList[2] are enabled, so raysList needs at least as many
        // entries as rays.
        if (rays >= 2)
        {
            raysList[1].SetActive(true);
        }
        if (rays >= 3)
        {
            raysList[2].SetActive(true);
        }
        if (rays >= 4)
        {
            raysList[3].SetActive(true);
        }
    }

    private void OnWavesFinished(OnWavesFinished eventData)
    {
        foreach (GameObject ray in raysList)
        {
            ray.SetActive(false);
        }
    }

    void OnDestroy()
    {
        if (eventBus != null)
            eventBus.Unsubscribe<OnWavesFinished>(this.OnWavesFinished);
    }
}
