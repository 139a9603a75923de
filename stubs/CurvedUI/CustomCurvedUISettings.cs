// Stand-in for CurvedUI (vendored as CustomCurvedUI): the canvas settings component; no curving is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace CustomCurvedUI
{
    public class CustomCurvedUISettings : MonoBehaviour
    {
        public bool Interactable { get; set; } = true;
        public bool BlocksRaycasts { get; set; } = true;

        public void SetAllChildrenDirty(bool recalculateCurvedUIVertices = false)
        {
            foreach (var g in GetComponentsInChildren<Graphic>()) g.SetAllDirty();
        }
    }
}
