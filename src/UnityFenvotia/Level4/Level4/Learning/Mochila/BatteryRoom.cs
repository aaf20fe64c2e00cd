/*
 * A trigger volume that hides the cave roof while a collider on the "Player" layer is inside and
 * shows it again when that collider leaves.
 */
using UnityEngine;

public class BatteryRoom : MonoBehaviour
{
    [Header("QUEST")]
    [SerializeField] GameObject questPrefab;

    [Header("CAVE")] 
    [SerializeField] GameObject roof;

    private void OnTriggerEnter(Collider collider)
    {
        // The check uses the collider's layer, not its tag, so only objects on the "Player" layer
        // toggle the roof.
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            roof.SetActive(false);
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            roof.SetActive(true);
        }
    }
}
