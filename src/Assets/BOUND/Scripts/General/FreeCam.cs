/*
 * Free-flying camera driven by keyboard and mouse. Each frame, Update moves the transform from
 * held keys, rotates it while the right mouse button is held, and moves it along its forward axis
 * with the scroll wheel. StartLooking and StopLooking toggle look mode and also hide and lock or
 * show and free the cursor; OnDisable frees the cursor. Awake records the starting local pose so
 * ResetToOrigin can return to it.
 */
using UnityEngine;

public class FreeCam : MonoBehaviour
{
    public float movementSpeed = 10f; // The normal speed for movement.
    public float fastMovementSpeed = 100f; // Speed when holding down shift.
    public float freeLookSensitivity = 3f; // Mouse look sensitivity.
    public float zoomSensitivity = 10f; // Normal scroll wheel zoom sensitivity.
    public float fastZoomSensitivity = 50f; // Fast scroll wheel zoom sensitivity.

    private bool looking = false;
    public Vector3 originPos;
    public Quaternion originRot;

    private void Awake()
    {
        originPos = transform.localPosition;
        originRot = transform.localRotation;
    }

    private void Update()
    {
        bool fastMode = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
        // This local variable shadows the field, so normal or fast speed is chosen fresh every
        // frame without changing the configured values.
        float movementSpeed = fastMode ? this.fastMovementSpeed : this.movementSpeed;

        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
        {
            // Uses unscaled delta time, so the camera keeps moving while Time.timeScale is zero.
            transform.position = transform.position + (-transform.right * movementSpeed * Time.unscaledDeltaTime);
        }

        if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
        {
            transform.position = transform.position + (transform.right * movementSpeed * Time.unscaledDeltaTime);
        }

        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
        {
            transform.position = transform.position + (transform.forward * movementSpeed * Time.unscaledDeltaTime);
        }

        if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
        {
            transform.position = transform.position + (-transform.forward * movementSpeed * Time.unscaledDeltaTime);
        }

        if (Input.GetKey(KeyCode.Q))
        {
            transform.position = transform.position + (transform.up * movementSpeed * Time.unscaledDeltaTime);
        }

        if (Input.GetKey(KeyCode.E))
        {
            transform.position = transform.position + (-transform.up * movementSpeed * Time.unscaledDeltaTime);
        }

        // Q and E move along the camera's own up axis, while R/PageUp and F/PageDown move along
        // world up; the two differ once the camera is pitched.
        if (Input.GetKey(KeyCode.R) || Input.GetKey(KeyCode.PageUp))
        {
            transform.position = transform.position + (Vector3.up * movementSpeed * Time.unscaledDeltaTime);
        }

        if (Input.GetKey(KeyCode.F) || Input.GetKey(KeyCode.PageDown))
        {
            transform.position = transform.position + (-Vector3.up * movementSpeed * Time.unscaledDeltaTime);
        }

        if (looking)
        {
            // Mouse X changes yaw (the y Euler angle) and Mouse Y changes pitch; roll is set to
            // zero each frame, so the horizon stays level.
            float newRotationX = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * freeLookSensitivity;
            float newRotationY = transform.localEulerAngles.x - Input.GetAxis("Mouse Y") * freeLookSensitivity;
            transform.localEulerAngles = new Vector3(newRotationY, newRotationX, 0f);

        }

        float axis = Input.GetAxis("Mouse ScrollWheel");
        if (axis != 0)
        {
            var zoomSensitivity = fastMode ? this.fastZoomSensitivity : this.zoomSensitivity;
            // Scroll movement is not scaled by delta time, so each wheel step moves a fixed
            // distance; for example, an axis of 0.1 at sensitivity 10 moves one unit.
            transform.position = transform.position + transform.forward * axis * zoomSensitivity;
        }

        if (Input.GetKeyDown(KeyCode.Mouse1))
        {
            StartLooking();
        }
        else if (Input.GetKeyUp(KeyCode.Mouse1))
        {
            StopLooking();
        }
    }

    /// <summary>
    /// Freeing the cursor here keeps it from staying hidden and locked if the component is turned
    /// off while looking.
    /// </summary>
    void OnDisable()
    {
        StopLooking();
    }

    public void StartLooking()
    {
        looking = true;
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    public void StopLooking()
    {
        looking = false;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    public void ResetToOrigin()
    {
        transform.localPosition = originPos;
        transform.localRotation = originRot;
    }
}
