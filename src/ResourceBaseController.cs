using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Looks after the resource base the player has come to. On arrival (startManage) it sends
/// "PLANET_CACHE_SAVE" with the base's id, so PlanetController caches its now known level for
/// the map (on the opponent holding it, or in the player's own resource base list).
/// </summary>
public class ResourceBaseController : PrefabSingleton<ResourceBaseController>
{
    public void startManage()
    {
        Planet planet = Singleton<GameController>.instance.activePlanet;
        if (planet == null || !planet.isResourceBase() || planet.data == null)
            return;

        Message message = Message.allocate();
        message.clear();
        message.type = "PLANET_CACHE_SAVE";
        message.data = planet.planetid;
        MessageDispatcher.sendMessage(message);
        Message.release(message);
    }

    /// <summary>
    /// Shows the screen of the player's own resource base (ScreenType.visit): the base in its player
    /// panel, and in its "Production" text what the base makes an hour.
    /// </summary>
    public void showScreen()
    {
        Planet planet = Singleton<GameController>.instance.activePlanet;
        GUIController.instance.showScreen(ScreenType.visit, screen =>
        {
            PlayerPanel panel = screen.GetComponentInChildren<PlayerPanel>(true);
            if (panel != null)
                panel.setPlanet(planet);
            Text production = screen.GetComponentsInChildren<Text>(true).FirstOrDefault(x => x.name == "Production");
            production.localizeTranslationFormat(Mathf.RoundToInt(planet.resourcePerHour), planet.resourceType);
        });
    }
}
