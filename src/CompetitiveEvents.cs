/*
 * Plain data holders for competitive events: one keeps an event id, victory points and three
 * reward claim flags; the other keeps a result and opponent ids.
 */
using UnityEngine;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;

public class CompetitiveEvent
{
	public CompetitiveEvent()
	{}

	public ushort eid;
	public ushort vp;			//Victory points.
	public bool[] claimed = new bool[3]; // Available rewards 
}

public class CompetitiveEventOpps
{
	public CompetitiveEventOpps()
	{}

	public sbyte result;
	public ushort eid;
	public List< uint > opps = new List< uint >();
}
