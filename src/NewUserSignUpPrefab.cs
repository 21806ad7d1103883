/*
 * Creates a new player account as a chain of asynchronous cloud calls. SetupNewUser starts it:
 * GetPlayerID reserves a numeric ID, and OnPlayerID stores it in CWPlayer.m_playerid and playerid.
 * Each later step assigns the step after it to NextFunc before starting its save, so the
 * completion handler moves the chain on through the player table, the homebase planet, the player
 * profile and the event queue upload, ending in SaveFinished and callback(true). A failure
 * reported to SaveResult or OnPlayerID calls callback(false) and ends the chain. NewUserPrefab
 * supplies the starting resources and the homebase scenes for each race.
 */
using UnityEngine;
using System.Collections.Generic;
using Amazon.DynamoDBv2.Model;
using Amazon.Runtime;

[Prefab("managers/CWNewUser", true, "Controllers")]
[System.Serializable]
public class NewUserPrefab : PrefabSingleton<NewUserPrefab>
{
	public Object TerranScene;
	public Object AlterianScene;

    public static readonly float ExtraMedalGainlowestChance = 0.05f;
    public static readonly float ExtraMedalGainHighestChance = 0.5f;
    /// <summary>
    /// Used as the extraMedalPool of every profile created here.
    /// </summary>
    public static readonly int ExtraMedalGainInitialPoolSize = 200;

	/// <summary>
	/// Starting balances copied into the new profile by SavePlayerProfileTable.
	/// </summary>
	public int StartingIridium;
	public int StartingCarbon;
	public int StartingQuanta;
}

public class NewUserSetup
{
	public NewUserSetup() 
	{
	}

	public string username;
	public string passwd;
	public string email;
	public uint playerid;
	public uint race;
	
	/// <summary>
	/// Called with false on the first reported failure, or with true from SaveFinished.
	/// </summary>
	public delegate void newUserReady(bool success);
	public newUserReady callback;
	
	private delegate void nextFunction();
	/// <summary>
	/// Each Save step assigns this before it starts its save, because SaveResult runs whatever it
	/// holds once the save succeeds.
	/// </summary>
	private nextFunction NextFunc;
	
	public PlanetData Homebase;
	
	/// <summary>
	/// Shared completion handler for the DynamoDB saves. An exception stops the chain; otherwise it
	/// runs the stored next step.
	/// </summary>
	void SaveResult(Amazon.DynamoDBv2.AmazonDynamoDBResult result)
	{
		if(result.Exception != null)
		{
			callback(false);			
		}
		else
		{
			Debug.Log("NewUser: "+NextFunc);
			NextFunc();
		}
	}
	
