/*
 * Pans a map camera over the ground plane. Update sets targetPos from a left-mouse drag, but only
 * when no controller is in use. It then sets targetPos from the Menu map's stick or D-pad.
 * UpdateCameraDrag lerps toward targetPos and clamps the local x and z. Activate must run first to
 * capture initPos and targetPos; until then targetPos is the zero vector. A finished room snaps
 * the camera's z to the player cursor.
 */
using Dorradex.Managers;
using UnityEngine;
using UnityEngine.InputSystem;

public class TreeCamera : MonoBehaviour
{
    InputManager inputManager;
    Vector3 initPos;

    Vector2 dragOrigin = new Vector2();
    Vector2 dragFinal = new Vector2();
    Vector3 camDir = new Vector3();
    Vector3 targetPos = new Vector3();
    Vector3 forwardSpeed = new Vector3();
    Vector3 sideSpeed = new Vector3();

    IEventBus eventBus;

    [SerializeField] private Camera cam;
    [SerializeField] private float border;
    [SerializeField] private Vector2 verticalLimit;
    [SerializeField] private Vector2 horizontalLimit;
    [SerializeField] private float smoothness;
    [SerializeField] private float controllerSpeed;
    [SerializeField] private float mouseSpeed;

    void Awake()
    {
        cam = GetComponentInChildren<Camera>();
        inputManager = AppController.Instance.GetInputManager();
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnRoomFinished>(OnRoomFinished);
    }

    void Update()
    {
        if (!AppController.Instance.GetInputManager().UsingController())
        {
            UpdateCameraPosMouse();
        }
        UpdateCameraPosController();
    }

    void LateUpdate()
    {
        UpdateCameraDrag();    
    }

    void OnDestroy()
    {
        eventBus.Unsubscribe<OnRoomFinished>(OnRoomFinished);
    }

    public void Activate()
    {
        cam.enabled = true;
        initPos = this.transform.position;
        targetPos = this.transform.position;

    }

    public void Deactivate()
    {
        cam.enabled = false;

    }

    #region CONTROLS

    public void UpdateCameraPosController()
    {
        forwardSpeed = Vector3.zero;
        sideSpeed = Vector3.zero;

        // Controller users pan with Aim, others with DPadMovement. This runs every frame, after
        // the mouse step, and any non-zero input overrides the mouse target.
        var direction = AppController.Instance.GetInputManager().UsingController() ? inputManager.GetInputMap("Menu").FindAction("Aim").ReadValue<Vector2>() : inputManager.GetInputMap("Menu").FindAction("DPadMovement").ReadValue<Vector2>();
        if (direction == Vector2.zero)
        {
            return;
        }

        if (direction.x != 0)
        {
            sideSpeed = cam.transform.right * direction.x;
        }

        if (direction.y != 0)
        {
            forwardSpeed = cam.transform.forward * direction.y;
        }

        camDir = forwardSpeed + sideSpeed;
        // Flattening removes the pitch of forward. Normalizing makes each step exactly
        // controllerSpeed long, whatever the stick tilt.
        camDir = Vector3.ProjectOnPlane(camDir, Vector3.up);
        targetPos = transform.position + camDir.normalized * controllerSpeed;

        // The clamp writes this y back as the local y, so height is held at its current local
        // value.
        targetPos.y = transform.localPosition.y;

        // With input present, the lerp runs here and again in LateUpdate, making two steps per
        // frame.
        UpdateCameraDrag();
    }

    private void UpdateCameraPosMouse()
    {
        forwardSpeed = Vector3.zero;
        sideSpeed = Vector3.zero;

        // Mouse positions are sampled every frame, even with no button held. The first frame of a
        // drag therefore measures only one frame's movement.
        dragOrigin = dragFinal;
        dragFinal = Input.mousePosition;
        if(Input.GetMouseButton(1))
        {            
            // The right button snaps straight back to the position captured by Activate.
            transform.position = initPos;
            targetPos = initPos;
            return;
        }
        if(Input.GetMouseButton(0) && dragOrigin != dragFinal)
        {
            var direction = dragFinal - dragOrigin;

            if (direction.x != 0)
            {
                // Negating the direction moves the camera opposite the drag. Dragging right by 10
                // pixels moves it 10 * mouseSpeed along -right.
                sideSpeed = -cam.transform.right * direction.x;
            }

            if (direction.y != 0)
            {
                forwardSpeed = -cam.transform.forward * direction.y;
            }

            camDir= forwardSpeed + sideSpeed;
            camDir = Vector3.ProjectOnPlane(camDir, Vector3.up);
            // The direction is not normalized, so faster drags give longer steps.
            targetPos = transform.position + camDir * mouseSpeed;

            targetPos.y = transform.localPosition.y;
        }
        
    }
    #endregion

    private void UpdateCameraDrag()
    {
        this.transform.position = Vector3.Lerp(transform.position, targetPos, smoothness * Time.deltaTime);
        // verticalLimit clamps local x and horizontalLimit clamps local z.
        transform.localPosition = new Vector3(Mathf.Clamp(transform.localPosition.x, verticalLimit.x, verticalLimit.y), targetPos.y, Mathf.Clamp(transform.localPosition.z, horizontalLimit.x, horizontalLimit.y));

    }

    #region EVENT_HANDLERS

    private void OnRoomFinished(OnRoomFinished eventData)
    {
        MoveCameraToCurrentNode();
    }
    public void MoveCameraToCurrentNode()
    {
        float z = RunManager.Instance.GetTreeMapManager().GetPlayerCursorPosition().z;
        // Only z changes. targetPos is set too, so the next lerp does not pull the camera back.
        Vector3 position = new Vector3(transform.position.x, transform.position.y,z);
        transform.position = position;
        targetPos = position;
    }
    #endregion
}
