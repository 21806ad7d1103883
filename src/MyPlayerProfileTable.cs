using System;
using System.IO;
using System.Collections.Generic;
using Amazon.DynamoDBv2.DataModel;

/// <summary>
/// The player's own "profile" row: the fields others read (PlayerProfileTable) plus the ones only
/// the player's game uses: quanta, timers, tutorial state, daily tasks, the galaxy map and the home
/// base layout. CWPlayer.m_playerProfile wraps it.
/// </summary>
[DynamoDBTable("profile")]
public class MyPlayerProfileTable : PlayerProfileTable
{
	public MyPlayerProfileTable()
	{
		dtask = new List<DailyTaskData>();
	}

	[DynamoDBProperty]
	public int quanta { get; set; }
	[DynamoDBProperty]
	public int instantUpgradeTokens { get; set; }
	[DynamoDBProperty]
	public byte highestRank { get; set; }
	/// <summary>
	/// Medals still to hand out as extra medal gains.
	/// </summary>
	[DynamoDBProperty]
	public int extraMedalPool { get; set; }

	[DynamoDBProperty]
	public uint lastInvasion { get; set; }
	[DynamoDBProperty]
	public uint dailyRewardLastCollected { get; set; }
	/// <summary>
	/// A StoryController.eTutorialStates value.
	/// </summary>
	[DynamoDBProperty]
	public byte tutorialState { get; set; }

	// Daily tasks: the current list, when new tasks were last given and when the list was last
	// opened (unix seconds), and how many tasks were swapped today.
	[DynamoDBProperty]
	public List<DailyTaskData> dtask { get; set; }
	[DynamoDBProperty]
	public uint lastdtask { get; set; }
	[DynamoDBProperty]
	public uint lastdtaskopened { get; set; }
	[DynamoDBProperty]
	public byte dtaskchangestoday { get; set; }

	[DynamoDBProperty]
	public GalaxyData galaxyData { get; set; }
	[DynamoDBProperty]
	public PlanetData homebase { get; set; }
	/// <summary>
	/// The opponents met in each competitive event, a blob like compEvs.
	/// </summary>
	[DynamoDBProperty]
	public MemoryStream compEvOpps { get; set; }
	/// <summary>
	/// Unit levels with their research start times, and each landing pad's troop, written by CWPlayer.
	/// </summary>
	[DynamoDBProperty]
	public MemoryStream playerState { get; set; }
	/// <summary>
	/// The achievements' progress (AchievementController.WriteAchievementProgress).
	/// </summary>
	[DynamoDBProperty]
	public MemoryStream achiev { get; set; }
}
