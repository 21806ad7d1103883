using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Amazon.DynamoDBv2;
using UnityEngine;
using Xunit;

// The engine stand-in (objects, frames, singletons) is one per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AmazonCloudTests
{
    // The local DynamoDB server and its tables (db/start.sh, beside the game's resources folder,
    // starts moto only when nothing answers).
    static AmazonCloudTests()
    {
        string root = Path.GetDirectoryName(HostSettings.ResourcesPath);
        Assert.True(File.Exists(Path.Combine(root, "db", "start.sh")));
        var start = Process.Start(new ProcessStartInfo("bash", "db/start.sh") { WorkingDirectory = root, RedirectStandardOutput = true });
        start.StandardOutput.ReadToEnd();
        start.WaitForExit();
        Assert.Equal(0, start.ExitCode);
    }

    static void frameUntil(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30), "no answer from the local DynamoDB server");
            EngineLoop.Frame();
            Thread.Sleep(5);
        }
    }

    [Fact]
    public void SavesARowAndLoadsItBackByKey()
    {
        EngineLoop.Reset();
        string pfid = "TEST" + Guid.NewGuid().ToString("N");

        AmazonDynamoDBResult saved = null;
        AmazonCloud.instance.saveAsync(new PlayfabIDConversion { username = pfid, playerid = 4242 }, r => saved = r);
        frameUntil(() => saved != null);
        Assert.Null(saved.Exception);

        AmazonDynamoDBResult<PlayfabIDConversion> loaded = null;
        AmazonDynamoDBResult<PlayfabIDConversion> missing = null;
        string loadedKey = null;
        AmazonCloud.instance.loadAsync<PlayfabIDConversion, string>(pfid, (r, key) => { loaded = r; loadedKey = key; });
        AmazonCloud.instance.loadAsync<PlayfabIDConversion, string>(pfid + "x", (r, key) => missing = r);
        frameUntil(() => loaded != null && missing != null);

        Assert.True(loaded.isValid());
        Assert.Equal(pfid, loadedKey);
        Assert.Equal(pfid, loaded.Result.username);
        Assert.Equal(4242u, loaded.Result.playerid);
        Assert.Null(missing.Exception);
        Assert.False(missing.isValid());
    }
}
