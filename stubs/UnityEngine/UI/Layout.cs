// Stand-in for the Unity engine: UI layout components; they hold their settings, the stand-in lays nothing out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth { get; } = -1;
    }

    public class HorizontalLayoutGroup : UIBehaviour
    {
        public float spacing { get; }
    }
}
