/*
 * Rotates this object to face the active player while the player is inside its trigger, easing
 * toward that facing with Slerp each physics step. Entering the trigger starts tracking through
 * Initalize, and leaving it stops tracking through Desinitalize. FixedUpdate does nothing while
 * look is false.
 */
using UnityEngine;
using Dorradex.Managers;

public class LookAtEye : MonoBehaviour
{
    Transform target;
    bool look;
    Transform targetToLook;
    public float speed = 1f;

    void Start()
    {
        targetToLook = transform;
    }

    void FixedUpdate()
    {
        if (!look) return;

        var lookPos = target.transform.position - transform.position;
        var rotation = Quaternion.LookRotation(lookPos);
        transform.rotation = Quaternion.Slerp(transform.rotation, rotation, speed * Time.deltaTime);
    }

    public void Initalize(Transform target)
    {
        this.target = target;
        look = true;
    }

    public void Desinitalize()
    {
        look = false;
    }

    public void OnTriggerEnter(Collider other)
    {
        // Already tracking, so the entry is ignored instead of re-initializing.
        if (look) return;

        if (other.gameObject == RunManager.Instance.GetActivePlayer().gameObject)
        {
            Initalize(RunManager.Instance.GetActivePlayer().transform);
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (other.gameObject == RunManager.Instance.GetActivePlayer().gameObject)
        {
            Desinitalize();
        }
    }
}
