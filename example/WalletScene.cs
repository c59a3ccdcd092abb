using UnityEngine;
using static Kit;

public static partial class Scenes
{
    /// <summary>Scene 3, the wallet test functions.</summary>
    static void Wallet()
    {
    }
}
