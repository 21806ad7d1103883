/*
 * Maps a username, the hash key of the DynamoDB table "player", to a numeric playerid. Clone
 * copies both fields into a new instance, and the save and load hooks do nothing.
 */
using System;
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2.DocumentModel;
using Amazon.DynamoDBv2.Model;
using Amazon.DynamoDBv2;

[DynamoDBTable("player")]
public class PlayfabIDConversion : IAmazonFunctions, ICloneable {
	[DynamoDBHashKey]
	public string username;
	[DynamoDBProperty]
	public uint playerid;

	public PlayfabIDConversion() { }

	public object Clone() {
		var p = new PlayfabIDConversion {
			username = this.username,
			playerid = this.playerid,
		};
		return p;
	}

	public void PreSave() { }
	public void PostLoad() { }

}
