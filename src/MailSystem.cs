using System;
using System.Collections.Generic;
using System.IO;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;
using Amazon.Runtime;
using UnityEngine;

/// <summary>
/// The player's mailbox of offline events: what other players did to him while he was away
/// (attacks, raids, scouts, lost colonies) arrives in his "events" queue (OfflineEventQueue).
/// While the home base is shown it reads the queue now and then; events past the queue's processed
/// mark are processed (their effects applied) and the mark is moved on. Every event read is kept,
/// newest first, for the journal.
/// </summary>
public class MailSystem : Singleton<MailSystem>
{
	public float m_checkIntervalSeconds = 60f;
	public int m_maxEvents = 200;

	private List<EventBase> m_events = new List<EventBase>();
	private int m_unreadCount = 0;
	/// <summary>
	/// Queue entries already taken into the mailbox this session.
	/// </summary>
	private int m_readCount = 0;
	private bool m_checking = false;
	private float m_nextCheckTime = 0f;

	/// <summary>
	/// Raised when new events arrived.
	/// </summary>
	public event Action onMailChanged;

	public List<EventBase> events
	{
		get { return m_events; }
	}

	public int unreadCount
	{
		get { return m_unreadCount; }
	}

	public void markAllRead()
	{
		m_unreadCount = 0;
	}

	void Update()
	{
		if (m_checking || Time.realtimeSinceStartup < m_nextCheckTime)
		{
			return;
		}
		// Processing an event changes the profile, and a raid's loot depends on the home base's
		// bunkers: the mail is read while the home base is shown.
		if (CWPlayer.m_playerid == 0 || CWPlayer.LoadingState != CWPlayer.ePlayerLoadingState.LOADED
			|| !CWPlayer.isCreated() || CWPlayer.instance.m_playerProfile == null
			|| Singleton<GameController>.instance.state != GameController.StateID.Planet || !Singleton<GameController>.instance.isAtHomeBase())
		{
			return;
		}
		checkMail();
	}

	/// <summary>
	/// Reads the player's queue now.
	/// </summary>
	public void checkMail()
	{
		if (m_checking)
		{
			return;
		}
		m_checking = true;
		uint playerId = CWPlayer.m_playerid;
		Singleton<AmazonCloud>.instance.loadAsync<OfflineEventQueue, uint>(playerId, delegate(AmazonDynamoDBResult<OfflineEventQueue> result, uint key)
		{
			m_checking = false;
			m_nextCheckTime = Time.realtimeSinceStartup + m_checkIntervalSeconds;
			// A restart may have changed the player meanwhile.
			if (!result.isValid() || key != CWPlayer.m_playerid || result.Result.events == null)
			{
				return;
			}
			takeEvents(result.Result);
		});
	}

	private void takeEvents(OfflineEventQueue queue)
	{
		int count = queue.events.Count;
		if (count <= m_readCount)
		{
			return;
		}
		int processedMark = (int)queue.procd;
		List<EventBase> earlier = new List<EventBase>();
		int arrived = 0;
		for (int i = m_readCount; i < count; i++)
		{
			foreach (EventBase eventBase in readEvents(queue.events[i]))
			{
				if (i < processedMark)
				{
					// Processed in an earlier session: only filed.
					earlier.Add(eventBase);
				}
				else
				{
					eventBase.process();
					announce(eventBase);
					arrived++;
				}
				file(eventBase);
			}
		}
		m_readCount = count;
		foreach (EventBase eventBase in earlier)
		{
			eventBase.alreadyProcessed(earlier);
		}

		if (count > processedMark)
		{
			saveProcessedMark(queue.playerid, count);
		}
		if (arrived > 0)
		{
			Singleton<GameController>.instance.SavePlayerData(GameController.SaveFlags.Profile, "MailSystem.takeEvents");
			m_unreadCount += arrived;
			if (onMailChanged != null)
			{
				onMailChanged();
			}
		}
	}

	/// <summary>
	/// Tells the player what others did while he was away. His own attacks are only filed; a lost
	/// colony is told on the galaxy map (CWPlayer.OnColonyLost).
	/// </summary>
	private static void announce(EventBase eventBase)
	{
		HomebaseAttacked attacked = eventBase as HomebaseAttacked;
		if ((attacked != null && attacked.attack) || eventBase is ColonyLost)
		{
			return;
		}
		SystemMessages.showMessageAt("Offline events/" + eventBase.offlineEventType, SystemMessages.Location.NonBattle_HomeBaseOrMap, null,
			attacked != null ? attacked.opponentName : string.Empty);
	}

	/// <summary>
	/// One queue entry holds an event, or an attack followed by its AttackedInfoUpload.
	/// </summary>
	private static List<EventBase> readEvents(MemoryStream data)
	{
		List<EventBase> list = new List<EventBase>();
		if (data == null)
		{
			return list;
		}
		MemoryStream stream = new MemoryStream(data.ToArray());
		try
		{
			while (stream.Position < stream.Length)
			{
				EventBase eventBase = OfflineEventTools.ReadEvent(stream);
				AttackedInfoUpload info = eventBase as AttackedInfoUpload;
				HomebaseAttacked attacked = (list.Count > 0) ? list[list.Count - 1] as HomebaseAttacked : null;
				if (info != null)
				{
					// The cost of the attack read just before; alone it is no event of its own.
					if (attacked != null)
					{
						attacked.attackInfo = info;
					}
				}
				else if (eventBase.offlineEventType != eOfflineEventTypes.NoEvent)
				{
					list.Add(eventBase);
				}
			}
		}
		catch (Exception e)
		{
			// A damaged entry keeps what was read before the damage.
			Debug.LogWarning("MailSystem: unreadable offline event: " + e.Message);
		}
		return list;
	}

	/// <summary>
	/// Only the mark is written, so events other players append meanwhile are not overwritten.
	/// </summary>
	private static void saveProcessedMark(uint playerId, int processed)
	{
		UpdateItemRequest request = new UpdateItemRequest
		{
			TableName = "events",
			Key = new Dictionary<string, AttributeValue> { { "playerid", new AttributeValue { N = playerId.ToString() } } },
			UpdateExpression = "SET procd = :procd",
			ExpressionAttributeValues = new Dictionary<string, AttributeValue> { { ":procd", new AttributeValue { N = processed.ToString() } } },
		};
		Singleton<AmazonCloud>.instance.updateItem(request, delegate(AmazonServiceResult<UpdateItemRequest, UpdateItemResponse> result)
		{
			if (result.Exception != null)
			{
				Debug.LogWarning("MailSystem: processed mark not saved: " + result.Exception.Message);
			}
		});
	}

	/// <summary>
	/// Files an event by its timestamp, newest first; the oldest drop off past m_maxEvents.
	/// </summary>
	private void file(EventBase eventBase)
	{
		int index = m_events.FindIndex(x => x.timestamp < eventBase.timestamp);
		m_events.Insert(index < 0 ? m_events.Count : index, eventBase);
		if (m_events.Count > m_maxEvents)
		{
			m_events.RemoveRange(m_maxEvents, m_events.Count - m_maxEvents);
		}
	}
}
