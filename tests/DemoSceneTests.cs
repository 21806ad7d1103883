/*
 * Boots the tower demo scene and steps frames by hand. It checks that its three towers fire and
 * hit targets, where a hit is a target leaving its spawn position. It then taps Towers and checks
 * that towers and projectiles are gone.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// The tower demo scene (resources/scenes/towerdemo.view), loaded by name as start/ does.
public class DemoSceneTests
{
    [Fact]
    public void TowersHitTargetsUntilTheirButtonSwitchesThemOff()
    {
        GameRun.Boot(scene: "towerdemo");
        var targets = Object.FindObjectsOfType<CWDemoTarget>();
        var spawns = targets.Select(t => t.transform.position).ToArray();
        Assert.Equal(3, Object.FindObjectsOfType<CWDemoTowerController>().Length);

        bool fired = false, jumped = false;
        // Up to 90 frames, stopping as soon as both a projectile and a moved target have been
        // seen.
        for (int i = 0; i < 90 && !(fired && jumped); i++)
        {
            EngineLoop.Frame();
            fired |= Object.FindObjectsOfType<CWDemoProjectile>().Length > 0;
            jumped |= targets.Where((t, k) => t.transform.position != spawns[k]).Any();
        }
        Assert.True(fired, "no tower fired");
        Assert.True(jumped, "no target was hit");

        Assert.True(GUI.Tap("Towers"));
        EngineLoop.Frame();
        Assert.Empty(Object.FindObjectsOfType<CWDemoTowerController>());
        EngineLoop.RunFrames(90);
        Assert.Empty(Object.FindObjectsOfType<CWDemoProjectile>());
    }
}
