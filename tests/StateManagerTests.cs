/*
 * Checks StateManager's stack with two throwaway panel states built on UIState<Image>: pushes fade
 * states in and out over time, a state whose CanPopState returns false blocks PopState, and
 * OnStateEventChanged reports the type of each new current state. The manager is a shared
 * singleton, so the test clears its stack before and after and removes its listener.
 */
using System.Collections.Generic;
using BRITENEX.StateManager;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace BriteNex.Tests
{
    public class StateManagerTests
    {
        class PanelState : UIState<Image>
        {
            public bool Veto;
            public override bool CanPopState() => !Veto;
        }

        class OtherPanelState : PanelState { }

        /// <summary>
        /// The Image and CanvasGroup are added before the state component, and the test reads the
        /// group's alpha and interactable.
        /// </summary>
        static T MakeState<T>(string name) where T : PanelState
        {
            var go = new GameObject(name);
            go.AddComponent<Image>();
            go.AddComponent<CanvasGroup>();
            return go.AddComponent<T>();
        }

        [Fact]
        public void PushPopAndVetoMoveTheStackWithFades()
        {
            var manager = StateManager.Instance;
            manager.ClearStates();
            var changes = new List<System.Type>();
            StateManager.StateEvent listener = t => changes.Add(t);
            manager.OnStateEventChanged += listener;
            var first = MakeState<PanelState>("first");
            var second = MakeState<OtherPanelState>("second");

            manager.PushState(first);
            Player.RunFor(1f);
            Assert.Equal(1f, first.GetComponent<CanvasGroup>().alpha);
            Assert.True(first.GetComponent<CanvasGroup>().interactable);

            manager.PushState(second);
            // A push of the same type as the current state leaves the current state in place and
            // raises no event, as the three recorded changes show.
            manager.PushState(MakeState<OtherPanelState>("same type"));
            Player.RunFor(1f);
            Assert.Same(second, manager.CurrentState);
            Assert.False(first.gameObject.activeSelf);
            // The covered state is hidden and left scaled to 1.1; a popped state ends at 0.9.
            Assert.Equal(1.1f, first.transform.localScale.x, 3);
            Assert.Equal(1f, second.GetComponent<CanvasGroup>().alpha);

            second.Veto = true;
            manager.PopState();
            Assert.Same(second, manager.CurrentState);

            second.Veto = false;
            manager.PopState();
            Player.RunFor(1f);
            Assert.Same(first, manager.CurrentState);
            Assert.True(first.gameObject.activeSelf);
            Assert.Equal(1f, first.GetComponent<CanvasGroup>().alpha);
            Assert.False(second.gameObject.activeSelf);
            Assert.Equal(0.9f, second.transform.localScale.x, 3);
            Assert.Equal(new[] { typeof(PanelState), typeof(OtherPanelState), typeof(PanelState) }, changes);

            manager.OnStateEventChanged -= listener;
            manager.ClearStates();
        }
    }
}
