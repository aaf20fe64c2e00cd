// Stand-in for Unity's Camera (engine not available): a plain perspective pinhole at the transform, looking along
// its forward axis, for converting between world, screen and ray; viewport rect and culling mask are kept.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        public static Camera main
        {
            get
            {
                var cams = FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();
                // Falls back to any active camera when none is tagged MainCamera; Unity returns
                // null then.
                return cams.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cams.FirstOrDefault();
            }
        }

        float PixelW => Math.Max(1f, Screen.width * rect.width);
        float PixelH => Math.Max(1f, Screen.height * rect.height);
        float TanHalf => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float nx = p.x / (p.z * TanHalf * PixelW / PixelH), ny = p.y / (p.z * TanHalf);
            return new Vector3(rect.x * Screen.width + (nx + 1f) * 0.5f * PixelW, rect.y * Screen.height + (ny + 1f) * 0.5f * PixelH, p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float nx = (position.x - rect.x * Screen.width) / PixelW * 2f - 1f, ny = (position.y - rect.y * Screen.height) / PixelH * 2f - 1f;
            Vector3 local = new Vector3(nx * TanHalf * PixelW / PixelH * position.z, ny * TanHalf * position.z, position.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, near - transform.position);
        }
    }
}
