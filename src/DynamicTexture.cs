/*
 * Keeps the wheel graphic and the betting grid in step with the queue size chosen in the dropdown.
 * OnQsizeChanged turns the option index into qsize and redraws the wheel split with its green and
 * red percentage labels. It then shows qsize - 1 betting places, and each one refreshes its own
 * percentage and coefficient. OnBetOpened redraws the same split for one chosen percentage. It
 * also finds which betting place holds the active bet, so other code can read that place's values
 * by index; ResetBetPlaces records that index before clearing the flags, so PlayBetFX can play its
 * effect later.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TMPro.Examples;
using System.Text;

public class DynamicTexture : MonoBehaviour
{ 
    /// <summary>
    /// Option i reads "Q size i + 2", matching the + 2 that OnQsizeChanged adds to the index.
    /// </summary>
    List<string> m_DropOptions = new List<string> { "Q size 2", "Q size 3" , "Q size 4", "Q size 5", "Q size 6", "Q size 7", "Q size 8", "Q size 9", "Q size 10" };
    public Dropdown dropdown;
    public Image dynamicImage;
    public Image[] thinImage;
    public Transform separator;
    public RectTransform greenTextPivot;
    public RectTransform redTextPivot;
    public Transform betspaceParent;    
    public Transform additionalTexts;

    TextMeshProUGUI greenText, redText;
    StringBuilder stringBuilder;
    SkewTextExample skewGreen;
    SkewTextExample skewRed;
    const string percent = " %";
    int qsize;
    float fillAmount;
    float angle;
    float txtAngle;
    BettingPlace[] bettingPlaces;
    Transform[] betplaceTransforms;
    int activeBetIndex;

    private void Start()
    {
        dropdown.ClearOptions();
        dropdown.AddOptions(m_DropOptions);


        greenText = greenTextPivot.GetComponentInChildren<TextMeshProUGUI>();
        redText = redTextPivot.GetComponentInChildren<TextMeshProUGUI>();
        skewGreen = greenText.GetComponent<SkewTextExample>();
        skewRed = redText.GetComponent<SkewTextExample>();
        stringBuilder = new StringBuilder("50.0 %");

        // Inactive places are included, since BetTableUpdate toggles them; at least qsize - 1
        // places must exist, so nine for the largest size.
        bettingPlaces = betspaceParent.GetComponentsInChildren<BettingPlace>(true);
        Debug.Log(bettingPlaces.Length);
        betplaceTransforms = new Transform[bettingPlaces.Length];
        for (int i = 0; i < bettingPlaces.Length; i++)
        {
            betplaceTransforms[i] = bettingPlaces[i].transform;
        }

        thinImage[0].gameObject.SetActive(false);
        // Index 2 is the "Q size 4" option.
        dropdown.value = 2;
    }

    public void ResetBetPlaces(bool _acitive)
    {
        for (int i = 0; i < bettingPlaces.Length; i++)
        {
            if (bettingPlaces[i].GetActiveBet())
            {
                // Recorded before the flag is overwritten below, so PlayBetFX still knows which
                // place held the bet.
                activeBetIndex = i;
            }
            bettingPlaces[i].SetActiveBet(_acitive);
        }

        HideIndicator();
    }

    public void PlayBetFX()
    {
        if(activeBetIndex == -1)
        {
            return;
        }
        bettingPlaces[activeBetIndex].PlayFX();
        // Cleared so the effect plays once per recorded bet.
        activeBetIndex = -1;
    }
    //method called on q size change
    public void OnQsizeChanged(int _qsize)
    {
        // Ignored once a bet has been opened for spinning, which keeps the wheel and grid fixed.
        if(GameManager.canSpin)
        {
            return;
        }
        qsize = _qsize + 2;
        WheelUpdate();
        BetTableUpdate();
    }

    public void OnBetPlaced(float percent)
    {
        thinImage[0].gameObject.SetActive(true);
        for (int i = 0; i < thinImage.Length; i++)
        {
            // Percent runs from 0 to 100 and fill from 0 to 1, so 40 gives 0.4.
            thinImage[i].fillAmount = percent * 0.01f;
        }
    }
    public void OnBetOpened(float _percent)
    {
        fillAmount = _percent * 0.01f;
        dynamicImage.fillAmount = fillAmount;
        angle = fillAmount * 360;
        separator.localRotation = Quaternion.Euler(Vector3.zero);
        separator.localRotation = Quaternion.Euler(0f, angle, 0f);
        // Puts the labels in the middle of each part: for 75, the angle is 270, the green pivot
        // sits at 45 degrees and the red one opposite at 225.
        txtAngle = 180f - (angle * 0.5f);
        greenTextPivot.localRotation = Quaternion.Euler(0f, 0f, txtAngle);
        redTextPivot.localRotation = Quaternion.Euler(0, 0f, txtAngle + 180f);

        stringBuilder.Remove(0, stringBuilder.Length);
        stringBuilder.AppendFormat("{0:F1}", 100f - _percent).Append(percent);
        redText.SetText(stringBuilder.ToString());
        skewRed.Skew();

        stringBuilder.Remove(0, stringBuilder.Length);
        stringBuilder.AppendFormat("{0:F1}", _percent).Append(percent);
        greenText.SetText(stringBuilder.ToString());
        skewGreen.Skew();
    }

    public void HideIndicator()
    {
        thinImage[0].gameObject.SetActive(false);
    }

    public int GetActiveBet()
    {
        for (int i = 0; i < bettingPlaces.Length; i++)
        {
            if (bettingPlaces[i].GetActiveBet())
            {
                return i;
            }
        }
        return -1;
    }

    public int GetChipValue(int index)
    {
        return bettingPlaces[index].chipStack.GetValue();
    }

    public float GetCoefficient(int index)
    {
        return bettingPlaces[index].winCoeficient;
    }

    public float GetPercentage(int index)
    {
        return bettingPlaces[index].GetPercentage();
    }

    public int GetQSize()
    {
        return qsize;
    }

    //Update the Dynamic texture wheel with scaled time space
    void WheelUpdate()
    {
        // For qsize 4 this gives fill 0.75, the separator at 270 degrees, a green label of 75.0 %
        // and a red label of 25.0 %.
        fillAmount = 1f - (1f / qsize);
        dynamicImage.fillAmount = fillAmount;
        angle = fillAmount * 360;
        separator.localRotation = Quaternion.Euler(Vector3.zero);
        separator.localRotation = Quaternion.Euler(0f, angle, 0f);
        separator.gameObject.SetActive(true);
        
        txtAngle = 180f - (angle * 0.5f);
        greenTextPivot.localRotation = Quaternion.Euler(0f, 0f, txtAngle);
        redTextPivot.localRotation = Quaternion.Euler(0, 0f, txtAngle + 180f);

        stringBuilder.Remove(0, stringBuilder.Length);
        stringBuilder.AppendFormat("{0:F1}", 100f / qsize).Append(percent);
        redText.SetText(stringBuilder.ToString());
        skewRed.Skew();

        stringBuilder.Remove(0, stringBuilder.Length);
        stringBuilder.AppendFormat("{0:F1}", 100f - (100f / qsize)).Append(percent);
        greenText.SetText(stringBuilder.ToString());
        skewGreen.Skew();

        thinImage[0].gameObject.SetActive(false);
    }

    //Update betting grid based on time space
    void BetTableUpdate()
    {
        for (int i = 0; i < betplaceTransforms.Length; i++)
        {
            betplaceTransforms[i].gameObject.SetActive(false);
        }
        // Shifts the grid one unit to the right for each size step above 2.
        betspaceParent.localPosition = Vector3.right * (qsize - 2);

        // Only the first qsize - 1 places are shown; with qsize 4, places 0 to 2 get 75.0, 50.0
        // and 25.0 % from UpdateTexts.
        for (int i = 0; i < qsize - 1; i++)
        {
            betplaceTransforms[i].gameObject.SetActive(true);
            bettingPlaces[i].UpdateTexts(qsize, i);
        }
    }

}
