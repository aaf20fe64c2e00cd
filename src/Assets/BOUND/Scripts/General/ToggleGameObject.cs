/*
 * Deactivates its own GameObject in its first Start call.
 */
using UnityEngine;

public class DisableOnLoad : MonoBehaviour
{
    void Start()
    {
        this.gameObject.SetActive(false);
    }
}
