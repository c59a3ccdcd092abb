using UnityEngine;

public class TriggerResult : MonoBehaviour
{
    bool hitting = false;
    /// <summary>
    /// Counts frames, not seconds, so the dwell needed depends on the frame rate.
    /// </summary>
    int hitTime = 0;
    public int result;

    public JS_InteropLayer interopLayer;

    private void OnTriggerEnter(Collider col)
    {
        if (col.CompareTag("Ball"))
        {
            hitting = true;
        }
    }

    private void OnTriggerExit(Collider col)
    {
        if (col.CompareTag("Ball"))
        {
            hitting = false;
        }
    }

    private void Update()
    {
        // while spinning, count how long the ball stays in the segment
        if (hitting && GameManager.isSpinning)
        {
            hitTime++;
        }
        else
        {
            // Any frame outside the segment or after spinning stops resets the count.
            hitTime = 0;
        }

        // if hit for long enough, report the winning segment through the interop layer.
        if (hitTime > 100)
        {
            interopLayer.SendRequestProcessResult(result);
        }
    }
}
