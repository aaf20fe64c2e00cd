/*
 * Draws editor gizmos for a cubic Bézier curve defined by the first four controlPoints: spheres at
 * steps of 0.05 along the curve, and lines from each end point to its neighbouring control point.
 */
using System.Collections.Generic;
using UnityEngine;

public class DrawBezierCurve : MonoBehaviour
{
    [SerializeField] List<Transform> controlPoints;

    Vector3 gizmosPosition;

    private void OnDrawGizmos()
    {
        for (float i = 0; i <= 1; i += 0.05f)
        {
            // Bernstein form of the cubic; at t = 0.5, for example, the weights on points 0 to 3
            // are 0.125, 0.375, 0.375 and 0.125.
            gizmosPosition = Mathf.Pow(1 - i, 3) * controlPoints[0].position + 3 * Mathf.Pow(1 - i, 2) * i *
                             controlPoints[1].position + 3 * (1 - i) * Mathf.Pow(i, 2) * controlPoints[2].position +
                             Mathf.Pow(i, 3) * controlPoints[3].position;

            Gizmos.DrawSphere(gizmosPosition, 0.8f);
        }

        // These lines drop z, so they lie in the z = 0 plane even when the points do not.
        Gizmos.DrawLine(new Vector3(controlPoints[0].position.x, controlPoints[0].position.y),
                        new Vector3(controlPoints[1].position.x, controlPoints[1].position.y));

        Gizmos.DrawLine(new Vector3(controlPoints[2].position.x, controlPoints[2].position.y),
                        new Vector3(controlPoints[3].position.x, controlPoints[3].position.y));
    }
}
