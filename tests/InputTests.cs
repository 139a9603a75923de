using BRITENEX.Controls;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using ScrollRect = BRITENEX.UI.ScrollRect;

namespace BriteNex.Tests
{
    public class InputTests
    {
        [Fact]
        public void TouchpadPanMovesTheContentAndReleaseGlides()
        {
            var viewport = new GameObject("viewport").AddComponent<RectTransform>();
            viewport.sizeDelta = new Vector2(400, 100);
            var scroll = viewport.gameObject.AddComponent<ScrollRect>();
            scroll.ContentRect.sizeDelta = new Vector2(1600, 100);
            scroll.EnableScroll();
            bool ended = false;
            scroll.ScrollEnded += s => ended = true;

            scroll.OnBeginTouchPad(new TouchPadArgs(TouchPadGestureType.PAN, Vector3.zero));
            for (int i = 0; i < 10; i++)
            {
                scroll.OnPanTouchPad(new TouchPadArgs(TouchPadGestureType.PAN, Vector3.zero) { direction = MoveDirection.Left, velocity = new Vector3(40, 0, 0) });
                Player.Frame();
            }
            float panned = scroll.Offset.x;
            Assert.InRange(panned, -20f, -10f);

            scroll.OnEndTouchPad(new TouchPadArgs(TouchPadGestureType.PAN, Vector3.zero));
            Player.RunFor(1.5f);
            Assert.True(ended);
            Assert.True(scroll.Offset.x < panned);

            Object.Destroy(viewport.gameObject);
            Player.Frame();
        }
    }
}
