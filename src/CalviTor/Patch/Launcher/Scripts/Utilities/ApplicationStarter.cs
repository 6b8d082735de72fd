using System;
using System.Diagnostics;
using System.IO;

namespace CalviTor.Patch.Launcher.Scripts.Utilities
{
    public static class ApplicationStarter
    {
        /// <summary>
        /// Starts the program in its own folder. Off Windows it first gets its run bit, as downloaded
        /// files arrive without it.
        /// </summary>
        public static void StartApplication(string path, string args)
        {
            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(path, File.GetUnixFileMode(path) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
            }
            Process.Start(new ProcessStartInfo(path, args) { WorkingDirectory = Path.GetDirectoryName(path), UseShellExecute = false });
        }
    }
}
