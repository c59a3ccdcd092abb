/*
 * Builds the offline roulette scene and holds the builders it shares with the multiplayer scene:
 * the physical wheel, info and bet panels, odds wheel, betting table, chips, balance, audio and
 * orbit camera. Each builder returns the objects it made, so the caller assigns them to its own
 * manager's fields. Wheel and OddsWheel take callbacks that add scene-specific behaviour, namely
 * each pocket's trigger component and the queue-size listeners. In this scene the Spin button asks
 * the interop layer to open the bet rather than spinning directly.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Kit;

public static partial class Scenes
{
    /// <summary>Scene 4, the offline roulette: a bet on the table of chances, spun once the page
    /// approves it, settled once the page approves the pocket's result.</summary>
    static void Roulette()
    {
        var canvas = UI("Canvas", null).transform;
        var gm = Obj("GameManager").Add<GameManager>();
        var interop = Obj("JS_InteropLayer").Add<JS_InteropLayer>();
        interop.infoPanel = InfoPanel(canvas);
        GameObject bowl;
        (gm.ball, gm.wheel, bowl) = Wheel((pocket, result) => pocket.Add<TriggerResult>(t => { t.result = result; t.interopLayer = interop; }));
        gm.resultText = PlainText("ResultText", canvas);
        // Both buttons only close the panel, with true for confirm and false for cancel; nothing
        // is sent to the page from here.
        gm.openBetPanel = BetPanel(canvas, () => gm.CloseBetPanel(true), () => gm.CloseBetPanel(false));

        var odds = gm.dynTextureBehavior = Obj("DynamicTexture").Add<DynamicTexture>();
        (odds.dropdown, odds.dynamicImage, odds.thinImage, odds.separator, odds.greenTextPivot, odds.redTextPivot, odds.additionalTexts) = OddsWheel(canvas, odds.OnQsizeChanged);
        odds.betspaceParent = Table<BettingPlace>();

        Chips(10, 50, 100, 500);
        // Starts at zero, so the balance text reads "0.0".
        Balance(canvas, 0);
        // The spin goes through the page: it approves the bet, then the ball is launched.
        var history = Obj("BetHistoryManager").Add<BetHistoryManager>();
        (history.spinButton, history.undoButton, history.clearButton) =
            (Button("Spin", canvas, interop.SendRequestOpenBet), Button("Undo", canvas, history.Undo), Button("Clear", canvas, history.ClearBets));
        Audio();
        bowl.Add<BowlButton>();

        var tips = Obj("ToolTipManager").Add<ToolTipManager>();
        tips.toolTip = UI("ToolTip", canvas, active: false);
        tips.toolTipText = PlainText("ToolTipText", tips.toolTip.transform);
        // The camera orbits the rotor transform returned by Wheel.
        OrbitCamera(gm.wheel);
        Obj("DebugManager").Add<DebugManager>();
    }

    /// <summary>A solid or trigger box turned by yaw degrees about the up axis.</summary>
    static GameObject Box(string name, Transform parent, Vector3 position, Vector3 size, float yaw = 0, bool trigger = false)
    {
        var go = Obj(name, parent, position: position);
        // The yaw is applied as a local rotation, so it is measured relative to the parent.
        go.transform.localRotation = Quaternion.Euler(0, yaw, 0);
        go.Add<BoxCollider>(c => { c.size = size; c.isTrigger = trigger; });
        return go;
    }

    /// <summary>
    /// Rotates the point (0, y, radius) about the up axis; yaw 90, radius 5, y 0.5 gives (5, 0.5,
    /// 0).
    /// </summary>
    static Vector3 Polar(float yaw, float radius, float y) => Quaternion.Euler(0, yaw, 0) * new Vector3(0, y, radius);

    /// <summary>The wheel: a floor and a rim the ball runs round, and the rotor, whose pockets lie
    /// between frets too low to stop a fast ball, so the ball slows over them and comes to rest in
    /// one; in the middle, the bowl. pocket(object, result) makes each pocket's trigger, results 1
    /// and 0 in turn.</summary>
    static (Ball, Transform, GameObject) Wheel(Action<GameObject, int> pocket)
    {
        const int rim = 24, pockets = 12;
        const float track = 5;
        var stator = Obj("WheelStand").transform;
        Box("Floor", stator, new Vector3(0, -0.5f, 0), new Vector3(16, 1, 16));
        // 24 rim boxes sit at radius 6, 15 degrees apart, each 2·6.5·tan(7.5°) ≈ 1.71 wide, so
        // neighbours meet at their outer face, 6.5, and the ring has no gaps.
        for (int i = 0; i < rim; i++)
            Box("Rim", stator, Polar(i * 360f / rim, track + 1, 0.5f), new Vector3(2 * (track + 1.5f) * (float)Math.Tan(Math.PI / rim), 2, 1), i * 360f / rim);

        // The rotor has no gravity and is frozen in position and in X and Z rotation, so it can
        // only spin about the up axis.
        var rotor = Obj("Wheel", stator).Add<Rigidbody>(b =>
        {
            b.mass = 10;
            b.angularDrag = 0.5f;
            b.useGravity = false;
            b.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        }).transform;
        // The pocket spacing along the track: 2π·5/12 ≈ 2.62, so each pocket trigger is about 1.62
        // wide, leaving room for the frets.
        float arc = 2 * Mathf.PI * track / pockets;
        for (int i = 0; i < pockets; i++)
        {
            float yaw = i * 360f / pockets;
            // Frets are 0.1 high at radius 4.85, low enough for a fast ball to roll over.
            Box("Fret", rotor, Polar(yaw, track - 0.15f, 0.05f), new Vector3(0.1f, 0.1f, 1.3f), yaw);
            // Pockets are offset by half a spacing (15 degrees) to lie between frets; 1 - i % 2
            // gives results 1, 0, 1, … from Pocket1 on.
            pocket(Box("Pocket" + (i + 1), rotor, Polar(yaw + 180f / pockets, track, 0.5f), new Vector3(arc - 1, 1, 1), yaw + 180f / pockets, trigger: true), 1 - i % 2);
        }

        // The ball starts on the track opposite yaw 0, at local (0, 0.5, -5).
        var ball = Obj("Ball", stator, position: Polar(180, track, 0.5f));
        ball.tag = "Ball";
        ball.transform.localRotation = Quaternion.Euler(0, 90, 0);
        ball.Add<Rigidbody>(b => { b.mass = 0.04f; b.drag = 0.2f; });
        ball.Add<SphereCollider>(c => c.radius = 0.5f);
        // Returned as (ball, rotor, bowl), the order both scenes destructure.
        return (ball.Add<Ball>(), rotor, Box("Bowl", stator, new Vector3(0, 0.5f, 0), new Vector3(6, 1, 6)));
    }

    static InfoAnimation InfoPanel(Transform canvas)
    {
        var panel = UI("InfoPanel", canvas);
        Label("InfoText", panel.transform);
        panel.Add<Animator>();
        // The success mark is a "✓" label inside the panel, handed to InfoAnimation.
        return panel.Add<InfoAnimation>(i => i.success = (RectTransform)Label("Success", panel.transform, "\u2713").transform);
    }

    static Image BetPanel(Transform canvas, UnityAction confirm, UnityAction cancel)
    {
        // The panel starts hidden behind a translucent black backdrop.
        var panel = Image("BetPanel", canvas, new Color(0, 0, 0, 0.8f), active: false);
        Label("BetQuestion", panel.transform, "open this bet?");
        Button("Confirm", panel.transform, confirm);
        Button("Cancel", panel.transform, cancel);
        return panel;
    }

    /// <summary>The odds wheel drawn for the bet (green the winning share) with the queue-size
    /// dropdown.</summary>
    static (Dropdown, Image, Image[], Transform, RectTransform, RectTransform, Transform) OddsWheel(Transform canvas, params UnityAction<int>[] onChange)
    {
        var dial = UI("OddsWheel", canvas).transform;
        var dropdown = Dropdown("QueueSize", canvas);
        // Listeners are added in the order passed, so with several callbacks each runs in that
        // order on every change.
        foreach (var a in onChange) dropdown.onValueChanged.AddListener(a);
        Image("LossShare", dial, Color.red);
        // Filled images, so their fill amount can show a share of the dial.
        Image Filled(string name, Color c) { var i = Image(name, dial, c); i.type = UnityEngine.UI.Image.Type.Filled; return i; }
        RectTransform Pivot(string name)
        {
            var pivot = UI(name + "Pivot", dial);
            Label(name + "Text", pivot.transform).gameObject.Add<TMPro.Examples.SkewTextExample>();
            return (RectTransform)pivot.transform;
        }
        // BetMark is the single entry of the thin-image array.
        return (dropdown, Filled("WinShare", Color.green), new[] { Filled("BetMark", new Color(1, 0.9f, 0)) }, UI("Separator", dial).transform, Pivot("Green"), Pivot("Red"), UI("AdditionalTexts", dial).transform);
    }

    /// <summary>The table: nine places under betspaceParent, each with its chance and coefficient
    /// texts, a collider to click and its effect.</summary>
    static Transform Table<T>() where T : Component
    {
        // The table sits at z -15; places run along -x two units apart, Place1 at x 0 to Place9 at
        // x -16.
        var places = Obj("BetSpaces", Obj("Table", position: new Vector3(0, 0, -15)).transform).transform;
        for (int i = 1; i <= 9; i++)
        {
            var place = Obj("Place" + i, places, position: new Vector3(-2 * (i - 1), 0, 0));
            place.Add<BoxCollider>(c => c.size = new Vector3(1.8f, 0.1f, 1.8f));
            Obj("Place" + i + "Chance", place.transform).Add<TextMeshPro>();
            Obj("Place" + i + "Coef", place.transform).Add<TextMeshPro>();
            Obj("Place" + i + "FX", place.transform).Add<ParticleSystem>();
            place.Add<T>();
        }
        return places;
    }

    /// <summary>The chips to bet with, blue first.</summary>
    static void Chips(params int[] values)
    {
        var names = new[] { "bluechip", "redchip", "greenchip", "blackchip" };
        var tray = Obj("Chips", position: new Vector3(0, 0, -20)).transform;
        // Each value takes the chip name at its position, laid out two units apart along x at z
        // -20.
        for (int i = 0; i < values.Length; i++)
            Obj(names[i], tray, position: new Vector3(2 * i, 0, 0)).Add<BoxCollider>().gameObject.Add<Chip>(c => c.value = values[i]);
    }

    static void Balance(Transform canvas, float balance)
    {
        Obj("BalanceManager").Add<BalanceManager>(b =>
        {
            b.balance = balance;
            // The text shows one decimal: a balance of 10 reads "10.0".
            b.balanceText = PlainText("BalanceText", canvas, balance.ToString("F1"));
            b.bankText = PlainText("BankText", canvas, "0.0");
        });
    }

    static void Audio()
    {
        var audio = Obj("AudioManager");
        audio.Add<AudioManager>(a =>
        {
            // "chip" is the name Play looks up; the event is given the clips chip-1 and chip-2.
            a.sounds = new[] { new AudioManager.Sound { name = "chip", audioEvent = Sound("Chip", "chip-1", "chip-2") } };
            a.effectsSource = Obj("Effects", audio.transform).Add<AudioSource>();
            a.rollingEvent = Sound("Rolling", "ball-rolling");
            // The rolling source loops, so the sound lasts until BallStopped stops it.
            a.rollingSource = Obj("Rolling", audio.transform).Add<AudioSource>(s => s.loop = true);
        });
    }

    /// <summary>The camera orbiting the wheel: the right mouse button turns it, the wheel zooms.</summary>
    static void OrbitCamera(Transform target)
    {
        // The camera starts at (0, 10, -10) pitched 45 degrees down; the orbit script keeps it 14
        // from the rotor, at most 20.
        var cam = Obj("Main Camera", position: new Vector3(0, 10, -10));
        cam.tag = "MainCamera";
        cam.transform.localRotation = Quaternion.Euler(45, 0, 0);
        cam.Add<Camera>();
        cam.Add<MouseOrbitImproved>(m => { m.target = target; m.distance = 14; m.distanceMax = 20; });
    }
}
