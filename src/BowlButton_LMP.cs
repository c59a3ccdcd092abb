/*
 * A click target that reopens the table's active bet. It asks DynamicTexture_LMP for the first
 * slot holding an active bet, registers that slot's chip value, coefficient and chance with
 * GameManager_LMP, and shows the bet panel. Clicks are ignored while places are locked or the
 * wheel spins.
 */
using TMPro;
using UnityEngine;

public class BowlButton_LMP : MonoBehaviour {
   

    /// <summary>
    /// Index from the last check, -1 when no slot is active.
    /// </summary>
    private int activeBet = -1;

   

  
    private void OnMouseDown() {
      
        if(!GameManager_LMP.betPlacesActive)
          return;

        if (GameManager_LMP.isSpinning)
          return;

        OpenBet();
    }

    private int CheckBet()
    {
        activeBet = GameManager_LMP.gmInstance.dynTextureBehavior.GetActiveBet();
        return activeBet;
    }

    public void OpenBet()
    {
        if (CheckBet() >= 0)
            {
            UnityEngine.Debug.Log("OPEN THIS BET???");
            GameManager_LMP.RegisetrBet(
            GameManager_LMP.gmInstance.dynTextureBehavior.GetChipValue(activeBet),
            GameManager_LMP.gmInstance.dynTextureBehavior.GetCoefficient(activeBet),
            GameManager_LMP.gmInstance.dynTextureBehavior.GetPercentage(activeBet));
            GameManager_LMP.OpenBetPanel();
            }
    }
}
