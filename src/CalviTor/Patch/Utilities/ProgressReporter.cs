/*
 * Turns IProgress<UpdateProgress> reports into a UnityEvent, so Unity-side listeners can subscribe
 * to update progress through the public ProgressChanged field.
 */
using System;
using CalviTor.Patch.Core.Client.IO;
using CalviTor.Patch.Core.Client.Progresses;
using UnityEngine;
using UnityEngine.Events;

namespace CalviTor.Patch.Utilities
{
    public sealed class ProgressReporter : IProgress<UpdateProgress>
    {
        public ProgressReporterEvent ProgressChanged;

        public ProgressReporter()
        {
            ProgressChanged = new ProgressReporterEvent();
        }

        private void OnProgressChanged(UpdateProgress progress)
        {
            // ProgressChanged is a public, assignable field, so it may be null here even though
            // the constructor sets it.
            var handler = ProgressChanged;

            if (handler != null)
            {
                // Listeners run on whatever thread calls Report, and any exception from them is
                // caught and dropped instead of reaching that caller.
                try
                {
                    handler.Invoke(progress);
                }
                catch
                {
                    return;
                }
            }
        }

        public void Report(UpdateProgress value)
        {
            OnProgressChanged(value);
        }
    }
}
