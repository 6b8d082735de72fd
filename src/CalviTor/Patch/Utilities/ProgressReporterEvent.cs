/*
 * Gives a concrete, non-generic UnityEvent type that carries an UpdateProgress for
 * ProgressReporter's event field.
 */
using CalviTor.Patch.Core.Client.IO;
using CalviTor.Patch.Core.Client.Progresses;
using UnityEngine;
using UnityEngine.Events;

namespace CalviTor.Patch.Utilities
{
    public sealed class ProgressReporterEvent : UnityEvent<UpdateProgress>
    {

    }
}
