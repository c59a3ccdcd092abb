/*
 * Holds the central game state. The static flags canBet, canSpin, isSpinning and betPlacesActive
 * gate input across the other components, and the single gmInstance exposes the scene references.
 * A round runs as follows: a slot click calls RegisetrBet and OpenBetPanel, CloseBetPanel(true)
 * allows the spin, Spin fires the ball and may kick the rotor, and CalculateResult settles
 * balances for result 1 or 0 and passes the turn on. ResetBets restores open betting and is also
 * reached from bet history once it empties.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GameManager_LMP : MonoBehaviour {

    public static GameManager_LMP gmInstance = null;

    #region Unity Fields
    public Ball ball;
    public Transform wheel;
    public Text resultText;
    public Image openBetPanel;
    #endregion
    #region MonoScripts
    public DynamicTexture_LMP dynTextureBehavior;
    #endregion
    #region Multiplayer
    public MultyPlayer_Panel mpPanel;
    #endregion
    #region GameEventsAndStates
    /// <summary>
    /// canSpin is set by a confirmed bet panel and cleared by the result or a reset; isSpinning
    /// covers the span from Spin to the result.
    /// </summary>
    public static bool canSpin;
    public static bool isSpinning;
    public static bool canBet;
    #endregion
    #region  Wheel Dynamic and Static
    public float wheelStaticSpeed = 0.3f;
    public float torqueMultipler = 5.0f;
    public bool dynamicSpin = true;
    #endregion

    /// <summary>
    /// Filled by RegisetrBet; CalculateResult sets bettedAmount to 1 before paying out.
    /// </summary>
    private float bettedAmount = 0.0f;
    private float currentMultyplier = 0.0f;
    private float currentPecrentage = 0.0f;

    #region private wheel fields 

    private Rigidbody rotorRB;
    private Vector3 rotorPosition;
    private float randomTorque = 0.0f;
    private float torquePower = 0.0f;
    #endregion

    public static bool betPlacesActive;

    private void Awake() {
        // The first instance is kept, and any later copy destroys its own GameObject.
        if (gmInstance == null) {
            gmInstance = this;
        }else if (gmInstance != this) {
            Destroy(gameObject);
        }
    }

    private void Start() {
        canBet = true;
        rotorRB= wheel.GetComponent<Rigidbody>();
        // A dynamic wheel is a physics body driven by torque; otherwise it is kinematic and
        // FixedUpdate turns it a fixed step each physics tick.
        if (dynamicSpin) {
            rotorRB.isKinematic = false;
     
        } else {
                rotorRB.isKinematic = true;
        }
        // An identity inertia orientation and a centred mass make torque about up turn the rotor
        // around its own centre.
        rotorRB.inertiaTensorRotation = Quaternion.identity;
        rotorRB.centerOfMass = Vector3.zero;
        betPlacesActive = true;
    }

    private void FixedUpdate() {
        if (!dynamicSpin)
        {
            wheel.Rotate(Vector3.up * wheelStaticSpeed);
        }
     
    }

    /// <summary>
    /// Launches the whole process
    /// </summary>
    public void Spin() { 
        // Needs a confirmed bet and no spin in progress.
        if (isSpinning || !canSpin)
            return;

        gmInstance.resultText.text = "";
        gmInstance.ball.Fire(UnityEngine.Random.Range(11.0f, 16.0f));
        gmInstance.dynTextureBehavior.ResetBetPlaces(false);
        isSpinning = true;
        if (dynamicSpin)
        {
            RotorSpin();
        }
    }

    /// <summary>
    /// This part of the process should be executed according to blockchain result
    /// </summary>
    public void CalculateResult(int result) {
        isSpinning = false;
        canSpin = false;

        UnityEngine.Debug.Log("result is : " + result);

        bettedAmount = 1.0f;//Just for Demo
        currentMultyplier = mpPanel.GetCoeff();
        // Result 1 pays bettedAmount times the panel's coefficient into the player balance and out
        // of the bank, both rounded to one decimal, so a coefficient of 1.3 moves 1.3. Result 0
        // only refreshes the display, and any other value changes no balance.
        if (result == 1)
        {
            UnityEngine.Debug.Log("YOU WIN!!! prize of : " + bettedAmount * currentMultyplier);
            BalanceManager.getInstance().balance += bettedAmount * currentMultyplier;
            BalanceManager.getInstance().bankBalance -= bettedAmount * currentMultyplier;
            BalanceManager.getInstance().balance = (float)Math.Round(BalanceManager.getInstance().balance, 1);
            BalanceManager.getInstance().bankBalance = (float)Math.Round(BalanceManager.getInstance().bankBalance, 1);
            BalanceManager.getInstance().UpdateBalance();
        }else if(result == 0)
        {
            UnityEngine.Debug.Log("YOU LOST YOUR : " + bettedAmount);
            BalanceManager.getInstance().UpdateBalance();
        }

        mpPanel.UpdatePlayerBalances();
        dynTextureBehavior.PlayBetFX();

        // Rolls back one history entry before the turn moves to the next player.
        BetHistoryManager_LMP.getInstance().ClearPlayerHistory(true);

        mpPanel.IncrementPlayer();
        // The queue size can be changed again once the round is settled.
        dynTextureBehavior.dropdown.interactable = true;
        gmInstance.ball.SetKinematic();
    }

    public void NextPlayer()
    {
        isSpinning = false;
        canSpin = false;
        ResetBets();
    }

   
    /// <summary>
    /// Stores the clicked slot's bet for the panel and for the result.
    /// </summary>
    public static void RegisetrBet(int _betAmt, float _coef, float _percentage) {
        gmInstance.bettedAmount = _betAmt;
        gmInstance.currentMultyplier = _coef;
        gmInstance.currentPecrentage = _percentage;

        UnityEngine.Debug.Log("Registered Bet of : " + gmInstance.bettedAmount + " At coeff of : " + gmInstance.currentMultyplier);
    }


    public static void ResetBets() {
        gmInstance.dynTextureBehavior.ResetBetPlaces(false);
        canBet = true;
        canSpin = false;
        betPlacesActive = true;

        if(gmInstance.mpPanel != null) {
            gmInstance.mpPanel.UpdatePlayerBalances();            
        }
    }

    /// <summary>
    /// Locks the slots and the history buttons while the panel is shown.
    /// </summary>
    public static void OpenBetPanel() {

        gmInstance.openBetPanel.gameObject.SetActive(true);
        BetHistoryManager_LMP.getInstance().DisableAllButtons();

        betPlacesActive = false;

      

    }

    /// <summary>
    /// true confirms: spinning is allowed, slot flags clear, the wheel is redrawn for the stored
    /// chance and the bank balance rises by one. false cancels: the history buttons return and spin
    /// stays off.
    /// </summary>
    public void CloseBetPanel(bool betOpened) {


        openBetPanel.gameObject.SetActive(false);
        canSpin = betOpened;
        if (betOpened) {
            gmInstance.dynTextureBehavior.ResetBetPlaces(false);
            gmInstance.dynTextureBehavior.OnBetOpened(gmInstance.currentPecrentage);
            BalanceManager.getInstance().bankBalance++;
        }
        else {
            BetHistoryManager_LMP.getInstance().EnableAllButtons(false);
        }

        // Slots stay locked after a confirmed bet and reopen after a cancel.
        betPlacesActive = !betOpened;


    }

    public float GetCurrentPercentage()
    {
        return currentPecrentage;
    }

    //------------------------------------------ Private Methods
    private void RotorSpin() {
        // Torque is 0.8 to 1.2 times torqueMultipler, so the default of 5 gives an impulse between
        // 4 and 6.
        randomTorque = UnityEngine.Random.Range(0.8f,1.2f);
        torquePower = torqueMultipler * randomTorque;
        rotorRB.AddTorque(Vector3.up * torquePower, ForceMode.Impulse);
    }
}
