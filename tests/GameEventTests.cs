/*
 * Checks that raising a GameEvent through a GameEventInvoker reaches the listener components
 * subscribed to it. A GameEventListener and a GameEventListenerMulty are wired to one event inside
 * the build bracket. The event is raised once with an int and once without, and the multy listener
 * is deactivated before the second raise.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class GameEventTests
{
    [Fact]
    public void RaisedEventsReachEnabledListenersAndTheirResponses()
    {
        Engine.Reset();
        var calls = new List<string>();
        var gameEvent = ScriptableObject.CreateInstance<GameEvent>();

        Engine.BeginBuild();
        var plain = new GameObject("plain").AddComponent<GameEventListener>();
        plain.Events = new[] { gameEvent };
        plain.Response = new UnityEvent();
        plain.Response.AddListener(() => calls.Add("plain"));
        plain.Response1 = new GameEventListener.MyUnityEvent();
        plain.Response1.AddListener(p => calls.Add("plain " + p));
        var multy = new GameObject("multy").AddComponent<GameEventListenerMulty>();
        multy.Events = new[] { gameEvent };
        multy.Response = new UnityEvent();
        multy.Response1 = new GameEventListener.MyUnityEvent();
        multy.Response1.AddListener(p => calls.Add("multy " + p));
        multy.Responses = new[] { new UnityEvent(), new UnityEvent() };
        multy.Responses[1].AddListener(() => calls.Add("multy response 1"));
        var invoker = new GameObject("invoker").AddComponent<GameEventInvoker>();
        invoker.Event = gameEvent;
        Engine.EndBuild();

        // A raise with 1 reaches the one-argument Response1 handlers with that value and the multy
        // listener's Responses[1], but not plain's argument-less Response. The expected list also
        // pins the multy listener as heard before the plain one.
        invoker.Raise(1);
        Assert.Equal(new[] { "multy 1", "multy response 1", "plain 1" }, calls);

        // A disabled listener is deregistered and hears nothing.
        calls.Clear();
        multy.gameObject.SetActive(false);
        // Raised without an argument, only the argument-less Response answers, so plain's
        // Response1 stays silent.
        invoker.Raise();
        Assert.Equal(new[] { "plain" }, calls);
    }
}
