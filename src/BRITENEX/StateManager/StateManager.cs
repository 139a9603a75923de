/*
 * A single shared manager keeps a stack of IState objects whose top is the active state. Pushing
 * tells the outgoing top OnMoveNext, then activates the new state. Popping asks the top via
 * CanPopState, calls its OnMovePrevious, removes it and reloads the state beneath. After a push or
 * a pop that leaves a state on top, OnStateEventChanged receives that state's Type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BRITENEX.StateManager
{
    public class StateManager
    {
        private static StateManager _instance;
        public delegate void StateEvent(Type T);
        public event StateEvent OnStateEventChanged;
        public GameObject Spinner;
        private Stack<IState> _statesStack = new Stack<IState>();

        private StateManager() {}

        /// <summary>
        /// Created on first access; the private constructor blocks other instances.
        /// </summary>
        public static StateManager Instance => _instance ?? (_instance = new StateManager());

        public IState CurrentState
        {
            get
            {
                try
                {
                    // An empty stack makes Peek throw, which is turned into null here.
                    return _statesStack.Peek();
                }
                catch (InvalidOperationException)
                {
                    return null;  
                }
            }
        }

        public void PushState(IState state)
        {
            if (state == null)
                return;

            // A state of the same type as the top is ignored, so pushing A then another A leaves
            // one A and runs no callbacks.
            if (CurrentState != null && state.GetType() == CurrentState.GetType())
                return;

            if (CurrentState != null)
                CurrentState.OnMoveNext();

            // Only AbstractState instances receive the Spinner, and only once one has been set.
            if (state is AbstractState && Spinner != null)
                (state as AbstractState).Spinner = Spinner;

            _statesStack.Push(state);
            state.OnActivate();
            if(CurrentState!=null) OnStateEventChanged?.Invoke(CurrentState.GetType());
        }

        public void PopState()
        {
            // A top state that refuses to leave blocks the whole pop before any callback runs.
            if (CurrentState != null && !CurrentState.CanPopState())
                return;

            if (CurrentState != null)
                CurrentState.OnMovePrevious();

            try
            {
                _statesStack.Pop();
            }
            catch(Exception)
            {
                return;
            }

            // Popping the last state skips this reload and the event.
            if (CurrentState != null)
                CurrentState.OnReload();

            if(CurrentState!=null) OnStateEventChanged?.Invoke(CurrentState.GetType());
        }

        public override string ToString()
        {
            string result = "";
            foreach(IState state in _statesStack)
            {
                if(state != _statesStack.Peek())
                {
                    result += state.ToString() + "->";
                }
                else
                {
                    result += state.ToString();
                }
            }

            return result;
        }

        public void ClearStates()
        {
            // Only the top state is told it is leaving; the states beneath it get no callback.
            if (_statesStack.Count != 0)
                CurrentState?.OnMovePrevious();
            _statesStack.Clear();
        }
    }
}
