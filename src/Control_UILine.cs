/*
 * Draws a two-point UI line from this object's position to a target and animates the line growing
 * toward it. Awake makes sure the line has at least two points and puts both at this object.
 * SetTargetPoint stores the target and its instance ID and hides the line. StartAnimation must
 * come after SetTargetPoint, because the coroutine reads the stored target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



[RequireComponent(typeof(daltanor.DataRenderer2D.UILine))]
public class Control_UILine : MonoBehaviour
{
    private daltanor.DataRenderer2D.UILine line;

    private Transform my_Transform;
    private Transform targetTransform;

    public float lineWidth = 2.0f;

    public float animSpeed = 1.0f;

    public float yOffset = 10;

    private int callerID = -1;


    private void Awake()
    {
        my_Transform = transform;

        line = GetComponent<daltanor.DataRenderer2D.UILine>();

        // Point 1 is moved later, so the line needs at least two points.
        while (line.line.Count < 2)
        {
            line.line.Push();
        }

        ResetLine();
    }


    // Set All Line points to the origin
    public void ResetLine()
    {
        for (int i = 0; i < 2; i++)
        {
            line.line.EditPoint(i, my_Transform.position, lineWidth);
        }
    }

    public void SetTargetPoint(Transform _targetTransform)
    {
        callerID = _targetTransform.GetInstanceID();
        targetTransform = _targetTransform;
        line.line.option.endRatio = 0.0f;
    }

    public int GetCallerID()
    {
        return callerID;
    }

    public void StartAnimation()
    {
        StartCoroutine(FadeInAnimation());
    }

    private IEnumerator FadeInAnimation()
    {

        yield return null;


        float currentRatio = 0;
        line.line.option.startRatio = 0;


        // The target position is taken once, so the end point does not follow a target that moves
        // during the animation.
        Vector3 targetPos = new Vector3(targetTransform.position.x, targetTransform.position.y + yOffset, targetTransform.position.z);

        // With animSpeed 1 the ratio reaches 1 after about one second. The last step can
        // overshoot, for example to 1.02.
        while (currentRatio < 1.0f)
        {
            currentRatio += Time.deltaTime * animSpeed;
            line.line.EditPoint(1, targetPos , lineWidth);
            line.line.option.endRatio = currentRatio;
            yield return null;
        }

    }


}
