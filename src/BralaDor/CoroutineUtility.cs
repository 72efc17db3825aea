using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace BralaDor
{
    /// <summary>
    /// A queue of steps run over frames, so that building many items does not stall one frame.
    /// </summary>
    public static class CoroutineUtility
    {
        private struct Step
        {
            public UnityAction action;
            public int perFrame;
        }

        private static readonly Queue<Step> steps = new Queue<Step>();
        /// <summary>
        /// The behaviour running the queue, null while none runs.
        /// </summary>
        private static MonoBehaviour host;

        /// <summary>
        /// Queues action behind the steps already queued. From the next frame on, steps run in
        /// order, the one at the head of the queue letting up to perFrame steps run in its frame.
        /// </summary>
        public static void CoolStart(UnityAction action, int perFrame = 1)
        {
            steps.Enqueue(new Step { action = action, perFrame = Mathf.Max(1, perFrame) });
            if (host == null)
            {
                host = RabbitUtility.RunTime;
                host.StartCoroutine(Run());
            }
        }

        /// <summary>
        /// Queues action (may be null) to run after the steps queued before it.
        /// </summary>
        public static void Applay(UnityAction action, int perFrame = 1)
        {
            CoolStart(action ?? (() => { }), perFrame);
        }

        private static IEnumerator Run()
        {
            while (steps.Count > 0)
            {
                yield return null;
                int budget = steps.Count > 0 ? steps.Peek().perFrame : 0;
                for (int i = 0; i < budget && steps.Count > 0; i++)
                {
                    UnityAction action = steps.Dequeue().action;
                    try
                    {
                        action();
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            host = null;
        }
    }
}
