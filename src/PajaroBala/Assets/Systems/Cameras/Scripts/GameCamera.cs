/*
 * Moves a camera rig in LateUpdate according to a mode held in currentType. In follow mode it
 * lerps toward the target plus an offset, shifted by mouse position or controller aim. In waypoint
 * mode it lerps toward a pose captured when the waypoint is set. Free mode leaves the rig alone.
 * Sensitivity is read from PlayerPrefs at Start and re-read on each settings-changed event. Every
 * offset change also repositions the audio listener relative to the rig.
 */
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.InputSystem;

public class GameCamera : MonoBehaviour
{
    //Managers
    IEventBus eventBus;

    /// <summary>
    /// The smoothRatio values divide the input-driven offset, so larger values mean less camera
    /// shift. smoothness is the per-second lerp rate toward the follow position.
    /// </summary>
    [SerializeField] protected float smoothRatioX = 250, smoothRatioY = 150, smoothness = 0.05f;
    protected float intensity = 1;

    private CameraMode currentType;
    public Camera cam;
    public FreeCam freeCam;
    [SerializeField] protected GameObject audioListener;

    private InputManager input;
    [Header("FOLLOW")]
    protected Vector3 cameraMovement;
    [SerializeField] protected bool cameraReference;
    [SerializeField] protected Transform cameraTarget;
    protected Vector3 initialCameraOffset;

    [SerializeField] protected Vector3 offsetPlayerCamera;
    [SerializeField] protected float radiusCamMovement;
    protected float fieldOfView, currenFieldOfView;

    [Header("WAYPOINT")]
    private Quaternion rotationDeviation = new Quaternion();
    [SerializeField] protected Transform waypoint;
    protected Vector3 waypointPosition;
    protected Quaternion waypointRotation;
    protected float waypointTravelSpeed;


    protected virtual void Awake()
    {
        cam = GetComponentInChildren<Camera>();
        // Stores the inverse of the child camera's starting world rotation. SetNewWaypoint
        // multiplies it into each waypoint rotation.
        rotationDeviation = Quaternion.Inverse(cam.transform.rotation);
        input = AppController.Instance.GetInputManager();
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnSettingsChanged>(OnSettingsChanged);

        fieldOfView = cam.fieldOfView;
        currenFieldOfView = fieldOfView;
        initialCameraOffset = offsetPlayerCamera;
        // Places the listener at the negated offset plus 2 on y. With an unrotated rig sitting at
        // target plus offset, this puts the listener 2 units above the target.
        audioListener.transform.localPosition = new Vector3(-offsetPlayerCamera.x, -offsetPlayerCamera.y + 2, -offsetPlayerCamera.z);
    }

    void OnDestroy()
    {
        // Guards the unsubscribe for when eventBus was never assigned.
        if (eventBus != null)
        {
            eventBus.Unsubscribe<OnSettingsChanged>(OnSettingsChanged);
        }
    }

    protected virtual void Start()
    {
        ApplyCameraSensitivityIntensity();
    }

