using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BattleScratch2Tests
{
    static void Status(string what)
    {
        var bc = BattleController.instance;
        Console.WriteLine("#### " + what + " t=" + GameController.time + " " + bc.currentState + " ap " + bc.m_calculatedActionPoints + " hero " + bc.m_hero + " flare " + bc.hasFlare() + " rage " + RageWeaponry.activeRageWeaponries.Count + " shield " + ShieldAbility.activeShieldAreas.Count
            + " units " + string.Join(" ", bc.Units.Select(u => u.name + "/" + (int)u.curHP + (u.isStunned ? "/stun" : "") + (u.isVisible ? "" : "/invis") + (u.GetComponent<RageUnitOp>() ? "/rageop" : "")))
            + " | " + string.Join(", ", Playfield.instance.buildings.Select(b => b.name + " " + (int)b.curHP + (b.isStunned ? "/stun" : ""))));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void Abilities(int race)
    {
        GameRun.BootToHomeBase();
        if (race == 1) CWPlayer.instance.m_playerProfile.race = Race.RACE1;
        Playfield.instance.createBuilding(race == 1 ? "A_Factory" : "T_Factory", 1, new Vector2(20, -20));
        GameRun.Frames(5);
        CWPlayer.instance.addTroop(race == 1 ? "A_Trooper" : "T_Marine", 4, 1);
        CWPlayer.instance.addTroop(race == 1 ? "A_Hero" : "T_Hero", 1, 1);
        GameController.instance.goToGalaxyMap(true);
        GameRun.Frames(60);
        GalaxyMapController.instance.attackPlanet(PlanetController.instance.getPlanet("Brontes"), new EconomyData());
        Assert.True(GameRun.FramesUntil(() => BattleController.instance.currentState != BattleController.StateID.None, 600));
        GameRun.Frames(10);
        Program.Tap("GUIController/offerBundleDialog/Close");
        Console.WriteLine("#### " + GameRun.ScreenText());
        var bc = BattleController.instance;
        bc.deployTroop(0, new Vector2(0, -42));
        bc.deployTroop(1, new Vector2(10, -42));
        GameRun.Frames(300);
        Status("deployed");
        for (int i = 0; i < CWPlayer.instance.nAvailableWeaponries(); i++)
        {
            string name = CWPlayer.instance.getAvailableWeaponryPrefab(i).name;
            if (!name.Contains("Hero")) continue;
            foreach (Unit u in bc.Units) if (u != bc.m_hero) u.onHit(50);
            bc.deployWeaponry(i, 1, new Vector2(0, 0), new Vector3(0, 50, -50));
            for (int k = 0; k < 8; k++) { GameRun.Frames(15); Status(name + " " + k); }
        }
        for (int i = 0; i < CWPlayer.instance.nAvailableWeaponries(); i++)
        {
            string name = CWPlayer.instance.getAvailableWeaponryPrefab(i).name;
            if (name.Contains("Hero")) continue;
            Vector2 at = name.Contains("Photon") || name.Contains("Pulse") || name.Contains("Seismic") ? new Vector2(13, 11) : name.Contains("EMP") || name.Contains("Hacking") ? new Vector2(0, 16) : name.Contains("beacon") ? new Vector2(-11, 11) : new Vector2(0, -8);
            bc.deployWeaponry(i, 1, at, new Vector3(0, 50, -50));
            for (int k = 0; k < 8; k++) { GameRun.Frames(15); Status(name + " " + k + " rage " + string.Join("", bc.Units.Select(u => (bool)typeof(WeaponController).GetField("m_isInRageRange", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(u.GetComponent<WeaponController>()) ? "R" : "-"))); }
        }
    }
}
