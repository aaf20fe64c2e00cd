/*
 * Adds secondary motion to a ProjectileBehaviour, scaled by that projectile's speed. Over each
 * cycle it moves along or rotates around an axis with a strength read from intensityCurve, and it
 * can reverse direction halfway through. Motion pauses while the projectile's mesh is hidden or
 * while its source differs from its initial source.
 */
using UnityEngine;

public class ProjectileAdditionalMovement : MonoBehaviour
{
    #region VARIABLES
    [Header("TYPE")]

    [SerializeField]
    private AdditionalMovement additionalMovement;
    [SerializeField]
    private Vector3 axis;

    [Header("VALUES")]

    [SerializeField]
    private float speedMult = 1;
    [SerializeField]
    private bool loop;
    [SerializeField]
    private float curveDuration = 1;
    [SerializeField]
    private bool initDoubleSpeed;
    [SerializeField]
    private AnimationCurve intensityCurve;

    private int direction;
    private Vector3 center;
    private float durationTimer;
    private ProjectileBehaviour owner;
    private float intensity;
    private bool doubleSpeed;
    #endregion

    private void Awake()
    {
        owner = GetComponent<ProjectileBehaviour>();
    }

    private void OnEnable()
    {
        center = Vector3.zero;
        direction = 1;
        durationTimer = 0;
        intensity = 1;
        doubleSpeed = initDoubleSpeed;
    }

    private void FixedUpdate()
    {
        // Pauses once the projectile is hidden by Destroy, or after its side has changed, for
        // example on deflection.
        if (!owner.GetMeshRoot().activeSelf || owner.GetInitialSource() != owner.GetSource())
        {
            return;
        }

        // With initDoubleSpeed the first half-cycle runs twice as fast. Example: curveDuration 1
        // reaches the halfway mark after 0.25 s, then normal speed resumes.
        durationTimer += Time.deltaTime * (doubleSpeed ? 2 : 1);
        if (durationTimer > curveDuration * .5f)
        {
            // In loop mode the direction flips at the halfway point and flips back at the end, so
            // translations swing back and forth instead of drifting.
            if (loop && direction == 1)
            {
                direction *= -1;
            }
            doubleSpeed = false;
        }

        if (durationTimer > curveDuration)
        {
            if (loop && direction == -1)
            {
                direction *= -1;
            }
            durationTimer = 0;
        }

        intensity = intensityCurve.Evaluate(durationTimer / curveDuration);

        // Scales with the owner's current speed, so slower projectiles wobble less.
        var translateValue = owner.GetSpeed() * speedMult * intensity * Time.deltaTime;
        switch (additionalMovement)
        {
            case AdditionalMovement.Translation:
                // Translate defaults to local space, so the axis follows the projectile's
                // rotation.
                transform.Translate(direction * translateValue * axis);
                break;
            case AdditionalMovement.Rotation:
                // The angle in degrees is the same scaled value. Center comes from SetCenter and
                // is Vector3.zero after enable.
                transform.RotateAround(center, axis, direction * translateValue);
                break;
        }
    }

    public void SetInitDir(int newDir)
    {
        direction = newDir;
    }

    public void SetCenter(Vector3 newCenter)
    {
        center = newCenter;
    }

    public void SetDuration(float newDuration)
    {
        curveDuration = newDuration;
    }

    public AdditionalMovement GetMovementType()
    {
        return additionalMovement;
    }
}
