/*
 * Shows an alliance logo made of two stacked background images, one per race, plus a badge image,
 * all loaded by name suffix through GameData. The race type splits the two backgrounds by fill
 * amount. A logo can be built from, or reduced to, a three-character id made of a race letter, a
 * background suffix and a badge suffix. Clicks are forwarded as an AllianceLogoClicked message
 * only when m_clickable is set.
 */
using UnityEngine;
using UnityEngine.UI;


public class AllianceLogo : MonoBehaviour
{
    public enum RaceType
    {
        Alterian = 0,
        Terran,
        Mixed,
        Any,
    }

    private const string c_backgroundTerranPrefix = "alliance_logo_bg_T_";
    private const string c_backgroundAlterianPrefix = "alliance_logo_bg_A_";
    private const string c_IconPrefix = "alliance_logo_badge_";


    // public
    public bool m_clickable = false;

    /// <summary>
    /// Starts as Any, which setType never maps to fill amounts, so the first setType to Alterian,
    /// Terran or Mixed always applies.
    /// </summary>
    [HideInInspector]
    public RaceType m_type = RaceType.Any;

    // serialized
    [SerializeField]
    private UnityEngine.UI.Image m_terranBackgroundImage = null;
    [SerializeField]
    private UnityEngine.UI.Image m_alterianBackgroundImage = null;
    [SerializeField]
    private UnityEngine.UI.Image m_badgeImage = null;
    [SerializeField]
    private eSpriteSize m_spriteSize = eSpriteSize.Big;


    public string getIdentifier()
    {
        // Returns empty unless both the terran background and the badge have sprites.
        if ( m_terranBackgroundImage == null || m_terranBackgroundImage.sprite == null || m_badgeImage == null || m_badgeImage.sprite == null )
            return string.Empty;

        // Race initial plus the last character of each sprite name. Terran with sprites ending in
        // 3 and 7 gives "T37", which is the format set(string) parses.
        return string.Format( "{0}{1}{2}", m_type.ToString().Substring( 0, 1 ), m_terranBackgroundImage.sprite.name[m_terranBackgroundImage.sprite.name.Length - 1], m_badgeImage.sprite.name[m_badgeImage.sprite.name.Length - 1] );
    }

    public void set( RaceType type, string backgroundName, string badgeName )
    {
        // Both backgrounds get the same suffix, so either image's sprite name yields it.
        Singleton<GameData>.instance.setSpriteIfDifferent(m_terranBackgroundImage, c_backgroundTerranPrefix + backgroundName, -1, m_spriteSize);
        Singleton<GameData>.instance.setSpriteIfDifferent(m_alterianBackgroundImage, c_backgroundAlterianPrefix + backgroundName, -1, m_spriteSize);
        Singleton<GameData>.instance.setSpriteIfDifferent(m_badgeImage, c_IconPrefix + badgeName, -1, m_spriteSize);
        setType( type );
    }

    public void set( string threeCharId )
    {
        // threeCharId.Length = 3
        // threeCharId[0] (A, T or M) represents race
        // threeCharId[1] represents bg icon
        // threeCharId[2] represents badge

        // 2 last characters are sprite name suffixes
        if( string.IsNullOrEmpty( threeCharId) || threeCharId.Length != 3 )
        {
            return;
        }

        RaceType type = RaceType.Mixed; // default is mixed because this works both alterian and terran players
        // The race letter is case-insensitive, so "t25" gives Terran, background "2" and badge
        // "5". An unknown letter returns without changes.
        switch( char.ToUpper( threeCharId[0] ) )
        {
            case 'A' :
                type = RaceType.Alterian;
                break;

            case 'T' :
                type = RaceType.Terran;
                break;

            case 'M' :
                type = RaceType.Mixed;
                break;

            default :
                return;
        }
        set( type, threeCharId.Substring( 1, 1 ), threeCharId.Substring( 2, 1 ) ); // cut off the first character, it was the race
    }

    public static AllianceLogo.RaceType getType( string fullTermEndsWithRaceType )
    {
        if( !string.IsNullOrEmpty( fullTermEndsWithRaceType ) )
        {
            // Only the text after the last slash is parsed as a RaceType name, as in a term ending
            // in "/Terran"; with no slash past the start, the whole string is parsed. Enum.Parse
            // throws on a name that is not a RaceType member.
            int index = fullTermEndsWithRaceType.LastIndexOf( '/' );
            if( index > 0 )
            {
                return ( RaceType )System.Enum.Parse( typeof( RaceType ), fullTermEndsWithRaceType.Substring( index + 1 ) );
            }
            else
            {
                return ( RaceType )System.Enum.Parse( typeof( RaceType ), fullTermEndsWithRaceType );
            }
        }
        // Null or empty input maps to Mixed.
        return RaceType.Mixed;
    }

    public void setType( string fullTermEndsWithRaceType )
    {
        // Unlike getType, empty input leaves the type unchanged instead of switching to Mixed.
        if(string.IsNullOrEmpty(fullTermEndsWithRaceType))
        {
            return;
        }

        setType( getType( fullTermEndsWithRaceType ) );
    }

    public void setType( RaceType type )
    {
        // Skipping an unchanged type also skips reapplying the fill amounts.
        if ( m_type == type ) // nothing to change...
            return;

        m_type = type;

        // The terran image fills 0, 1 or half for Alterian, Terran or Mixed, and the alterian
        // image gets the rest. Any updates m_type but leaves the fills as they were.
        switch ( m_type )
        {
            case RaceType.Alterian:
                m_terranBackgroundImage.fillAmount = 0.0f;
                m_alterianBackgroundImage.fillAmount = 1.0f;
                break;

            case RaceType.Terran:
                m_terranBackgroundImage.fillAmount = 1.0f;
                m_alterianBackgroundImage.fillAmount = 0.0f;
                break;

            case RaceType.Mixed:
                m_terranBackgroundImage.fillAmount = 0.5f;
                m_alterianBackgroundImage.fillAmount = 0.5f;
                break;
        }
    }

    public void copyFrom( AllianceLogo other )
    {
        if ( other == null || other.m_alterianBackgroundImage == null || other.m_alterianBackgroundImage.sprite == null || other.m_badgeImage == null || other.m_badgeImage.sprite == null)
            return;

        // Only the last character of each sprite name is copied, matching the single-character
        // suffixes that set(string) uses.
        string backgroundName = string.IsNullOrEmpty( other.m_alterianBackgroundImage.sprite.name ) ? string.Empty : other.m_alterianBackgroundImage.sprite.name.Substring( other.m_alterianBackgroundImage.sprite.name.Length - 1, 1 );
        string badgeName = string.IsNullOrEmpty( other.m_badgeImage.sprite.name ) ? string.Empty : other.m_badgeImage.sprite.name.Substring( other.m_badgeImage.sprite.name.Length - 1, 1 );
        set( other.m_type, backgroundName, badgeName );
    }

    public void onClick()
    {
        if( !m_clickable )
        {
            return;
        }

        // Listeners receive this logo as the sender.
        MessageDispatcher.sendMessage( new Message() { sender = this, type = "AllianceLogoClicked" } );
    }
}
