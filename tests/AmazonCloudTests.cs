/*
 * Checks that AmazonCloud round-trips a row through the local DynamoDB server. It saves a row
 * under a fresh key, then issues two loads together and waits for their callbacks by pumping
 * frames. The found row must match what was saved, and the absent key must come back invalid
 * without an exception.
 */
using System;
using Amazon.DynamoDBv2;
using Xunit;

// The engine stand-in (objects, frames, singletons) is one per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The local DynamoDB server and its tables (db/start.sh, through GameRun).
public class AmazonCloudTests
{
    [Fact]
    public void SavesARowAndLoadsItBackByKey()
    {
        GameRun.NewProcess();
        // The 32-digit "N" form of a new GUID keeps each run's key apart from rows that earlier
        // runs left.
        string pfid = "TEST" + Guid.NewGuid().ToString("N");

        AmazonDynamoDBResult saved = null;
        AmazonCloud.instance.saveAsync(new PlayfabIDConversion { username = pfid, playerid = 4242 }, r => saved = r);
        Assert.True(GameRun.FramesUntil(() => saved != null), "no answer from the local DynamoDB server");
        Assert.Null(saved.Exception);

        AmazonDynamoDBResult<PlayfabIDConversion> loaded = null;
        AmazonDynamoDBResult<PlayfabIDConversion> missing = null;
        string loadedKey = null;
        AmazonCloud.instance.loadAsync<PlayfabIDConversion, string>(pfid, (r, key) => { loaded = r; loadedKey = key; });
        // Adding "x" gives a key that nothing saved.
        AmazonCloud.instance.loadAsync<PlayfabIDConversion, string>(pfid + "x", (r, key) => missing = r);
        Assert.True(GameRun.FramesUntil(() => loaded != null && missing != null), "no answer from the local DynamoDB server");

        Assert.True(loaded.isValid());
        Assert.Equal(pfid, loadedKey);
        Assert.Equal(pfid, loaded.Result.username);
        Assert.Equal(4242u, loaded.Result.playerid);
        Assert.Null(missing.Exception);
        Assert.False(missing.isValid());
    }
}
