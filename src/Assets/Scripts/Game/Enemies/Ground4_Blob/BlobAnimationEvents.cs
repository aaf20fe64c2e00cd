/*
 * Relays the Blob animation clip's jump and shoot events to its owning Blob.
 */
using UnityEngine;

public class BlobAnimationEvents : MonoBehaviour
{
    [SerializeField] private Blob owner;

    private void ShootEvent()
    {
        owner.Shoot();
    }

    private void JumpEvent() 
    {
        owner.Jump();
    }
}
