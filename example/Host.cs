using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the engine's part for the scripts: builds a scene, runs its frames and takes the user's
/// commands, one a line. Each command is followed by one frame; wait runs frames for that long.
/// </summary>
public class Host
{
    public static readonly string[] SceneNames = { "start", "accounts", "game", "wallet", "roulette", "multiplayer", "sandbox" };

    /// <summary>The phone's location service: on, off (by the user), never (starting), fail.</summary>
    public string Gps = "on";

    /// <summary>Builds the scene with that name (or number) and runs its first frame.</summary>
    public void Start(string scene)
    {
        int index = Array.IndexOf(SceneNames, scene);
        if (index < 0) index = int.Parse(scene);
        Engine.Reset();
        Input.location.enabledByUser = Gps != "off";
        Input.location.outcome = Gps == "never" ? LocationService.Outcome.Never : Gps == "fail" ? LocationService.Outcome.Failed : LocationService.Outcome.Running;
        Engine.sceneBuilder = Scenes.Build;
        OpenPage();
        Engine.LoadSceneNow(index);
        Engine.Frame();
    }

    delegate void PageReport(string line);
    delegate void PageStart(PageReport report, int queueSize, string startingBets);
    static readonly PageReport pageReport = line => Engine.Report(line);
    static IntPtr page;

