using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;

namespace BralaDor
{
    /// <summary>
    /// Runs actions on the main thread's frame, and work on a pool thread.
    /// </summary>
    public static class ThreadUtility
    {
        private static readonly Queue<UnityAction> queue = new Queue<UnityAction>();
        private static Runner runner;

        private sealed class Runner : MonoBehaviour
        {
            void Update()
            {
                // Actions queued while these run wait for the next frame.
                int count;
                lock (queue)
                {
                    count = queue.Count;
                }
                for (int i = 0; i < count; i++)
                {
                    UnityAction action;
                    lock (queue)
                    {
                        action = queue.Dequeue();
                    }
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Makes the hidden behaviour whose Update runs the queued actions. Call on the main
        /// thread; later calls do nothing while it lives.
        /// </summary>
        public static void Init()
        {
            if (runner == null)
            {
                var go = new GameObject("ThreadUtility");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
        }

        /// <summary>
        /// Queues action to run in the next frame's Update on the main thread. Safe from any
        /// thread; from the main thread before Init, it calls Init.
        /// </summary>
        public static void Invoke(UnityAction action)
        {
            if (runner == null && !Thread.CurrentThread.IsThreadPoolThread)
            {
                Init();
            }
            lock (queue)
            {
                queue.Enqueue(action);
            }
        }

        /// <summary>
        /// Runs action on a pool thread, then callback (if any) on the main thread's frame.
        /// </summary>
        public static void BeginAsync(UnityAction action, UnityAction callback)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                action();
                if (callback != null)
                {
                    Invoke(callback);
                }
            });
        }
    }
}
