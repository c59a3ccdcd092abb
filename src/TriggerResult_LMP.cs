/*
 * Reports this slot's result once the ball has stayed inside its trigger for more than 100
 * consecutive frames during a spin. It then reports again every frame until the ball leaves or
 * spinning stops.
 */
using UnityEngine;

public class TriggerResult_LMP : MonoBehaviour
{
    bool hitting;
    int hitTime;
    public int result = 0;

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

    void Update()
    {
        if (hitting == false || GameManager_LMP.isSpinning == false)
        {
            hitTime = 0;
        }
        else
        {
            hitTime++;
        }

        if (hitTime > 100)
        {
            GameManager_LMP.gmInstance.CalculateResult(result);
        }
    }
}
