/*
 * Builds a scrollable list of up to ten recent game queues by reading contract state through
 * eth_call requests. InitializeBook first reads the queue counter. It then walks queue ids
 * downward from the newest, calling CheckQueueWithIDRequest and, for pending queues,
 * CheckSlotsAvailabilityRequest. Each helper leaves its decoded result in a shared field, which
 * the loop reads right after yielding to it. Each kept entry is filled in, linked back to this
 * list and added to an animator sequence that plays once the loop ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Nethereum.RPC.Eth.DTOs;
using Nethereum.JsonRpc.UnityClient;
using Nethereum.Util;


public class GamesList : MonoBehaviour
{
    public GameController gameController;
    public GameObject scrollContent;
    public GameListEntry gamelistEntryPrefab;
    public Color selectedColor;
    public Color unselectedColor;
    public UI_AnimatorSequence scrollAnimatorSequence;
    public GameEvent startHideEvent;
    public GameEvent userOpenEvent;

    /// <summary>
    /// Null until the first InitializeBook run, so OnEnable skips the refresh on the first enable,
    /// which comes before Start.
    /// </summary>
    private List<GameListEntry> gameEntries;

    private const string URL = "https://kovan.infura.io";
    const int GAMES_TO_SHOW = 10;

    int lastIdCount;

    /// <summary>
    /// Written by the request coroutines and read by InitializeBook after each yield; set to null
    /// when a request fails.
    /// </summary>
    BouncyRoulletteGameService.Queues queuesData;
    BouncyRoulletteGameService.SlotsAvailability availabilityData;

    BouncyRoulletteGameService bouncyRoulletteGameService = new BouncyRoulletteGameService();

    private void Start()
    {
        StartCoroutine(InitializeBook(true));
    }

    private void OnEnable()
    {
        if (gameEntries == null) return;
        //Refresh book
        ClearGamesList();
        UpdateBook();
    }

    /// <summary>
    /// Uses the entry index as the queue ID, then raises the hide event with argument 1 before the
    /// user-open event.
    /// </summary>
    public void SelectAccount(int _idx)
    {
        gameController.SetQueueID(_idx.ToString());
        startHideEvent.Raise(1);
        userOpenEvent.Raise();
    }

    IEnumerator InitializeBook(bool reset)
    {

        if (reset)
            gameEntries = new List<GameListEntry>();

        var ethQueuesCounterRequest = new EthCallUnityRequest(URL);

        var allTxVarialbes = bouncyRoulletteGameService.CreateQueueIdCounterInput();
        yield return ethQueuesCounterRequest.SendRequest(allTxVarialbes, BlockParameter.CreateLatest());
        // If the counter call fails, lastIdCount keeps its previous value (zero on first run).
        if (ethQueuesCounterRequest.Exception == null)
        {
            lastIdCount = (int)bouncyRoulletteGameService.DecodeQueueIdCounter(ethQueuesCounterRequest.Result);
            Debug.Log(" %% Last ID COUNT: " + lastIdCount);
        }
        else
        {
            Debug.Log("Error getting number of queues: " + ethQueuesCounterRequest.Exception.Message);
        }

        // Worked example: with lastIdCount 25, idx is 14 and qID = idx + showedGames runs 24, 23
        // ... 15; with lastIdCount 3, idx is -8 and only ids 2, 1, 0 are shown.
        var idx = lastIdCount - GAMES_TO_SHOW - 1;
        int showedGames = GAMES_TO_SHOW;

        // With fewer queues than GAMES_TO_SHOW, the list stops at id 0.
        while (showedGames > 0 && idx + showedGames >= 0)
        {
            var newGameEntry = Instantiate(gamelistEntryPrefab, scrollContent.transform);

            //Check if queue with ID is in use
            var qID = idx + showedGames;

            // A failed request leaves no queue data, and the entry is dropped.
            yield return CheckQueueWithIDRequest(qID.ToString());
            // showedGames must still be decremented on every skip, or the loop would retry the
            // same id.
            if (queuesData == null) { Destroy(newGameEntry.gameObject); showedGames--; continue; }

            newGameEntry.SetID((int)queuesData.ID);
            newGameEntry.SetState(queuesData.State);

            // Stays 0 for queues that are not pending, since only pending queues have their slots
            // checked.
            int numOfSlots = 0;

            //If Queue is free, set avaialability
            if (queuesData.State == (byte)GameState.PENDING)
            {
                yield return CheckSlotsAvailabilityRequest(qID.ToString());
                if (availabilityData == null) { Destroy(newGameEntry.gameObject); showedGames--; continue; }
                // Counts the free slots, one for each true flag in the availability list.
                for (int i = 0; i < availabilityData.SlotsAvailabilityList.Count; i++)
                {
                    if (availabilityData.SlotsAvailabilityList[i])
                        numOfSlots++;
                }
            }

            //Set details
            var _amount_per_bet = Nethereum.Util.UnitConversion.Convert.FromWei(queuesData.BetAmount, 18);
            newGameEntry.SetDetails(queuesData.Size, numOfSlots, _amount_per_bet);
            newGameEntry.gamesList = this;

            gameEntries.Add(newGameEntry);
            scrollAnimatorSequence.AddOneToSeq(newGameEntry.GetComponent<UI_AnimatorBase>());

            showedGames--;
        }
        // Each yield null waits one frame, so the sequence is reinitialized a frame after the last
        // entry is added and played a frame after that.
        yield return null;

        scrollAnimatorSequence.ReInit();
        yield return null;

        scrollAnimatorSequence.PlaySequenceForward();

    }

    IEnumerator CheckQueueWithIDRequest(string qID)
    {
        var ethGetQueue = new EthCallUnityRequest(URL);

        var queueVariables = bouncyRoulletteGameService.CreateQueuesInput(qID);
        yield return ethGetQueue.SendRequest(queueVariables, BlockParameter.CreateLatest());

        if (ethGetQueue.Exception == null)
        {
            queuesData = bouncyRoulletteGameService.DecodeQueues(ethGetQueue.Result);
        }
        else
        {
            queuesData = null;
            print("Error Checking Queue with ID: " + ethGetQueue.Exception.Message);
        }
    }

    IEnumerator CheckSlotsAvailabilityRequest(string qID)
    {
        var ethGetAvail = new EthCallUnityRequest(URL);
        var slotsAvailabilityVariables = bouncyRoulletteGameService.CreateSlotsAvailabilityInput(qID);
        yield return ethGetAvail.SendRequest(slotsAvailabilityVariables, BlockParameter.CreateLatest());

        if (ethGetAvail.Exception == null)
        {
            availabilityData = bouncyRoulletteGameService.DecodeSlotsAvailability(ethGetAvail.Result);
        }
        else
        {
            availabilityData = null;
            print("Error getting AvailabilityRequest: " + ethGetAvail.Exception.Message);
        }
    }

    void UpdateBook()
    {
        StartCoroutine(InitializeBook(true));
    }

    /// <summary>
    /// Only destroys the entry objects; the list itself is replaced when InitializeBook runs with
    /// reset true, as UpdateBook does right after.
    /// </summary>
    void ClearGamesList()
    {
        Debug.Log(" ** ClearGamesList ** Call");
        for (int i = 0; i < gameEntries.Count; i++)
        {
            DestroyImmediate(gameEntries[i].gameObject);
        }
    }



}
