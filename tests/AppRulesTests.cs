/*
 * Checks four program rules by running frames with the Player helpers. A camera fader's listeners
 * run once, when the fade they were added for ends. A back press goes to the handler added last,
 * or becomes a short press for one frame when there is none. The dispatcher runs worker actions
 * off the test's thread and main-thread actions in order at the next frame. The crop rectangle is
 * the largest centred one of the target's shape.
 */
using System.Collections.Generic;
using System.Threading;
using BRITENEX.App;
using BRITENEX.App.Controls;
using BRITENEX.App.ImageManagement;
using BRITENEX.Utils;
using UnityEngine;
using Xunit;

namespace BriteNex.Tests
{
    public class AppRulesTests
    {
        /// <summary>
        /// Counts the short presses it is given.
        /// </summary>
        class Handler : IBackButtonHandler
        {
            public int Presses;
            public void OnShortPress() => Presses++;
        }

        [Fact]
        public void FaderListenersRunOnceAtTheEndOfTheirFade()
        {
            var fader = new GameObject("fader").AddComponent<CameraFader>();
            var group = fader.GetComponentInChildren<CanvasGroup>();
            // Starting fully transparent, the fader has a whole fade to run once it is made
            // visible.
            group.alpha = 0f;
            int first = 0, second = 0;
            fader.OnFadeFinished.AddListener(() => first++);
            fader.IsVisible = true;
            Player.Frame();
            // One frame does not finish the fade, so no listener has run yet.
            Assert.Equal(0, first);
            Player.RunFor(1f);
            Assert.Equal(1, first);

            fader.OnFadeFinished.AddListener(() => second++);
            fader.IsVisible = false;
            Player.RunFor(1f);
            // The first listener stays at one because it does not run again for the next fade.
            Assert.Equal(1, first);
            Assert.Equal(1, second);
            Assert.Equal(0f, group.alpha);

            // Destroy takes effect at the end of a frame, hence the frame after it.
            Object.Destroy(fader.gameObject);
            Player.Frame();
        }

        [Fact]
        public void BackPressGoesToTheLastHandlerElseToTheUi()
        {
            var manager = BackButtonManager.Instance;
            Handler bottom = new Handler(), top = new Handler();
            manager.AddShortPressHandler(bottom);
            manager.AddShortPressHandler(top);

            manager.OnUIBackButtonClicked();
            // Only the handler added last gets the press.
            Assert.Equal((0, 1), (bottom.Presses, top.Presses));

            manager.RemoveShortPressHandler(top);
            manager.OnUIBackButtonClicked();
            Assert.Equal((1, 1), (bottom.Presses, top.Presses));

            manager.RemoveShortPressHandler(bottom);
            manager.OnUIBackButtonClicked();
            Player.Frame();
            // With no handler left, the press shows as a short press on the next frame and is
            // cleared on the frame after.
            Assert.Equal(BackButtonManager.BackButtonAction.SHORT_PRESS, manager.ButtonBack);
            Player.Frame();
            Assert.Equal(BackButtonManager.BackButtonAction.NONE, manager.ButtonBack);
        }

        [Fact]
        public void DispatcherRunsWorkerActionsOffTheMainThreadAndMainActionsInOrderOnIt()
        {
            var dispatcher = ThreadActionDispatcher.Instance;
            int mainThread = Thread.CurrentThread.ManagedThreadId, workerThread = 0;
            var order = new List<int>();
            using (var done = new ManualResetEventSlim())
            {
                dispatcher.EnqueueAction(ThreadActionDispatcher.QueueType.MultiThreaded, () =>
                {
                    workerThread = Thread.CurrentThread.ManagedThreadId;
                    // Records 1 only when run on the test's own thread, so a main-thread action
                    // run elsewhere shows as -1.
                    dispatcher.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () => order.Add(Thread.CurrentThread.ManagedThreadId == mainThread ? 1 : -1));
                    dispatcher.EnqueueAction(ThreadActionDispatcher.QueueType.MainThread, () => order.Add(2));
                    done.Set();
                });
                Assert.True(done.Wait(5000));
            }

            Assert.NotEqual(mainThread, workerThread);
            // Main-thread actions wait for a frame, even after the worker has queued them and
            // finished.
            Assert.Empty(order);
            Player.Frame();
            Assert.Equal(new[] { 1, 2 }, order);
        }

        [Fact]
        public void CropRectIsTheLargestCentredRectOfTheTargetShape()
        {
            // A 1000 by 500 texture cut to 400:600 keeps height 500 and gets width 500 × 400 / 600
            // ≈ 333, centred at x = (1000 − 333) / 2 ≈ 333. A 400 by 500 texture cut to 800:500
            // keeps width 400 and gets height 400 × 500 / 800 = 250, at y = (500 − 250) / 2 = 125.
            Assert.Equal(new Rect(333, 0, 333, 500), ImageUtilities.GetCropRect(new Texture2D(1000, 500), new Vector2(400, 600)));
            Assert.Equal(new Rect(0, 125, 400, 250), ImageUtilities.GetCropRect(new Texture2D(400, 500), new Vector2(800, 500)));
        }
    }
}
