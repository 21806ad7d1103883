/*
 * create fills only the widgets that are assigned, skipping null ones, so a prefab can leave any
 * of them out. The badge and name come from CWUtil by race and rank, and the three numbers come
 * from GameData's ranking table indexed by rank.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the rank list: badge, name and requirements of a rank, marked when it is the
/// player's current or next rank.
/// </summary>
public class RankListElement : MonoBehaviour
{
	public enum Type
	{
		Normal,
		CurrentRank,
		NextRank
	}

	public Image m_rankImage;
	public Text m_nameText;
	public Text m_medalsText;
	public Text m_playerLevelText;
	public Text m_rewardText;
	public GameObject m_currentRankMarker;
	public GameObject m_nextRankMarker;

	public void create(Type type, CWPlayer.eRaceType race, byte rank)
	{
		GameData.RankingInfo[] infos = Singleton<GameData>.instance.m_Rankings;

		if (m_rankImage)
		{
			m_rankImage.sprite = CWUtil.getPlayerRankSprite((byte)race, rank, eSpriteSize.Big);
		}
		if (m_nameText)
		{
			m_nameText.text = CWUtil.getRankingName(rank, race);
			m_nameText.changeCaseIfNeeded();
		}
		// If the table is missing or rank is past its end (e.g. rank 10 with 10 entries), the
		// medal, level and reward texts keep whatever they held before.
		if (infos != null && rank < infos.Length)
		{
			GameData.RankingInfo info = infos[rank];
			if (m_medalsText)
			{
				m_medalsText.text = info.Medals.ToString();
			}
			if (m_playerLevelText)
			{
				m_playerLevelText.text = info.PlayerLevel.ToString();
			}
			if (m_rewardText)
			{
				m_rewardText.text = info.Reward.ToString();
			}
		}
		if (m_currentRankMarker)
		{
			m_currentRankMarker.SetActive(type == Type.CurrentRank);
		}
		if (m_nextRankMarker)
		{
			m_nextRankMarker.SetActive(type == Type.NextRank);
		}
	}
}
