/*
 * Lets a click on the bowl reopen the active bet. Unless bet places are disabled or the wheel
 * spins, it registers that betting place's chip value, coefficient and percentage with GameManager
 * and shows the bet panel.
 */
using UnityEngine;

public class BowlButton : MonoBehaviour
{
    private int activeBet = -1;
    private void OnMouseDown()
    {
        if (!GameManager.betPlacesActive)
        {
            return;
        }
        if (GameManager.isSpinning)
        {
            return;
        }
        OpenBet();
    }

    private int CheckBet()
    {
        activeBet = GameManager.gmInstance.dynTextureBehavior.GetActiveBet();
        return activeBet;
    }

    public void OpenBet()
    {
        // An index of -1 means no place holds a bet, so nothing opens.
        if (CheckBet() >= 0)
        {
            Debug.Log("OPEN THIS BET???");
            GameManager.RegisetrBet(GameManager.gmInstance.dynTextureBehavior.GetChipValue(activeBet), GameManager.gmInstance.dynTextureBehavior.GetCoefficient(activeBet), GameManager.gmInstance.dynTextureBehavior.GetPercentage(activeBet));
            GameManager.OpenBetPanel();
        }
    }
}
