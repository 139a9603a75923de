/*
 * Pairs tab toggles with panels, showing only the first panel at start and afterwards the panels
 * whose toggles are on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BRITENEX.Controls;
using BRITENEX.Utils;

namespace BRITENEX.UI
{
    public class SettingsTab : MonoBehaviour
    {
        [SerializeField] private TogglePanelTabItem[] _tabs;

        public void Awake()
        {
            if (_tabs != null)
            {
                for (int i = 0; i < _tabs.Length; i++)
                {
                    var tab = _tabs[i];
                    tab.Panel.SetActive(i == 0); // by default, activate first panel
                    // Each handler ignores its own value and syncs every panel to every toggle, so
                    // any change on any tab, on or off, leaves the panels matching the toggles.
                    tab.Toggle.isOn = (i == 0);

                    // add listener
                    tab.Toggle.onValueChanged.AddListener(val =>
                    {
                        foreach (TogglePanelTabItem item in _tabs)
                        {
                            item.Panel.SetActive(item.Toggle.isOn);
                        }
                    });
                }
            }
        }

        public void OnEnable()
        {
            // Refreshes the VR raycasters whenever the tabs are enabled.
            VRInputManager.CurrentInputModule.UpdateAllRaycasters();
        }

        [Serializable]
        public class TogglePanelTabItem
        {
            public Toggle Toggle;
            public GameObject Panel;
        }
    }
}
