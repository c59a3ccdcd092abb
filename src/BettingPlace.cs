using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Text;
/// <summary>
/// One cell of the bet table. percentage and winCoeficient are overwritten by UpdateTexts whenever
/// the queue size changes.
/// </summary>
public class BettingPlace : MonoBehaviour
{
    private GameObject chipStackGameObject;
    [HideInInspector] public ChipStack chipStack; //reference to the chip stack in the betting place            
    public int[] winningNumbers = { 1 };   //numbers on which we win , set in the inspector because they are different for each place
    public float winCoeficient;    //the coeficient of the place
    TextMeshPro[] texts;    //references to all the child texts for this place
    StringBuilder stringBuilder;    //the text of the missed and win texts
    const string percent = " %";
    float percentage;
    bool activeBet;
    ParticleSystem pSys;

    private void Start()
    {
        chipStackGameObject = Instantiate(Resources.Load<GameObject>("chipstack"));  //get the chipstack gameObject as resource and instantiate it for this place                                                                       
        chipStackGameObject.transform.position = transform.position; //set the chip stack position under betting place
        chipStackGameObject.transform.parent = transform.parent;   //set the chip stack parent to this betting place
        chipStack = chipStackGameObject.GetComponent<ChipStack>();   //store reference to the chip stack script

        Init();
        // Includes inactive children so the effect can start disabled.
        pSys = GetComponentInChildren<ParticleSystem>(true);
    }

    void Init()
    {
        stringBuilder = new StringBuilder("50.0 %");
        texts = GetComponentsInChildren<TextMeshPro>();
    }

    //called when the user clicks on the OnColliderEnable in the scene
    void OnMouseDown()
    {

        if (!GameManager.betPlacesActive)
        {
            return;
        }

        int chipValue = ChipManager.GetSelectedValue(); //read the value of the chip user putted the bet with

        // The chip only needs to be covered here. The balance changes when the result is
        // calculated.
        if (!activeBet && GameManager.canBet && BalanceManager.getInstance().balance >= chipValue)
        {
            //Play chip sound
            AudioManager.getInstance().Play("chip");
            //save the action (maybe the user wants to undo it)
            BetHistoryManager.getInstance().Add(chipStack, chipValue);
            //add chip value to the chip stack on this place
            chipStack.Add(chipValue);

            activeBet = true;
            GameManager.canBet = false;
            GameManager.gmInstance.dynTextureBehavior.OnBetOpened(percentage);
        }
        else if (!activeBet && !GameManager.canBet && BalanceManager.getInstance().balance >= chipValue)
        {
            Debug.Log("move the bet here");
            BetHistoryManager.getInstance().ClearBets();
            //Play chip sound
            AudioManager.getInstance().Play("chip");
            //save the action (maybe the user wants to undo it)
            BetHistoryManager.getInstance().Add(chipStack, chipValue);
            //add chip value to the chip stack on this place
            chipStack.Add(chipValue);

            activeBet = true;
            GameManager.canBet = false;
            GameManager.gmInstance.dynTextureBehavior.OnBetOpened(percentage);
        }
        else if (activeBet && !GameManager.isSpinning)
        {
            Debug.Log("OPEN THIS BET???");
            GameManager.RegisetrBet(chipStack.GetValue(), winCoeficient, percentage);
            GameManager.OpenBetPanel();
        }
    }
    public void SetActiveBet(bool _activeBet)
    {
        activeBet = _activeBet;
        Debug.Log("activeBet " + activeBet);
    }

    public void UpdateTexts(int qsize, int index)
    {
        // UpdateTexts can run on a place just activated whose Start hasn't run yet, so the fields
        // are set up lazily.
        if (stringBuilder == null || texts == null)
        {
            Init();
        }

        // Percentage Texts Update :
        percentage = (100f - ((100f / qsize)) * (index + 1));

        stringBuilder.Remove(0, stringBuilder.Length);
        stringBuilder.AppendFormat("{0:F1}", percentage).Append(percent);
        // texts[0] shows the percentage and texts[1] the multiplier, in child order.
        texts[0].SetText(stringBuilder.ToString());

        // Multypliers Texts Update :
        winCoeficient = (float)Math.Round(100f / percentage, 1);

        stringBuilder.Remove(0, stringBuilder.Length);
        stringBuilder.AppendFormat("{0:F1}", winCoeficient);
        texts[1].SetText(stringBuilder.ToString());
    }

    public bool GetActiveBet()
    {
        return activeBet;
    }

    public float GetPercentage()
    {
        return percentage;
    }

    public void PlayFX()
    {
        pSys.Play();
    }
}
