/*
 * Test component whose Start method builds the settings, progress reporter, updating context, file
 * system and chunked downloader. It then starts a thread-pool task that requests one CDN file and
 * logs its length and status. The other methods wrap the same steps for a fixed config file:
 * delete it, download it from the CDN or the test server, or request it from the test server. Each
 * of them returns a Task or blocks on its own.
 */
using CalviTor.Patch.Core.Client.IO;
using CalviTor.Patch.Core.IO;
using CalviTor.Patch.Launcher.Scripts;
using System.Threading.Tasks;
using UnityEngine;

public class TestDownLoad : MonoBehaviour
{
    /// <summary>
    /// Downloader and FileSystem are null until Start assigns them, and the delete and download
    /// helpers depend on both.
    /// </summary>
    public IDownloader Downloader { get; set; }

    public IFileSystem FileSystem { get; set; }

    void Start()
    {
        var setting = new FunnyLauncherSettings();
        var reporter = new CalviTor.Patch.Utilities.ProgressReporter();
        // The context bundles the settings and the reporter and is the only argument passed to the
        // chunked downloader.
        var downloadContext = new FunnyUpdatingContext(setting, reporter);

        FileSystem = new CalviTor.Patch.Core.IO.FileSystem();

        Downloader = new FunnyChunkedDownloader(downloadContext);

        // Runs on a thread-pool thread because RequestFromCdn waits for a network response, which would
        // stall frames if done in Start.
        Task.Run(() => { StartDownload(); });
    }

    private void StartDownload()
    {
        // The bound of 1 makes this run once; a higher bound repeats the request one after another
        // on the same background thread.
        for (int i = 0; i < 1; i++)
        {
            RequestFromCdn();
        }
        // If RequestFromCdn throws, this line is skipped, and the exception stays in the Task that
        // Start does not keep.
        Debug.LogError("StartDownload Finish");
    }

    private Task DeleteFile()
    {
        // Existence is checked through FileSystem, but the delete goes directly to System.IO.File;
        // the returned Task completes once the delete finishes.
        return Task.Run(() =>
        {
            var filePath = "D:/Project2018/Tools/PC/sausage-launcher/PATCHWorkspace/TestLauncher/SausageLauncher/MonoBleedingEdge/etc/mono/mconfig/config.xml";
            if (FileSystem.FileExists(filePath))
            {
                System.IO.File.Delete(filePath);
            }
        });
    }

    private Task DownloadFromCdn()
    {
        return Task.Run(() =>
        {
            var url = "https://cdn.launcher-files.example/sausage_pc/Launcher/1.1/MonoBleedingEdge/etc/mono/mconfig/config.xml";
            var dirPath = "D:/Project2018/Tools/PC/sausage-launcher/PATCHWorkspace/TestLauncher/SausageLauncher/MonoBleedingEdge/etc/mono/mconfig";
            var filePath = "D:/Project2018/Tools/PC/sausage-launcher/PATCHWorkspace/TestLauncher/SausageLauncher/MonoBleedingEdge/etc/mono/mconfig/config.xml";
            // Any existing copy is removed first, so the file at filePath can only come from this
            // download.
            if (FileSystem.FileExists(filePath))
            {
                System.IO.File.Delete(filePath);
            }

            // Download takes the source URL and the target directory; filePath is the file inside
            // dirPath.
            Downloader.Download(url, dirPath);
        });
    }

    private Task DownloadFromTestServer()
    {
        // Same steps as DownloadFromCdn, but against the test server over plain HTTP on port
        // 28080.
        return Task.Run(() =>
        {
            var url = "http://s5.launcher-test.example:28080/Launcher/1.1/MonoBleedingEdge/etc/mono/mconfig/config.xml";
            var dirPath = "D:/Project2018/Tools/PC/sausage-launcher/PATCHWorkspace/TestLauncher/SausageLauncher/MonoBleedingEdge/etc/mono/mconfig";
            var filePath = "D:/Project2018/Tools/PC/sausage-launcher/PATCHWorkspace/TestLauncher/SausageLauncher/MonoBleedingEdge/etc/mono/mconfig/config.xml";
            if (FileSystem.FileExists(filePath))
            {
                System.IO.File.Delete(filePath);
            }

            Downloader.Download(url, dirPath);
        });
    }

    private void RequestFromCdn()
    {
        var url = "https://cdn.launcher-files.example/sausage_pc/Launcher/1.1/香肠派对登录器_Data/Managed/UnityEngine.AssetBundleModule.xml";

        var request = FunnyDownloaderHelper.GetRequest(url, null, null);

        var response = FunnyDownloaderHelper.GetResponse(request);
        var length = response.ContentLength;

        // Both branches log the URL, length and status code at error level, so the result shows in
        // the error log either way.
        if (length < 0)
        {
            Debug.LogErrorFormat("{0} : length - {1}, Status - {2}", url, length, response.StatusCode);
        }
        else
        {
            Debug.LogErrorFormat("{0} : length - {1}, Status - {2}", url, length, response.StatusCode);
        }

        // Only the response headers are used; the request is aborted and the response closed
        // without the body ever being read.
        request.Abort();
        response.Close();
    }

    private void RequestFromTestServer()
    {
        var url = "http://s5.launcher-test.example:28080/Launcher/1.1/MonoBleedingEdge/etc/mono/mconfig/config.xml";

        var request = FunnyDownloaderHelper.GetRequest(url, null, null);

        var response = FunnyDownloaderHelper.GetResponse(request);
        var length = response.ContentLength;

        // Unlike RequestFromCdn, this logs only when the reported length is negative.
        if (length < 0)
        {
            Debug.LogErrorFormat("{0} : length - {1}, Status - {2}", url, length, response.StatusCode);
        }
    }
}
