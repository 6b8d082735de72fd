// Stand-in for the launcher's update server. It serves a content folder of whole builds
// (Builds/<version>/...) and security files (Security/...) as static files, Range requests included,
// and beside them what it computes from them at start: game_info.json {Version},
// Builds/builds_index.json {AvailableBuilds}, Builds/<version>/build_definition.json {Version, Entries},
// Patches/patches_index.json {Patches} with Patches/<from>_<to>.zip (files added or changed between
// consecutive builds), and Security/security_index.json {Entries}.
// Usage: UpdateServer [content folder] [listen URL] [delay per request, ms]
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class UpdateServer
{
    public static void Main(string[] args)
    {
        var app = Start(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "content"),
            args.Length > 1 ? args[1] : "http://127.0.0.1:5080", args.Length > 2 ? int.Parse(args[2]) : 0);
        Console.WriteLine("Update server listening on " + string.Join(", ", app.Urls));
        app.WaitForShutdown();
    }

    /// <summary>Starts serving; a delay per request stands in for a slow network.</summary>
    public static WebApplication Start(string content, string url, int delayMs)
    {
        content = Path.GetFullPath(content);
        var computed = Directory.CreateTempSubdirectory("update-server").FullName;
        Compute(content, computed);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        var app = builder.Build();
        app.Urls.Add(url);
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(computed, true);
        app.Use(async (context, next) =>
        {
            await Task.Delay(delayMs);
            await next();
        });
        app.UseStaticFiles(new StaticFileOptions
        {
            FileProvider = new CompositeFileProvider(new PhysicalFileProvider(computed), new PhysicalFileProvider(content)),
            ServeUnknownFileTypes = true,
        });
        app.Start();
        return app;
    }

    private record Entry(string RelativePath, long Size, string Hash);

    private static void Compute(string content, string output)
    {
        var builds = Directory.GetDirectories(Path.Combine(content, "Builds")).Select(d => Version.Parse(Path.GetFileName(d))).OrderBy(v => v).ToList();
        var entries = builds.ToDictionary(v => v, v => Entries(Path.Combine(content, "Builds", v.ToString())));
        Write(output, "game_info.json", new { Version = builds.Last().ToString() });
        Write(output, "Builds/builds_index.json", new { AvailableBuilds = builds.Select(v => v.ToString()) });
        foreach (var version in builds)
        {
            Write(output, $"Builds/{version}/build_definition.json", new { Version = version.ToString(), Entries = entries[version] });
        }

        var patches = new List<object>();
        for (var i = 1; i < builds.Count; i++)
        {
            var (from, to) = (entries[builds[i - 1]], entries[builds[i]]);
            var zipPath = Path.Combine(output, "Patches", $"{builds[i - 1]}_{builds[i]}.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (var entry in to.Except(from))
                {
                    zip.CreateEntryFromFile(Path.Combine(content, "Builds", builds[i].ToString(), entry.RelativePath), entry.RelativePath);
                }
            }
            var deleted = from.Select(e => e.RelativePath).Except(to.Select(e => e.RelativePath));
            patches.Add(new { From = builds[i - 1].ToString(), To = builds[i].ToString(), Deleted = deleted });
        }
        Write(output, "Patches/patches_index.json", new { Patches = patches });

        var security = Path.Combine(content, "Security");
        if (Directory.Exists(security))
        {
            Write(output, "Security/security_index.json", new { Entries = Entries(security) });
        }
    }

    private static List<Entry> Entries(string folder) => Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
        .Select(f => new Entry(Path.GetRelativePath(folder, f).Replace('\\', '/'), new FileInfo(f).Length, Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(f)))))
        .OrderBy(e => e.RelativePath, StringComparer.Ordinal).ToList();

    private static void Write(string output, string relativePath, object value)
    {
        var path = Path.Combine(output, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, JsonSerializer.Serialize(value));
    }
}
