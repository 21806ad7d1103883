using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Amazon.DynamoDBv2.Model;
using PlayFab;
using PlayFab.ClientModels;

/// <summary>
/// Small fixes of shared player and alliance data done from the client: the player's public
/// display name, and a session cache of who leads which alliance.
/// </summary>
public class ResourcebaseFixer : MonoBehaviour
{
	/// <summary>
	/// One alliance as the cache keeps it.
	/// </summary>
	public class AllianceDataCache
	{
		public uint allid;
		public string name;
		public string leaderpfid;
	}

	private const float AllianceCacheLifetime = 600.0f;

	private static List<AllianceDataCache> s_allianceCache;
	private static float s_allianceCacheTime;
	private static Action<List<AllianceDataCache>> s_allianceCacheWaiting;
	private static AmazonCloud s_allianceCacheCloud;

	/// <summary>
	/// The first count whole numbers in text, e.g. "Build 1234 (56)" gives 1234 then 56.
	/// </summary>
	public static long[] readnums(string text, int count)
	{
		var nums = new List<long>();
		for (Match m = Regex.Match(text ?? string.Empty, "[0-9]+"); m.Success && nums.Count < count; m = m.NextMatch())
		{
			long n;
			if (long.TryParse(m.Value, NumberStyles.None, CultureInfo.InvariantCulture, out n))
			{
				nums.Add(n);
			}
		}
		return nums.ToArray();
	}

	/// <summary>
	/// All alliances from the "alliance" table, read at most every ten minutes; cb gets null if
	/// the read failed.
	/// </summary>
	public static void LoadAllianceCache(Action<List<AllianceDataCache>> cb)
	{
		if (s_allianceCache != null && Time.realtimeSinceStartup - s_allianceCacheTime < AllianceCacheLifetime)
		{
			cb(s_allianceCache);
			return;
		}
		// A scan of an AmazonCloud since torn down (a restart) never ends; its waiting callers are dropped.
		bool running = s_allianceCacheWaiting != null && s_allianceCacheCloud == Singleton<AmazonCloud>.instance;
		if (!running)
		{
			s_allianceCacheWaiting = null;
			s_allianceCacheCloud = Singleton<AmazonCloud>.instance;
		}
		s_allianceCacheWaiting += cb;
		if (!running)
		{
			scanAlliances(new List<AllianceDataCache>(), null);
		}
	}

	private static void scanAlliances(List<AllianceDataCache> found, Dictionary<string, AttributeValue> startKey)
	{
		var request = new ScanRequest
		{
			TableName = "alliance",
			ProjectionExpression = "allid, #n, leaderpfid",
			ExpressionAttributeNames = new Dictionary<string, string> { { "#n", "name" } },
			ExclusiveStartKey = startKey,
		};
		Singleton<AmazonCloud>.instance.scan(request, res =>
		{
			if (res.Exception != null)
			{
				finishAllianceCache(null);
				return;
			}
			foreach (var item in res.Response.Items)
			{
				AttributeValue v;
				var alliance = new AllianceDataCache { allid = uint.Parse(item["allid"].N, CultureInfo.InvariantCulture) };
				if (item.TryGetValue("name", out v)) alliance.name = v.S;
				if (item.TryGetValue("leaderpfid", out v)) alliance.leaderpfid = v.S;
				found.Add(alliance);
			}
			if (res.Response.LastEvaluatedKey != null && res.Response.LastEvaluatedKey.Count > 0)
			{
				scanAlliances(found, res.Response.LastEvaluatedKey);
			}
			else
			{
				s_allianceCache = found;
				s_allianceCacheTime = Time.realtimeSinceStartup;
				finishAllianceCache(found);
			}
		});
	}

	private static void finishAllianceCache(List<AllianceDataCache> cache)
	{
		var waiting = s_allianceCacheWaiting;
		s_allianceCacheWaiting = null;
		if (waiting != null) waiting(cache);
	}

	/// <summary>
	/// Sets the name other players see on the PlayFab account; a failed call is tried again up to
	/// retries more times.
	/// </summary>
	public void SetPlayerDisplayNameClient(string name, int retries)
	{
		string displayName = CWPlayFab.MakePlayFabCompatibleUsername(name);
		PlayfabCall.UpdateUserTitleDisplayName(new UpdateUserTitleDisplayNameRequest { DisplayName = displayName }, result =>
		{
			PSLog.Game.N("Display name set to {0}", result.DisplayName);
		}, error =>
		{
			PSLog.Game.E("Display name {0} not set: {1}", displayName, error.ErrorMessage);
			if (retries > 0)
			{
				SetPlayerDisplayNameClient(name, retries - 1);
			}
		});
	}
}
