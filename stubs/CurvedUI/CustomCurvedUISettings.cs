// Stand-in for CurvedUI (vendored as CustomCurvedUI): the canvas settings component; no curving is drawn.
using UnityEngine;

namespace CustomCurvedUI
{
    /// <summary>Takes its settings and draws nothing, so it keeps none.</summary>
    public class CustomCurvedUISettings : MonoBehaviour
    {
        public bool Interactable { set { } }
        public bool BlocksRaycasts { set { } }
        public void SetAllChildrenDirty(bool recalculateCurvedUIVertices) { }
    }
}
