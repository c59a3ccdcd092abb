using System.Collections;
using UnityEngine;

/// <summary>
/// Fades a panel in and out through its CanvasGroup along a curve, modelled on
/// RectTransform_Animator. A faded-out panel is switched off and raises its done event.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UI_Fade_Animator : UI_AnimatorBase
{
    private float timer;
    public float duration = 1.0f;
    public AnimationCurve curve;
    public bool animateOnEnable;
    public GameEvent hideAnimationDoneEvent;

    private CanvasGroup canvasGroup;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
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
        StopAllCoroutines();
        timer = 0.0f;
        StartCoroutine(FadeCoroutine(0.0f, 1.0f));
    }

    public override void HideAnimation()
    {
        StopAllCoroutines();
        timer = 0.0f;
        StartCoroutine(FadeCoroutine(1.0f, 0.0f));
    }

    private IEnumerator FadeCoroutine(float from, float to)
    {
        while (timer <= duration)
        {
            timer += Time.deltaTime;
            canvasGroup.alpha = Mathf.LerpUnclamped(from, to, curve.Evaluate(timer / duration));
            yield return null;
        }

        canvasGroup.alpha = to;
        if (to > 0.0f) yield break;

        if (hideAnimationDoneEvent != null) hideAnimationDoneEvent.Raise();
        gameObject.SetActive(false);
    }
}
