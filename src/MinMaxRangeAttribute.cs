/*
 * Holds a min and max bound, such as 0 and 2 on SimpleAudioEvent's pitch.
 */
using System;
using UnityEngine;

public class MinMaxRangeAttribute : System.Attribute
{
    public float Min { get; private set; }
    public float Max { get; private set; }

    public MinMaxRangeAttribute(float min, float max)
    {
        Min = min;
        Max = max;
    }
}
