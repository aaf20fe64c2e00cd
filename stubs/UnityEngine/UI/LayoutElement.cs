// Stand-in for Unity's UnityEngine.UI.LayoutElement (no layout engine): keeps its settings.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout { get; set; }
    }
}
