using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;

/// <summary>The update server stand-in over content made here: builds 1.0 and 1.1 (a file changed,
/// one added that takes several chunks, one deleted) and one security file.</summary>
public sealed class ServerFixture : IDisposable
{
    /// <summary>Six chunks of the downloader.</summary>
    public const int BigSize = 1536 * 1024;
    public readonly string Content = Directory.CreateTempSubdirectory("launcher-content").FullName;
    private readonly WebApplication server;

    public ServerFixture()
    {
        Add("Builds/1.0/game.sh", "#!/bin/sh\necho 1.0 > started.txt\n");
        Add("Builds/1.0/Data/a.txt", "a");
        Add("Builds/1.0/old.txt", "old");
        Add("Builds/1.1/game.sh", "#!/bin/sh\necho 1.1 > started.txt\n");
        Add("Builds/1.1/Data/a.txt", "a");
        Add("Builds/1.1/Data/big.bin", new string('x', BigSize));
        Add("Security/Launcher_Data/security.dat", "secure");
        server = UpdateServer.Start(Content, "http://127.0.0.1:0", 0);
        Url = server.Urls.First();
    }

    public string Url { get; }

    public string Build(string version, string path) => Path.Combine(Content, "Builds", version, path);

    /// <summary>Copies a whole build into the folder with its version file, as an install.</summary>
    public void InstallBuild(string version, string root)
    {
        var build = Path.Combine(Content, "Builds", version);
        foreach (var file in Directory.GetFiles(build, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(root, Path.GetRelativePath(build, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        File.WriteAllText(Path.Combine(root, "version.txt"), version);
    }

    public WebApplication StartSlow(int delayMs) => UpdateServer.Start(Content, "http://127.0.0.1:0", delayMs);

    /// <summary>A URL where nothing listens.</summary>
    public static string DownUrl()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return "http://127.0.0.1:" + port;
    }

    private void Add(string path, string text)
    {
        var file = Path.Combine(Content, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
    }

    public void Dispose()
    {
        server.DisposeAsync().AsTask().Wait();
        Directory.Delete(Content, true);
    }
}
