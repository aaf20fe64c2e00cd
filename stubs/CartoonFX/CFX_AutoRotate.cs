// Stand-in for Cartoon FX's CFX_AutoRotate: turns its transform by `rotation` degrees per second.
using UnityEngine;

public class CFX_AutoRotate : MonoBehaviour
{
    public Vector3 rotation;

    private void Update()
    {
        transform.Rotate(rotation * Time.deltaTime);
    }
}
