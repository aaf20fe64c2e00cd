// Stand-in for Unity's UnityEngine.LayerMask (engine not available): a bit mask of layers plus a fixed
// table of the layer names the game uses (the project's layer settings are engine content).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Player", "Player Combat",
            "Enemy Combat", "Damage Source", "Deflectors", "Obstacles", "Invisible Obstacles", "Floor",
            "Interactables", "Outlines", "VFX_FRONT", "Mouse Raycast", "Menu Mouse Raycast",
        };

        public int value;

        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < names.Length ? names[layer] : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }
}
