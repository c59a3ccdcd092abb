/*
 * Acts as an event asset that listeners register with. Either Raise overload calls the matching
 * handler on every registered listener.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class GameEvent : ScriptableObject
{

    private List<GameEventListener> _eventListeners = new List<GameEventListener>();

    public void Raise()
    {
        Debug.Log(name + " Raised");
        // Walking backwards means a listener that deregisters during its response does not make
        // the next one get skipped.
        for (int i = _eventListeners.Count - 1; i >= 0; i--)
        {
            _eventListeners[i].OnEventRaised();
        }
    }

    public void Raise(int param)
    {
        Debug.Log(name + " Raised");
        for (int i = _eventListeners.Count - 1; i >= 0; i--)
        {
            _eventListeners[i].OnEventRaised(param);
        }
    }

    public void Register(GameEventListener listener)
    {
        // Duplicates are ignored, so a listener responds once per raise.
        if (!_eventListeners.Contains(listener))
        {
            _eventListeners.Add(listener);
        }
    }

    public void DeRegister(GameEventListener listener)
    {
        if (_eventListeners.Contains(listener))
        {
            _eventListeners.Remove(listener);
        }
    }
}
