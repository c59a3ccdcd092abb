/*
 * Spins this UI element about its Z axis each frame, at speed degrees per second.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleRotator : MonoBehaviour
{
    RectTransform myTransform;
    public float speed = 5.0f;

    void Start()
    {
        myTransform = GetComponent<RectTransform>();
    }

    void Update ()
    {
        // Multiplying by deltaTime keeps the spin rate independent of frame rate.
        myTransform.Rotate(new Vector3(0.0f, 0.0f, speed * Time.deltaTime));
    }
}
