/*
 * Extends GameCamera with field-of-view zoom values and with positioning of an effects root. On
 * Start, the effects root is placed at a screen-fraction point corrected for aspect ratio. When
 * cameraReference is set, Start also registers this camera with the run manager.
 */
using UnityEngine;

public class LevelCamera : GameCamera
{
    private float zoomSpeed;
    [SerializeField] private Transform effectsRoot;
    [SerializeField] private Vector2 effectsRootPosPerc;

    protected override void Start()
    {
        base.Start();

        if (cameraReference) {
            Dorradex.Managers.RunManager.Instance.SetLevelCamera(this);
        }
        ScaleTransformWithCanvasSize(effectsRoot);
    }

    private void CameraZoom()
    {
        if (currenFieldOfView > fieldOfView)
        {
            currenFieldOfView -= Time.deltaTime * zoomSpeed;
        }

        if (currenFieldOfView < fieldOfView)
        {
            currenFieldOfView += Time.deltaTime * zoomSpeed;
        }
        cam.fieldOfView = currenFieldOfView;
    }

    public void Zoom(float start, float target, float speed)
    {
        // Zoom only stores the start, target and speed; currenFieldOfView and fieldOfView hold
        // them.
        currenFieldOfView = start;
        fieldOfView = target;
        zoomSpeed = speed;
    }

    public void ScaleTransformWithCanvasSize(Transform targetTransform)
    {
        float baseAspect = 0.5625f;

        // The aspect is height over width, so 1920x1080 gives 0.5625, which equals baseAspect.
        float currentAspect = (float)Screen.height / (float)Screen.width;
        float multipier = 0;
        if (currentAspect > baseAspect)
            multipier = 1- Mathf.Abs(baseAspect - currentAspect);
        else
            multipier = 1 + Mathf.Abs(baseAspect - currentAspect);

        // Only the vertical screen position is scaled. The depth sits just past the near clip
        // plane, so the root lands directly in front of the camera.
        targetTransform.position = cam.ScreenToWorldPoint(new Vector3(Screen.width * effectsRootPosPerc.x, Screen.height * effectsRootPosPerc.y * multipier, cam.nearClipPlane + 0.01f));
    }
}
