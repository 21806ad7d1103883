/*
 * Shows the rank ladder for one race, chosen by tab toggles. Enabling resets the toggles and
 * selects the one matching the player's race; selecting a tab maps the first active toggle's
 * position to a race and rebuilds the list by reusing existing RankListElement children, adding
 * new ones from the prefab and hiding any extras.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RankListScreen : CWScreen, IOnCWScreenEnable
{
	[SerializeField] GameObject m_rankListElementPrefab;
	[SerializeField] Transform m_elementHolder;
    [SerializeField] Image m_hugeRankImage;
    [SerializeField] Text m_currentRankText;

	CWPlayer.eRaceType m_raceType = CWPlayer.eRaceType.LAST;

    void OnEnable()
    {
        OnCWScreenEnable();
    }

    public void OnCWScreenEnable()
	{
        //fix toggle, which doesn't want to set back to off at start
		var toggles = GetComponentsInChildren<Toggle>(false);

		foreach(var toggle in toggles) {
			toggle.isOn = false;
		}

		// The race byte is used directly as a toggle position; when no toggle exists at that
		// position all toggles stay off.
		int index = PrefabSingleton<CWPlayer>.instance.m_playerProfile.race;
		if (index < toggles.Length) {
			toggles[index].isOn = true;
		}
	}

	void createList(CWPlayer.eRaceType raceType)
	{
		m_raceType = raceType;

        byte race = PrefabSingleton<CWPlayer>.instance.m_playerProfile.race;
        CWPlayer.eRaceType playerRace = (CWPlayer.eRaceType)race;
        byte currRank = PrefabSingleton<CWPlayer>.instance.m_playerProfile.currentRank;
        bool fractionIsSame = (m_raceType == playerRace);
		GameData.RankingInfo[] infos = Singleton<GameData>.instance.m_Rankings;

        if (m_hugeRankImage)
        {
            m_hugeRankImage.sprite = CWUtil.getPlayerRankSprite(race, currRank, eSpriteSize.Huge);
        }

        if (m_currentRankText)
        {
            m_currentRankText.text = CWUtil.getRankingName(currRank);
        }

        var list = GetComponentsInChildren<RankListElement>(true).ToList();

        int infoIndex = 0;
        for (int i = 0; i < infos.Length; i++, infoIndex++)
        {
            RankListElement.Type type = RankListElement.Type.Normal;

            // Current and next rank are only marked when the viewed race is the player's own; with
            // currRank 3, element 3 is CurrentRank and element 4 NextRank.
            if (fractionIsSame && i == currRank)
			{
				type = RankListElement.Type.CurrentRank;
			}
			if (fractionIsSame && i == currRank+1) {
				type = RankListElement.Type.NextRank;
			}

            if (infoIndex >= list.Count)
			{
				list.Add(instantiateRankListElement());
			}
			else
			{
                list[infoIndex].gameObject.SetActive(true);
            }

            list[infoIndex].create(type, m_raceType, (byte)i);
        }

        // Elements left over from a longer earlier list are deactivated rather than destroyed.
        for ( ; infoIndex < list.Count; infoIndex++ )
		{
			list[infoIndex].gameObject.SetActive(false);
		}
	}

	RankListElement instantiateRankListElement()
	{
		GameObject go = Instantiate(m_rankListElementPrefab, m_elementHolder, false);
		return go ? go.GetComponent<RankListElement>() : null;
	}

	public void onTabSelected(bool selected)
	{
		if (selected == false)
		{
			return;
		}

		int index = 0;
		foreach(var toggle in GetComponentsInChildren<Toggle>(false)) {
			if (toggle.isOn) {
				break;
			}
			index++;
		}

		// Positions of 2 or more leave the list unchanged; when no toggle is on, the position
		// equals the toggle count.
		if (index >= 2)
		{
			return;
		}

		createList((CWPlayer.eRaceType)index);
	}
}
