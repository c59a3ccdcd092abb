/*
 * Fills one row of a games list with the game's state, ID and details. Select reports the row's
 * number back to the owning GamesList.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class GameListEntry : MonoBehaviour
{
    public int number;

    public TextMeshProUGUI stateTxt;
    public TextMeshProUGUI idTxt;
    public TextMeshProUGUI detailsTxt;
    public Image selectedImage;
    public Color lockedColor;
    public Color unlockedColor;

    /// <summary>
    /// This is hidden in the inspector, so code must assign it before Select is called.
    /// </summary>
    [HideInInspector]
    public GamesList gamesList;
    private const string ACCEPTING = "Accepting bets";
    private const string REVEAL = "Secret reveal";
    private const string TIMED = "Expired";
    private const string FINISHED = "FINISHED";

    private const string SIZE = "size ";
    private const string FREE = "free slots ";
    private const string BET = "bet ";
    private const string SPACE = " | ";
    private const string GAME = "GAME # ";

    bool unlocked = false;

    public void SetState(int state)
    {
        // An unknown state value leaves the previous text in place.
        switch (state)
        {
            case (int)GameState.PENDING:
                stateTxt.text = ACCEPTING;
                break;
            case (int)GameState.OPENING:
                stateTxt.text = REVEAL;
                break;
            case (int)GameState.TIMEDOUT:
                stateTxt.text = TIMED;
                break;
            case (int)GameState.FINISHED:
                stateTxt.text = FINISHED;
                break;
        }

    }

    public void SetID(int _id)
    {
        idTxt.text = GAME + _id;
        // This keeps number matching the shown ID, which Select passes on.
        number = _id;
    }

    public void SetDetails(int _size, int _slots, decimal _bet)
    {
        // Size 4, 2 slots and a bet of 0.5 give "size 4 | free slots 2 | bet 0.5".
        detailsTxt.text = SIZE + _size + SPACE + FREE + _slots + SPACE + BET + _bet;
    }

    public void Select()
    {
        gamesList.SelectAccount(number);
    }
}
