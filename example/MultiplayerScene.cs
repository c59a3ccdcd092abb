using UnityEngine;
using static Kit;

public static partial class Scenes
{
    /// <summary>Scene 5, the local multiplayer roulette.</summary>
    static void Multiplayer()
    {
    }
}
