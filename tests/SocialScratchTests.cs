using System;
using System.Linq;
using UnityEngine;
using Xunit;
public class SocialScratchTests
{
    [Fact]
    public void SocialScratch()
    {
        GameRun.BootToHomeBase();
        foreach (var b in Playfield.instance.buildings.Where(b => b.m_specialBuildingType == Building.eSpecialBuildingType.Hq)) b.m_level = 2;
        GameRun.Frames(30);
        GameRun.Tap("GUIController/homebase/Chat");
        GameRun.Frames(30);
        Console.WriteLine("#### chat state " + ChatController.instance.isState(ChatController.eState.CONNECTED) + " ch=" + ChatController.instance.getCurrentChannelName());
        GameRun.Tap("GUIController/chat/Tabs/Alliance");
        GameRun.Frames(5);
        Console.WriteLine(GameRun.ScreenText());
        GameRun.Tap("GUIController/chat/NotAMember/FindAlliance");
        GameRun.Frames(60);
        Console.WriteLine(GameRun.ScreenText());
        GameRun.Tap("GUIController/alliances/Join/List/Viewport/Content/AlliancesSearchElement(Clone)/Buttons/Join");
        GameRun.Frames(60);
        Console.WriteLine(GameRun.ScreenText());
        GameRun.Tap("GUIController/alliances/Join/List/Viewport/Content/AlliancesSearchElement(Clone)/Buttons/Info");
        GameRun.Frames(60);
        Console.WriteLine(GameRun.ScreenText());
    }
}
