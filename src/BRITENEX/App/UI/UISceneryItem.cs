/*
 * Pairs a scenery value with the toggle that selects it; UIScenerySwitch collects these items and
 * reads both values through the read-only properties.
 */
using BRITENEX.App.SceneryManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BRITENEX.App.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Toggle))]
    public sealed class UISceneryItem : UIBehaviour
    {
        [SerializeField]
        private Scenery _sceneryType;

        [SerializeField]
        private Toggle _toggle;

        public Scenery Scenery { get { return _sceneryType; } }
        public Toggle Toggle { get { return _toggle; } }
    }

}
