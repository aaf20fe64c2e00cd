// Stand-in for TextMesh Pro (no text rendering): TMP_Text and its UI and world variants keep their text and settings.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    public static class ShaderUtilities
    {
        public static readonly int ID_GlowColor = Shader.PropertyToID("_GlowColor");
    }

    public class TMP_Text : MaskableGraphic
    {
        static Material defaultFontMaterial;
        Material sharedMat;

        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public int maxVisibleCharacters { get; set; } = 99999;
        public Material fontSharedMaterial
        {
            // Unset, this gives one shared null-shader material, where TextMesh Pro gives the font
            // asset's material.
            get => sharedMat ?? (defaultFontMaterial ??= new Material((Shader)null) { name = "TMP Default Material" });
            set => sharedMat = value;
        }

        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_Dropdown : Selectable { }
}
