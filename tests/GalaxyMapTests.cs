using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GalaxyMapTests
{
    static void Dump(string what)
    {
        Console.WriteLine("#### " + what + " state=" + GameController.instance.state);
        Console.WriteLine(GameRun.ScreenText());
        foreach (Canvas c in UnityEngine.Object.FindObjectsOfType<Canvas>().Where(c => c.renderMode == RenderMode.WorldSpace && c.isActiveAndEnabled))
        {
            Console.WriteLine("overlay " + c.transform.parent?.name + "/" + c.name);
            foreach (Text t in c.GetComponentsInChildren<Text>().Where(t => !string.IsNullOrEmpty(t.text))) Console.WriteLine("   " + t.name + ": " + t.text);
            foreach (Button b in c.GetComponentsInChildren<Button>()) Console.WriteLine("   button " + b.name);
        }
    }

    [Fact]
    public void Explore()
    {
        GameRun.Boot();
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.Planet && GameController.instance.isAtHomeBase(), 1500));
        var ac = PrefabSingleton<AchievementController>.instance;
        for (int i = 0; i < 22; i++) ac.m_Settings[i] = new AchievementSettings((eAchievements)i, new[] { new AchievementLevel(1, 1, null), new AchievementLevel(5, 1, null), new AchievementLevel(10, 1, null) }, i);
        ac.postLoadFromSheet();
        GameRun.Frames(10);
        GameController.instance.goToGalaxyMap(true);
        GameRun.Frames(60);
        Dump("map");
        var cam = GalaxymapCameraController.instance.camera;
        foreach (var sp in new[] { new Vector2(640, 360), new Vector2(610, 340), new Vector2(400, 200), new Vector2(340, 160) })
        {
            var ray = cam.ScreenPointToRay(sp);
            RaycastHit h;
            bool hit = Physics.Raycast(ray, out h, LayerMask.GetMask("planets"));
            Console.WriteLine("#### ray " + sp + " " + ray + " hit " + hit + " " + (hit ? h.point + " " + h.collider.name + " " + h.collider.GetType().Name : ""));
        }
        var pts = System.Linq.Enumerable.Range(0, 11).Select(k => Vector2.Lerp(new Vector2(640, 360), new Vector2(340, 160), k / 10f)).Prepend(new Vector2(640, 360)).ToArray();
        for (int k = 0; k < pts.Length; k++)
        {
            TouchPhase phase = k == 0 ? TouchPhase.Began : k == pts.Length - 1 ? TouchPhase.Ended : TouchPhase.Moved;
            Input.SetTouches(new[] { new Touch { fingerId = 0, position = pts[k], phase = phase } });
            EngineLoop.Frame();
            Console.WriteLine("#### drag " + pts[k] + " cam " + cam.transform.position);
        }
        Input.SetTouches(null);
        for (int k = 0; k < 5; k++) { EngineLoop.Frame(); Console.WriteLine("#### after cam " + cam.transform.position); }
        GameRun.Tap("GalaxyMapRoot/Areas/Rim popup/Discover");
        GameRun.Frames(5);
        Dump("rim selected");
        GameRun.Tap("GUIController/map/AreaPopup/Discover");
        GameRun.Frames(30);
        Dump("rim bought");
        GameRun.Tap("GalaxyMapRoot/Planets/Dravik/PlanetOverlay(Clone)/Icon");
        GameRun.Frames(5);
        Dump("dravik popup");
        GameRun.Tap("GUIController/map/PlanetPopup/Planet/Scout");
        GameRun.Frames(200);
        Dump("scouting");
        Console.WriteLine("#### mode " + PlayfieldPlayerController.instance.mode + " scoutActive " + GUIController.instance.isActive(ScreenType.scout) + " loaded " + GUIController.instance.isScreenLoaded(ScreenType.scout));
    }
}
