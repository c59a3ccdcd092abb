using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class FitInScreen : MonoBehaviour
{
    // Reference to the object's RectTransform
    private RectTransform myRT;
    private Rect screenRect;
    Vector3[] corners;
    bool isObjectOverflowing = false;

    // The center position of the screen
    private Vector3 screenCenter;

    void Start()
    {
        // GetWorldCorners fills an existing array of exactly four, so it is allocated once here.
        corners = new Vector3[4];
        // Screen size is captured once; a later resize leaves this rect and the center stale.
        screenRect = new Rect(0f, 0f, Screen.width, Screen.height);
        myRT = GetComponent<RectTransform>();
        screenCenter = screenRect.center;
        CheckOverlap();
        if (isObjectOverflowing)
        {
            print("X center: " + myRT.rect.center.x + " Y center: "
             + myRT.rect.center.y);
            print("X position: " + myRT.rect.position.x + " Y position: "
             + myRT.rect.position.y);
            print("X converted: " + myRT.
                TransformPoint(myRT.rect.center).x + "X conv: " + myRT.
                TransformPoint(myRT.rect.center).y);
            StartCoroutine(SlideInView());
        }
    }

    private void OnEnable()
    {
        // Before Start has run, the corners array and rect are not ready.
        if (myRT == null)
        {
            return;
        }

        CheckOverlap();
        if (isObjectOverflowing)
        {
            print("X center: " + myRT.rect.center.x + " Y center: "
         + myRT.rect.center.y);
            print("X position: " + myRT.rect.position.x + " Y position: "
             + myRT.rect.position.y);
            print("X converted: " + myRT.
                TransformPoint(myRT.rect.center).x + "X conv: " + myRT.
                TransformPoint(myRT.rect.center).y);
            print("W X: " + myRT.position.x + "W Y" + myRT.
                position.y);
            // The first enable returns early; Start checks and slides in its place.
            StartCoroutine(SlideInView());
        }
    }

    private void CheckOverlap()
    {
        // Gets the world positions of the rect’s corners
        myRT.GetWorldCorners(corners);

        // One corner outside the screen is enough to count the whole rect as overflowing.
        isObjectOverflowing = false;
        for (int i = 0; i < corners.Length; i++)
        {
            // Checks if any corner is outside the screen
            if (!screenRect.Contains(corners[i]))
            {
                // Cleared before the loop, so a rect back on screen does not slide again.
                isObjectOverflowing = true;
                break;
            }
        }
    }

    IEnumerator SlideInView()
    {
        // The speed at which objects will slide into position
        while (Mathf.Abs(screenCenter.x - myRT.position.x) > 0.5f || Mathf.Abs(screenCenter.y - myRT.position.y) > 0.5f)
        {
            // Each frame covers a deltaTime times 0.5 share of the remaining distance, e.g. 0.008
            // at 60 fps.
            myRT.position = Vector3.Lerp(myRT.position, screenCenter, Time.deltaTime * 0.5f);
            yield return null;
        }
        yield break;
    }
}
