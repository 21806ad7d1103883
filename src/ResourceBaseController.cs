using UnityEngine;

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
}
