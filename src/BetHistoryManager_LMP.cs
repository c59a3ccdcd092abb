/*
 * Records each chip placement as two parallel lists, the stack and the amount added, and keeps a
 * running total so placements can be rolled back last-first. BettingPlace_LMP calls Add when a
 * chip lands, and Undo, ClearBets and ClearHistory walk the lists back. When the lists empty,
 * control passes to GameManager_LMP.ResetBets. Other components reach the single object through
 * the static instance, which Start sets, so getInstance returns null until Start has run. The
 * spin, undo and clear buttons are switched here to follow the state of the history.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BetHistoryManager_LMP : MonoBehaviour {
    private static BetHistoryManager_LMP instance = null;

    #region Unity Fields
    public Button spinButton;
    public Button undoButton;
    public Button clearButton;
    #endregion

    #region MonoScripts
    /// <summary>
    /// Parallel to valueHistory: entry i of each describes the same placement, and Undo drops both
    /// tails together so the counts stay equal.
    /// </summary>
    private List<ChipStack> stackHistory;
    private List<int> valueHistory;
    #endregion

    /// <summary>
    /// Sum of the values added minus the values undone; Undo switches spin off when it drops to
    /// zero or below, and ClearBets forces it to zero.
    /// </summary>
    private int totalBet;

    private void Start() {
        stackHistory = new List<ChipStack>();
        valueHistory = new List<int>();

        spinButton.interactable = false;
        undoButton.interactable = false;
        clearButton.interactable = false;

        instance = this;

        // The lists were just created empty, so the Undo loop inside does nothing here; the
        // visible effect is that all three buttons are disabled.
        ClearHistory();
    }
    public void Add(ChipStack chipStack, int value) {


        totalBet +=value;

        // Passing false makes undo and clear usable but leaves spin off; spin is switched on
        // separately through EnableSpinBtn.
        EnableAllButtons(false);

        stackHistory.Add(chipStack);
        valueHistory.Add(value);
    }

    public void Undo() {
        // No rollback once a spin is allowed, and nothing to roll back on an empty history.
        if (GameManager_LMP.canSpin || stackHistory.Count <= 0)
            return;
       
       
        // In the MOVEBET state the latest placement is undone: its amount leaves the total, its
        // chips leave the stack, the stack's owner mark goes back to -1 and both list tails are
        // removed.
        if (GameManager_LMP.gmInstance.mpPanel.state == MultyPlayer_Panel.PlayerState.MOVEBET) {
            totalBet -= valueHistory[valueHistory.Count - 1];
            stackHistory[stackHistory.Count - 1].Remove(valueHistory[valueHistory.Count - 1]);
            stackHistory[stackHistory.Count - 1].playerIdx = -1;
            stackHistory.RemoveAt(stackHistory.Count - 1);
            valueHistory.RemoveAt(valueHistory.Count - 1);
            int _currentPlayer = GameManager_LMP.gmInstance.mpPanel.currentPlayer;

            UnityEngine.Debug.Log("current player == " + _currentPlayer + " ValueHistorySize : " + valueHistory.Count);

        } else {
            // Otherwise the entry at the current player's index has its amount taken off its
            // stack, while the lists and totalBet stay unchanged.
            int _currentPlayer = GameManager_LMP.gmInstance.mpPanel.currentPlayer;
            stackHistory[_currentPlayer].Remove(valueHistory[_currentPlayer]);
            UnityEngine.Debug.Log("current player == " + _currentPlayer + "ValueHistorySize : " + valueHistory.Count);
       
          }

        if (totalBet <=0) {
            spinButton.interactable = false;
        }

        // An empty history switches undo and clear off and returns the game-wide bet flags to open
        // betting.
        if (stackHistory.Count == 0) {
            undoButton.interactable = false;
            clearButton.interactable = false;
            GameManager_LMP.ResetBets();
        }
    }

    /// <summary>
    /// Ignored once a spin is allowed; rolls back one placement, then zeroes the total and resets
    /// bets whether or not entries remain.
    /// </summary>
    public void ClearBets()
    {
        
        if (GameManager_LMP.canSpin)
            return;

        ClearPlayerHistory(false);
        totalBet = 0;
        GameManager_LMP.ResetBets();
    }

    /// <summary>
    /// The flag is not read; the call disables all buttons and undoes one placement, and it returns
    /// quietly if Start has not yet created the lists.
    /// </summary>
    public void ClearPlayerHistory(bool _canSpin) {
        if(stackHistory == null) {
            return;
        }
        
         DisableAllButtons();

        Undo();
    }

    public void ClearHistory() {
        if(stackHistory == null) {
            return;
        }
        DisableAllButtons();

        // The count comes from the size before any removal, giving one Undo call per recorded
        // placement.
        for(int i = stackHistory.Count;i>0;i--) {
            Undo();
        }
    }

    public void DisableAllButtons() {
        spinButton.interactable = false;
        undoButton.interactable = false;
        clearButton.interactable = false;
    }

    /// <summary>
    /// Undo and clear always become usable; spin follows the argument.
    /// </summary>
    public void EnableAllButtons(bool canSpin) {
        spinButton.interactable = canSpin;
        undoButton.interactable = true;
        clearButton.interactable =  true;
    }

    public void DisableClearButton()
    {
        clearButton.interactable = false;
    }

    public void EnableSpinBtn()
    {
        spinButton.interactable = true;
    }

    public static BetHistoryManager_LMP getInstance() {
        return instance;
    }
}
