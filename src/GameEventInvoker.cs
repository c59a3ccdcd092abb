/*
 * Forwards its Raise calls to the assigned GameEvent asset.
 */
using UnityEngine;

public class GameEventInvoker : MonoBehaviour
{
    public GameEvent Event;
    public void Raise()
    {
        Event.Raise();
    }
    public void Raise(int param)
    {
        Event.Raise(param);
    }
   
}
