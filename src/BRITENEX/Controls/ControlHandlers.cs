using UnityEngine.EventSystems;

namespace BRITENEX.Controls
{
    /// <summary>
    /// Touchpad gestures sent by the remote and gamepad modules to the object under the pointer.
    /// </summary>
    public interface ITouchPadHandler : IEventSystemHandler
    {
        void OnBeginTouchPad(TouchPadArgs args);
        void OnPanTouchPad(TouchPadArgs args);
        void OnEndPanTouchPad(TouchPadArgs args);
        void OnEndTouchPad(TouchPadArgs args);
        void OnTapTouch(TouchPadArgs args);
        void OnLongTapTouchPad(TouchPadArgs args);
    }

    /// <summary>
    /// Receives the pointer each frame, so a reticle can follow the hit point.
    /// </summary>
    public interface IVRPointerMoveHandler : IEventSystemHandler
    {
        void OnMove(PointerEventData pointerData);
    }

    /// <summary>
    /// Marks objects over which the reticle fades out.
    /// </summary>
    public interface IReticleFadeHandler : IEventSystemHandler
    {
    }

    /// <summary>
    /// Called each frame while a laser pointer hovers the object.
    /// </summary>
    public interface IPointerHoverHandler : IEventSystemHandler
    {
        void OnPointerHover(PointerEventData eventData);
    }
}