    /// <summary>
    /// Runs in LateUpdate, so the camera reacts to targets after they have moved in Update.
    /// </summary>
    protected virtual void LateUpdate()
    {
        switch (this.currentType)
        {
            case CameraMode.Follow:
                FollowTarget();
                break;

            case CameraMode.Waypoint:
                TravelToWayPoint();
                break;

            case CameraMode.Free:
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Returns the unit direction of (x, y), or zero when both are zero. For example, (3, 4)
    /// becomes (0.6, 0.8), so stick tilt strength is discarded.
    /// </summary>
    protected Vector2 GetControllerCameraValues(float x, float y)
    {
        Vector2 direction = Vector2.zero;
        if (x != 0 || y != 0)
        {
            Vector2 vector = new Vector2(x, y);
            direction = (1 / vector.magnitude) * vector;
        }
        return direction;
    }

    public void Activate()
    {
        cam.enabled = true;
    }

    public void Deactivate()
    {
        cam.enabled = false;
    }

    #region FOLLOW
    protected void FollowTarget()
    {
        cameraMovement = Vector3.zero;

        // Outside the "Game" input map, cameraMovement stays zero and the rig settles on target
        // plus offset.
        if (AppController.Instance.GetInputManager().IsInputMapEnabled("Game"))
        {
            if (AppController.Instance.GetInputManager().UsingController())
            {
                var direction = GetControllerCameraValues(input.GetInputMap("Game").FindAction("Aim").ReadValue<Vector2>().x, input.GetInputMap("Game").FindAction("Aim").ReadValue<Vector2>().y);

                if (direction != Vector2.zero)
                {
                    if (direction.x > 0)
                    {
                        // Example: a width of 1920, radiusCamMovement 100, smoothRatioX 250,
                        // intensity 1 and direction.x 1 gives (960 - 100) / 250 = 3.44.
                        // Screen.width / 2 is integer division.
                        cameraMovement += new Vector3(direction.x * (Screen.width / 2 - radiusCamMovement) / smoothRatioX * intensity, 0, 0);
                    }
                    else if (direction.x < 0)
                    {
                        cameraMovement += new Vector3(direction.x * (Screen.width / 2 + radiusCamMovement) / smoothRatioX * intensity, 0, 0);
                    }
                    if (direction.y > 0)
                    {
                        cameraMovement += new Vector3(0, 0, direction.y * (Screen.height / 2 - radiusCamMovement) / smoothRatioY * intensity);
                    }
                    else if (direction.y < 0)
                    {
                        cameraMovement += new Vector3(0, 0, direction.y * (Screen.height / 2 + radiusCamMovement) / smoothRatioY * intensity);

                    }
                }
            }
            else
            {
                // The mouse has a dead zone of radiusCamMovement pixels around the screen centre,
                // and the shift grows linearly beyond it. For example, x = 1500 on a 1920 screen
                // with radius 100 gives (1500 - 1060) / 250 = 1.76.
                if (Input.mousePosition.x >= Screen.width / 2 + radiusCamMovement)
                {
                    cameraMovement += new Vector3((Input.mousePosition.x - (Screen.width / 2 + radiusCamMovement)) / smoothRatioX * intensity, 0, 0);
                }
                else if (Input.mousePosition.x <= Screen.width / 2 - radiusCamMovement)
                {
                    cameraMovement += new Vector3((Input.mousePosition.x - (Screen.width / 2 - radiusCamMovement)) / smoothRatioX * intensity, 0, 0);
                }
                if (Input.mousePosition.y >= Screen.height / 2 + radiusCamMovement)
                {
                    cameraMovement += new Vector3(0, 0, (Input.mousePosition.y - (Screen.height / 2 + radiusCamMovement)) / smoothRatioY * intensity);
                }
                else if (Input.mousePosition.y <= Screen.height / 2 - radiusCamMovement)
                {
                    cameraMovement += new Vector3(0, 0, (Input.mousePosition.y - (Screen.height / 2 - radiusCamMovement)) / smoothRatioY * intensity);
                }
            }
        }
       
        // Maps the horizontal screen shift onto the camera's right and the vertical shift onto its
        // up. Zeroing y then keeps the movement on the ground plane.
        cameraMovement = cam.transform.up.normalized * cameraMovement.z + cam.transform.right.normalized * cameraMovement.x;
        cameraMovement.y = 0;

        if (cameraTarget != null)
        {
            // The lerp factor is smoothness * deltaTime, so 0.05 at 60 fps closes about 0.08% of
            // the gap per frame. Rotation also relaxes toward identity.
            this.transform.position = Vector3.Lerp(transform.position, cameraTarget.position + offsetPlayerCamera + cameraMovement, smoothness * Time.deltaTime);
        }
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.identity, smoothness * Time.deltaTime);
    }

    private void ApplyCameraSensitivityIntensity()
    {
        // The key is "setting_" followed by the enum's integer. The default of 10 gives intensity
        // 1.0, and a stored 5 gives 0.5.
        intensity = PlayerPrefs.GetInt("setting_" + (int)SettingKeys.CAMERA, 10) * 0.1f;
    }
    #endregion

    #region WAYPOINT
    public void SetNewWaypoint(Transform newWaypoint, float speed)
    {
        currentType = CameraMode.Waypoint;
        // The mode switches before this early return, so repeating the current waypoint re-enters
        // waypoint mode without updating speed or pose.
        if (newWaypoint == waypoint)
        {
            return;
        }

        this.waypoint = newWaypoint;
        // Position and rotation are copied now, so later movement of the waypoint transform is not
        // followed.
        this.waypointPosition = waypoint.position;
        this.waypointRotation = waypoint.rotation;
        this.waypointTravelSpeed = speed;
        this.waypointRotation *= rotationDeviation;
    }

    protected void TravelToWayPoint()
    {
        if (waypoint != null)
        {
            // Both position and rotation close a fraction waypointTravelSpeed * deltaTime of the
            // remaining gap each frame.
            this.transform.position = Vector3.Lerp(transform.position, waypointPosition, this.waypointTravelSpeed * Time.deltaTime);
            this.transform.rotation = Quaternion.Lerp(transform.rotation, waypointRotation, this.waypointTravelSpeed * Time.deltaTime);
        }
    }
    #endregion

    #region DYNAMIC_SETTERS
    public Transform GetFollowTarget()
    {
        return cameraTarget;
    }

    public void SetFollowTarget(Transform newTarget)
    {
        this.cameraTarget = newTarget;
    }

    public Vector3 GetFollowOffset()
    {
        return offsetPlayerCamera;
    }

    public void SetCameraOffset(Vector3 newOffset)
    {
        offsetPlayerCamera = newOffset;
        // The listener is recomputed whenever the offset changes, keeping it at the same point
        // relative to the target.
        audioListener.transform.localPosition = new Vector3(-offsetPlayerCamera.x, -offsetPlayerCamera.y + 2, -offsetPlayerCamera.z);
    }

    public void IncreaseFollowOffset(Vector3 newOffset)
    {
        offsetPlayerCamera += newOffset;
        audioListener.transform.localPosition = new Vector3(-offsetPlayerCamera.x, -offsetPlayerCamera.y + 2, -offsetPlayerCamera.z);
    }

    public void ResetCameraOffset()
    {
        // Resetting the offset also puts the camera back into follow mode.
        currentType = CameraMode.Follow;
        offsetPlayerCamera = initialCameraOffset;
        audioListener.transform.localPosition = new Vector3(-offsetPlayerCamera.x, -offsetPlayerCamera.y + 2, -offsetPlayerCamera.z);

    }

    public void SetCameraType(CameraMode type)
    {
        this.currentType = type;
        if (type != CameraMode.Waypoint)
        {
            // Clearing waypoint when leaving waypoint mode stops a later SetNewWaypoint with the
            // same transform from hitting the early return.
            waypoint = null;
        }

    }
    #endregion

    #region EVENTS_SUBSCRIPTIONS
    public void OnSettingsChanged(OnSettingsChanged eventData)
    {
        ApplyCameraSensitivityIntensity();
    }
    #endregion

    public void SetPictureMode(bool state)
    {
        // Swaps to the free camera and resets it to its origin. currentType is unchanged, so
        // LateUpdate still moves the rig.
        cam.enabled = !state;
        freeCam.gameObject.SetActive(state);
        freeCam.ResetToOrigin();
    }

}
