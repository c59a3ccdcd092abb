using System;

/// <summary>
/// A range to draw a random value from, such as a sound's volume or pitch.
/// </summary>
[Serializable]
public struct RangedFloat
{
    public float minValue;
    public float maxValue;
}