    /// <summary>A fresh page (stubs/page), loaded once as the scripts' "__Internal" library. Its
    /// queue's size and starting bets are the settings PAGE_QUEUE_SIZE (6) and PAGE_QUEUE_BETS
    /// (places, "1,3").</summary>
    static void OpenPage()
    {
        if (page == IntPtr.Zero)
        {
            page = NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "libpage.so"));
            NativeLibrary.SetDllImportResolver(typeof(JS_InteropLayer).Assembly, (name, _, _) => name == "__Internal" ? page : IntPtr.Zero);
        }
        int.TryParse(Environment.GetEnvironmentVariable("PAGE_QUEUE_SIZE") ?? "6", out int size);
        Marshal.GetDelegateForFunctionPointer<PageStart>(NativeLibrary.GetExport(page, "PageStart"))(pageReport, size, Environment.GetEnvironmentVariable("PAGE_QUEUE_BETS") ?? "");
    }

    public void Run(params string[] lines)
    {
        foreach (var line in lines) Execute(line);
    }

    public void Execute(string line)
    {
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return;
        Engine.Report("> " + line.Trim());
        string rest(int from) => string.Join(" ", words.Skip(from));
        float number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words[0])
        {
            case "wait": Engine.Run(number(1)); return;
            case "show": Show(); return;
            case "click":
                if (!Engine.Click(Find(words[1]))) Engine.Report("cannot click " + words[1]);
                break;
            case "hover": Engine.Hover(Find(words[1])); break;
            case "type":
                var field = Find(words[1])?.GetComponent<TMP_InputField>();
                if (field == null || !field.interactable) Engine.Report("cannot type into " + words[1]);
                else Engine.Guard(() => field.text = rest(2));
                break;
            case "select":
                var dropdown = Find(words[1])?.GetComponent<Dropdown>();
                if (dropdown == null || !dropdown.interactable) Engine.Report("cannot select in " + words[1]);
                else Engine.Guard(() => dropdown.value = int.Parse(words[2]));
                break;
            case "page":
                var target = GameObject.Find(words[1]);
                if (target == null) Engine.Report("no object " + words[1]);
                else if (words.Length > 3) target.SendMessage(words[2], rest(3));
                else target.SendMessage(words[2]);
                break;
            case "pick": FileBrowser.Pick(rest(1)); break;
            case "cancel": FileBrowser.Cancel(); break;
            case "focus": Engine.Focus(words[1] == "on"); break;
            case "gps": Input.location.SetReading(number(1), number(2), number(3)); break;
            case "drag":
                // Orbit: the right button held while the mouse moves.
                Input.SetMouseButton(1, true);
                Input.SetAxis("Mouse X", number(1));
                Input.SetAxis("Mouse Y", number(2));
                Engine.Frame();
                Input.SetMouseButton(1, false);
                break;
            case "scroll": Input.SetAxis("Mouse ScrollWheel", number(1)); break;
            case "touches":
                var points = Enumerable.Range(0, (words.Length - 1) / 2).Select(i => new Vector2(number(1 + 2 * i), number(2 + 2 * i))).ToArray();
                Input.SetTouches(points);
                Input.SetMouseButton(0, points.Length > 0);
                break;
            default: Engine.Report("unknown command " + words[0]); return;
        }
        int loads = Engine.sceneLoads;
        Engine.Frame();
        // A scene loaded at the end of that frame starts in the next.
        if (Engine.sceneLoads != loads) Engine.Frame();
    }

    /// <summary>An active object by name, else an inactive one; NAME#n is the n-th active one of
    /// that name, for rows made from one prefab.</summary>
    public static GameObject Find(string name)
    {
        var parts = name.Split('#');
        if (parts.Length == 2)
            return Engine.AllObjects.Where(g => g.activeInHierarchy && g.name.StartsWith(parts[0])).Skip(int.Parse(parts[1]) - 1).FirstOrDefault();
        return GameObject.Find(name) ?? Engine.AllObjects.FirstOrDefault(g => g.name == name);
    }

    /// <summary>The active texts and fields, images' colours and fills, dropdowns and buttons, chip
    /// stacks, masked panels and cameras, and where the UI helpers have moved, turned or drawn to.</summary>
    public static void Show()
    {
        foreach (var go in Engine.AllObjects.Where(g => g.activeInHierarchy).ToList())
        {
            foreach (var c in go.GetComponents<Component>())
                switch (c)
                {
                    case TMP_Text t when !string.IsNullOrEmpty(t.text): Engine.Report($"  text {go.name}: {t.text.Replace("\n", " | ")}"); break;
                    case Text t when !string.IsNullOrEmpty(t.text): Engine.Report($"  text {go.name}: {t.text.Replace("\n", " | ")}"); break;
                    case TMP_InputField f: Engine.Report($"  field {go.name}: \"{f.shownText.Replace("\n", " | ")}\"{(f.interactable ? "" : " (locked)")}"); break;
                    case Image i: Engine.Report($"  image {go.name}: {Colour(i.color)}{(i.type == Image.Type.Filled ? $" fill {i.fillAmount:F2}" : "")}"); break;
                    case Dropdown d: Engine.Report($"  dropdown {go.name}: {(d.options.Count > 0 ? d.options[d.value].text : "(empty)")}{(d.interactable ? "" : " (locked)")}"); break;
                    case Button b: Engine.Report($"  button {go.name}: {(b.interactable ? "can press" : "disabled")}"); break;
                    case CanvasGroup g when g.alpha < 1: Engine.Report($"  faded {go.name}: alpha {g.alpha:F2}"); break;
                    case ChipStack s when s.GetValue() != 0: Engine.Report($"  chips {go.name}: {s.GetValue()}"); break;
                    case RectTransform_Animator _: case FitInScreen _: Engine.Report($"  place {go.name}: {(Vector2)go.transform.position}"); break;
                    case SimpleRotator _: Engine.Report($"  turned {go.name}: {go.transform.localEulerAngles.z:F0} degrees"); break;
                    case daltanor.DataRenderer2D.UILine l:
                        Engine.Report($"  line {go.name}: {(Vector2)l.line.points[0].position} to {(Vector2)l.line.points[1].position}, drawn {l.line.option.endRatio:F2}"); break;
                    case Mask m when m.enabled: Engine.Report($"  masked {go.name}: height {((RectTransform)go.transform).sizeDelta.y:F0}"); break;
                    case Camera _: Engine.Report($"  camera {go.name}: at {go.transform.position}, turned {go.transform.eulerAngles}"); break;
                }
        }
    }

    static string Colour(Color c) => $"#{(int)(c.r * 255):X2}{(int)(c.g * 255):X2}{(int)(c.b * 255):X2}{(c.a < 1 ? $"{(int)(c.a * 255):X2}" : "")}";
}
