/*
 * Exercises the ScrollRect and UIPager input paths on Unity objects driven by Player frames:
 * touchpad pans and the glide after release, the mouse wheel, disabling and re-enabling under an
 * Android environment, endless-mode pans off the main thread, and a pager stepping through three
 * viewports of content. Each test builds a viewport and scroller and feeds events straight to the
 * component's handlers. It advances time with Player.Frame or Player.RunFor and checks Offset or
 * label text. It then destroys the GameObject and runs one more frame, so the destruction happens
 * before the next test.
 */
using System.IO;
using System.Threading.Tasks;
using BRITENEX.Controls;
using BRITENEX.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static BriteNex.Tests.TestSupport;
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
            // Leftward pans make Offset.x negative; the value is kept so the glide after release
            // can be compared against it.
            float panned = scroll.Offset.x;
            Assert.InRange(panned, -20f, -10f);

            scroll.OnEndTouchPad(new TouchPadArgs(TouchPadGestureType.PAN, Vector3.zero));
            Player.RunFor(1.5f);
            Assert.True(ended);
            // The glide carries on in the pan's direction, so Offset.x keeps falling below the
            // value reached by panning.
            Assert.True(scroll.Offset.x < panned);

            // A long pan stops where the content's last 400 fill the viewport.
            for (int i = 0; i < 1000; i++)
                scroll.OnPanTouchPad(new TouchPadArgs(TouchPadGestureType.PAN, Vector3.zero) { direction = MoveDirection.Left, velocity = new Vector3(40, 0, 0) });
            // -1200 is the 1600 content width less the 400 viewport width. These thousand pans run
            // with no frames between them.
            Assert.Equal(-1200f, scroll.Offset.x);

            Object.Destroy(viewport.gameObject);
            Player.Frame();
        }

        /// <summary>
        /// Builds a 100 by 100 viewport whose ScrollRect has the given Type and content size.
        /// EnableScroll is left to each caller.
        /// </summary>
        static ScrollRect Scroller(ScrollRect.ScrollType type, Vector2 content)
        {
            var viewport = new GameObject("viewport").AddComponent<RectTransform>();
            viewport.sizeDelta = new Vector2(100, 100);
            var scroll = viewport.gameObject.AddComponent<ScrollRect>();
            scroll.Type = type;
            scroll.ContentRect.sizeDelta = content;
            return scroll;
        }

        [Fact]
        public void TheWheelDownScrollsAVerticalListTowardsItsEnd()
        {
            var scroll = Scroller(ScrollRect.ScrollType.Vertical, new Vector2(100, 400));
            scroll.EnableScroll();
            // A negative y scrollDelta is the wheel turned down; after the glide Offset.y is above
            // zero, so vertical offsets grow towards the list's end.
            scroll.OnScroll(new PointerEventData(null) { scrollDelta = new Vector2(0, -1) });
            Player.RunFor(1.5f);
            Assert.True(scroll.Offset.y > 0);
            Object.Destroy(scroll.gameObject);
            Player.Frame();
        }

        [Fact]
        public void EnableGivesBackTheSelectablesThatDisableTookOnAPhone()
        {
            // The Android environment is the phone case under test, where Disable takes the
            // content's selectables. The finally resets it even when an assertion fails.
            VRScene.Env("Android", null);
            try
            {
                var scroll = Scroller(ScrollRect.ScrollType.Horizontal, new Vector2(400, 100));
                var button = new GameObject("Card", typeof(RectTransform)).AddComponent<Button>();
                button.transform.SetParent(scroll.ContentRect, false);
                scroll.EnableScroll();
                scroll.Disable();
                scroll.Enable();
                Assert.True(button.enabled && button.interactable);
                Object.Destroy(scroll.gameObject);
                Player.Frame();
            }
            finally { VRScene.Env(null, null); }
        }

        [Fact]
        public void EndlessScrollWithoutACardWidthPansBothWays()
        {
            var scroll = Scroller(ScrollRect.ScrollType.Horizontal, new Vector2(400, 100));
            // Turns on the private endless mode with no card width set. The pans run on a worker
            // task, so a pan that never returns fails the test after 5000 ms instead of hanging
            // it.
            SetField(scroll, "_endlessScrollEnabled", true);
            scroll.EnableScroll();
            var pans = Task.Run(() => {
                foreach (var direction in new[] { MoveDirection.Left, MoveDirection.Right })
                    scroll.OnPanTouchPad(new TouchPadArgs(TouchPadGestureType.PAN, Vector3.zero) { direction = direction, velocity = new Vector3(40, 0, 0) });
            });
            Assert.True(pans.Wait(5000));
            Object.Destroy(scroll.gameObject);
            Player.Frame();
        }

        [Theory]
        [InlineData(UIPager.Direction.Vertical)]
        [InlineData(UIPager.Direction.Horizontal)]
        public void APagerWithoutAScrollbarPagesContentOfThreeViewportsToItsLastPage(UIPager.Direction direction)
        {
            bool vertical = direction == UIPager.Direction.Vertical;
            // The content is three viewports long along the pager's direction: 300 against the 100
            // viewport.
            var scroll = Scroller(vertical ? ScrollRect.ScrollType.Vertical : ScrollRect.ScrollType.Horizontal, vertical ? new Vector2(100, 300) : new Vector2(300, 100));
            scroll.EnableScroll();
            var pager = scroll.gameObject.AddComponent<UIPager>();
            pager.ScrollRect = scroll;
            // With no scrollbar, paging has to work from the ScrollRect alone.
            pager.ScrollBar = null;
            pager._direction = direction;
            Player.Frame();
            // Console output is captured so that any exception text logged while paging fails the
            // test afterwards; the real writer is restored in finally.
            TextWriter console = System.Console.Out, log = new StringWriter();
            System.Console.SetOut(log);
            try
            {
                for (int page = 2; page <= 3; page++)
                {
                    pager.NextButton.onClick.Invoke();
                    Player.RunFor(1.5f);
                    // The label shows the page number, then a grey "/ 3". Paging starts on page 1,
                    // so the two clicks must show 2 and then 3.
                    Assert.Equal(page + " <color=\"#666666\">/ 3</color>", pager.PageNumberLabel.text);
                }
            }
            finally { System.Console.SetOut(console); }
            Assert.DoesNotContain("Exception", log.ToString());
            Object.Destroy(scroll.gameObject);
            Player.Frame();
        }
    }
}
