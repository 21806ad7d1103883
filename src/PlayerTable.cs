using System;
using Amazon.DynamoDBv2.DataModel;

/// <summary>
/// A login account: the "player" row keyed by username (PlayfabIDConversion rows share the table,
/// keyed by PlayFab id), with the player id the account plays as.
/// </summary>
[DynamoDBTable("player")]
public class PlayerTable : IAmazonFunctions
{
	[DynamoDBHashKey]
	public string username;
	[DynamoDBProperty]
	public string email;
	[DynamoDBProperty]
	public string password;
	[DynamoDBProperty]
	public uint playerid;

	public PlayerTable() { }

	public void PreSave() { }
	public void PostLoad() { }
}
