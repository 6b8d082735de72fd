/*
 * Lets any thread queue actions that the Unity main thread later runs in this component's
 * per-frame Update, with a lock on the queue guarding both sides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CalviTor.Patch.Launcher.Scripts
{
    public sealed class Dispatcher : MonoBehaviour
    {
        private readonly Queue<Action> _actions = new Queue<Action>();

        public void Invoke(Action action)
        {
            lock (_actions)
            {
                _actions.Enqueue(action);
            }
        }

        // Update is called once per frame
        void Update()
        {
            lock (_actions)
            {
                while (_actions.Count > 0)
                {
                    // Actions run while the lock is held, so a queued action that calls Invoke
                    // again re-enters the lock and also runs this frame.
                    _actions.Dequeue().Invoke();
                }
            }
        }
    }
}