	public void SaveFinished()
	{		
		PSLog.Game.V("SetupNewUser all save finished begin");

		callback(true);
		PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal,"SetupNewUser all save finished");
	}
	public void SaveEventQueue()
	{
		NextFunc = SaveFinished;

	    var nullEvent = new NullEvent();
        // The lambda ignores the upload result and moves on to SaveFinished in every case.
        OfflineEventTools.UploadEvent(CWPlayer.m_playerid, nullEvent, result=>NextFunc(), true);
    }

	public void SavePlayerProfileTable()
	{
		NextFunc = SaveEventQueue;

		// Setting the three LastCollected times to now means the new base starts with nothing to
		// collect.
		MyPlayerProfileTable CurrentPlayerTable = new MyPlayerProfileTable{
			playerid = CWPlayer.m_playerid,
			name = username,
			race = (byte)race,
			carbon = PrefabSingleton<NewUserPrefab>.instance.StartingCarbon,
			iridium = PrefabSingleton<NewUserPrefab>.instance.StartingIridium,
            quanta = PrefabSingleton<NewUserPrefab>.instance.StartingQuanta,
			instantUpgradeTokens = 0,
			iridiumLastCollected = TimeUtil.UtcNowInUnix(),
			carbonLastCollected = TimeUtil.UtcNowInUnix(),
			uraniumLastCollected = TimeUtil.UtcNowInUnix(),
			lastInvasion = 0,
			dailyRewardLastCollected = PrefabSingleton<CWPlayer>.instance.getTodaysDailyRewardUnixTime(),
            currentRank = 0,
			tutorialState =  Singleton<StoryController>.instance.InTutorialHack == StoryController.eTutorialStates.NotInTutorial ? (byte)StoryController.eTutorialStates.NotShowingStartupPopup : (byte)StoryController.eTutorialStates.InTutorial,
		    extraMedalPool = NewUserPrefab.ExtraMedalGainInitialPoolSize,
		    galaxyData = new GalaxyData(),
			homebase = Homebase,
		    compEvOpps = null,
            compEvs = null
		};
		

		// The local profile is replaced before the cloud save reports its result.
		PrefabSingleton<CWPlayer>.instance.m_playerProfile = new PlayerProfileData();
		PrefabSingleton<CWPlayer>.instance.m_playerProfile.SetPlayerProfileTable(CurrentPlayerTable);
				
		// Put the information into the AmazonDynamoDB NewUser Table
		Singleton<AmazonCloud>.instance.saveAsync<MyPlayerProfileTable>(CurrentPlayerTable,SaveResult);
	}

	public void SaveHomebase() {
		NextFunc = SavePlayerProfileTable;

		// Tutorial players get a fixed planet. Otherwise race 1 gets the Terran scene and any
		// other value gets the Alterian scene.
		if (Singleton<StoryController>.instance.InTutorialHack != StoryController.eTutorialStates.NotInTutorial)
		{
			// The returned planet becomes Homebase, which SavePlayerProfileTable embeds, so this
			// step has to run first.
			Homebase = Matchmaking.SavePlanetFromTxtToAWS(playerid, 0, "900_a1_01_jt", 0, 0, SaveResult, true);
		}
		else
		{
			Homebase = Matchmaking.SavePlanetFromTxtToAWS(playerid, 0, (race == 1) ? NewUserPrefab.instance.TerranScene.name : NewUserPrefab.instance.AlterianScene.name, 0, 0, SaveResult, true);
		}
	}


	public void SavePlayerTable() {
		PSLog.Game.V("SavePlayerTable start");
		NextFunc = SaveHomebase;
        PlayerTable CurrentPlayer = new PlayerTable{
			username = username,
			email = email,
		    password = passwd,
			playerid = playerid
		};		

		// Put the information into the AmazonDynamoDB NewUser Table
		Singleton<AmazonCloud>.instance.saveAsync<PlayerTable>(CurrentPlayer,SaveResult);

		PSLog.Game.V("SavePlayerTable end");
	}

	public void OnPlayerID(AmazonServiceResult<UpdateItemRequest,UpdateItemResponse> asc)
	{
		PSLog.Game.V("OnPlayerID start");
		if(asc.Exception == null)
		{
			PSLog.Game.V("OnPlayerID - ASC Exception null");
			// The ID attribute comes back as a DynamoDB number string.
			CWPlayer.m_playerid = uint.Parse(asc.Response.Attributes["ID"].N);
			PSLog.Game.V("OnPlayerID Parse result: " + CWPlayer.m_playerid);
			playerid = CWPlayer.m_playerid;
			PSLog.Game.V("OnPlayerID - SavePlayerTable start");
			SavePlayerTable();
			PSLog.Game.V("OnPlayerID - SavePlayerTable end");
		}
		else
		{
			PSLog.Game.V("OnPlayerID - callback");
			callback(false);		
		}
		PSLog.Game.V("OnPlayerID end");
	}

	public void GetPlayerID()
	{		
		PSLog.Game.V("GetPlayerID started");
		// ADD increments the ID attribute of the single NextID item by one, and UPDATED_NEW
		// returns the new value, so a stored 41 becomes 42 and this user gets 42.
		var CurrentPlayer =  new Amazon.DynamoDBv2.Model.UpdateItemRequest
		{
			TableName = "NextPlayerID",
			Key = new Dictionary<string, AttributeValue>
			{
				{ "NextID", new AttributeValue { S = "NextID" }  }
			},
			ExpressionAttributeValues = new Dictionary<string, AttributeValue>
			{
				{":myval", new AttributeValue { N = "1" } }
			},
			UpdateExpression = "ADD ID :myval",
			ReturnValues = "UPDATED_NEW"
		};
		
		
		Singleton<AmazonCloud>.instance.updateItem(CurrentPlayer,OnPlayerID);
		PSLog.Game.V("GetPlayerID end");
	}
	

	
	
	
	public void SetupNewUser()
	{
	   PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal,"SetupNewUser started");
        // The flag is set before the chain starts.
        CWPlayFab.instance.ForceNewUser = true;
		GetPlayerID();
		PSLog.Game.V("SetupNewUser end");
	}	
}
