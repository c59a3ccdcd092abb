/*
 * Draws the wheel graphic and lays out the row of betting places for a chosen queue size. A
 * dropdown pick becomes qsize (index plus two). WheelUpdate then redraws the filled arc, the
 * separator and the two percentage labels, and BetTableUpdate shows qsize minus one places, giving
 * each its slot index through UpdateTexts. When a bet is opened, OnBetOpened repeats the drawing
 * with that bet's chance. It also looks up betting places by index for the bowl button and the bet
 * panel, and finds the current player's stack for the result effect.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using TMPro.Examples;
using UnityEngine;
using UnityEngine.UI;

public class DynamicTexture_LMP : MonoBehaviour {

    /// <summary>
    /// Nine labels for sizes 2 through 10, so dropdown index i maps to qsize i + 2.
    /// </summary>
    List<string> m_DropOptions = new List<string> { "Q size 2", "Q size 3", "Q size 4", "Q size 5", "Q size 6", "Q size 7", "Q size 8", "Q size 9", "Q size 10" };
    #region Unity Fields
    public Dropdown dropdown;

    public Image dynamicImage;
    public Image[] thinImage;
    public Transform separator;
    public RectTransform greenTextPivot;
    public RectTransform redTextPivot;
    public Transform betspaceParent;
    public Transform additionalTexts;
    #endregion

    private int qsize;
    private float fillAmount;
    private float angle;
    private float txtAngle;
    private TextMeshProUGUI greenText;
    private TextMeshProUGUI redText;
    private StringBuilder stringBuilder;
    private SkewTextExample skewGreen;
    private SkewTextExample skewRed;

    private const string percent = " %";
    /// <summary>
    /// Collected in Start including inactive children, in hierarchy order; that order is the slot
    /// index used by every lookup here.
    /// </summary>
    private BettingPlace_LMP[] bettingPlaces;
    private Transform[] betplaceTransforms;


    private void Start() {
        dropdown.ClearOptions();

        dropdown.AddOptions(m_DropOptions);
        
        greenText = greenTextPivot.GetComponentInChildren<TextMeshProUGUI>();
        redText = redTextPivot.GetComponentInChildren<TextMeshProUGUI>();

        skewGreen = greenText.GetComponent<SkewTextExample>();
        skewRed = redText.GetComponent<SkewTextExample>();

        stringBuilder = new StringBuilder("50.0 %");

        bettingPlaces = betspaceParent.GetComponentsInChildren<BettingPlace_LMP>(true);
        UnityEngine.Debug.Log(bettingPlaces.Length);
        betplaceTransforms = new Transform[bettingPlaces.Length];
        for(int i = 0; i < bettingPlaces.Length; i++) {
            betplaceTransforms[i] = bettingPlaces[i].transform;
        }
        thinImage[0].gameObject.SetActive(false);
        
        // Index 2 corresponds to queue size 4.
        dropdown.value = 2;
    }

    /// <summary>
    /// Gives every slot the same active flag and hides the thin indicator.
    /// </summary>
    public void ResetBetPlaces(bool _acitive) {
        for (int i = 0; i < bettingPlaces.Length; i++) {
            bettingPlaces[i].SetActiveBet(_acitive);
        }

        HideIndicator();
    }

    public void PlayBetFX()
    {
        //only current client playes a win or loose fx. others watch.
        int fxidx = -1;

        // Stops at the first place holding a stack marked with the current player; FindPlayerBet
        // clears that mark as it returns.
        for(int i = 0; i < bettingPlaces.Length; i++)
        {
            fxidx = bettingPlaces[i].FindPlayerBet();
            if (fxidx != -1)
            {
                bettingPlaces[i].PlayFX(fxidx);
                break;
            }
        }
       
    }

    public void OnQsizeChanged(int _qsize) {

        // The queue size stays fixed once a spin is allowed.
        if (GameManager_LMP.canSpin)
           return;

        qsize = _qsize + 2;
        
        WheelUpdate();
        BetTableUpdate();

    }

    public void OnBetPlaced(float percent) {
        thinImage[0].gameObject.SetActive(true);
        for(int i = 0; i < thinImage.Length; i++) { 
            // Turns a percent into a 0 to 1 fill, so 40 gives 0.4.
            thinImage[i].fillAmount = percent * 0.01f;
        }
    }

    public void OnBetOpened(float _percent) {

      

        // Same drawing as WheelUpdate but for the bet's chance: 75 gives fill 0.75, the separator
        // at 270 degrees and the labels turned to 180 - 135 = 45 and 225 degrees.
        fillAmount = _percent * 0.01f;
        dynamicImage.fillAmount = fillAmount;

        angle = fillAmount * 360;

        separator.localRotation = Quaternion.Euler(Vector3.zero);
        separator.localRotation = Quaternion.Euler(0.0f, angle, 0.0f);

        txtAngle = 180 - angle * 0.5f;

        greenTextPivot.localRotation = Quaternion.Euler(new Vector3(0, 0, txtAngle));
        redTextPivot.localRotation = Quaternion.Euler(new Vector3(0, 0, txtAngle + 180));

        stringBuilder.Remove(0, stringBuilder.Length);
        // Red shows the complement and green shows the chance itself.
        stringBuilder.AppendFormat("{0:F1}", 100-_percent).Append(percent);
        redText.SetText(stringBuilder.ToString());
        skewRed.Skew();

        stringBuilder.Remove(0, stringBuilder.Length);
        stringBuilder.AppendFormat("{0:F1}", _percent).Append(percent);
        greenText.SetText(stringBuilder.ToString());
        skewGreen.Skew();
    }

    public void HideIndicator() {
        thinImage[0].gameObject.SetActive(false);
    }



    /// <summary>
    /// Returns the lowest index among active slots, or -1 if none is active.
    /// </summary>
    public int GetActiveBet()
    {
        for (int i = 0; i < bettingPlaces.Length; i++)
        {
            if (bettingPlaces[i].GetActiveBet())
                return i;
        }

        return -1; //no active bet
    }

    public int GetChipValue(int index)
    {
        return bettingPlaces[index].chipStack.GetValue();
    }

    public   float GetCoefficient(int index)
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

    /// <summary>
    /// The order matters: PlaceBet adds the chip and sets the slot active, ActivateBet registers
    /// the stack value, and closing the panel with true allows the spin before the turn moves on.
    /// </summary>
    public void PlaceBet(int index)
    {

        bettingPlaces[index].PlaceBet();
        bettingPlaces[index].ActivateBet();
        GameManager_LMP.gmInstance.CloseBetPanel(true);
        GameManager_LMP.gmInstance.mpPanel.IncrementPlayer();
    }

    private void WheelUpdate() {
        // Before any bet the arc shows the top slot's chance: qsize 4 gives fill 0.75, angle 270
        // and text angle 45, with red reading 25.0 % and green 75.0 %.
        fillAmount = 1.0f - 1.0f / qsize;
        dynamicImage.fillAmount = fillAmount;

        angle = fillAmount * 360;

        separator.localRotation = Quaternion.Euler(Vector3.zero);
        separator.localRotation = Quaternion.Euler(0.0f, angle, 0.0f);
        separator.gameObject.SetActive(true);

        txtAngle = 180 - angle * 0.5f;

        greenTextPivot.localRotation = Quaternion.Euler(new Vector3(0, 0, txtAngle));
        redTextPivot.localRotation = Quaternion.Euler(new Vector3(0, 0, txtAngle + 180));

        stringBuilder.Remove(0, stringBuilder.Length);
        stringBuilder.AppendFormat("{0:F1}", 100.0f / qsize).Append(percent);
        redText.SetText(stringBuilder.ToString());
        skewRed.Skew();

        stringBuilder.Remove(0, stringBuilder.Length);
        stringBuilder.AppendFormat("{0:F1}", 100.0f - 100.0f / qsize).Append(percent);
        greenText.SetText(stringBuilder.ToString());
        skewGreen.Skew();
        thinImage[0].gameObject.SetActive(false);
    }

    private void BetTableUpdate() {
      
        for (int i = 0; i <betplaceTransforms.Length;i++) {
            betplaceTransforms[i].gameObject.SetActive(false);
        }
        // Shifts the row one unit right per size step above two, so qsize 4 puts it at x = 2.
        betspaceParent.localPosition = Vector3.right * (qsize - 2);
        // Shows qsize minus one places, so betspaceParent needs at least that many children; qsize
        // 10 needs nine.
        for (int i = 0; i < qsize - 1; i++) {
            betplaceTransforms[i].gameObject.SetActive(true);
            bettingPlaces[i].UpdateTexts(qsize, i);
        }
        
    }

  
}
