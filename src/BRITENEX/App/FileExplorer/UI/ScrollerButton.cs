/*
 * An on-screen up or down button that scrolls the nearest scroll handler above the hovered object.
 * While the pointer rests on the button, Update sends a small scroll step every frame using the
 * event data cached on enter. A click sends one large step, unless the Cardboard gaze input module
 * is active. On platforms other than Android and the Windows editor, the button destroys itself at
 * Start.
 */
using BRITENEX.Controls;
using BRITENEX.Controls.Modules;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BRITENEX.App.FileExplorer.UI
{
    public class ScrollerButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        #region private field
        [SerializeField] bool _scrollUp;
        [SerializeField] Scrollbar _scrollBar;

        /// <summary>
        /// Set in OnPointerEnter and cleared in OnPointerExit. A non-null value means the pointer
        /// is over the button, and that is the only condition for per-frame scrolling in Update.
        /// </summary>
        PointerEventData _eventData;
        #endregion

        #region private methods
        private void Start()
        {
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.WindowsEditor)
                Destroy(gameObject);
        }

        public void Update()
        {
            if (_eventData == null)
                return;

            // GetEventHandler walks up from the hovered object to the first object implementing
            // IScrollHandler. If none is found, nothing is scrolled.
            GameObject scrollGameObject = ExecuteEvents
                                          .GetEventHandler<IScrollHandler>(_eventData.pointerEnter);
            if (scrollGameObject)
            {
                var scrollVector = Vector2.up;
                // Each frame sends 0.06 units, positive for up and negative for down; at 60 frames
                // per second that totals about 3.6 units per second. The cached event is reused
                // and its scrollDelta is overwritten on every frame.
                _eventData.scrollDelta = _scrollUp ? scrollVector * 0.06f: scrollVector * (-0.06f);
                ExecuteEvents.Execute
                    <IScrollHandler>(scrollGameObject, _eventData, 
                        ExecuteEvents.scrollHandler);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _eventData = eventData;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _eventData = null;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Under gaze input, clicks do nothing here, so only the hover-driven scrolling in
            // Update applies.
            if (VRInputManager.CurrentInputModule is CardboardGazeInputModule)
                return;
            
            GameObject scrollGameObject = ExecuteEvents
                                          .GetEventHandler<IScrollHandler>(eventData.pointerEnter);
            if (scrollGameObject)
            {
                var scrollVector = Vector2.up;
                // A click sends ±10 units at once, roughly 170 frames' worth of the hover step.
                eventData.scrollDelta = _scrollUp ? scrollVector * 10f : scrollVector * (-10f);
                ExecuteEvents.Execute
                    <IScrollHandler>(scrollGameObject, eventData, 
                        ExecuteEvents.scrollHandler);
            }
        }
        #endregion
    }
}
