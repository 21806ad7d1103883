using System;
using System.IO;
using System.Collections.Generic;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.Model;

/// <summary>
/// Offline events travel as bytes: the event type, then the event's own fields. A player's events
/// are queued in the "events" row (OfflineEventQueue) keyed by playerid.
/// </summary>
public static class OfflineEventTools
{
	private static EventBase CreateEvent(eOfflineEventTypes type)
	{
		switch (type)
		{
			case eOfflineEventTypes.NoEvent: return new NullEvent();
			case eOfflineEventTypes.HomebaseAttacked: return new HomebaseAttacked();
			case eOfflineEventTypes.AttackedInfoUpload: return new AttackedInfoUpload();
			case eOfflineEventTypes.ResourcebaseAttacked: return new ResourceBaseAttacked();
			case eOfflineEventTypes.ColonyLost: return new ColonyLost();
			case eOfflineEventTypes.HomebaseScouted: return new HomebaseScouted();
			default: throw new InvalidDataException("Unknown offline event type " + type);
		}
	}

	/// <summary>
	/// Reads one event from the stream's position and leaves the stream just past it, so events
	/// written one after another can be read in turn.
	/// </summary>
	public static EventBase ReadEvent(Stream stream)
	{
		var br = new BinaryReader(stream);
		var type = (eOfflineEventTypes)br.ReadByte();
		EventBase ev = CreateEvent(type);
		ev.deserialize(br);
		return ev;
	}

	private static MemoryStream WriteEvent(EventBase ev)
	{
		var ms = new MemoryStream();
		var bw = new BinaryWriter(ms);
		ev.serialize(bw);
		bw.Flush();
		ms.Position = 0;
		return ms;
	}

	/// <summary>
	/// Appends the event to the player's queue. With newQueue the player's queue is started
	/// afresh, holding only this event (a new player's first row).
	/// </summary>
	public static void UploadEvent(uint playerId, EventBase ev, Action<AmazonDynamoDBResult> cb = null, bool newQueue = false)
	{
		MemoryStream data = WriteEvent(ev);
		if (newQueue)
		{
			var queue = new OfflineEventQueue { playerid = playerId };
			queue.events.Add(data);
			Singleton<AmazonCloud>.instance.saveAsync(queue, cb);
			return;
		}

		var request = new UpdateItemRequest
		{
			TableName = ev.tableName,
			Key = new Dictionary<string, AttributeValue> { { "playerid", new AttributeValue { N = playerId.ToString() } } },
			UpdateExpression = "SET #e = list_append(if_not_exists(#e, :empty), :ev)",
			ExpressionAttributeNames = new Dictionary<string, string> { { "#e", ev.tableItemName } },
			ExpressionAttributeValues = new Dictionary<string, AttributeValue>
			{
				{ ":empty", new AttributeValue { L = new List<AttributeValue>() } },
				{ ":ev", new AttributeValue { L = new List<AttributeValue> { new AttributeValue { B = data } } } },
			},
		};
		Singleton<AmazonCloud>.instance.updateItem(request, res =>
		{
			if (cb != null) cb(new AmazonDynamoDBResult(res.Exception, playerId));
		});
	}
}
