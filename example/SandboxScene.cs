/*
 * Builds scene 6 from three groups: a simulation object driving a kinematic ball and a turning
 * box, a result manager fed by triggers in the box's pockets, and UI helpers chained through
 * events. Buttons reach the simulation directly. The menu's open and close go through invokers,
 * event assets and listeners, so its hidden event can hand off to the fade or info panel.
 */
using UnityEngine;
using UnityEngine.Events;
using static Kit;

public static partial class Scenes
{
    /// <summary>Scene 6, the physics sandbox and the UI helpers.</summary>
    static void Sandbox()
    {
        // The canvas covers a 1280 by 720 screen with its centre at (640, 360), so child positions
        // run from -640 to 640 across and from -360 to 360 up and down.
        var canvas = UI("Canvas", null, position: new Vector2(640, 360), size: new Vector2(1280, 720)).transform;
        var sim = Obj("Sandbox").Add<SimControll_Sandbox>(s => { s.minMaxPwr = new Vector2(3, 13); s.simDuration = 4; s.boxRotSpeed = 6; });
        // The ball starts kinematic at (-2, 0.5, 0); with the sphere collider's default half-unit
        // radius it rests on the floor's top at y 0, inside the walls.
        sim.ballRB = Obj("ball", null, position: new Vector3(-2, 0.5f, 0)).Add<Rigidbody>(b => { b.isKinematic = true; b.drag = 1; });
        sim.ballRB.gameObject.Add<SphereCollider>();
        sim.boxRB = Box();
        sim.markerPrefab = Image("marker", null, Color.red).gameObject.AsPrefab();
        var results = Obj("ResultManager").Add<ResultManager>(r => r.resultText = PlainText("Result", canvas));
        Button("Predict", canvas, sim.Predict);
        // The replay button runs the simulation's replay before the result manager's spin, in
        // listener order.
        Button("Replay", canvas, sim.Replay, results.Spin);
        Helpers(canvas);
    }

    /// <summary>A square box that turns about its middle and slows down: a floor, four walls and a
    /// pocket on each quarter of the floor, children of the box so they turn with it. The ball's drag
    /// lets it settle in one of them.</summary>
    static Rigidbody Box()
    {
        var box = Obj("box").Add<Rigidbody>(b => { b.isKinematic = true; b.useGravity = false; b.angularDrag = 1; });
        BoxCollider Part(string name, Vector3 at, Vector3 size, bool trigger = false) =>
            Obj(name, box.transform, position: at).Add<BoxCollider>(c => { c.size = size; c.isTrigger = trigger; });
        // The floor is 6.4 square and 0.2 thick, centred 0.1 below the box origin, so its top is
        // at y 0.
        Part("floor", new Vector3(0, -0.1f, 0), new Vector3(6.4f, 0.2f, 6.4f));
        for (int side = -1; side <= 1; side += 2)
        {
            // Walls 0.2 thick centred at ±3.1 have inner faces at ±3.0 and outer faces at ±3.2,
            // flush with the floor's edges.
            Part("wall", new Vector3(3.1f * side, 1, 0), new Vector3(0.2f, 2, 6.4f));
            Part("wall", new Vector3(0, 1, 3.1f * side), new Vector3(6.4f, 2, 0.2f));
        }
        // Pockets are numbered in loop order: (1.5, 1.5) is 1, (1.5, -1.5) is 2, (-1.5, 1.5) is 3
        // and (-1.5, -1.5) is 4, each 3 by 3 trigger spanning one quarter from the centre to the
        // walls. The increment sits in Add's setup, which runs at once, so each detector keeps its
        // own number.
        int result = 1;
        foreach (var x in new[] { 1, -1 })
            foreach (var z in new[] { 1, -1 })
                Part("Pocket" + result, new Vector3(1.5f * x, 0.5f, 1.5f * z), new Vector3(3, 1, 3), trigger: true)
                    .gameObject.Add<ResultDetector>(d => d.result = result++);
        return box;
    }

