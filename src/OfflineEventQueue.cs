/*
 * Maps one player's item in the DynamoDB "events" table, keyed by playerid. The item holds a list
 * of stream blobs, a procd number and twenty-one fixed blob slots, inf0 through inf20. The
 * DataModel attributes let the object persistence model load and save the item directly, and the
 * empty PreSave and PostLoad hooks add nothing around that. Clone produces an independent copy in
 * which the fixed slots get fresh byte copies. Its events list, however, is a new list holding the
 * same stream objects.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;
using Amazon.DynamoDBv2.DataModel;

[DynamoDBTable("events")]
public class OfflineEventQueue : IAmazonFunctions, ICloneable
{
	/// <summary>
	/// Starts events as an empty list, so a new queue can be appended to without a null check.
	/// </summary>
	public OfflineEventQueue() {
		events = new List<MemoryStream>();
	}

	/// <summary>
	/// playerid is the only key declared here: the DynamoDB hash key that identifies the item.
	/// </summary>
	[DynamoDBHashKey]
	public uint playerid { get; set; }
	[DynamoDBProperty]
	public List<MemoryStream> events { get; set; }
	[DynamoDBProperty]
	public uint procd { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf0 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf1 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf2 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf3 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf4 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf5 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf6 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf7 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf8 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf9 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf10 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf11 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf12 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf13 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf14 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf15 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf16 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf17 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf18 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf19 { get; set; }
	[DynamoDBProperty]
	public MemoryStream inf20 { get; set; }
	
	/// <summary>
	/// Both hooks are empty, so saving and loading add no extra conversion of the blobs.
	/// </summary>
	public void PreSave() {}
	public void PostLoad() {}
	
	/// <summary>
	/// The clone's events list is a separate list, so adding or removing entries in the clone
	/// leaves the source alone. Its MemoryStream entries are the same objects, though, so writing
	/// into one is seen through both. A null events list stays null in the clone.
	/// </summary>
	public virtual object Clone() {
		OfflineEventQueue clone = new OfflineEventQueue {
			playerid = this.playerid,
			events = (events != null ? new List<MemoryStream>(this.events) : default(List<MemoryStream>)),
			procd = this.procd,
		};
		
		// WriteTo copies the whole buffer whatever the source's Position is. The copy is left
		// positioned at its end, so rewind it before reading. A null source blob leaves the copy null.
		if (inf0 != null) { clone.inf0 = new MemoryStream(); inf0.WriteTo(clone.inf0); }
		if (inf1 != null) { clone.inf1 = new MemoryStream(); inf1.WriteTo(clone.inf1); }
		if (inf2 != null) { clone.inf2 = new MemoryStream(); inf2.WriteTo(clone.inf2); }
		if (inf3 != null) { clone.inf3 = new MemoryStream(); inf3.WriteTo(clone.inf3); }
		if (inf4 != null) { clone.inf4 = new MemoryStream(); inf4.WriteTo(clone.inf4); }
		if (inf5 != null) { clone.inf5 = new MemoryStream(); inf5.WriteTo(clone.inf5); }
		if (inf6 != null) { clone.inf6 = new MemoryStream(); inf6.WriteTo(clone.inf6); }
		if (inf7 != null) { clone.inf7 = new MemoryStream(); inf7.WriteTo(clone.inf7); }
		if (inf8 != null) { clone.inf8 = new MemoryStream(); inf8.WriteTo(clone.inf8); }
		if (inf9 != null) { clone.inf9 = new MemoryStream(); inf9.WriteTo(clone.inf9); }
		if (inf10 != null) { clone.inf10 = new MemoryStream(); inf10.WriteTo(clone.inf10); }
		if (inf11 != null) { clone.inf11 = new MemoryStream(); inf11.WriteTo(clone.inf11); }
		if (inf12 != null) { clone.inf12 = new MemoryStream(); inf12.WriteTo(clone.inf12); }
		if (inf13 != null) { clone.inf13 = new MemoryStream(); inf13.WriteTo(clone.inf13); }
		if (inf14 != null) { clone.inf14 = new MemoryStream(); inf14.WriteTo(clone.inf14); }
		if (inf15 != null) { clone.inf15 = new MemoryStream(); inf15.WriteTo(clone.inf15); }
		if (inf16 != null) { clone.inf16 = new MemoryStream(); inf16.WriteTo(clone.inf16); }
		if (inf17 != null) { clone.inf17 = new MemoryStream(); inf17.WriteTo(clone.inf17); }
		if (inf18 != null) { clone.inf18 = new MemoryStream(); inf18.WriteTo(clone.inf18); }
		if (inf19 != null) { clone.inf19 = new MemoryStream(); inf19.WriteTo(clone.inf19); }
		if (inf20 != null) { clone.inf20 = new MemoryStream(); inf20.WriteTo(clone.inf20); }
		
		return clone;
	}
}
