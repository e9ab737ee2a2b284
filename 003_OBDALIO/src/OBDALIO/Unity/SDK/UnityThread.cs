using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace OBDALIO.Unity.SDK
{
    /// <summary>
    /// Runs work on the engine's main thread. Work handed in from other threads is queued and run
    /// in the next Update of a dispatcher object, which is created on first use (the SDK's
    /// singletons create it in Awake) and kept across scene loads.
    /// </summary>
    public static class UnityThread
    {
        private static readonly object _lock = new object();
        private static List<Action> _queue = new List<Action>();
        private static Dispatcher _dispatcher;
        private static int _mainThreadId = -1;
        private static bool _isQuitting;

        /// <summary>
        /// True when called from a thread other than the main thread.
        /// </summary>
        public static bool InvokeRequired
        {
            get
            {
                EnsureDispatcher();
                return Thread.CurrentThread.ManagedThreadId != _mainThreadId;
            }
        }

        /// <summary>
        /// Runs the action at once when called on the main thread; otherwise queues it. The task
        /// completes when the action has run, or faults with its exception.
        /// </summary>
        public static Task Invoke(Action action)
        {
            if (!InvokeRequired)
            {
                action();
                return Task.CompletedTask;
            }

            return Invoke(() =>
            {
                action();
                return true;
            });
        }

        public static Task<T> Invoke<T>(Func<T> func)
        {
            if (!InvokeRequired)
            {
                return Task.FromResult(func());
            }

            // Continuations run on the thread pool, so an awaiting worker does not continue on
            // the main thread in the middle of the queue.
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(() =>
            {
                try
                {
                    completion.SetResult(func());
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                    throw;
                }
            });
            return completion.Task;
        }

        /// <summary>
        /// Queues the action for the next Update, even when called on the main thread.
        /// </summary>
        public static void InvokeOnUpdate(Action action)
        {
            EnsureDispatcher();
            Enqueue(action);
        }

        /// <summary>
        /// Writes to the engine log from the main thread, whichever thread logs.
        /// </summary>
        public static class Log
        {
            public static void Info(string message)
            {
                Invoke(() => Debug.Log(message));
            }

            public static void Warning(string message)
            {
                Invoke(() => Debug.LogWarning(message));
            }

            public static void Error(string message)
            {
                Invoke(() => Debug.LogError(message));
            }
        }

        internal static void EnsureDispatcher()
        {
            if (_dispatcher || _isQuitting)
            {
                return;
            }

            lock (_lock)
            {
                if (_dispatcher)
                {
                    return;
                }

                // The creating thread is taken as the main thread until the first Update confirms
                // it.
                _mainThreadId = Thread.CurrentThread.ManagedThreadId;
                var gameObject = new GameObject(nameof(UnityThread));
                UnityEngine.Object.DontDestroyOnLoad(gameObject);
                _dispatcher = gameObject.AddComponent<Dispatcher>();
            }
        }

        private static void Enqueue(Action action)
        {
            lock (_lock)
            {
                _queue.Add(action);
            }
        }

        private sealed class Dispatcher : MonoBehaviour
        {
            private void Update()
            {
                _mainThreadId = Thread.CurrentThread.ManagedThreadId;

                // Work queued while the batch runs waits for the next frame.
                List<Action> batch;
                lock (_lock)
                {
                    if (_queue.Count == 0)
                    {
                        return;
                    }
                    batch = _queue;
                    _queue = new List<Action>();
                }

                foreach (var action in batch)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"{nameof(UnityThread)}: {e}");
                    }
                }
            }

            private void OnApplicationQuit()
            {
                _isQuitting = true;
            }
        }
    }
}
