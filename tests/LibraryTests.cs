/*
 * Tests the launcher's helper library piece by piece: the command-line check, the dispatcher that
 * runs queued actions on the main loop, the progress reporter, the JSON serializer and the
 * MiniJson string extensions, each in a fresh EngineTest scene.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalviTor.Patch.Core.Client.Progresses;
using CalviTor.Patch.Core.Serializing;
using CalviTor.Patch.Launcher.Scripts;
using CalviTor.Patch.Utilities;
using CalviTor.Patch.Utilities.Serializing;
using UnityEngine;
using Xunit;

public class LibraryTests : EngineTest
{
    public class Sample : IJsonSerializable
    {
        public string Name;
        public Version Version;
    }

    [Fact]
    public void ArgumentCheckerMatchesTheFirstArgumentWithTheParameter()
    {
        var first = Environment.GetCommandLineArgs()[0];
        Assert.True(ArgumentChecker.IsLaunchedWithCorrectParameter(first, first));
        Assert.False(ArgumentChecker.IsLaunchedWithCorrectParameter(first, "other"));
        // An argument that is not on the command line fails even against an empty value.
        Assert.False(ArgumentChecker.IsLaunchedWithCorrectParameter("--no-such-parameter", ""));
    }

    [Fact]
    public async Task DispatcherRunsQueuedActionsOnTheNextFrame()
    {
        var dispatcher = new GameObject("dispatcher").AddComponent<Dispatcher>();
        var ran = 0;
        // The outer action is queued from a worker thread and queues the inner one when it runs;
        // one frame runs both, so an action queued during a frame still runs in that frame.
        await Task.Run(() => dispatcher.Invoke(() => dispatcher.Invoke(() => ran++)));
        Assert.Equal(0, ran);
        PlayerLoop.RunFrame();
        Assert.Equal(1, ran);
    }

    [Fact]
    public void ProgressReporterSwallowsAThrowingListener()
    {
        var reporter = new ProgressReporter();
        UpdateProgress seen = null;
        reporter.ProgressChanged.AddListener(p => seen = p);
        // The second listener throws; Report must not pass that on, and the first listener still
        // got the same object.
        reporter.ProgressChanged.AddListener(p => throw new InvalidOperationException());
        var progress = new UpdateProgress { CurrentItem = 1 };
        reporter.Report(progress);
        Assert.Same(progress, seen);
    }

    [Fact]
    public void JsonSerializerWritesReadsAndFillsAnObject()
    {
        var serializer = new JsonSerializer();
        var json = serializer.Serialize(new Sample { Name = "a", Version = new Version(1, 2) });
        var read = serializer.Deserialize<Sample>(json);
        Assert.Equal(("a", new Version(1, 2)), (read.Name, read.Version));

        // Fields absent from the JSON keep their values: Version stays 1.2 while Name becomes b,
        // on the same instance.
        var filled = serializer.DeserializeOn(read, "{\"Name\":\"b\"}");
        Assert.Same(read, filled);
        Assert.Equal(("b", new Version(1, 2)), (filled.Name, filled.Version));
    }

    [Fact]
    public void MiniJsonExtensionsGiveTheRootOrNull()
    {
        var table = "{\"a\":1,\"b\":[true,\"x\"]}".hashtableFromJson();
        // Numbers come back as double and arrays as ArrayList; a root of the other kind gives
        // null.
        Assert.Equal(1.0, table["a"]);
        Assert.Equal(2, ((System.Collections.ArrayList)table["b"]).Count);
        Assert.Equal("x", "[\"x\"]".arrayListFromJson()[0]);
        Assert.Null("[1]".hashtableFromJson());
        Assert.Null("{}".arrayListFromJson());
        Assert.Equal("v", new Dictionary<string, string> { ["k"] = "v" }.toJson().hashtableFromJson()["k"]);
    }
}
