/*
 * Drives the board of one betting queue held by a blockchain contract. It reads the queue and its
 * bet slots through BouncyRoulletteGame_Behaviour coroutines, draws bet tokens on BetSlotImage
 * buttons, and sends place-bet, open-bet and spin requests back through that behaviour. LoadBoard
 * starts LoadBoardCrtn, which reads availability and every slot, places tokens, then sets three
 * polling flags from the queue state. Update turns those flags into repeating ten-second timers
 * that start PollForNewBets, TimeoutCrt and CheckOpened. A new bet found by polling reloads the
 * whole board, while a timeout, a placed bet or an exit clears the flags, so the flags and timers
 * are the state each of these paths must reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using static RandHashUtils;
using Nethereum.JsonRpc.UnityClient;
using Nethereum.Util;

public class GameController : MonoBehaviour
{
    public AudioSource audioSource;
    public DynTexture dynamicWheelTexture;
    public SpinController spinController;
    public TextMeshProUGUI gameID_Txt;
    public TextMeshProUGUI betsOnSlots;

    public GameObject betsParent;
    public GameObject loadingGameMessagePanel;
    public GameEvent hideLoadingGameMessage;
    public GameEvent sequenceBetSlotsOut;

    public UserInfo userInfo;
    public GameObject placeBetConfirmButton;

    public Button loadGameOK;
    public Button createGameOK;

    public TextMeshProUGUI notificationsLabel;
    public GameObject allowanceButtonsPanel;
    public GameEventInvoker createGameInvoker;
    public GameEventInvoker createGameInvoker1;

    public GameObject betConfirm_Panel;
    public GameObject spinPanel;

    public TextMeshProUGUI timeoutTxt;
    public GameObject expiredImage;

    /// <summary>
    /// Filled once in Start from every BetSlotImage under betsParent, inactive ones included; a
    /// button's index here is one less than the winning-probability numerator it stands for.
    /// </summary>
    BetSlotImage[] betSlots;

    BouncyRoulletteGame_Behaviour brgBehaviour;
    /// <summary>
    /// Last queue read by LoadBoardCrtn; the Update timers pass this same value to the polling
    /// coroutines.
    /// </summary>
    BouncyRoulletteGameService.Queues queueData;
    BouncyRoulletteGameService.QueSlotBets qsbData;
    /// <summary>
    /// Kept apart from qsbData so a poll running during a board load does not overwrite the slot
    /// the load is reading.
    /// </summary>
    BouncyRoulletteGameService.QueSlotBets qsbDataPolling;
    BouncyRoulletteGameService.SlotsAvailability slotsAvailabilityData;

    public Color[] tokenColors;
    /// <summary>
    /// Index into tokenColors of the last color handed out; -1 means none yet, so the first token
    /// uses tokenColors[0] and a pending bet previews the next color.
    /// </summary>
    int lastTokenColor = -1;

    string queueID;
    string slotID;

    int queSize;

    /// <summary>
    /// Step counter of LoadBoardCrtn, reset to 0 at the start of each load.
    /// </summary>
    int slotsCounter;

    const string NULL_ADDRESS = "0x0000000000000000000000000000000000000000";

    bool boardHasBets;

    const string GAMEID = "game ID: ";
    const string BETAMT = " bet amount: ";

    /// <summary>
    /// Set in PlaceBetButtonCall: button index 2 gives 3, the value sent by SendPlaceBetCommand.
    /// </summary>
    int wpNumerator; // id+1

    int persistentLastId;

    /// <summary>
    /// Index of the button holding the unconfirmed token preview, or -1 when none is shown.
    /// </summary>
    int lastId = -1;

    System.Numerics.BigInteger betAmount;

    List<RandHashUtils.RandHashPair> randHashPairsList;
    /// <summary>
    /// Kept with currentSlotID until OpenBet sends them; currentSlotID -1 means nothing was stored
    /// yet.
    /// </summary>
    byte[] currentRandomness;
    int currentSlotID = -1;

    WaitForSeconds queueReadyWait = new WaitForSeconds(0.5f);
    int PollForNewBetsCount;

    /// <summary>
    /// pollFlag drives new-bet polling, pollTimeoutFlag the timeout check and pollOpenedFlag the
    /// opened-state check; each is read every frame in Update.
    /// </summary>
    bool pollFlag;
    bool pollTimeoutFlag;
    bool pollOpenedFlag;

    /// <summary>
    /// One delay shared by all three poll timers, each of which restarts from it after it fires or
    /// is reset.
    /// </summary>
    float timeDelay = 10f; // time in seconds
    float timerNewBets;
    float timerTimeout;
    float timerOpened;

    /// <summary>
    /// Winning slot indexes from the last SetupSpin, read later by DisplayWin.
    /// </summary>
    int[] lastWinSlot;

    /// <summary>
    /// Order matters: betSlots must be found before InitBetSlotsButtons adds listeners and before
    /// the slots are hidden and their tokens cleared.
    /// </summary>
    void Start()
    {
        loadingGameMessagePanel.SetActive(false);
        brgBehaviour = GetComponent<BouncyRoulletteGame_Behaviour>();
        betSlots = betsParent.GetComponentsInChildren<BetSlotImage>(true);

        InitBetSlotsButtons();

        UpdateBetSlotsVisibility(false);

        boardHasBets = false;

        randHashPairsList = new List<RandHashUtils.RandHashPair>();

        timerNewBets = timeDelay;
        timerTimeout = timeDelay;
        timerOpened = timeDelay;
    }

    /// <summary>
    /// Each enabled timer counts down by frame time and, on reaching zero, starts its coroutine and
    /// restarts from timeDelay, so each check runs about once every ten seconds while its flag
    /// stays set.
    /// </summary>
    void Update()
    {
        if (pollFlag)
        {
            if (timerNewBets <= 0f)
            {
                StartCoroutine(PollForNewBets(queueData));
                timerNewBets = timeDelay;
            }
            else
            {
                timerNewBets -= Time.deltaTime;
            }
        }

        if (pollTimeoutFlag)
        {
            if (timerTimeout <= 0f)
            {
                StartCoroutine(TimeoutCrt(queueData));
                timerTimeout = timeDelay;
            }
            else
            {
                timerTimeout -= Time.deltaTime;
            }
        }

        if (pollOpenedFlag)
        {
            // in case we are missing onGameOpenedEvents, Poll for state change
            if (timerOpened <= 0f)
            {
                StartCoroutine(brgBehaviour.CheckOpened());
                timerOpened = timeDelay;
            }
            else
            {
                timerOpened -= Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Creation goes ahead only when ether balance, BOUNCY balance and allowance all pass;
    /// otherwise the first failing check, in that order, picks the message shown.
    /// </summary>
    public void OnCreateNewGame()
    {
        // The allowance is read as a decimal and cast to BigInteger, dropping any fraction before
        // it is compared with betAmount.
        System.Numerics.BigInteger tempAllowance = (System.Numerics.BigInteger)userInfo.GetCurrentAllowance();
        if ((userInfo.GetCurrentBalance() > 0) && (userInfo.GetCurrentBouncyBalance() > 0) && (tempAllowance >= betAmount))
        {
            createGameInvoker.Raise(2);
            createGameInvoker1.Raise();
        }
        else if (userInfo.GetCurrentBalance() <= 0)
        {
            notificationsLabel.text = "please add some ether to your account";
            notificationsLabel.transform.parent.transform.parent.gameObject.SetActive(true);
        }
        else if (userInfo.GetCurrentBouncyBalance() <= 0)
        {
            notificationsLabel.text = "please add some BOUNCY to your account";
            notificationsLabel.transform.parent.transform.parent.gameObject.SetActive(true);
        }
        else if (tempAllowance < betAmount)
        {
            notificationsLabel.text = "please increase the Allowance";
            notificationsLabel.transform.parent.transform.parent.gameObject.SetActive(true);

            allowanceButtonsPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Disables the load button for null, empty or whitespace input and keeps the last accepted
    /// queueID.
    /// </summary>
    public void SetQueueID(string _qID)
    {
        if (!IsEmptyOrWhitespace(_qID))
        {
            queueID = _qID;
            loadGameOK.interactable = true;
        }
        else
        {
            loadGameOK.interactable = false;
        }
    }

    /// <summary>
    /// Only a positive parsed amount enables the create button and is passed to the behaviour; the
    /// text must be a valid integer, as BigInteger.Parse throws otherwise.
    /// </summary>
    public void SetBetAmount(string _betAmt)
    {
        if (!IsEmptyOrWhitespace(_betAmt))
        {
            betAmount = System.Numerics.BigInteger.Parse(_betAmt);

            if (betAmount > 0)
            {
                createGameOK.interactable = true;
                brgBehaviour.SetBetAmountNewGame(betAmount);
            }
            else
            {
                createGameOK.interactable = false;
            }

        }
        else
        {
            createGameOK.interactable = false;
        }
    }

    public void SetQueueID(int _qID)
    {
        queueID = _qID.ToString();
    }

    public void SetQueueID(System.Numerics.BigInteger _qID)
    {
        queueID = _qID.ToString();
    }

    /// <summary>
    /// Clears labels, token colors, the preview slot and every slot's token before the reload
    /// starts, so a reload triggered by polling starts from an empty board.
    /// </summary>
    public void LoadBoard()
    {
        gameID_Txt.text = "";
        gameID_Txt.gameObject.SetActive(false);
        betsOnSlots.text = "";
        boardHasBets = false;

        lastId = -1;
        lastTokenColor = -1;

        UpdateBetSlotsVisibility(false);

        loadingGameMessagePanel.SetActive(true);
        StartCoroutine(LoadBoardCrtn());

    }

    public void PlaceBet()
    {
        SendPlaceBetCommand();
    }

    public void ShowAllTokens()
    {
        for (int i = 0; i < betSlots.Length; i++)
        {

            betSlots[i].ShowTokens();

        }
    }

    public void AddRHPairToList(RandHashUtils.RandHashPair randHashPair)
    {

        randHashPairsList.Add(randHashPair);
    }

    public void OpenBetConfirm_Panel()
    {
        betConfirm_Panel.SetActive(true);
    }

    public void SetCurrentRandomness(byte[] _randomness, int _slotID)
    {
        currentRandomness = _randomness;
        currentSlotID = _slotID;
    }

    public void OpenBet()
    {
        brgBehaviour.OpenBet(currentRandomness, currentSlotID);
    }

    /// <summary>
    /// Replays the last prepared simulation at once while SpinCoroutine shows the panel and
    /// requests the win check.
    /// </summary>
    public void Spin()
    {
        spinController.RunLastSim();
        StartCoroutine(SpinCoroutine());
    }

    public void Skip()
    {
        StopCoroutine(SpinCoroutine());
        spinPanel.GetComponent<UI_Fade_Animator>().HideAnimation();
    }

    /// <summary>
    /// Stopping all coroutines also ends any running load or poll; the flags are cleared too, or
    /// Update would start new ones.
    /// </summary>
    public void ExitCurrentGame()
    {
        StopAllCoroutines();
        pollFlag = false;
        pollTimeoutFlag = false;
        pollOpenedFlag = false;
        ResetTimers();
        timerOpened = timeDelay;
    }

    /// <summary>
    /// Reads the queue, retries until a queue with slots reports a nonzero PStartBlock, then reads
    /// availability and each slot in turn before choosing the polling mode from queueData.State.
    /// </summary>
    IEnumerator LoadBoardCrtn()
    {
        yield return StartCoroutine(brgBehaviour.CheckQueueWithIDRequest(queueID));
        queueData = brgBehaviour.GetQueueData();

        if (queueData.Size > 0)
        {
            // Retries every half second, with no limit, until PStartBlock is nonzero.
            while (queueData.PStartBlock == 0)
            {
                Debug.Log("PENDING BLOCK ZERO");
                yield return queueReadyWait;
                yield return StartCoroutine(brgBehaviour.CheckQueueWithIDRequest(queueID));
                queueData = brgBehaviour.GetQueueData();
            }
        }

        if (queueData.Size > 0)
        {
            yield return StartCoroutine(brgBehaviour.CHeckSlotsAvailabilityRequest(queueID));
            slotsAvailabilityData = brgBehaviour.GetSlotsAvailabilityData();

            queSize = queueData.Size;
            // The wei amount is scaled by 18 decimals; the decimal value goes to the label and its
            // cast to BigInteger, which drops any fraction, replaces betAmount.
            decimal converted = Nethereum.Util.UnitConversion.Convert.FromWei(queueData.BetAmount, 18);
            betAmount = (System.Numerics.BigInteger)converted;
            gameID_Txt.text = GAMEID + queueData.ID + BETAMT + converted;
            gameID_Txt.gameObject.SetActive(true);

            int[] ids = new int[queSize];
            string[] players = new string[queSize];
            RandHashUtils.RandHashPair[] rhps = new RandHashPair[queSize];
            int[] slots = new int[queSize];

            slotsCounter = 0;

            // Slots are read one at a time because each request writes the behaviour's single slot
            // result, which is read right after it.
            while (slotsCounter < queSize)
            {
                slotID = slotsCounter.ToString();
                yield return StartCoroutine(brgBehaviour.CheckBetSlotRequest(queueID, slotID));
                qsbData = brgBehaviour.GetQueSlotBetsData();
                // Slots whose Player equals NULL_ADDRESS are left as 0 in ids and get no token.
                if (!qsbData.Player.Equals(NULL_ADDRESS))
                {
                    betsOnSlots.text += qsbData.WinningProbabilityNumerator + ", ";

                    boardHasBets = true;
                    ids[slotsCounter] = qsbData.WinningProbabilityNumerator;
                    players[slotsCounter] = qsbData.Player;
                    slots[slotsCounter] = (int)qsbData.SlotIndex;
                    rhps[slotsCounter].SetIDX((int)qsbData.SlotIndex);

                    // A stored pair matches when its rHash equals the commitment written as
                    // lowercase hex with a 0x prefix; a later match overwrites an earlier one.
                    for (int i = 0; i < randHashPairsList.Count; i++)
                    {
                        Debug.Log("!checking hashes!");
                        if (randHashPairsList[i].rHash.Equals(ByteArrayToString(qsbData.RandomnessCommitment)))
                        {
                            rhps[slotsCounter] = randHashPairsList[i];
                            rhps[slotsCounter].SetIDX((int)qsbData.SlotIndex);
                            Debug.Log("RandHash MATCH! : at slot : " + qsbData.SlotIndex + " WPN : " + qsbData.WinningProbabilityNumerator);
                        }

                    }
                }

                ++slotsCounter;
            }

            if (boardHasBets)
            {
                for (int i = 0; i < ids.Length; i++)
                {
                    if (ids[i] != 0)
                    {
                        // Colors go out in slot order, one per filled slot, so four bets use
                        // tokenColors 0 to 3.
                        ++lastTokenColor;
                        // While the queue is OPENING the token gets the randomness pair so the bet
                        // can be revealed; in other states it gets only the slot index.
                        if (queueData.State == (byte)GameState.OPENING)
                            betSlots[ids[i] - 1].ActivateToken(tokenColors[lastTokenColor], players[i], rhps[i]);
                        else
                            betSlots[ids[i] - 1].ActivateToken(tokenColors[lastTokenColor], players[i], slots[i]);
                    }
                }

                UpdateBetSlotsVisibility(true, ids.Length);
            }
        }

        Debug.Log("GAME IN STATE : " + queueData.State);
        // PENDING polls for bets and timeout, OPENING polls for timeout and opened state, TIMEDOUT
        // blocks the board, and FINISHED asks for the win check; any other state leaves the flags
        // as they were.
        if (queueData.State == (byte)GameState.PENDING)
        {
            Debug.Log("GAME PENDING");
            pollFlag = true;
            pollTimeoutFlag = true;
            pollOpenedFlag = false;
            timerOpened = timeDelay;
            expiredImage.SetActive(false);
        }
        else if (queueData.State == (byte)GameState.OPENING)
        {
            Debug.Log("GAME OPENNING");
            pollFlag = false;
            pollTimeoutFlag = true;
            pollOpenedFlag = true;
            expiredImage.SetActive(false);
        }
        else if (queueData.State == (byte)GameState.TIMEDOUT)
        {
            Debug.Log("GAME EXPIRED");
            OnGameTimeout();
            pollOpenedFlag = false;
            timerOpened = timeDelay;
        }
        else if (queueData.State == (byte)GameState.FINISHED)
        {
            Debug.Log("GAME FINISHED");

            StartCoroutine(brgBehaviour.CheckWining());
            pollFlag = false;
            pollTimeoutFlag = false;
            pollOpenedFlag = false;
            timerOpened = timeDelay;
            expiredImage.SetActive(false);
        }
        print("Finished Loading Board");
        // Raised in every case, even for an empty queue, after the flags are set.
        hideLoadingGameMessage.Raise();
        //at the end of load, set loaded queueID to behaviour
        brgBehaviour.SetQueueID(queueID);
    }

    /// <summary>
    /// Walks the slots until it finds a filled slot whose index no button recognises, then reloads
    /// the board; it stops early once pollFlag is cleared.
    /// </summary>
    IEnumerator PollForNewBets(BouncyRoulletteGameService.Queues _qData)
    {

        bool found = false;
        // Its own counter, as a board load running meanwhile steps the field.
        int slotsCounter = 0;
        while (slotsCounter < _qData.Size && pollFlag)
        {
            slotID = slotsCounter.ToString();
            yield return StartCoroutine(brgBehaviour.CheckBetSlotRequestPolling(_qData.ID.ToString(), slotID));

            qsbDataPolling = brgBehaviour.GetQSBpollData();
            if (!qsbDataPolling.Player.Equals(NULL_ADDRESS))
            {
                Debug.Log("!Checking for New Bets on Slot: " + qsbDataPolling.SlotIndex);
                // SlotIdEqualCheck is false only when no button holds this slot index, which marks
                // the bet as new.
                found = SlotIdEqualCheck(qsbDataPolling.SlotIndex);
                if (!found)
                {
                    Debug.Log("FOUND new BET on Slot: " + qsbDataPolling.SlotIndex);
                    slotsCounter = 0;

                    OnFoundNewBet(_qData);

                    break;
                }
            }

            ++slotsCounter;
        }

        yield return null;
        Debug.Log("PollForNewBets is stopping");
    }

    /// <summary>
    /// Reads the current block number and shows how many blocks remain before the state's timeout:
    /// with timeout 100, PStartBlock 500 and current block 560, 40 blocks remain.
    /// </summary>
    IEnumerator TimeoutCrt(BouncyRoulletteGameService.Queues _qData)
    {
        timeoutTxt.transform.parent.transform.parent.gameObject.SetActive(true);

        // Stays at -1 if the request fails, so the check below skips the update for this round.
        System.Numerics.BigInteger currentBlock = -1;
        EthBlockNumberUnityRequest blockUnityReq = new EthBlockNumberUnityRequest("https://kovan.infura.io");
        yield return blockUnityReq.SendRequest();

        if (blockUnityReq.Exception == null)
        {
            currentBlock = blockUnityReq.Result.Value;
        }
        if (currentBlock > 0)
        {
            System.Numerics.BigInteger expiringInNBlocks = 0;
            // Expiring in N blocks
            if (_qData.State == (byte)GameState.PENDING)
            {
                // In states other than PENDING and OPENING the count stays 0, which leads straight
                // to OnGameTimeout.
                expiringInNBlocks = (brgBehaviour.GetPendingTimeoutBlocks() + _qData.PStartBlock) - currentBlock;
            }
            else if (_qData.State == (byte)GameState.OPENING)
            {
                expiringInNBlocks = (brgBehaviour.GetOpeningTimeoutBlocks() + _qData.OStartBlock) - currentBlock;
            }

            Debug.Log("expiringInNBlocks: " + expiringInNBlocks);

            timeoutTxt.text = expiringInNBlocks.ToString() + " blocks";
            if (expiringInNBlocks <= 0)
            {
                OnGameTimeout();
            }
        }

        yield return null;
    }

    /// <summary>
    /// Shows the spin panel, waits one frame and the win check, then hides the panel after ten more
    /// seconds.
    /// </summary>
    IEnumerator SpinCoroutine()
    {
        spinPanel.SetActive(true);
        yield return null;
        yield return StartCoroutine(brgBehaviour.CheckWining());

        yield return new WaitForSeconds(10f);
        spinPanel.GetComponent<UI_Fade_Animator>().HideAnimation();
        yield return null;
    }

    void OnFoundNewBet(BouncyRoulletteGameService.Queues _qData)
    {
        Debug.Log("## OnFoundNewBet called");

        // Reloads only while bet polling is still on, so a bet placed meanwhile does not trigger a
        // reload.
        if (pollFlag)
        {
            LoadBoard();
        }
    }

    /// <summary>
    /// Stops bet and timeout polling, shows the expired image and disables every slot button;
    /// opened polling is left as it is.
    /// </summary>
    void OnGameTimeout()
    {
        Debug.Log("GAME EXPIRED Timeout");
        pollFlag = false;
        pollTimeoutFlag = false;
        timeoutTxt.transform.parent.transform.parent.gameObject.SetActive(false);
        expiredImage.SetActive(true);

        ResetTimers();

        BlockGameInteractions();
    }

    void BlockGameInteractions()
    {

        for (int i = 0; i < betSlots.Length; i++)
        {

            betSlots[i].slotBtn.interactable = false;
        }
    }

    /// <summary>
    /// tempIndex copies i so each listener keeps its own index instead of the loop's final value.
    /// </summary>
    void InitBetSlotsButtons()
    {
        for (int i = 0; i < betSlots.Length; i++)
        {
            int tempIndex = i;
            betSlots[i].slotBtn.onClick.AddListener(() => PlaceBetButtonCall(tempIndex));
        }
    }

    void UpdateBetSlotsVisibility(bool _visible)
    {
        for (int i = 0; i < betSlots.Length; i++)
        {
            betSlots[i].gameObject.SetActive(_visible);

            if (!_visible)
                betSlots[i].DeactivateToken();
        }


    }

    /// <summary>
    /// Only the first size-1 buttons are touched: with size 4, buttons 0 to 2 show 25.0% X4.0,
    /// 50.0% X2.0 and 75.0% X1.3.
    /// </summary>
    void UpdateBetSlotsVisibility(bool _visible, int size)
    {
        for (int i = 0; i < (size - 1); i++)
        {
            betSlots[i].gameObject.SetActive(_visible);

            if (!_visible)
                betSlots[i].DeactivateToken();
            else
            {
                float percent = (((float)(i + 1) / size) * 100.0f);
                betSlots[i].percentTxt.text = percent.ToString("F1") + "%";
                betSlots[i].SetPercent(percent);
                float coef = ((float)size / (i + 1));
                betSlots[i].multiplerTxt.text = "X" + coef.ToString("F1");
                Debug.Log("PERCENT: " + percent + " pos: " + i + " size: " + size + " Coeff: " + coef);

                // A button is clickable only where the availability list read during the load
                // allows it.
                betSlots[i].slotBtn.interactable = slotsAvailabilityData.SlotsAvailabilityList[i];
            }

        }

        if (_visible)
        {
            //transition bets animations
            betsParent.GetComponent<UI_AnimatorSequence>().PlaySequenceForward();
        }
    }

    /// <summary>
    /// Previews the chosen slot: the token uses the next free color, any earlier preview is
    /// cleared, and the confirm button and wheel texture update; placing still needs PlaceBet.
    /// </summary>
    void PlaceBetButtonCall(int id)
    {

        Debug.Log("Slot Button Clicked: " + id);

        wpNumerator = id + 1;
        Debug.Log("wpNumerator: " + wpNumerator);
        Debug.Log("lastTokenColor: " + lastTokenColor);

        Debug.Log(" &&& Current Allowance is " + userInfo.GetCurrentAllowance());
        Debug.Log(" &&& Current bigInt bet is " + betAmount);
        Debug.Log(" &&& Current decimal bet is " + (decimal)betAmount);


        // The allowance is compared with betAmount as a decimal; a shortfall shows a message that
        // hides itself after two seconds.
        if (userInfo.GetCurrentAllowance() >= (decimal)betAmount)
        {



            betSlots[id].ActivateToken(tokenColors[lastTokenColor + 1]);
            if (lastId != -1) { betSlots[lastId].DeactivateToken(); }
            lastId = id;
            // persistentLastId is kept after the board reloads, because LoadBoard resets lastId to
            // -1. It is the slot button's index, not the bet's slot in the queue.
            persistentLastId = id;
            placeBetConfirmButton.SetActive(true);
            dynamicWheelTexture.OnBetOpened(betSlots[id].GetPercent()); // update on wheel texture
            audioSource.Play();
        }
        else
        {
            brgBehaviour.transactionMessage.SetMessageText("please increase allowance");
            brgBehaviour.transactionMessage.HideHash();
            brgBehaviour.transactionMessage.SetActive(true);
            Invoke("AutoHideMessage", 2f);
        }
    }

    void AutoHideMessage()
    {
        brgBehaviour.transactionMessage.SetActive(false);
    }

    // SERVICE
    bool IsEmptyOrWhitespace(string value)
    {
        // Null is tested first because Trim would throw on it.
        return value == null || string.IsNullOrEmpty(value.Trim());
    }

    /// <summary>
    /// Bytes 0xAB 0x01 become "0xab01", the form used for the rHash comparison in LoadBoardCrtn.
    /// </summary>
    static string ByteArrayToString(byte[] ba)
    {
        return "0x" + BitConverter.ToString(ba).Replace("-", "").ToLower();
    }

    ///
    /// EVENT CALLS FROM contract events
    ///

    internal void OnBetOpened(System.Numerics.BigInteger slotIndex)
    {
        // Stops at the first button whose check accepts the slot index, so at most one button
        // reacts.
        for (int i = 0; i < betSlots.Length; i++)
        {
            if (betSlots[i].OnBetOpenedCheck((int)slotIndex))
            {
                break;
            }
        }
    }

    internal void CheckIsOpen(System.Numerics.BigInteger slotIndex)
    {
        for (int i = 0; i < betSlots.Length; i++)
        {
            if (betSlots[i].CheckIfOpen((int)slotIndex))
            {
                break;
            }
        }
    }

    internal void OnBetWon(int slotIndex)
    {
        for (int i = 0; i < betSlots.Length; i++)
        {
            if (betSlots[i].OnBetWinCheck(slotIndex))
            {
                break;
            }
        }
    }

    /// <summary>
    /// Stores the winners, then predicts a win if the revealed slot is among them; otherwise each
    /// winner's button, when found, predicts 1 or 0 by percent, so the last winner found decides.
    /// </summary>
    internal void SetupSpin(System.Numerics.BigInteger[] slotIndex)
    {
        lastWinSlot = new int[slotIndex.Length];

        for (int i = 0; i < lastWinSlot.Length; i++)
        {
            lastWinSlot[i] = (int)slotIndex[i];
            // If the queue slot the player revealed is among the winners, a winning spin is
            // predicted at once. Otherwise each winner's percent is compared with the percent last
            // drawn on the wheel.
            if (currentSlotID == lastWinSlot[i])
            {
                spinController.PedictSpin(1);
                return;
            }
        }

        for (int i = 0; i < lastWinSlot.Length; i++)
        {
            for (int j = 0; j < betSlots.Length; j++)
            {
                if (betSlots[j].SlotIdMatchCheck(lastWinSlot[i]))
                {
                    // Exact float equality: the wheel percent must be the very value stored on the
                    // button.
                    if (betSlots[j].GetPercent() == dynamicWheelTexture.GetLastPercent()) { spinController.PedictSpin(1); }
                    else { spinController.PedictSpin(0); }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Requires SetupSpin to have run first, since lastWinSlot is null until then.
    /// </summary>
    internal void DisplayWin()
    {
        for (int i = 0; i < lastWinSlot.Length; i++)
        {
            OnBetWon(lastWinSlot[i]);
        }
    }

    /// <summary>
    /// True when any button already holds this queue slot index.
    /// </summary>
    internal bool SlotIdEqualCheck(System.Numerics.BigInteger slotIndex)
    {

        for (int i = 0; i < betSlots.Length; i++)
        {
            if (betSlots[i].SlotIdMatchCheck((int)slotIndex))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Polling stops before the transaction is sent so a reload does not clear the board while the
    /// bet is pending.
    /// </summary>
    internal void SendPlaceBetCommand()
    {
        pollFlag = false;
        pollTimeoutFlag = false;
        ResetTimers();
        brgBehaviour.PlaceBet(wpNumerator.ToString());
    }

    internal void ResetTimers()
    {
        timerTimeout = timeDelay;
        timerNewBets = timeDelay;
    }

    internal void StopTimeoutRoutine()
    {
        pollTimeoutFlag = false;
        ResetTimers();
    }

    internal void StopOpenedRoutine()
    {
        pollOpenedFlag = false;
        timerOpened = timeDelay;
    }

    internal string GetQueueID()
    {
        return queueID;
    }

    internal void UpdateWheelTextureOnNewGame(int _id)
    {
        // Numerator 2 in a queue of 4 gives 50; a queSize of 0 yields infinity or NaN rather than
        // an exception.
        float newPercent = (float)_id / queSize * 100;
        dynamicWheelTexture.OnBetOpened(newPercent);
        Debug.Log("% set to: " + newPercent + " from WPN :" + _id + " QueSize " + queSize);
    }

    internal void SetQueSize(int _size)
    {
        queSize = _size;
    }
}
