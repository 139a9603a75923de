/*
 * Keeps two queues, each guarded by locking the queue object itself, plus a worker thread that
 * starts on first need. Each frame, Update empties the main queue and holds the lock only to
 * dequeue. Actions queued while it runs, even by a running action, therefore still run in that
 * frame. Every action goes through Run, which logs any exception through CustomDebug and lets the
 * loop carry on with the next one.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace BRITENEX.Utils
{
    /// <summary>
    /// Runs actions queued from any thread: the MainThread queue is drained each frame in Update, the
    /// MultiThreaded queue on one worker thread, in the order they were queued.
    /// </summary>
    public class ThreadActionDispatcher : Singleton<ThreadActionDispatcher>
    {
        public enum QueueType
        {
            MainThread,
            MultiThreaded
        }

        private readonly Queue<Action> _mainActions = new Queue<Action>();
        private readonly Queue<Action> _workerActions = new Queue<Action>();
        private Thread _worker;

        /// <summary>
        /// Time.time copied at the start of each Update; 0 before the first frame.
        /// </summary>
        public float MainElapsedTime { get; private set; }

        public void EnqueueAction(QueueType queue, Action action)
        {
            // A null action is dropped here, so Run never receives one.
            if (action == null)
                return;

            if (queue == QueueType.MainThread)
            {
                lock (_mainActions)
                    _mainActions.Enqueue(action);
                return;
            }

            lock (_workerActions)
            {
                _workerActions.Enqueue(action);
                // Only one worker is ever made; as a background thread it does not hold the
                // process open at exit.
                if (_worker == null)
                {
                    _worker = new Thread(RunWorker) { IsBackground = true, Name = "ThreadActionDispatcher" };
                    _worker.Start();
                }
                // The pulse is sent under the lock, and the worker rechecks Count before it waits,
                // so no queued action is missed.
                Monitor.Pulse(_workerActions);
            }
        }

        private void Update()
        {
            MainElapsedTime = Time.time;
            while (true)
            {
                Action action;
                lock (_mainActions)
                {
                    if (_mainActions.Count == 0)
                        break;
                    action = _mainActions.Dequeue();
                }
                Run(action);
            }
        }

        private void RunWorker()
        {
            while (true)
            {
                Action action;
                lock (_workerActions)
                {
                    while (_workerActions.Count == 0)
                        Monitor.Wait(_workerActions);
                    action = _workerActions.Dequeue();
                }
                Run(action);
            }
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                CustomDebug.Trace("ThreadActionDispatcher: " + e, CustomDebug.DebugFormat.ERROR);
            }
        }
    }
}
