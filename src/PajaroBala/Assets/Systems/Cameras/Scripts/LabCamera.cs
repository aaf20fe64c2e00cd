/*
 * Once SetNewWaypoint is called, lerps this transform's position and rotation toward a target
 * transform every physics step. The target is re-read each step, so a moving target is tracked.
 */
using UnityEngine;

public class LabCamera : MonoBehaviour
{
    private bool traveling = false;
    [SerializeField] private float speed;
    [SerializeField] private Transform targetTransfom;
    
    private void FixedUpdate()
    {
        if (traveling)
        {
            // The unscaled delta makes the lerp rate independent of Time.timeScale.
            this.transform.position = Vector3.Lerp(transform.position, targetTransfom.position, this.speed * Time.unscaledDeltaTime);
            this.transform.rotation = Quaternion.Lerp(transform.rotation, targetTransfom.rotation, this.speed * Time.unscaledDeltaTime);
        }
    }

    public void SetNewWaypoint(Transform targetTransform)
    {
        traveling = true;
        this.targetTransfom = targetTransform;
    }
}
