// Stand-in for the UniClipboard asset: the system clipboard, kept here and reported to the host.
using UnityEngine;

public static class UniClipboard
{
    static string text = "";
    public static void SetText(string str)
    {
        text = str;
        Engine.Report("[clipboard] " + str);
    }
    public static string GetText() => text;
}
