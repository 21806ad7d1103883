/*
 * Boots the whole game from its first scene, on fresh or reused devices and against the local
 * DynamoDB, and checks where GameController's states end up: the version and maintenance checks,
 * new and returning players, the privacy prompt, saving, restart, a lost connection and the exit
 * dialog. Helpers read UI text, write the server status row through the AWS SDK, and turn the base
 * and the profile's resources into arrays that can be compared across boots. Dispose drops the
 * settings overrides a test made, so that later boots use the project's own settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Amazon.Runtime;
using UnityEngine;
using Xunit;

// The game's own start (GameController's states) from the first scene to the home base, with the
// local DynamoDB: the server check, a new and a returning player, saving, restart and errors.
public class GameFlowTests : IDisposable
{
    public void Dispose()
    {
        GameRun.SetSetting("app.version", null);
        GameRun.SetSetting("dynamodb.url", null);
    }

    static GameController game { get { return GameController.instance; } }

    /// <summary>
    /// If nothing is found at the path, GameObject.Find returns null and the GetComponent call
    /// throws.
    /// </summary>
    static string text(string path)
    {
        return GameObject.Find(path).GetComponent<UnityEngine.UI.Text>().text;
    }

    // The Version row's server status, set with the SDK (the row as db/schema.py seeds it otherwise).
    static void setServerStatus(int status)
    {
        // Uses the same endpoint setting the game reads, with fixed credentials and region for the
        // local database.
        var config = new AmazonDynamoDBConfig { ServiceURL = HostSettings.Get("dynamodb.url", null), AuthenticationRegion = "us-east-1" };
        using (var db = new AmazonDynamoDBClient(new BasicAWSCredentials("local", "local"), config))
        {
            // Waits synchronously, so the row holds the new status before the boot that follows.
            // The row is shared by all tests.
            db.UpdateItemAsync(new UpdateItemRequest
            {
                TableName = "NextPlayerID",
                Key = new Dictionary<string, AttributeValue> { { "NextID", new AttributeValue { S = "Version" } } },
                UpdateExpression = "SET ServerStatus = :s",
                ExpressionAttributeValues = new Dictionary<string, AttributeValue> { { ":s", new AttributeValue { N = status.ToString() } } },
            }).Wait();
        }
    }

    // Building type, level and place on the playfield, in a stable order.
    static string[] baseLayout()
    {
        // Sorting the strings makes the comparison independent of the playfield's building order,
        // and positions print as x and y.
        return Playfield.instance.buildings.Select(b => b.typeName + " " + b.m_level + " (" + b.position.x + ", " + b.position.y + ")").OrderBy(s => s).ToArray();
    }

    static int[] resources()
    {
        PlayerProfileData p = CWPlayer.instance.m_playerProfile;
        // The order is carbon, iridium, uranium, quanta.
        return new[] { p.carbon, p.iridium, p.uranium, p.quanta };
    }

    [Fact]
    public void AnOutdatedAppShowsTheVersionMessageAndPauses()
    {
        // For this boot the app reports version 0.9, which the test treats as outdated.
        GameRun.SetSetting("app.version", "0.9");
        GameRun.Boot();
        Assert.True(GameRun.FramesUntil(() => game.state == GameController.StateID.Paused));

        Assert.True(LoadingScreen.isVisible());
        Assert.True(GameObject.Find("LoadingScreen/MessageWindow/Panels/ServerVersionMismatch").activeSelf);
        Assert.Equal("New version available", text("LoadingScreen/MessageWindow/Title"));
        // Thirty more frames show that the pause holds.
        GameRun.Frames(30);
        Assert.Equal(GameController.StateID.Paused, game.state);
    }

    [Fact]
    public void MaintenanceShowsItsMessageAndHoldsTheGameBack()
    {
        // Maintenance turns away the versions the row doesn't list; the app's own stays listed.
        GameRun.SetSetting("app.version", "0.9");
        setServerStatus(1);
        try
        {
            GameRun.Boot();
            GameRun.AcceptPrivacyAndTerms();
            Assert.True(GameRun.FramesUntil(() => game.state == GameController.StateID.InitialLoading));
            // Sixty frames show that the loading does not go on while maintenance is set.
            GameRun.Frames(60);
        }
        finally
        {
            // Reset in finally so that a failing boot does not leave the shared row in maintenance
            // for other tests.
            setServerStatus(0);
        }
        Assert.Equal(GameController.StateID.InitialLoading, game.state);
        Assert.True(GameObject.Find("LoadingScreen/MessageWindow/Panels/ServerMaintenance").activeSelf);
        Assert.Equal("Server maintenance", text("LoadingScreen/MessageWindow/Title"));
    }

    [Fact]
    public void ANewPlayerGetsTheStartingBaseAndResources()
    {
        GameRun.BootToHomeBase();

        Assert.NotEqual(0u, CWPlayer.m_playerid);
        // The starting base is the HQ at the origin, two miners and two rocks, five buildings in
        // all, which is also the count the saved planet row must hold.
        Assert.Equal(new[] { "Nature_Rock 1 (-20, -16)", "Nature_Rock 1 (22, -18)", "T_HQ 1 (0, 0)", "T_Miner_Carbon 1 (-13, 9)", "T_Miner_Iridium 1 (15, 9)" }, baseLayout());
        NewUserPrefab newUser = NewUserPrefab.instance;
        // Uranium is expected to start at zero.
        Assert.Equal(new[] { newUser.StartingCarbon, newUser.StartingIridium, 0, newUser.StartingQuanta }, resources());
        string screen = GameRun.ScreenText();
        Assert.Contains("screen homebase", screen);
        Assert.Contains("Quanta Amount: " + newUser.StartingQuanta, screen);

        // The rows NewUserSetup wrote: the device's player and his home planet.
        AmazonDynamoDBResult<PlayerTable> player = null;
        AmazonDynamoDBResult<PlanetData> planet = null;
        // Reads the rows back from the database: the player row keyed by the device id, and planet
        // 0 of the player.
        AmazonCloud.instance.loadAsync<PlayerTable, string>(CWUtil.GetDeviceUniqueIdentifier(), (r, k) => player = r);
        AmazonCloud.instance.loadAsync<PlanetData, uint, short>(CWPlayer.m_playerid, 0, (r, p, id) => planet = r);
        Assert.True(GameRun.FramesUntil(() => player != null && planet != null));
        Assert.Equal(CWPlayer.m_playerid, player.Result.playerid);
        Assert.Equal(5, planet.Result.buildings.Count);
    }

    [Fact]
    public void AReturningPlayerComesBackToTheSameBase()
    {
        // Keeps the device folder so that the second boot runs on the same device.
        string device = GameRun.BootToHomeBase();
        uint playerId = CWPlayer.m_playerid;
        string[] layout = baseLayout();
        int[] stock = resources();

        GameRun.BootToHomeBase(device);

        Assert.Equal(playerId, CWPlayer.m_playerid);
        Assert.Equal(layout, baseLayout());
        Assert.Equal(stock, resources());
    }

    [Fact]
    public void ThePrivacyAndTermsAcceptedOnceStayAccepted()
    {
        // A new player is asked once logged in, and the loading waits for the answer.
        string device = GameRun.Boot();
        // Waits until the player is logged in and the prompt is shown. Thirty frames later the
        // state is still Login, so loading waits until OK is tapped.
        Assert.True(GameRun.FramesUntil(() => CWPlayer.m_playerid != 0 && GameObject.Find("LoadingScreen/PrivacyAndTerms") != null));
        GameRun.Frames(30);
        Assert.Equal(GameController.StateID.Login, game.state);
        GameRun.Tap("LoadingScreen/PrivacyAndTerms/OK");
        Assert.True(GameRun.FramesUntil(GameRun.AtHomeBase));

        // The next start of the device comes to the home base without asking.
        GameRun.Boot(device);
        // Waits for either outcome, so a prompt would end the wait early and fail the check that
        // follows.
        Assert.True(GameRun.FramesUntil(() => GameRun.AtHomeBase() || GameObject.Find("LoadingScreen/PrivacyAndTerms") != null));
        Assert.True(GameRun.AtHomeBase());
    }

    [Fact]
    public void AChangeOnTheBaseIsKeptAfterARestart()
    {
        string device = GameRun.BootToHomeBase();
        Building miner = Playfield.instance.buildings.First(b => b.typeName == "T_Miner_Carbon");
        // Moves the carbon miner ten units down, from (-13, 9) to (-13, -1).
        Assert.True(Playfield.instance.moveBuilding(miner, miner.position + new Vector2(0, -10)));
        // Spends 100 carbon so the saved profile differs from the starting one.
        CWPlayer.instance.m_playerProfile.carbon -= 100;
        // What the game sends after a player's action: GameController saves planet and profile.
        MessageDispatcher.sendMessage(PendingEconomyOperation.PlayerInteraction);
        // Two frames let the message be handled before the wait for the saves to finish.
        GameRun.Frames(2);
        Assert.True(GameRun.FramesUntil(() => !AmazonCloud.instance.hasCallsInFlight));
        string[] layout = baseLayout();
        int[] stock = resources();

        GameRun.BootToHomeBase(device);

        Assert.Contains("T_Miner_Carbon 1 (-13, -1)", baseLayout());
        Assert.Equal(layout, baseLayout());
        Assert.Equal(stock, resources());
    }

    [Fact]
    public void RestartTearsTheGameDownAndBootsAgain()
    {
        GameRun.BootToHomeBase();
        uint playerId = CWPlayer.m_playerid;
        CWPlayer player = CWPlayer.instance;
        Building hq = Playfield.instance.buildings.First(b => b.typeName == "T_HQ");

        // restartGame sets WarmingUp at once. One frame later, the old player and HQ objects are
        // destroyed, which Unity's overloaded == reports as null.
        game.restartGame();
        Assert.Equal(GameController.StateID.WarmingUp, game.state);
        GameRun.Frames(1);
        Assert.True(player == null && hq == null);
        Assert.True(GameRun.FramesUntil(GameRun.AtHomeBase));
        // The device is the same, so the same player returns with the five starting buildings.
        Assert.Equal(playerId, CWPlayer.m_playerid);
        Assert.Equal(5, Playfield.instance.buildings.Count);
    }

    [Fact]
    public void ALostConnectionShowsTheErrorScreenWhoseButtonRestarts()
    {
        // No server answers at this address.
        GameRun.SetSetting("dynamodb.url", "http://127.0.0.1:1");
        string device = GameRun.Boot();
        // GUIController may not exist yet when the connection fails, hence the null check.
        Assert.True(GameRun.FramesUntil(() => GUIController.instance != null && GUIController.instance.isActive(ScreenType.networkError)));
        Assert.Equal(GameController.StateID.NetworkError, game.state);
        Assert.Equal("Connection lost", text("GUIController/networkError/Window/Title"));

        // Drops the address override before restarting, so the next boot reaches the database.
        GameRun.SetSetting("dynamodb.url", null);
        GameRun.Tap("GUIController/networkError/Window/Restart");
        // The restarted boot still meets the privacy prompt, because it was never accepted on this
        // device.
        GameRun.AcceptPrivacyAndTerms();
        Assert.True(GameRun.FramesUntil(GameRun.AtHomeBase));
    }

    [Fact]
    public void TheBackButtonsExitDialogQuits()
    {
        GameRun.BootToHomeBase();
        // Program.Back presses the back button.
        Program.Back();
        Assert.True(GUIController.instance.isActive(ScreenType.exitGameDialog));

        GameRun.Tap("GUIController/exitGameDialog/Window/Exit");
        // Exiting only records a quit request on the engine loop, which the test can read
        // afterwards.
        Assert.True(EngineLoop.quitRequested);
    }
}
