using UnityEngine;

/// <summary>
/// The root of the galaxy map scene; its BoxCollider2D bounds the map camera. The map loads with
/// the game: everything under it wakes (so the map controller and the areas can be reached while
/// the map is hidden), then the map hides itself before its first frame unless the game has shown
/// it by then. A map loaded again (after a restart) replaces the one kept from before at once,
/// before the new map's objects wake, so that theirs are the singletons' instances.
/// </summary>
public class GalaxyMapRoot : CWScene<GalaxyMapRoot>
{
    private bool m_shownByGame;

    public override void Awake()
    {
        if (m_instance != null && m_instance != this)
        {
            DestroyImmediate(m_instance.gameObject);
        }
        base.Awake();
        // Loaded active, so the first hide takes effect.
        m_isShown = true;
    }

    void Start()
    {
        if (!m_shownByGame)
        {
            hide();
        }
    }

    public override void show()
    {
        m_shownByGame = true;
        base.show();
    }
}
