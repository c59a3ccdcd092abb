/*
 * On an int raise it invokes Response1, then the entry in Responses at that index.
 */
using UnityEngine;
using UnityEngine.Events;

public class GameEventListenerMulty : GameEventListener
{
    public UnityEvent[] Responses;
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
    internal override void OnEventRaised(int param)
    {
        Response1.Invoke(param);
        // The parameter must be a valid index into Responses, or this throws.
        Responses[param].Invoke();
    }


}
