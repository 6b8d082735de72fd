using CalviTor.Patch.Core.Client.IO;
using CalviTor.Patch.Core.IO;
using CalviTor.Patch.Launcher.Scripts;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Test component that builds a chunked downloader on start and runs one remote size-and-status
/// check off the main thread.
/// </summary>
public class TestDownLoad : MonoBehaviour
{
    public IDownloader Downloader { get; set; }

    public IFileSystem FileSystem { get; set; }

    void Start()
    {
        var setting = new FunnyLauncherSettings();
        var reporter = new CalviTor.Patch.Utilities.ProgressReporter();
        var downloadContext = new FunnyUpdatingContext(setting, reporter);

        FileSystem = new CalviTor.Patch.Core.IO.FileSystem();

        Downloader = new FunnyChunkedDownloader(downloadContext);

        // Runs on a thread-pool thread because Request1 waits for a network response, which would
        // stall frames if done in Start.
        Task.Run(() => { StartDownload(); });
    }

    private void StartDownload()
    {
        for (int i = 0; i < 1; i++)
        {
            Request1();
        }
        Debug.LogError("StartDownload Finish");
    }

    private Task DeleteFile()
    {
        return Task.Run(() =>
        {
            var path1 = "D:/Project2018/Tools/PC/sausage-launcher/PATCHWorkspace/TestLauncher/SausageLauncher/MonoBleedingEdge/etc/mono/mconfig/config.xml";
            if (FileSystem.FileExists(path1))
            {
                System.IO.File.Delete(path1);
            }
        });
    }

    private Task Download1()
    {
        return Task.Run(() =>
        {
            var path = "https://cdn.launcher-files.example/sausage_pc/Launcher/1.1/MonoBleedingEdge/etc/mono/mconfig/config.xml";
            var dirPath = "D:/Project2018/Tools/PC/sausage-launcher/PATCHWorkspace/TestLauncher/SausageLauncher/MonoBleedingEdge/etc/mono/mconfig";
            var path1 = "D:/Project2018/Tools/PC/sausage-launcher/PATCHWorkspace/TestLauncher/SausageLauncher/MonoBleedingEdge/etc/mono/mconfig/config.xml";
            // Any existing copy is removed first, so the file at path1 can only come from this
            // download.
            if (FileSystem.FileExists(path1))
            {
                System.IO.File.Delete(path1);
            }

            // Download takes the source URL and the target directory; path1 is the file inside
            // dirPath.
            Downloader.Download(path, dirPath);
        });
    }

    private Task Download2()
    {
        return Task.Run(() =>
        {
            var path = "http://s5.launcher-test.example:28080/Launcher/1.1/MonoBleedingEdge/etc/mono/mconfig/config.xml";
            var dirPath = "D:/Project2018/Tools/PC/sausage-launcher/PATCHWorkspace/TestLauncher/SausageLauncher/MonoBleedingEdge/etc/mono/mconfig";
            var path1 = "D:/Project2018/Tools/PC/sausage-launcher/PATCHWorkspace/TestLauncher/SausageLauncher/MonoBleedingEdge/etc/mono/mconfig/config.xml";
            if (FileSystem.FileExists(path1))
            {
                System.IO.File.Delete(path1);
            }

            Downloader.Download(path, dirPath);
        });
    }

    private void Request1()
    {
        var path = "https://cdn.launcher-files.example/sausage_pc/Launcher/1.1/香肠派对登录器_Data/Managed/UnityEngine.AssetBundleModule.xml";

        long length = -1;
        var request = FunnyDownloaderHelper.GetRequest(path, null, null);

        var response = FunnyDownloaderHelper.GetResponse(request);
        // ContentLength is -1 when the response carries no length header.
        length = response.ContentLength;

        if (length < 0)
        {
            Debug.LogErrorFormat("{0} : length - {1}, Status - {2}", path, length, response.StatusCode);
        }
        else
        {
            Debug.LogErrorFormat("{0} : length - {1}, Status - {2}", path, length, response.StatusCode);
        }

        // Only the headers are needed here; aborting the request drops the body instead of reading
        // it, and Close releases the response.
        request.Abort();
        response.Close();
    }

    private void Request2()
    {
        var path = "http://s5.launcher-test.example:28080/Launcher/1.1/MonoBleedingEdge/etc/mono/mconfig/config.xml";

        long length = -1;
        var request = FunnyDownloaderHelper.GetRequest(path, null, null);

        var response = FunnyDownloaderHelper.GetResponse(request);
        length = response.ContentLength;

        if (length < 0)
        {
            Debug.LogErrorFormat("{0} : length - {1}, Status - {2}", path, length, response.StatusCode);
        }
    }
}
