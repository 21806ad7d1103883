/*
 * Plain data for one leaderboard row: rank, rank change, level, medals, race and name.
 */
using UnityEngine;

public class WeeklyEventLeaderboardElement
{
    public int position;
    public int positionChange;
    public int lvl;
    public int medalCount;
    public CWPlayer.eRaceType race;
    public string name;
    public bool isPlayer;
}
