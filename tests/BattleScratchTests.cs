using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BattleScratchTests
{
    static string U(Unit u) => u.name + u.position + "/" + (int)u.curHP + "/" + (u.gameObject.activeSelf ? "on" : "off") + "/" + (u.weapon.m_target == null ? "-" : u.weapon.m_target.name) + "/" + u.GetComponent<WeaponController>().m_stateMachine.currentState + "/mv " + u.vehicle.isMoving + "/los " + u.weapon.isTargetInLOSWithTolerance + "/ang " + (int)u.weapon.angleToTarget + "/rng " + u.weapon.isTargetInRange;
    static string End() => "victory " + BattleController.instance.m_victory + " " + string.Join(" ", BattleController.instance.Units.Select(u => u.name + u.position + "/" + u.curHP)) + " | " + string.Join(", ", Playfield.instance.buildings.Select(b => b.name + " " + b.curHP));
    static void Status()
    {
        var bc = BattleController.instance;
        Console.WriteLine("#### t=" + GameController.time + " state " + bc.currentState + " ap " + bc.m_calculatedActionPoints + " units " + string.Join(" ", bc.Units.Select(U)) + " | " + string.Join(", ", Playfield.instance.buildings.Select(b => b.name + " " + (int)b.curHP)));
    }

    [Fact]
    public void Explore()
    {
        GameRun.BootToHomeBase();
        CWPlayer.instance.addTroop("T_Marine", 4, 1);
        CWPlayer.instance.addTroop("T_Tank", 2, 1);
        var before = CWPlayer.instance.m_playerProfile;
        Console.WriteLine("#### resources before " + before.iridium + " " + before.carbon + " " + before.uranium);
        GameController.instance.goToGalaxyMap(true);
        GameRun.Frames(60);
        Planet target = PlanetController.instance.getPlanet("Brontes");
        GalaxyMapController.instance.attackPlanet(target, new EconomyData());
        Assert.True(GameRun.FramesUntil(() => BattleController.instance.currentState != BattleController.StateID.None, 600));
        var timers = (System.Collections.IList)typeof(CWUpdatable).GetField("s_timers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        Console.WriteLine("#### timers at start " + timers.Count + " time " + GameController.time);
        foreach (var t in timers) { var f = t.GetType().GetField("m_owner"); var o = f.GetValue(t); Console.WriteLine("####   timer " + o + " due " + t.GetType().GetField("m_dueTime").GetValue(t) + " " + t.GetType().GetField("m_method").GetValue(t)); }
        GameRun.Frames(10);
        Console.WriteLine("#### loot " + target.GetPlanetLoot());
        Program.Tap("GUIController/offerBundleDialog/Close");
        GameRun.Tap("GUIController/battle/Ship Units Layout Group/Unit Button 0 T_Marine");
        Drag(new Vector2(100, 50), new Vector2(1200, 700));
        Drag(new Vector2(640, 100), new Vector2(640, 400));
        Touch(new Vector3(0, 0, -42));
        GameRun.Tap("GUIController/battle/Ship Units Layout Group/Unit Button 1 T_Tank");
        Touch(new Vector3(10, 0, -42));
        for (int i = 0; i < 100 && BattleController.instance.currentState == BattleController.StateID.Battle; i++)
        {
            GameRun.Frames(30);
            Status();
        }
        Console.WriteLine("#### END live " + End());
        GameRun.Frames(10);
        Console.WriteLine("#### " + GameRun.ScreenText());
        Console.WriteLine("#### resources after " + before.iridium + " " + before.carbon + " " + before.uranium);
        GameRun.Tap("GUIController/evaluate/Continue");
        GameRun.Frames(60);
        Console.WriteLine("#### state " + GameController.instance.state + " " + GameRun.ScreenText());
        Console.WriteLine("#### resources after " + before.iridium + " " + before.carbon + " " + before.uranium);
        GameRun.Frames(200);
        GameRun.Tap("GUIController/map/Journal");
        GameRun.Frames(30);
        Console.WriteLine("#### journal " + GameRun.ScreenText());
        GameRun.Tap("GUIController/journal/List/Viewport/Content/JournalElement(Clone)/Replay");
        Assert.True(GameRun.FramesUntil(() => GameController.instance.state == GameController.StateID.Replay, 600));
        GameRun.Frames(5);
        Console.WriteLine("#### replay " + GameRun.ScreenText());
        Playfield.instance.buildings[0].m_onHit += d => Console.WriteLine("#### HQ hit " + d);
        for (int i = 0; i < 100 && BattleController.instance.currentState != BattleController.StateID.Eval; i++)
        {
            GameRun.Frames(30);
            Status();
            Console.WriteLine("#### projectiles " + string.Join(" ", UnityEngine.Object.FindObjectsOfType<Projectile>().Select(p => p.name + p.transform.position + " tgt " + p.m_targetPos)));
        }
        Console.WriteLine("#### END replay " + End());
        Console.WriteLine("#### replay end " + GameRun.ScreenText());
        var hq = Playfield.instance.buildings[0];
        for (int z = 6; z >= -6; z -= 1) { string row = ""; for (int x = -6; x <= 6; x += 1) row += Playfield.instance.findBuildingOnGrid(new Vector2(x + 0.5f, z + 0.5f)) == hq ? "H" : "."; Console.WriteLine("#### grid " + row); }
        Console.WriteLine("#### hq " + hq.isAlive + " " + hq.m_attackable + " " + hq.gameObject.activeInHierarchy + " " + hq.GetInstanceID());
    }

    static void Drag(Vector2 a, Vector2 b)
    {
        for (int i = 0; i <= 12; i++)
        {
            TouchPhase phase = i == 0 ? TouchPhase.Began : i == 12 ? TouchPhase.Ended : TouchPhase.Moved;
            Input.SetTouches(new[] { new Touch { fingerId = 0, position = Vector2.Lerp(a, b, Mathf.Clamp01((i - 1) / 10f)), phase = phase, deltaTime = Time.deltaTime } });
            EngineLoop.Frame();
        }
        Input.SetTouches(null);
        EngineLoop.Frame();
    }

    static void Touch(Vector3 world)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(world);
        Console.WriteLine("#### touch " + world + " at " + p);
        foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
        {
            Input.SetTouches(new[] { new Touch { fingerId = 0, position = new Vector2(p.x, p.y), phase = phase, tapCount = 1, deltaTime = Time.deltaTime } });
            EngineLoop.Frame();
        }
        Input.SetTouches(null);
        EngineLoop.Frame();
    }
}
