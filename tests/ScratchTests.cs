using System;
using UnityEngine;
using Xunit;
public class ScratchTests
{
    [Fact]
    public void Scratch()
    {
        GameRun.BootToHomeBase();
        Program.Back();
        Console.WriteLine("#### " + GUIController.instance.isActive(ScreenType.exitGameDialog) + " " + Time.frameCount);
        Program.Frame();
        Console.WriteLine("#### " + GUIController.instance.isActive(ScreenType.exitGameDialog) + " " + Time.frameCount);
    }
}
