using UnityEngine.EventSystems;

namespace BRITENEX.Controls
{
    /// <summary>
    /// Event functions for the program's own pointer events, used with ExecuteEvents.
    /// </summary>
    public static class CustomExecuteEvents
    {
        public static readonly ExecuteEvents.EventFunction<IPointerHoverHandler> pointerHoverHandler =
            (handler, eventData) => handler.OnPointerHover((PointerEventData)eventData);
    }
}
