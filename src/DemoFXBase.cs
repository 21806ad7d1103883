/*
 * Abstract component contract: effects accept a length and report whether they loop.
 */
using UnityEngine;

public abstract class DemoFXBase : MonoBehaviour
{
    public abstract void setLength(float l);
    public abstract bool isLooped();
}
