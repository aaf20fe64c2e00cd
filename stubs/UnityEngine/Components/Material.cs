// Stand-in for Unity's Material, Shader and Sprite (no rendering): materials keep their property values by property id.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        /// <summary>
        /// Ids are handed out as 1, 2, 3 and so on, in order of first use; Unity's ids for the same
        /// names are other numbers.
        /// </summary>
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
        public static void SetGlobalFloat(string name, float value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(string name, Vector4 value) => globals[PropertyToID(name)] = value;
        public static float GetGlobalFloat(string name) => globals.TryGetValue(PropertyToID(name), out var v) ? (float)v : 0f;
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> props;

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; props = new Dictionary<int, object>(); }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            props = new Dictionary<int, object>(source.props);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        T Get<T>(int id) => props.TryGetValue(id, out var v) ? (T)v : default;
        public void SetFloat(string name, float value) => props[Shader.PropertyToID(name)] = value;
        public float GetFloat(string name) => Get<float>(Shader.PropertyToID(name));
        public void SetColor(string name, Color value) => props[Shader.PropertyToID(name)] = value;
        public Color GetColor(string name) => Get<Color>(Shader.PropertyToID(name));
        public void SetVector(int nameID, Vector4 value) => props[nameID] = value;
        public void SetTextureOffset(string name, Vector2 value) => props[Shader.PropertyToID(name + "_ST.offset")] = value;
    }

    public class Sprite : Object { }
}
