// Stand-in for Unity's renderers (no rendering): Renderer, SpriteRenderer, MeshRenderer, LineRenderer and TrailRenderer keep their settings.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        int instancedFor;

        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set { mats = value == null ? new Material[0] : (Material[])value.Clone(); instancedFor = 0; } }
        public Material[] materials { get => (Material[])Own().Clone(); }
        public Material material
        {
            get => Own().Length > 0 ? mats[0] : null;
            set { if (Own().Length == 0) mats = new Material[1]; mats[0] = value; }
        }

        Material[] Own()
        {
            if (instancedFor != GetInstanceID()) { mats = Array.ConvertAll(mats, m => m == null ? null : new Material(m)); instancedFor = GetInstanceID(); }
            return mats;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, Math.Max(0, value)); }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];
        public void SetPositions(Vector3[] newPositions) => Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));
    }

    public class TrailRenderer : Renderer
    {
        public bool emitting { get; set; } = true;
        /// <summary>
        /// Empty here; Unity's Clear removes every point of the trail.
        /// </summary>
        public void Clear() { }
    }
}
