using UnityEngine;
using static Kit;

public static partial class Scenes
{
    /// <summary>Scene 2, the on-chain table.</summary>
    static void Game()
    {
    }
}
