/*
 * Spins this transform about a world-space axis. The speed is scaled each frame by an animation
 * curve sampled over curveDuration seconds. With loop set, the spin reverses halfway through each
 * cycle and turns forward again when the cycle restarts.
 */
using UnityEngine;

public class CurveRotation : MonoBehaviour
{
    int direction;
    float durationTimer;
    float intensity;

    [SerializeField] float curveDuration = 1;
    [SerializeField] bool loop;
    [SerializeField] Vector3 axis;
    [SerializeField] float speed;

    [SerializeField] AnimationCurve intensityCurve;

    private void OnEnable()
    {
        direction = 1;
        durationTimer = 0f;
        intensity = 1f;
    }

    void Update()
    {
        if (!gameObject.activeInHierarchy) return;
        
        durationTimer += Time.deltaTime;

        if (durationTimer > (curveDuration * 0.5f) && loop && direction == 1)
        {
            direction *= -1;
        }

        if (durationTimer > curveDuration)
        {
            if (loop && direction == -1)
            {
                direction *= -1;
            }

            durationTimer = 0f;
        }

        // Samples the curve at the fraction of the cycle elapsed; for example, 0.25 s into a 1 s
        // cycle reads the curve at 0.25.
        intensity = intensityCurve.Evaluate(durationTimer / curveDuration);

        float movement = speed * intensity * Time.deltaTime;

        transform.Rotate((direction * movement) * axis, Space.World);
    }

    public void SetSpeed(float newSpeed)
    {
        speed = newSpeed;
    }
    public void SetDuration(float newDuration)
    {
        curveDuration = newDuration;
    }

    public void RandomizeCurvePos()
    {
        // Starts the cycle at a random point, so instances that call this fall out of step with
        // each other.
        durationTimer = Random.Range(0, curveDuration);
    }

}
