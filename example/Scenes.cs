using UnityEngine;

/// <summary>
/// Builds each scene, wired as its inspector would wire it. Numbers follow ScenesManager: 0 start,
/// 1 accounts, 2 game, 3 wallet; 4 roulette, 5 multiplayer and 6 sandbox hold the scripts those
/// numbers leave out.
/// </summary>
public static partial class Scenes
{
    public static void Build(int index)
    {
        switch (index)
        {
            case 0: StartMenu(); break;
            case 1: Accounts(); break;
            case 2: Game(); break;
            case 3: Wallet(); break;
            case 4: Roulette(); break;
            case 5: Multiplayer(); break;
            case 6: Sandbox(); break;
            default: Debug.LogError("Scene " + index + " is not in the build"); break;
        }
    }
}
