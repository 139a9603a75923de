/*
 * Lists three touch pad gesture kinds: PAN, Hold and LeftStick.
 */
namespace BRITENEX.Controls
{
    public enum TouchPadGestureType
    {
        PAN,
        Hold,
        LeftStick
    }
}
