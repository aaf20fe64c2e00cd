/*
 * Shows a dome of a given size at a position for a set time, then hides it; the dome starts hidden
 * from Awake.
 */
using UnityEngine;

public class ProtectiveDomeController : MonoBehaviour
{
    [SerializeField] private GameObject dome;
    [SerializeField] private Collider domeCollider;

    private void Awake()
    {
        dome.SetActive(false);
    }

    public void DeployShield(float size, Vector3 pos, float duration)
    {
        // A pending removal is cancelled first, so deploying again while active restarts the full
        // duration instead of hiding early.
        CancelInvoke(nameof(RemoveShield));

        transform.position = pos;
        // Size scales all three axes of the dome equally.
        dome.transform.localScale = Vector3.one * size;
        dome.SetActive(true);

        Invoke(nameof(RemoveShield), duration);
    }

    private void RemoveShield()
    {
        dome.SetActive(false);
    }

    public Collider GetCollider() { return domeCollider; }
}
