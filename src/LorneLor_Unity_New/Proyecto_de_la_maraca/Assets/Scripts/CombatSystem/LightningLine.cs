/*
 * Draws a jagged line between two points on a required LineRenderer, regenerating the jitter every
 * frame. Callers set the start and end points; Update splits the line into equal segments and
 * offsets each inner point sideways by a random amount within the amplitude.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LightningLine : MonoBehaviour
{
    [SerializeField] private int segments = 8;
    [SerializeField] private float amplitude = 0.3f;

    private LineRenderer line;
    private Vector3 startPoint;
    private Vector3 endPoint;

    private void Awake()
    {
        line = GetComponent<LineRenderer>();
    }

    private void Update()
    {
        // Side direction is perpendicular to the line and to world up, so jitter lies in the
        // horizontal plane; if the points coincide or the line is vertical the cross product is
        // zero and no offset appears.
        Vector3 side = Vector3.Cross(endPoint - startPoint, Vector3.up).normalized;
        // One point more than segments: 8 segments give 9 points at t = 0, 0.125, ... 1.
        line.positionCount = segments + 1;
        for (int i = 0; i <= segments; i++)
        {
            Vector3 point = Vector3.Lerp(startPoint, endPoint, (float)i / segments);
            // Both end points stay exactly on start and end; only inner points get a fresh offset
            // in [-amplitude, amplitude] each frame.
            if (i > 0 && i < segments) point += side * Random.Range(-amplitude, amplitude);
            line.SetPosition(i, point);
        }
    }

    public void SetStartPoint(Vector3 point) { startPoint = point; }

    public void SetEndPoint(Vector3 point) { endPoint = point; }

    public Vector3 GetStartPoint() { return startPoint; }

    public Vector3 GetEndPoint() { return endPoint; }
}
