using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the global betting switches and turns bet results into balance changes.
/// </summary>
public class GameManager : MonoBehaviour
{
    //global static instance of the gameManager
    public static GameManager gmInstance = null;
    //reference to the ball
    public Ball ball;
    //reference to the spinable wheel
    public Transform wheel;

    public Text resultText;

    public Image openBetPanel;

    public DynamicTexture dynTextureBehavior;

    //global switches

    public static bool canSpin;
    public static bool isSpinning;
    public static bool canBet;
    public static bool betPlacesActive;


    public float wheelStaticSpeed = 0.3f;   //wheel speed in case the toggle not dynamicSpin
    public float torqueMultipler = 5f;      //torque power to spin the dynamic wheel
    public bool dynamicSpin = true;         //is the wheel on spin

    Rigidbody rotorRB;                      //wheel rigid body
    Vector3 rotorPosition;                  //wheel position

    //betting related properties
    int bettedAmount = 0;
    float currentMultyplier = 0;
    float currentPecrentage = 0;
    float randomTorque = 0;
    float torquePower = 0;

    private void Awake()
    {
        if(gmInstance == null)
        {
            gmInstance = this;
        }
        else if(gmInstance != this)
        {
            // A second instance destroys its own object, so gmInstance stays on the first.
            Destroy(gameObject);
        }
    }
    void Start()
    {
        canBet = true;  //at the beginning everyone can bet
        rotorRB = wheel.GetComponent<Rigidbody>(); //get the wheel rigidbody

        //change it's params to make possible to spin dynamically
        if (dynamicSpin)
        {
            // Non-kinematic so RotorSpin's torque moves it. Kinematic lets FixedUpdate rotate it
            // directly.
            rotorRB.isKinematic = false;
        }
        else //returns the default locked position
        {
            rotorRB.isKinematic = true;
        }
        // Identity tensor rotation and a mass centred on the local origin keep the torque turning
        // it about its own up axis.
        rotorRB.inertiaTensorRotation = Quaternion.identity;
        rotorRB.centerOfMass = Vector3.zero;

        betPlacesActive = true; // enable the placing bet scripts
    }

    private void FixedUpdate()
    {
       
        if (!dynamicSpin)
        {
            // Turns wheelStaticSpeed degrees per physics step: 0.3 at a 0.02 s step is 15° a
            // second.
            wheel.Rotate(Vector3.up * wheelStaticSpeed); //rotate the wheel on static speed value
        }
    }

    public void Spin()
    {
        if(isSpinning || !canSpin) //if currently spinning return
        {
            return;
        }
        //clear the result text
        gmInstance.resultText.text = "";
        //fire the ball in random time between select values. The desired result will be read from ynamic texture property
        gmInstance.ball.Fire(Random.Range(11f, 16f));
        //disable the bet things
        gmInstance.dynTextureBehavior.ResetBetPlaces(false);

        isSpinning = true;

        if (dynamicSpin) //if the wheel can dynamically spin do it when the ball is fired
        {
            RotorSpin();
        }
    }

    public void CalculateResult(int result)
    {
        // Ends the round. canBet isn't touched here; ResetBets restores it.
        isSpinning = false;
        // here game is calculated
        canSpin = false;

        Debug.Log("result is : " + result);

        if (result == 1)
        {
            Debug.Log("YOU WIN!!! prize of : " + (bettedAmount * currentMultyplier));
            // Only the profit is added, since the stake was never deducted: 10 chips at 4.0 adds
            // 30 and takes 30 from the bank.
            BalanceManager.getInstance().balance += ((bettedAmount * currentMultyplier) - bettedAmount);
            BalanceManager.getInstance().bankBalance -= ((bettedAmount * currentMultyplier) - bettedAmount);
            BalanceManager.getInstance().UpdateBalance();
        }
        else if (result == 0)
        {
            Debug.Log("YOU LOST YOUR : " + (bettedAmount));
            // On a loss the stake leaves the balance here. Any other result moves no chips but
            // still clears history and unlocks the dropdown.
            BalanceManager.getInstance().balance -= bettedAmount;
            BalanceManager.getInstance().bankBalance += bettedAmount;
            BalanceManager.getInstance().UpdateBalance();
        }

        BetHistoryManager.getInstance().ClearHistory();
        dynTextureBehavior.dropdown.interactable = true;
    }
    public static void RegisetrBet(int _betAmt, float _coef, float _percentage)
    {
        // Overwritten on each call, so only the last registered bet is settled.
        gmInstance.bettedAmount = _betAmt;
        gmInstance.currentMultyplier = _coef;
        gmInstance.currentPecrentage = _percentage;
        Debug.Log("Registered Bet of : " + gmInstance.bettedAmount+ " At coeff of : " + gmInstance.currentMultyplier);
    }

    public static void ResetBets()
    {
        gmInstance.dynTextureBehavior.ResetBetPlaces(false);
        canBet = true;
        canSpin = false;
        betPlacesActive = true;
    }

   
    public static void OpenBetPanel()
    {
        gmInstance.openBetPanel.gameObject.SetActive(true);
        BetHistoryManager.getInstance().DisableAllButtons();
        betPlacesActive = false;
    }

    public void CloseBetPanel(bool betOpened)
    {
        openBetPanel.gameObject.SetActive(false);
        BetHistoryManager.getInstance().EnableAllButtons(betOpened);
        // Confirming arms the spin and locks the table. Cancelling unlocks the table with no spin.
        canSpin = betOpened;
        if (betOpened)
        {
            gmInstance.dynTextureBehavior.ResetBetPlaces(false);
            // Redraws the wheel with the registered bet's winning share.
            gmInstance.dynTextureBehavior.OnBetOpened(gmInstance.currentPecrentage);            
        }
        betPlacesActive = !betOpened;
    }

  
    void RotorSpin()
    {
        // The impulse is torqueMultipler times 0.8 to 1.2, so 4 to 6 with the default 5.
        randomTorque = Random.Range(0.8f, 1.2f);
        torquePower = torqueMultipler * randomTorque;
        rotorRB.AddTorque(Vector3.up * torquePower, ForceMode.Impulse);
    }
}