    /// <summary>The UI helpers: a menu of slides played as a sequence, opened and closed through
    /// events; a fading panel and an info panel the closed menu leads to; a panel partly off screen,
    /// a rotator and a line that grows to a target.</summary>
    static void Helpers(Transform canvas)
    {
        var menu = UI("Menu", canvas).Add<UI_AnimatorSequence>(s =>
        {
            s.delayBefore = s.delayBetween = s.delayAfter = 0.5f;
            s.sequenceForwardDoneEvent = Event("MenuShown");
            s.sequenceBackwardsDoneEvent = Event("MenuHidden");
        });
        for (int i = 1; i <= 3; i++)
        {
            // Slides sit at y 150, 0 and -150 and start at x -800, beyond the canvas's left edge
            // at -640, then slide in to x 0.
            var at = new Vector2(-800, 300 - 150 * i);
            var slide = Image("Slide" + i, menu.transform, Color.white);
            slide.rectTransform.anchoredPosition = at;
            slide.gameObject.Add<RectTransform_Animator>(a =>
            {
                a.duration = 0.5f;
                a.startPosition = at;
                a.endPosition = new Vector2(0, at.y);
                a.curve = AnimationCurve.EaseInOut(0, 0, 1, 1);
                a.hideAnimationDoneEvent = Event("Slide" + i + "Hidden");
            });
        }

        var open = Obj("OpenInvoker", canvas).Add<GameEventInvoker>(v => v.Event = Event("OpenMenu"));
        var close = Obj("CloseInvoker", canvas).Add<GameEventInvoker>(v => v.Event = Event("CloseMenu"));
        Button("Open", canvas, open.Raise);
        Button("Close", canvas, () => close.Raise(-1));
        Button("CloseToFade", canvas, () => close.Raise(0));
        Button("CloseToInfo", canvas, () => close.Raise(1));
        Listener("OnOpenMenu", canvas, open.Event, menu.PlaySequenceForward);
        Listener("OnCloseMenu", canvas, close.Event).Response1.AddListener(menu.PlaySequenceBackwards);

        var fade = UI("FadePanel", canvas, active: false).Add<UI_Fade_Animator>(f =>
        {
            // Because it animates on enable, switching the panel on from the menu's hidden
            // response plays its entrance.
            f.animateOnEnable = true;
            f.duration = 0.5f;
            f.curve = AnimationCurve.EaseInOut(0, 0, 1, 1);
            f.hideAnimationDoneEvent = Event("FadeHidden");
        });
        Label("FadeText", fade.transform, "a fading panel");
        Button("FadeOut", fade.transform, fade.HideAnimation);
        // After the fade panel hides, the menu slides in again, closing the loop from menu to fade
        // and back.
        Listener("OnFadeHidden", canvas, fade.hideAnimationDoneEvent, menu.PlaySequenceForward);

        var info = UI("Info", canvas).Add<InfoAnimation>();
        info.gameObject.Add<Animator>();
        Label("InfoText", info.transform);
        info.success = Image("InfoSuccess", info.transform, Color.green).rectTransform;
        Button("InfoOk", info.transform, info.PlayOut);
        Button("InfoClose", info.transform, info.HideInfo);

        // Closed without a parameter the menu just hides; with one it leads to that panel.
        Obj("OnMenuHidden", canvas).Add<GameEventListenerMulty>(l =>
        {
            l.Events = new[] { menu.sequenceBackwardsDoneEvent };
            l.Response = new UnityEvent();
            l.Response1 = new GameEventListener.MyUnityEvent();
            l.Responses = new[] { new UnityEvent(), new UnityEvent() };
            l.Responses[0].AddListener(() => fade.gameObject.SetActive(true));
            l.Responses[1].AddListener(() => info.gameObject.SetActive(true));
            l.Responses[1].AddListener(() => info.SetMessage("menu closed"));
        });

        // Centred 600 right of the canvas centre with a width of 400, the panel spans 400 to 800
        // and passes the 640 edge by 160.
        var fit = UI("FitPanel", canvas, position: new Vector2(600, -100), size: new Vector2(400, 200));
        fit.Add<FitInScreen>();
        Button("TogglePanel", canvas, () => fit.SetActive(!fit.activeSelf));

        UI("Spinner", canvas, position: new Vector2(-500, 250)).Add<SimpleRotator>(r => r.speed = 90);

        var target = UI("LineTarget", canvas, position: new Vector2(300, -200)).transform;
        var line = UI("Line", canvas, position: new Vector2(-300, -200)).Add<Control_UILine>();
        // The target is set before the animation starts, in listener order.
        Button("DrawLine", canvas, () => line.SetTargetPoint(target), line.StartAnimation);
    }
}
