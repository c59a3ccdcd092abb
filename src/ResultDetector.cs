/*
 * Sets its result once the ball has stayed in this trigger for over 100 consecutive frames while
 * ResultManager is spinning.
 */
using UnityEngine;

public class ResultDetector : MonoBehaviour
{
    private bool hitting = false;
    private int hitTime = 0;
    public int result = 0;

    void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.name == "ball")
        {
            hitting = true;
        }
    }

    void OnTriggerExit(Collider col)
    {
        if (col.gameObject.name == "ball")
        {
            hitting = false;

        }
    }
    void Update()
    {
        if (hitting && ResultManager.spinning)
        {
            hitTime++;
        }
        else
        {
            // Leaving the trigger or a stop in spinning restarts the count.
            hitTime = 0;
        }

        // From frame 101 on, SetResult is called again every frame.
        if(hitTime > 100){
            ResultManager.SetResult(result);            
        }

    }
}
