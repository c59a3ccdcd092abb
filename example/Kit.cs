/*
 * Creates scene objects in code and hands them back for further wiring. Obj and UI make and parent
 * a plain or RectTransform object, set its place and then its active state. Add attaches a
 * component, runs an optional setup on it right away and returns it, so every other builder is a
 * short chain on top of these. The event, listener and sound builders make ScriptableObject
 * instances, fill by hand the fields a scene asset would hold, and name each one.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Small builders for the scenes: objects, UI elements wired as an inspector would wire them,
/// events with listeners, and sounds. Names are what the host's commands refer to.
/// </summary>
public static class Kit
{
    public static GameObject Obj(string name, Transform parent = null, bool active = true, Vector3 position = default)
    {
        var go = new GameObject(name);
        // Passing false keeps the local values as given; with a null parent the object sits at the
        // scene root, where local and world position agree.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        go.SetActive(active);
        return go;
    }

    public static GameObject UI(string name, Transform parent, bool active = true, Vector2 position = default, Vector2 size = default)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.anchoredPosition = position;
        // A zero size is the default value, so it leaves the RectTransform's own size alone; a
        // size of exactly zero cannot be asked for here.
        if (size != default) rt.sizeDelta = size;
        // Activity is set last, after the position, so an object made inactive still holds its
        // layout when it is switched on.
        go.SetActive(active);
        return go;
    }

    public static T Add<T>(this GameObject go, Action<T> setup = null) where T : Component
    {
        var c = go.AddComponent<T>();
        setup?.Invoke(c);
        return c;
    }

    public static TextMeshProUGUI Label(string name, Transform parent, string text = "", bool active = true) =>
        UI(name, parent, active).Add<TextMeshProUGUI>(t => t.text = text);

    public static Text PlainText(string name, Transform parent, string text = "") =>
        UI(name, parent).Add<Text>(t => t.text = text);

    public static Image Image(string name, Transform parent, Color color, bool active = true) =>
        UI(name, parent, active).Add<Image>(i => i.color = color);

    public static Button Button(string name, Transform parent, params UnityAction[] onClick)
    {
        var b = UI(name, parent).Add<Button>();
        // Each action becomes its own listener in the order given, so passing a then b runs a
        // before b on a click.
        foreach (var a in onClick) b.onClick.AddListener(a);
        return b;
    }

    public static TMP_InputField Field(string name, Transform parent, UnityAction<string> onChange = null, bool password = false)
    {
        var f = UI(name, parent).Add<TMP_InputField>();
        if (password) f.contentType = TMP_InputField.ContentType.Password;
        if (onChange != null) f.onValueChanged.AddListener(onChange);
        return f;
    }

    public static Dropdown Dropdown(string name, Transform parent, UnityAction<int> onChange = null)
    {
        var d = UI(name, parent).Add<Dropdown>();
        if (onChange != null) d.onValueChanged.AddListener(onChange);
        return d;
    }

    /// <summary>A text inside a box inside a panel: scripts show it by switching its grandparent.</summary>
    public static TextMeshProUGUI Notification(string name, Transform parent)
    {
        var panel = UI(name, parent, active: false);
        // For the name Alert this makes Alert, AlertBox and AlertText; only the outer panel starts
        // inactive.
        return Label(name + "Text", UI(name + "Box", panel.transform).transform);
    }

    public static GameEvent Event(string name)
    {
        var e = ScriptableObject.CreateInstance<GameEvent>();
        e.name = name;
        return e;
    }

    /// <summary>A listener object answering the events with the responses, as a scene wires one.</summary>
    public static GameEventListener Listener(string name, Transform parent, GameEvent gameEvent, params UnityAction[] responses)
    {
        return Obj(name, parent).Add<GameEventListener>(l =>
        {
            l.Events = new[] { gameEvent };
            l.Response = new UnityEvent();
            foreach (var r in responses) l.Response.AddListener(r);
            // The parameterised response starts empty so callers can attach to it after this
            // returns, as the sandbox's close listener does.
            l.Response1 = new GameEventListener.MyUnityEvent();
        });
    }

    public static SimpleAudioEvent Sound(string name, params string[] clips)
    {
        var e = ScriptableObject.CreateInstance<SimpleAudioEvent>();
        e.name = name;
        // Each clip is a new AudioClip that carries only the given name.
        e.clips = clips.Select(c => new AudioClip { name = c }).ToArray();
        // Every sound built here varies its volume between 0.8 and 1 and its pitch between 0.95
        // and 1.05.
        e.volume = new RangedFloat { minValue = 0.8f, maxValue = 1f };
        e.pitch = new RangedFloat { minValue = 0.95f, maxValue = 1.05f };
        return e;
    }

    /// <summary>A sound that plays one of its entries, picked by weight.</summary>
    public static CompositeAudioEvent Composite(string name, params (AudioEvent sound, float weight)[] entries)
    {
        var e = ScriptableObject.CreateInstance<CompositeAudioEvent>();
        e.name = name;
        e.Entries = entries.Select(x => new CompositeAudioEvent.CompositeEntry { Event = x.sound, Weight = x.weight }).ToArray();
        return e;
    }

    /// <summary>The account holder every scene carries; the first one lives on across loads.</summary>
    public static PersistentAccountManager AccountManager() => Obj("AccountManager").Add<PersistentAccountManager>();

    public static ScenesManager ScenesManager() => Obj("ScenesManager").Add<ScenesManager>();
}
