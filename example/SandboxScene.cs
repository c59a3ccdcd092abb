using UnityEngine;
using static Kit;

public static partial class Scenes
{
    /// <summary>Scene 6, the physics sandbox and the UI helpers.</summary>
    static void Sandbox()
    {
    }
}
