using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the leaderboard: position, name and score of a player, highlighted for the player
/// himself.
/// </summary>
public class LeaderboardElement : MonoBehaviour
{
	public Text m_positionText;
	public Text m_nameText;
	public Text m_scoreText;
	public GameObject m_ownHighlight;

	public void create(PlayerLeaderboardEntry entry, bool isMe)
	{
		if (entry == null)
		{
			return;
		}
		// PlayFab counts positions from 0.
		if (m_positionText)
		{
			m_positionText.text = (entry.Position + 1).ToString();
		}
		if (m_nameText)
		{
			m_nameText.text = string.IsNullOrEmpty(entry.DisplayName) ? entry.PlayFabId : entry.DisplayName;
		}
		if (m_scoreText)
		{
			m_scoreText.text = entry.StatValue.ToString();
		}
		if (m_ownHighlight)
		{
			m_ownHighlight.SetActive(isMe);
		}
	}
}
