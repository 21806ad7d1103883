/*
 * A planet bound to an opponent through set, which also marks it as not attackable; its opponent
 * and display name come from that opponent.
 */
using UnityEngine;

public class VisitPlanet : Planet
{
	protected GalaxyData.Opponent m_Opp;

	public override GalaxyData.Opponent GetOpponent()
	{
		return m_Opp;
	}

	public void set(GalaxyData.Opponent opponent)
	{
		canBeAttacked = false;
		m_Opp = opponent;
	}

	public override string getFriendlyName(bool playerPanelCompatible, bool unusedBool = false, GalaxyData.Opponent unusedOpponent = null)
	{
		return (m_Opp == null) ? string.Empty : m_Opp.cached_opponentName;
	}
}
