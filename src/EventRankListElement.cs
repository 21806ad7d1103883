/*
 * Fills one leaderboard row from a WeeklyEventLeaderboardElement. It shows the rank, the name, the
 * level, the medal count, the rank change, a shield for the top three and a race logo. The local
 * player's row gets its own background colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class EventRankListElement : MonoBehaviour
{
    public Color otherPlayerColor;
    public Color myPlayerColor;

    public Image firstRankShield;
    public Image secondRankShield;
    public Image thirdRankShield;
    public Image otherRankShield;
    public Image rankUpImage;
    public Image rankDownImage;

    public Image terrainRaceLogo;
    public Image alterrainRaceLogo;

    public Image containerImage;

    public Text leaderBoardRank;
    public Text rankUpText;
    public Text rankDownText;
    public Text playerNameText;
    public Text playerLevel;
    public Text medalCount;

    public int currentRank;

    public bool isLocal;

    public CWPlayer.eRaceType myRace;
    public void Init(WeeklyEventLeaderboardElement elem)
    {
        isLocal = elem.isPlayer;
        currentRank = elem.position;
        // position is zero-based, so position 0 is shown as "1".
        leaderBoardRank.text = (elem.position+1).ToString();
        myRace = elem.race;
        // A positive change shows the up arrow, a negative one shows the down arrow, and zero
        // hides both. Each text shows the absolute value, so -3 is shown as "3" beside the down
        // arrow.
        rankUpImage.gameObject.SetActive(elem.positionChange>0);
        rankUpText.gameObject.SetActive(elem.positionChange > 0);
        rankUpText.text = Mathf.Abs(elem.positionChange).ToString();
        rankDownImage.gameObject.SetActive(elem.positionChange < 0);
        rankDownText.gameObject.SetActive(elem.positionChange < 0);
        rankDownText.text = Mathf.Abs(elem.positionChange).ToString();
        playerLevel.text = elem.lvl.ToString();
        playerNameText.text = elem.name;
        medalCount.text = elem.medalCount.ToString();
        containerImage.color = elem.isPlayer ? myPlayerColor : otherPlayerColor;
        // For any position of 0 or more, exactly one of the four shields is active. A negative
        // position activates none.
        firstRankShield.gameObject.SetActive(elem.position == 0);
        secondRankShield.gameObject.SetActive(elem.position == 1);
        thirdRankShield.gameObject.SetActive(elem.position == 2);
        otherRankShield.gameObject.SetActive(elem.position > 2);
        // A race other than Alterian or Terran leaves both logos hidden.
        alterrainRaceLogo.gameObject.SetActive(elem.race == CWPlayer.eRaceType.Alterian);
        terrainRaceLogo.gameObject.SetActive(elem.race == CWPlayer.eRaceType.Terran);
    }
}
