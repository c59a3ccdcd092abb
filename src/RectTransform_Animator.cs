/*
 * Slides a RectTransform's anchored position between two points along an animation curve over
 * duration seconds. UI_AnimatorBase is the show and hide contract that it fills. Show moves from
 * start to end and hide moves from end to start; both share one timer and first stop any running
 * slide. Hide raises an optional event when it finishes. With relativeToParent, each show frame
 * recomputes the end y from the parent and own heights.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;



public abstract class UI_AnimatorBase : MonoBehaviour
{
    public abstract void ShowAnimation();
    public abstract void HideAnimation();
}



public class RectTransform_Animator : UI_AnimatorBase
{
    private float timer;
    public float duration = 1.0f;

    public Vector2 startPosition;
    public Vector2 endPosition;
    public bool relativeToParent = false;
    public bool reverseRelative = false;

    Vector2 animatedVector;

    private RectTransform myTransform;
    private RectTransform parentTransform;

    public AnimationCurve curve;

    public bool animateOnEnable;
    public GameEvent hideAnimationDoneEvent;

    private void Awake()
    {
        myTransform = GetComponent<RectTransform>();
        if (relativeToParent)
        {
            // The parent must have a RectTransform when relativeToParent is set, because the show
            // loop reads its height.
            parentTransform = transform.parent.GetComponent<RectTransform>();
        }

    }

    private void OnEnable()
    {
        if (animateOnEnable)
        {
            ShowAnimation();
        }
    }


    public override void ShowAnimation()
    {
        // A running slide is stopped first, as it would share the timer with this one.
        StopAllCoroutines();
        timer = 0.0f;
        animatedVector = startPosition;
        StartCoroutine(ShowCoroutine());
    }

    public override void HideAnimation()
    {
        StopAllCoroutines();
        timer = 0.0f;
        animatedVector = endPosition;
        StartCoroutine(HideCoroutine());
    }


    private IEnumerator ShowCoroutine()
    {
        // The timer is incremented before it is evaluated, so the last frame can pass the curve a
        // value above 1. For example, a timer of 1.02 with a duration of 1 gives 1.02, and
        // LerpUnclamped follows the curve beyond the end points.
        while (timer <= duration)
        {
            timer += Time.deltaTime;
            if (relativeToParent)
            {
                // For example, a parent 800 high and a self 200 high put the end y at 600, or at
                // -600 with reverseRelative.
                endPosition.y = parentTransform.rect.height - myTransform.rect.height;
                if (reverseRelative) endPosition.y *= -1;
            }
            animatedVector = Vector2.LerpUnclamped(startPosition, endPosition, curve.Evaluate(timer / duration));
            myTransform.anchoredPosition = animatedVector;
            yield return null;
        }

    }

    private IEnumerator HideCoroutine()
    {
        while (timer <= duration)
        {
            timer += Time.deltaTime;

            // Hide starts from the endPosition last computed by show and does not recompute it in
            // relative mode.
            animatedVector = Vector2.LerpUnclamped(endPosition, startPosition, curve.Evaluate(timer / duration));
            myTransform.anchoredPosition = animatedVector;
            yield return null;
        }

        if (hideAnimationDoneEvent != null) hideAnimationDoneEvent.Raise();
        yield return null;
    }


}
