using UnityEngine;
using static Kit;

public static partial class Scenes
{
    /// <summary>Scene 4, the offline roulette.</summary>
    static void Roulette()
    {
    }
}
