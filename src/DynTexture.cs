/*
 * Shows a split wheel as a radial fill image with a rotated separator and two percentage labels,
 * one for each share. OnBetOpened sets the split from a percent and remembers it for
 * GetLastPercent. OnQsizeChanged sets the split from a count instead. Both paths update the fill,
 * the separator angle, the label pivots and the label text, and they reuse one StringBuilder.
 * Start must run first, because it finds the labels and their skew components.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;


public class DynTexture : MonoBehaviour
{
    public Image dynamicImage;
    public Image[] thinImage;
    public Transform separator;
    public RectTransform greenTextPivot;
    public RectTransform redTextPivot;

    private int qsize;
    private float fillAmount;
    private float angle;
    private float txtAngle;
    private TextMeshProUGUI greenText;
    private TextMeshProUGUI redText;
    private System.Text.StringBuilder stringBuilder;
    private TMPro.Examples.SkewTextExample skewGreen;
    private TMPro.Examples.SkewTextExample skewRed;

    private const string percentSign = " %";

    /// <summary>
    /// Only OnBetOpened sets this value, so GetLastPercent returns 0 until that method is first
    /// called.
    /// </summary>
    float lastPercent;

    void Start()
    {
        greenText = greenTextPivot.GetComponentInChildren<TextMeshProUGUI>();
        redText = redTextPivot.GetComponentInChildren<TextMeshProUGUI>();

        skewGreen = greenText.GetComponent<TMPro.Examples.SkewTextExample>();
        skewRed = redText.GetComponent<TMPro.Examples.SkewTextExample>();

        stringBuilder = new System.Text.StringBuilder("50.0 %");
        thinImage[0].gameObject.SetActive(false);
    }

    public void OnQsizeChanged(int _qsize)
    {
        qsize = _qsize;
        WheelUpdate();
    }


    public void OnBetOpened(float _percent)
    {
        lastPercent = _percent;

        // The percent is expected on a 0 to 100 scale; for example, 30 becomes a fill of 0.3 and
        // an angle of 108 degrees.
        fillAmount = _percent * 0.01f;

        dynamicImage.fillAmount = fillAmount;
        angle = fillAmount * 360.0f;


        separator.localRotation = Quaternion.Euler(Vector3.zero);
        separator.localRotation = Quaternion.Euler(0, angle, 0);

        separator.gameObject.SetActive(true);

        // The green pivot turns to 180 minus half the filled angle, and the red pivot turns to the
        // opposite side; for 30 percent, these are 126 and 306 degrees.
        txtAngle = 180.0f - angle * 0.5f;
        greenTextPivot.localRotation = Quaternion.Euler(0, 0, txtAngle);
        redTextPivot.localRotation = Quaternion.Euler(0, 0, txtAngle + 180);


        // The shared builder is cleared before each label, so no earlier text is carried into the
        // new one.
        stringBuilder.Remove(0, stringBuilder.Length);
        // The red label shows the complement, so 30 gives "70.0 %".
        stringBuilder.AppendFormat("{0:F1}", 100 - _percent).Append(percentSign);
        redText.SetText(stringBuilder.ToString());
        skewRed.Skew();

        stringBuilder.Remove(0, stringBuilder.Length);
        stringBuilder.AppendFormat("{0:F1}", _percent).Append(percentSign);
        greenText.SetText(stringBuilder.ToString());
        skewGreen.Skew();
    }



    public void HideIndicator()
    {
        thinImage[0].gameObject.SetActive(false);
    }

    void WheelUpdate()
    {
        // The split gives one part of qsize to red; for example, qsize 4 gives a fill of 0.75, an
        // angle of 270 degrees, red 25.0 % and green 75.0 %. With qsize 1 the fill is 0 and green
        // shows 0.0 %.
        fillAmount = 1.0f - 1.0f / qsize;
        dynamicImage.fillAmount = fillAmount;
        angle = fillAmount * 360.0f;


        separator.localRotation = Quaternion.Euler(Vector3.zero);
        separator.localRotation = Quaternion.Euler(0, angle, 0);

        separator.gameObject.SetActive(true);

        txtAngle = 180.0f - angle * 0.5f;
        greenTextPivot.localRotation = Quaternion.Euler(0, 0, txtAngle);
        redTextPivot.localRotation = Quaternion.Euler(0, 0, txtAngle + 180);


        stringBuilder.Remove(0, stringBuilder.Length);
        stringBuilder.AppendFormat("{0:F1}", 100.0f / qsize).Append(percentSign);
        redText.SetText(stringBuilder.ToString());
        skewRed.Skew();

        stringBuilder.Remove(0, stringBuilder.Length);
        stringBuilder.AppendFormat("{0:F1}", 100 - 100.0f / qsize).Append(percentSign);
        greenText.SetText(stringBuilder.ToString());
        skewGreen.Skew();

        thinImage[0].gameObject.SetActive(false);
    }

    public float GetLastPercent()
    {
        return lastPercent;
    }


}
