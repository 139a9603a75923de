using BRITENEX.Controls;
using BRITENEX.Controls.Modules;
using BRITENEX.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ScrollRect = BRITENEX.UI.ScrollRect;

namespace BriteNex.Tests
{
    public class InputTests
    {
        [Fact]
        public void GazeDwellClicksTheObjectLookedAt()
        {
            var camera = new GameObject("MainCamera").AddComponent<Camera>();
            var reticleObject = new GameObject("Reticle");
            reticleObject.AddComponent<Canvas>();
            var reticle = reticleObject.AddComponent<UIReticle>();
            var system = new GameObject("EventSystem");
            system.AddComponent<EventSystem>();
            var inputManager = system.AddComponent<VRInputManager>();
            var target = new GameObject("target");
            target.AddComponent<BoxCollider>();
            target.transform.position = new Vector3(0, 0, 3);
            int clicks = 0;
            target.AddComponent<Button>().onClick.AddListener(() => clicks++);

            VRInputManager.RegisterVRInputModuleType(typeof(CardboardGazeInputModule));
            inputManager.SetInputModule(typeof(CardboardGazeInputModule));
            Player.RunFor(1.5f);
            Assert.Equal(0, clicks);
            Player.RunFor(1f);
            Assert.Equal(1, clicks);

            camera.transform.rotation = Quaternion.Euler(0, 90, 0);
            Player.RunFor(3f);
            Assert.Equal(1, clicks);

            foreach (var go in new[] { camera.gameObject, reticle.gameObject, system, target })
                Object.Destroy(go);
            Player.Frame();
        }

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
