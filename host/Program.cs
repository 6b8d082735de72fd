// The start: does the engine's part of running the launcher. It sets the data folder under the
// install folder, builds the security scene (1) and the launcher scene (2), loads scene 1 and runs
// frames until Application.Quit. A typed line names a button to click; "quit" ends.
// Usage: dotnet run --project host -- <install folder> <update server URL>
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main(string[] args)
    {
        Application.dataPath = Path.Combine(Path.GetFullPath(args[0]), "Launcher", "Launcher_Data");
        Scenes.Register(args[1]);
        SceneManager.LoadScene(1);
        var lines = new ConcurrentQueue<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) lines.Enqueue(line.Trim());
        }) { IsBackground = true }.Start();
        PlayerLoop.RunUntil(() =>
        {
            while (lines.TryDequeue(out var line))
            {
                if (line == "quit") Application.Quit();
                else Scenes.Click(line);
            }
            return Application.quitRequested;
        }, double.PositiveInfinity);
    }
}
