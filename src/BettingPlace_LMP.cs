/*
 * A clickable betting slot that shows its win chance and payout coefficient and owns a row of chip
 * stacks, one per position. DynamicTexture_LMP calls UpdateTexts whenever the queue size changes;
 * this recomputes both numbers and rebuilds the stacks. A click goes through PlaceBet: the first
 * empty stack takes the selected chip value, the placement is logged with BetHistoryManager_LMP,
 * and the current player is written onto the stack. Clicking a slot that already holds an active
 * bet instead registers it with GameManager_LMP and opens the bet panel. After a result,
 * FindPlayerBet and PlayFX locate the current player's stack to play the effect there.
 */
using System;
using System.Text;
using TMPro;
using UnityEngine;

public class BettingPlace_LMP : MonoBehaviour {
    #region Multyplayer Fields
    /// <summary>
    /// Number of stack positions, equal to the queue size last passed to UpdateTexts.
    /// </summary>
    public int positions;
    private GameObject chipStackGameObject;
    /// <summary>
    /// Filled by InitChipStackPositions; a stack counts as free while its value is zero, and its
    /// playerIdx names the player who bet there, or -1.
    /// </summary>
    [HideInInspector]
    public ChipStack[] chipStacks;
    #endregion

    #region Unity Fields
    public int[] winningNumbers = {
            1
    };
    public float winCoeficient;
    /// <summary>
    /// The stack in use: the spare instance made in Start, then whichever empty slot HaveSlot last
    /// picked.
    /// </summary>
    public ChipStack chipStack;
    private TextMeshPro[] texts;
    #endregion
    #region Double Representations
    private StringBuilder stringBuilder;
    private const String percent = " %";
    /// <summary>
    /// Chance shown on this slot, set by UpdateTexts and passed along with every bet made here.
    /// </summary>
    private float percentage;
    #endregion

    /// <summary>
    /// Set when a chip is placed here; while it is true, a click opens the bet panel instead of
    /// adding chips.
    /// </summary>
    private bool activeBet = false;

    private ParticleSystem pSys;

    private void Start() {
        Init();
        pSys = GetComponentInChildren<ParticleSystem>(true);
        chipStack = Instantiate(Resources.Load<GameObject>("chipstack")).GetComponent<ChipStack>();
    }

    private void Init() {
        stringBuilder = new StringBuilder("50.0 %");
        texts = GetComponentsInChildren<TextMeshPro>();
    }

    /// <summary>
    /// Targets the first empty stack and reports whether one exists, so a full row rejects the bet.
    /// </summary>
    private bool HaveSlot() {
        for (int i = 0; i < chipStacks.Length; i++) {
            if (chipStacks[i].GetValue() == 0) {
                chipStack = chipStacks[i];
                return true;
            }
        }
        return false;
    }

    private void OnMouseDown() {
        PlaceBet();
    }

    public void PlaceBet() {
        if(!GameManager_LMP.betPlacesActive)
            return;

        int selectedValue = ChipManager.GetSelectedValue();

        // First branch: betting is open and the balance covers the chip. History records the same
        // stack reference that receives the chips on the next line.
        if (!activeBet && GameManager_LMP.canBet
            && BalanceManager.getInstance().balance >= selectedValue) {
            if (!HaveSlot())
                return;

            AudioManager.getInstance().Play("chip", 1f);
            BetHistoryManager_LMP.getInstance().Add(chipStack, selectedValue);
            chipStack.Add(selectedValue);
            chipStack.playerIdx = GameManager_LMP.gmInstance.mpPanel.currentPlayer;
            activeBet = true;
            // Closing canBet sends the next placement on another slot through the second branch.
            GameManager_LMP.canBet = false;
            // The wheel display and the player panel both get this slot's chance, and the panel
            // also gets the coefficient.
            GameManager_LMP.gmInstance.dynTextureBehavior.OnBetOpened(percentage);            
            GameManager_LMP.gmInstance.mpPanel.UpdatePlayerBalances(percentage,winCoeficient);
           
        }
        else if(!activeBet && !GameManager_LMP.canBet
            && BalanceManager.getInstance().balance >= selectedValue) {
            // Betting was closed by an earlier placement, so ClearBets rolls that one back before
            // the chip lands on this slot instead.
            if (!HaveSlot())
                return;

            UnityEngine.Debug.Log("move the bet here");
            BetHistoryManager_LMP.getInstance().ClearBets();
            AudioManager.getInstance().Play("chip", 1f);
            BetHistoryManager_LMP.getInstance().Add(chipStack, selectedValue);
            chipStack.Add(selectedValue);
            chipStack.playerIdx = GameManager_LMP.gmInstance.mpPanel.currentPlayer;
            activeBet = true;
            GameManager_LMP.canBet = false;
            GameManager_LMP.gmInstance.dynTextureBehavior.OnBetOpened(percentage);            
            GameManager_LMP.gmInstance.mpPanel.UpdatePlayerBalances(percentage, winCoeficient);
          

        }
        else if(activeBet && !GameManager_LMP.isSpinning) {
           
            UnityEngine.Debug.Log("OPEN THIS BET???");
            // A further click on an active slot hands the stack value, coefficient and chance to
            // GameManager_LMP, which stores them for the bet panel.
            GameManager_LMP.RegisetrBet(chipStack.GetValue(), winCoeficient, percentage);
            GameManager_LMP.OpenBetPanel();

        }
        
    }

