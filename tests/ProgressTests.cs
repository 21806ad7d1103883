using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class ProgressTests
{
    [Fact]
    public void Explore()
    {
        GameRun.BootToHomeBase();
        GameRun.Frames(5);
        Console.WriteLine("#### home\n" + GameRun.ScreenText());
        GameRun.Tap("GUIController/homebase/Achievements");
        GameRun.Frames(3);
        Console.WriteLine("#### ach\n" + GameRun.ScreenText());
    }
}
