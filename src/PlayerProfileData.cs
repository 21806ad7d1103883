/*
 * Wraps one MyPlayerProfileTable held in m_table: every property reads and writes that table
 * directly. After SetPlayerProfileTable, all later reads and writes go to the new table.
 */
using System;

/// <summary>
/// The player's profile in play (CWPlayer.m_playerProfile): reads and writes go straight to the
/// stored row, MyPlayerProfileTable, which is what gets saved.
/// </summary>
public class PlayerProfileData
{
	/// <summary>
	/// Starts as an empty table, so the properties can be read and written before any stored row is
	/// set.
	/// </summary>
	private MyPlayerProfileTable m_table = new MyPlayerProfileTable();

	public PlayerProfileData() { }

	/// <summary>
	/// Returns the held instance itself, so changes made through it show in these properties and
	/// the other way round.
	/// </summary>
	public MyPlayerProfileTable GetPlayerProfileTable()
	{
		return m_table;
	}

	/// <summary>
	/// Swaps in the table without copying anything from the old one; a null table makes every
	/// property access throw.
	/// </summary>
	public void SetPlayerProfileTable(MyPlayerProfileTable table)
	{
		m_table = table;
	}

	public string name { get { return m_table.name; } set { m_table.name = value; } }
	public byte race { get { return m_table.race; } set { m_table.race = value; } }
	public uint xp { get { return m_table.xp; } set { m_table.xp = value; } }
	public int medals { get { return m_table.medals; } set { m_table.medals = value; } }
	public byte currentRank { get { return m_table.currentRank; } set { m_table.currentRank = value; } }
	public byte highestRank { get { return m_table.highestRank; } set { m_table.highestRank = value; } }
	public int attackRating { get { return m_table.attackRating; } set { m_table.attackRating = value; } }
	public int defenseRating { get { return m_table.defenseRating; } set { m_table.defenseRating = value; } }

	public int iridium { get { return m_table.iridium; } set { m_table.iridium = value; } }
	public int carbon { get { return m_table.carbon; } set { m_table.carbon = value; } }
	public int uranium { get { return m_table.uranium; } set { m_table.uranium = value; } }
	public int quanta { get { return m_table.quanta; } set { m_table.quanta = value; } }
	public int instantUpgradeTokens { get { return m_table.instantUpgradeTokens; } set { m_table.instantUpgradeTokens = value; } }

	public uint allid { get { return m_table.allid; } set { m_table.allid = value; } }
	public ushort prestid { get { return m_table.prestid; } set { m_table.prestid = value; } }

	/// <summary>
	/// Planet.LoadPlanetData uses this copy for the home base and loads the stored planet only when
	/// it is null.
	/// </summary>
	public PlanetData homebase { get { return m_table.homebase; } set { m_table.homebase = value; } }
}
