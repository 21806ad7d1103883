/*
 * Presents a rank change: create fills the old and new rank images for the player's race, the new
 * rank name and reward, shows the object groups for promotion, demotion, first or later promotion,
 * and plays a victory or defeat sound. onContinueButton grants the reward only while a
 * first-promotion object is still visible, then hides those objects and closes the screen once
 * every spawned CollectResource is gone; otherwise it closes at once. onCleanUp clears the rank
 * sprites.
 */
using DarkTonic.MasterAudio;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RankUpScreen : CWScreen
{
	[SerializeField] Image[] m_previousRankImages;
	[SerializeField] Image[] m_newRankImages;
	[SerializeField] Text[] m_newRankDescriptionTexts;
    [SerializeField] Text m_rewardQuantaText;

	[SerializeField] GameObject m_quantaFlyupSource;

    [SerializeField] GameObject[] m_showOnPromotionOnly;
    [SerializeField] GameObject[] m_showOnDemotionOnly;
    [SerializeField] GameObject[] m_showOnFirstPromotionOnly;
    [SerializeField] GameObject[] m_showOnNonFirstPromotionOnly;

    GameData.RankingInfo m_rankingInfo = null;

    public override void onCleanUp()
    {
        base.onCleanUp();

        foreach (Image img in m_newRankImages)
        {
            Singleton<GameData>.instance.setSpriteIfDifferent(img, null, -1, eSpriteSize.Huge);
        }

        foreach (Image img in m_previousRankImages)
        {
            Singleton<GameData>.instance.setSpriteIfDifferent(img, null, -1, eSpriteSize.Huge);
        }
    }

    public void create(int currentRankingIndex, int previousRankingIndex, bool firstPromotion)
    {
		// currentRankingIndex must be a valid index into m_Rankings; the entry is kept for the
		// reward granted on continue.
		m_rankingInfo = Singleton<GameData>.instance.m_Rankings[currentRankingIndex];

        foreach (Image img in m_newRankImages)
        {
            if (img)
            {
                img.sprite = CWUtil.getPlayerRankSprite(PrefabSingleton<CWPlayer>.instance.m_playerProfile.race, (byte)currentRankingIndex, eSpriteSize.Huge);
            }
        }

        foreach (Image img in m_previousRankImages)
        {
            if (img)
            {
                img.sprite = CWUtil.getPlayerRankSprite(PrefabSingleton<CWPlayer>.instance.m_playerProfile.race, (byte)previousRankingIndex, eSpriteSize.Huge);
            }
        }

        foreach (Text txt in m_newRankDescriptionTexts)
        {
            if (txt)
            {
                txt.text = CWUtil.getRankingName(currentRankingIndex);
            }
        }

        if (m_rewardQuantaText)
        {
			m_rewardQuantaText.text = m_rankingInfo.Reward.ToString();
        }

        // An unchanged index counts as a demotion: with previous 3 and current 3 the demotion
        // group shows, while current 4 after 3 with firstPromotion shows the promotion and
        // first-promotion groups.
        bool promotion = currentRankingIndex > previousRankingIndex;

        showGameObjects(m_showOnDemotionOnly, !promotion);
        showGameObjects(m_showOnPromotionOnly, promotion);
        showGameObjects(m_showOnFirstPromotionOnly, promotion && firstPromotion);
        showGameObjects(m_showOnNonFirstPromotionOnly, promotion && !firstPromotion);

        MasterAudio.PlaySoundAndForget((promotion ? "GUI/Evaluate/Victory" : "GUI/Evaluate/Defeat"));
    }

    public void showGameObjects(GameObject[] list, bool visible)
    {
        foreach (var go in list)
        {
            if (go != null)
            {
                go.SetActive(visible);
            }
        }
    }

    public void onContinueButton()
    {
        // The visible first-promotion group marks an unclaimed reward; hiding it below makes a
        // second press close the screen instead of paying again.
        if (m_showOnFirstPromotionOnly.Any(x => x != null && x.activeSelf))
        {
			// The ranking reward is converted to int for the resource transaction and the fly-up
			// amount.
			int rewardQuantaAmount = (int)m_rankingInfo.Reward;

            if (PrefabSingleton<CWPlayer>.instance.m_debugEconomyActions)
            {
                Debug.LogFormat("Adding {0} quanta in Player.currentRank.set", rewardQuantaAmount);
            }

			PrefabSingleton<CWPlayer>.instance.AddResource(new TransactionParams { quantaAmount = rewardQuantaAmount }, CWPlayer.Resource_Origination.Unknown);

			if (m_quantaFlyupSource)
			{
				CollectResourceSpawner.spawnCollectResource(eResourceType.Quanta, m_quantaFlyupSource, rewardQuantaAmount);
				FlyerCargoAmountDisplay.create(m_quantaFlyupSource.transform,
					eResourceType.Quanta,
					rewardQuantaAmount, false, true);
			}

			showGameObjects(m_showOnFirstPromotionOnly, false);

			if (ResourceHUDScreenController.instance)
			{
				ResourceHUDScreenController.instance.setRefresh();
			}

			StartCoroutine(hideAfterCollectorsAreGone());
		}
		else
		{
			hide();
		}
	}

	private IEnumerator hideAfterCollectorsAreGone()
	{
		while (true)
		{
			// Polls every half second and closes the screen only when no CollectResource remains
			// in the scene, so the fly-up finishes first.
			yield return new WaitForSeconds(0.5f);

			if (FindObjectOfType<CollectResource>() == null)
			{
				break;
			}
		}

		hide();
	}
}
