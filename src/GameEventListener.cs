/*
 * While enabled, it stays subscribed to every GameEvent in Events. When one is raised it invokes
 * Response, or Response1 with the integer on the int overload.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameEventListener : MonoBehaviour
{

    public GameEvent[] Events;
    public UnityEvent Response;
    public MyUnityEvent Response1;

    private void OnEnable()
    {
        foreach (GameEvent e in Events)
        {
            e.Register(this);
        }

    }
    private void OnDisable()
    {
        foreach (GameEvent e in Events)
        {
            e.DeRegister(this);
        }
    }

    public void OnEventRaised()
    {
        Response.Invoke();
    }

    /// <summary>
    /// This is virtual so GameEventListenerMulty can add a response chosen by index.
    /// </summary>
    internal virtual void OnEventRaised(int param)
    {
        Response1.Invoke(param);
    }
    /// <summary>
    /// This concrete subclass lets the inspector serialize an int-argument UnityEvent.
    /// </summary>
    [System.Serializable]
    public class MyUnityEvent : UnityEvent<int> { }
}
