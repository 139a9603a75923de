/*
 * Shows a highlight background only while the pointer is over the element. It is reset to hidden
 * on awake, enable and disable, so it starts hidden whenever the element comes back.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BRITENEX.UI.PlayerSettings
{
    public class SettingsToggleBehaviour : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Toggle _toggle;
        [SerializeField] private Image _backgroundImage;

        private void Awake()
        {
            _backgroundImage.enabled = false;
        }

        private void OnEnable()
        {
            _backgroundImage.enabled = false;
        }

        private void OnDisable()
        {
            _backgroundImage.enabled = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _backgroundImage.enabled = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _backgroundImage.enabled = false;
        }
    }

}
