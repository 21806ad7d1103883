/*
 * Stores a player's galaxy state for DynamoDB mapping: discovered opponents by planet, explored
 * area indexes, and cached levels per planet in myResBases. AddEnemy and addLevelCache drop any
 * entry for the same planet before appending, so a list filled only through them holds one entry
 * per planet. Opponent.updateCache refreshes an opponent's cached profile fields and requests a
 * save when any changed. Clone makes new lists and clones each opponent.
 */
using UnityEngine;
using System.Collections.Generic;
using Amazon.DynamoDBv2.DataModel;
using PlayFab;
using PlayFab.ClientModels;


[System.Serializable]
[DynamoDBTableAttribute( "galaxydata")]
public class GalaxyData : IAmazonFunctions, System.ICloneable {
	[System.Serializable]
	public class Opponent : System.ICloneable
	{
		public Opponent()
		{
			loot = new Loot();
		}


		[DynamoDBProperty]
		public uint opponentId {get;set;}

		[DynamoDBProperty]
		public string  opponentPlayfabId { get; set; }

		[DynamoDBProperty]
		public short planetId {get;set;}

		[DynamoDBProperty]
		public short scavengerLayoutId {get;set;}

		[DynamoDBProperty]
		public Loot loot { get; set; }

		[DynamoDBProperty]
		public string cached_opponentName { get; set; }
		[DynamoDBProperty]
		public sbyte cached_opponentRank { get; set; }
		[DynamoDBProperty]
		public byte cached_opponentRace { get; set; }
		[DynamoDBProperty]
		public byte cached_opponentXPLevel { get; set; }
		[DynamoDBProperty]
		public sbyte cached_oppResbaseLevel { get; set; }
		[DynamoDBProperty]
		public ushort cached_opponentMedals { get; set; }

		[DynamoDBProperty]
		public uint discoverTime { set; get; }

		/// <summary>
		/// Overwrites each cached field that differs from the profile, with the XP level derived
		/// through GameData.getXpLevel. cached_oppResbaseLevel is left untouched here. When
		/// anything changed, it asks GameController to save the profile, passing this method's
		/// name, and then returns true.
		/// </summary>
		public bool updateCache( PlayerProfileTable ptt )
		{
			bool changed = false;

			if( ptt.currentRank != cached_opponentRank )
			{
				cached_opponentRank = (sbyte)ptt.currentRank;
				changed = true;
			}

			if( ptt.name != cached_opponentName )
			{
				cached_opponentName = ptt.name;
				changed = true;
			}

			if( ptt.race != cached_opponentRace )
			{
				cached_opponentRace = ptt.race;
				changed = true;
			}

			if( Singleton<GameData>.instance.getXpLevel( ptt.xp ) != cached_opponentXPLevel )
			{
				cached_opponentXPLevel = (byte)Singleton<GameData>.instance.getXpLevel( ptt.xp );
				changed = true;
			}

			if( ptt.medals != cached_opponentMedals )
			{
				cached_opponentMedals = (ushort)ptt.medals;
				changed = true;
			}

			if( changed )
			{
				Singleton<GameController>.instance.SavePlayerData( GameController.SaveFlags.Profile, System.Reflection.MethodInfo.GetCurrentMethod().Name );
			}

			return changed;
		}

		/// <summary>
		/// Builds a fresh Loot that carries the Iridium, Carbon and Uranium values, so the clone
		/// never shares the original's loot object. The loot property must be non-null.
		/// </summary>
		public virtual object Clone()
		{
			Opponent new_opponent = new Opponent();

			new_opponent.loot = new Loot();
			new_opponent.loot.Iridium = loot.Iridium;
			new_opponent.loot.Carbon = loot.Carbon;
			new_opponent.loot.Uranium = loot.Uranium;

			new_opponent.opponentId = opponentId;
			new_opponent.planetId = planetId;
			new_opponent.cached_opponentXPLevel = cached_opponentXPLevel;
			new_opponent.scavengerLayoutId = scavengerLayoutId;
			new_opponent.cached_opponentName = cached_opponentName;
			new_opponent.cached_opponentRank = cached_opponentRank;
			new_opponent.cached_opponentRace = cached_opponentRace;
			new_opponent.cached_opponentMedals = cached_opponentMedals;
			new_opponent.opponentPlayfabId = opponentPlayfabId;
			new_opponent.cached_oppResbaseLevel = cached_oppResbaseLevel;
			new_opponent.discoverTime = discoverTime;

			return new_opponent;
		}
	}

	/// <summary>
	/// Starts with empty lists so the add methods work immediately. Clone keeps any list that was
	/// null as null.
	/// </summary>
	public GalaxyData()
	{
		enemyPlanets = new List<Opponent>();
		exploredAreas = new List<byte>();
		myResBases = new List<LevelCache>();
	}

	public void PreSave()
	{}

	public void PostLoad()
	{}

	/// <summary>
	/// exploredAreas and myResBases become new lists, but the LevelCache objects inside myResBases
	/// are shared. Each opponent in enemyPlanets is cloned, so editing a cloned opponent leaves the
	/// original unchanged.
	/// </summary>
	public object Clone()
	{
		GalaxyData new_data = new GalaxyData
		{
			enemyPlanets = ( enemyPlanets == null ) ? null : new List<Opponent>(), 
			exploredAreas = ( exploredAreas == null ) ? null : new List<byte>( exploredAreas ),
			myResBases = ( myResBases == null ) ? null : new List<LevelCache>( myResBases )
		};

		if( enemyPlanets != null )
		{
			foreach( Opponent opp in enemyPlanets )
			{
				new_data.enemyPlanets.Add( (Opponent)opp.Clone() );
			}
		}

		return new_data;
	}

	/// <summary>
	/// Replaces rather than duplicates. For example, with planets 3 and 5 stored, adding a new
	/// opponent for planet 3 leaves planet 5 first and the new planet 3 last.
	/// </summary>
	public void AddEnemy( Opponent opp )
	{
		enemyPlanets.RemoveAll( delegate(Opponent x)
		{
			return x.planetId == opp.planetId;
	    } );

		enemyPlanets.Add( opp );
	}

	[DynamoDBProperty]
	public List<Opponent> enemyPlanets { get; set; }

	//Indexes of new areas that have been discovered. Once discovered, they remain discovered.
	[DynamoDBProperty]
	public List<byte> exploredAreas { get; set; }

	[DynamoDBProperty]
	public List<LevelCache> myResBases { get; set; }

	[System.Serializable]
	public class LevelCache
	{
		public LevelCache()
		{
		}

		[DynamoDBProperty]
		public short planetId { get; set; }

		[DynamoDBProperty]
		public sbyte level { set; get; }
	}

	/// <summary>
	/// Uses the same replace-then-append pattern as AddEnemy, keyed on planetId.
	/// </summary>
	public void addLevelCache( LevelCache lc )
	{
		clearLevelCacheForPlanet( lc.planetId );

		myResBases.Add( lc );
	}

	public void clearLevelCacheForPlanet( short id )
	{
		myResBases.RemoveAll( delegate(LevelCache x)
		{
			return x.planetId == id;
	    } );			
	}
}
