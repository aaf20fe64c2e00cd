// Stand-in for Unity's UnityEngine.UI graphics (no UI rendering): Graphic, Image and Text keep their settings.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        static Material defaultGraphicMaterial;
        Material mat;

        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
        public Material material
        {
            get => mat ?? (defaultGraphicMaterial ??= new Material((Shader)null) { name = "Default UI Material" });
            set => mat = value;
        }
        /// <summary>
        /// Returns material unchanged; Unity also lets IMaterialModifier components change it.
        /// </summary>
        public virtual Material materialForRendering => material;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float fill = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }
}
