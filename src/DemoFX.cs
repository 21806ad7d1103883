/*
 * DemoFXBase implementation that ignores requested lengths and reports never looping.
 */
using UnityEngine;

public class DemoFX : DemoFXBase
{
    public override void setLength(float l)
    {

    }

    public override bool isLooped()
    {
        return false;
    }
}