    /// <summary>
    /// Registers with none of PlaceBet's checks; DynamicTexture_LMP.PlaceBet calls it right after
    /// PlaceBet.
    /// </summary>
    public void ActivateBet() {
        GameManager_LMP.RegisetrBet(chipStack.GetValue(), winCoeficient, percentage);
    }

    public void SetActiveBet(bool _activeBet) {
        activeBet = _activeBet;

        UnityEngine.Debug.Log("activeBet " + activeBet);
    }

    public void UpdateTexts(int qsize, int index) {
        if (stringBuilder == null || texts == null) {
            Init();
        }
        
        
        // The chance falls with the slot index: for qsize 4, index 0 gives 100 - 25 * 1 = 75 and
        // index 2 gives 25.
        percentage = 100.0f - 100.0f / qsize * (index + 1);
        stringBuilder.Remove(0, stringBuilder.Length);
        stringBuilder.AppendFormat("{0:F1}", percentage).Append(percent);
        // texts[0] is the first TextMeshPro child found and holds the chance; texts[1] holds the
        // coefficient.
        texts[0].SetText(stringBuilder.ToString());

        // The payout is the inverse of the chance rounded to one decimal: 75 percent gives 100 /
        // 75 = 1.33, stored as 1.3.
        winCoeficient = (float)Math.Round(100f / percentage, 1);
        stringBuilder.Remove(0, stringBuilder.Length);
        stringBuilder.AppendFormat("{0:F1}", winCoeficient);
        texts[1].SetText(stringBuilder.ToString());

        positions = qsize;

        UnityEngine.Debug.Log("positions : " + positions);
        // Builds a new chipStacks array sized to the new position count.
        InitChipStackPositions(positions);
    }

    public bool GetActiveBet()
    {
        return activeBet;
    }

    public float GetPercentage()
    {
        return percentage;
    }

    public void PlayFX(int idx)
    {
        // Moves the shared particle system onto the chosen stack before it plays.
        pSys.transform.position = chipStacks[idx].GetComponentInChildren<Transform>().position;
        pSys.Play();
    }

    /// <summary>
    /// If this high lighted Piont returns -1, 
    /// there is no bet at this positions
    /// </summary>
    /// <returns>bet index for current player</returns>
    public int FindPlayerBet()//returns for current player
    {
       
        // Returns the first stack marked with the current player and resets that mark to -1, so a
        // second call finds nothing for the same stack.
        int _currentPlayer = GameManager_LMP.gmInstance.mpPanel.currentPlayer;
        for (int i = 0; i < chipStacks.Length; i++)
        {
            if (chipStacks[i].playerIdx == _currentPlayer)
            {
                chipStacks[i].playerIdx = -1;
                return i;
            }
        }
        return -1;
    }

    private void InitChipStackPositions(int _positions) {
        chipStacks = new ChipStack[_positions];
        for(int i = 0; i < _positions; i++) {
            chipStackGameObject = Instantiate(Resources.Load<GameObject>("chipstack"));
            // Stacks are spaced one unit apart along forward, offset by half the row so they centre
            // on the slot; four positions start at -1.5.
            chipStackGameObject.transform.position = transform.position+Vector3.forward*(i-(_positions-1)*0.5f);
            chipStackGameObject.transform.parent = transform.parent;
            chipStacks[i] = chipStackGameObject.GetComponent<ChipStack>();
        }
    }
}
