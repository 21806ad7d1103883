/*
 * Holds a float interval and tests whether a value lies within it.
 */
using System;
using UnityEngine;

[Serializable]
public class Range
{
    public float Min;
    public float Max;

    public bool WithinRange(float value)
    {
        return this.Min <= value && this.Max >= value;
    }
}
