/*
 * Connects a Unity scene to a roulette-style smart contract over JSON-RPC. Read-only calls fetch
 * queue, bet-slot, slot-availability and timeout data into cached fields. Signed transactions
 * create a queue, place a bet and reveal a bet's randomness. Public entry points start coroutines
 * that send a request, wait for it, then write results into those fields, the text log and a
 * transaction message panel, and pass outcomes to the GameController. Bets are commit-then-reveal:
 * GenerateRandomness keeps random bytes and their hash in randHashPair, only the hash is sent when
 * creating or joining, and the raw bytes go out later through OpenBet. Once a queue reads as
 * FINISHED after a reveal, the winner logs are fetched and the spin is set up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Nethereum.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Numerics;
using Nethereum.ABI.FunctionEncoding.Attributes;
using Nethereum.ABI.Model;
using Nethereum.Hex.HexConvertors.Extensions;
using Nethereum.Hex.HexTypes;
using Nethereum.RPC.Eth.DTOs;
using Nethereum.RPC.Eth;
using Nethereum.Contracts;
using Nethereum.JsonRpc.UnityClient;

public class BouncyRoulletteGame_Behaviour : MonoBehaviour
{
    /// <summary>
    /// JSON-RPC endpoint used by every call, signed-transaction request, receipt poll and log query
    /// in this class.
    /// </summary>
    private string _url = "https://kovan.infura.io";
    /// <summary>
    /// Transaction and query results are appended to this text, so it grows for the life of the
    /// component.
    /// </summary>
    public TextMeshProUGUI logTXT;
    public GameObject scrollLog;
    /// <summary>
    /// When true, actions that send a request also activate scrollLog so the appended log is
    /// visible.
    /// </summary>
    public bool showLog = false;

    /// <summary>
    /// Its selected index is a zero-based winning-chance choice; SetQueSizeNewGame rebuilds its
    /// options whenever the queue size changes.
    /// </summary>
    public Dropdown betSelectDropdown;
    public GameController gameController;
    public TransactionMessage transactionMessage;
    /// <summary>
    /// Raised to hide the message panel after a created queue is mined; the place-bet and open-bet
    /// paths call SetActive(false) on the panel directly instead.
    /// </summary>
    public GameEvent transactionMessageHideEvent;

    public GameObject spinButton;

    /// <summary>
    /// One shared instance builds every call or transaction input and decodes every output in this
    /// class.
    /// </summary>
    BouncyRoulletteGameService bouncyRoulletteGameService = new BouncyRoulletteGameService();
    /// <summary>
    /// Kept as a string and parsed with BigInteger.Parse wherever a request needs it, so a
    /// non-numeric value fails only at that point.
    /// </summary>
    private string queueID;
    private string slotID;
    /// <summary>
    /// Last decoded queue; GameCreation does not read it, but the reveal and opened-poll paths read
    /// its State right after refreshing it.
    /// </summary>
    private BouncyRoulletteGameService.Queues queuesData;
    private BouncyRoulletteGameService.QueSlotBets qsbData;
    /// <summary>
    /// Filled only by the polling variant, so polling never overwrites qsbData or adds to the log.
    /// </summary>
    private BouncyRoulletteGameService.QueSlotBets qsbDataPolling;

    private BouncyRoulletteGameService.SlotsAvailability slotsAvailabilityData;


    //create new game
    private BouncyRoulletteGameService.QueueStateChanged queueStateEvent;
    //event listener
    private BouncyRoulletteGameService.CommitmentOpened commitmentOpenedEvent;
 
    
    //new game data
    private byte queSizeNewGame;
    /// <summary>
    /// Zero-based dropdown index, not the on-chain numerator; GameCreation adds one before sending.
    /// </summary>
    private int betNumeratorNewGame;
    /// <summary>
    /// Bet in whole units, converted to wei with 18 decimals when sent, so 2 becomes 2 * 10^18.
    /// </summary>
    private BigInteger betAmountNewGame;

    private List<String> betSelectPercentages;


    //randhash data
    private RandHashUtils randHashUtils;
    /// <summary>
    /// Most recent random-bytes and hash pair; each GenerateRandomness call replaces it, and the
    /// send paths read it after their transaction is accepted.
    /// </summary>
    private RandHashUtils.RandHashPair randHashPair;

    //timeouts
    private BigInteger pendingTimeoutBlocks;
    /// <summary>
    /// Block counts read from the contract at start; both stay zero until their calls return, and
    /// remain zero if a call fails.
    /// </summary>
    private BigInteger openingTimeoutBlocks;

    /// <summary>
    /// betSelectPercentages must exist before SetQueSizeNewGame(0), which clears and refills it and
    /// also needs gameController and betSelectDropdown assigned; the default queue size becomes 2.
    /// </summary>
    void Start () {
        
        betSelectPercentages = new List<String>();
        
        SetQueSizeNewGame(0);

        randHashUtils = new RandHashUtils();
        
        FillTimeouts();
    }

    

    /// <summary>
    /// Stores the value unchecked; a bad string only surfaces when a request parses it.
    /// </summary>
    public void SetQueueID(string _qID){
        queueID = _qID;
    }

    public void SetSlotID(string _slID){
        slotID = _slID;
    }

    public BouncyRoulletteGameService.Queues GetQueueData(){ return queuesData; }

    public BouncyRoulletteGameService.QueSlotBets GetQueSlotBetsData(){ return qsbData; }
    public BouncyRoulletteGameService.QueSlotBets GetQSBpollData(){ return qsbDataPolling; }

    public BouncyRoulletteGameService.SlotsAvailability GetSlotsAvailabilityData(){ return slotsAvailabilityData; }

    public BigInteger GetPendingTimeoutBlocks(){ return pendingTimeoutBlocks; }
    public BigInteger GetOpeningTimeoutBlocks(){ return openingTimeoutBlocks; }

    /// <summary>
    /// Sends the count call but the callback ignores the result, so this only exercises the
    /// request.
    /// </summary>
    public void CheckQueueIdCount(){
        StartCoroutine (CheckQueueIdCountRequest((_idCount) => {
        }));
    }


    public void CheckQueueWithID(){
        // Without a queue id there is nothing to query, so no request is started.
        if(queueID == null)return;
        StartCoroutine (CheckQueueWithIDRequest(queueID));
        if(showLog)scrollLog.SetActive(true);
    }


    public void CheckBetSlot(){
        // A bet slot is addressed by both queue and slot, so both ids are required.
        if(queueID == null || slotID == null)return;
        StartCoroutine (CheckBetSlotRequest(queueID,slotID));
        if(showLog)scrollLog.SetActive(true);
    }

    public void CheckSlotsAvailability(){
        if(queueID == null)return;
        StartCoroutine (CHeckSlotsAvailabilityRequest(queueID));

        if(showLog)scrollLog.SetActive(true);
    }

    public void CreateQueue(string _qStr){
        // Byte.Parse throws on a non-numeric string or a value above 255; the winning numerator is
        // fixed at 1 here.
        byte qSize = Byte.Parse(_qStr);
        byte wpNumerator = 1;

        // This starts the transaction coroutine directly, so unlike GameCreation it does not load
        // the board or update balances afterwards.
        StartCoroutine(GetCreateQueueRequest(PersistentAccountManager.accountManager.GetPublicAddress(), qSize, Nethereum.Util.UnitConversion.Convert.ToWei((decimal)betAmountNewGame, 18), wpNumerator));
        if(showLog)scrollLog.SetActive(true);
    }

    public void CreateQueue(int _qSize){
        // The int is round-tripped through a string to get a byte, so values outside 0 to 255
        // throw.
        byte qSize = Byte.Parse(_qSize.ToString());
        byte wpNumerator = 1;

        StartCoroutine(GetCreateQueueRequest(PersistentAccountManager.accountManager.GetPublicAddress(), qSize, Nethereum.Util.UnitConversion.Convert.ToWei((decimal)betAmountNewGame, 18), wpNumerator));
        if(showLog)scrollLog.SetActive(true);
    }

    public void SetQueSizeNewGame(int _qSize){

        Debug.Log("SetQueSizeNewGame called",gameObject);
        
        // The dropdown index is shifted so index 0 means a queue of 2 players; for example index 2
        // gives a queue of 4.
        _qSize = _qSize + 2;

        gameController.SetQueSize(_qSize);

        // Throws when the shifted size exceeds 255, that is for an input above 253.
        queSizeNewGame = byte.Parse(_qSize.ToString());

        // Old labels are removed before rebuilding so the option list always matches the new size.
        betSelectDropdown.ClearOptions();
        betSelectPercentages.Clear();


        // One option per numerator from 1 to size - 1; a queue of 4 gives 25.0%, 50.0% and 75.0%,
        // and a queue of 2 gives only 50.0%.
        for(var i = 0; i < queSizeNewGame - 1; i++){
            // The numerator is cast to float so the division does not truncate to zero.
            float _per = (float)(i+1) / queSizeNewGame * 100;

            betSelectPercentages.Add(_per.ToString("F1")+"%");//fix to dec places
        }


        betSelectDropdown.AddOptions(betSelectPercentages);
        // The refilled dropdown shows its first entry, so that is the chance sent.
        betNumeratorNewGame = betSelectDropdown.value;

        // Re-enabled here in case the dropdown was disabled while a size was not set.
        betSelectDropdown.interactable = true;
        
    }

    public void SetBetNumeratorNewGame(int _betNum){
        // Receives the dropdown's zero-based index, the same scale as betNumeratorNewGame
        // elsewhere.
        betNumeratorNewGame = _betNum;
    }

    public void SetBetAmountNewGame(BigInteger _betAmountNewGame){
        // Stored as whole units; conversion to wei happens only when a transaction is built.
        betAmountNewGame = _betAmountNewGame;
        Debug.Log("betAmountNewGame : " + betAmountNewGame);
    }

    public void CreateNewGame(){
        // Uses the numerator last chosen in the dropdown or set by SetQueSizeNewGame.
        StartCoroutine(GameCreation(betNumeratorNewGame));

        if(showLog)scrollLog.SetActive(true);
    }

    public void CreateNewGame(int betNumerator){
        StartCoroutine(GameCreation(betNumerator));
        if(showLog)scrollLog.SetActive(true);
    }


    //Place Bet
    public void PlaceBet(string _wNum){
        // A bet joins an existing queue, so nothing is sent without a queue id.
        if(queueID == null)return;

        // Unlike GameCreation, the string is taken as the on-chain numerator directly with no +1,
        // and Byte.Parse throws on invalid text.
        byte wpNumerator = Byte.Parse(_wNum);

        StartCoroutine(GetPlaceBetRequest(PersistentAccountManager.accountManager.GetPublicAddress(), BigInteger.Parse(queueID), wpNumerator));
        if(showLog)scrollLog.SetActive(true);

    }

    //Open Bet
    public void OpenBet(byte[] _randomBytes, int _slotID){
        // Unlike PlaceBet there is no queueID check before parsing; the int slot converts
        // implicitly to BigInteger, and the bytes sent are the raw randomness, not its hash.
        StartCoroutine(GetOpenBetRequest(PersistentAccountManager.accountManager.GetPublicAddress(), BigInteger.Parse(queueID), _slotID, _randomBytes));
    }

    //timeouts
    private void FillTimeouts(){
        StartCoroutine(CheckPendingTimeoutRequest((_ptimeout) => {
            pendingTimeoutBlocks = _ptimeout;
            Debug.Log("pendingTimeoutBlocks: "+pendingTimeoutBlocks);
        }));

        StartCoroutine(CheckOpeningTimeoutRequest((_otimeout) => {
            openingTimeoutBlocks = _otimeout;
            Debug.Log("openingTimeoutBlocks: "+openingTimeoutBlocks);
        }));
    }


    public IEnumerator GameCreation(int betNumerator){

        // Converts the zero-based choice to the on-chain numerator; with a queue of 4 and index 2
        // this sends 3, shown as 75.0%.
        betNumerator += 1;
        byte _betNum = Byte.Parse(betNumerator.ToString());

        // The whole-unit amount is converted via decimal to wei with 18 decimals, so 1 becomes
        // 10^18.
        BigInteger _betAmt = Nethereum.Util.UnitConversion.Convert.ToWei((decimal)betAmountNewGame, 18);
        Debug.Log("_betAmt : " + _betAmt);


        // Clearing first means a value after the send can only come from this transaction's
        // receipt.
        queueStateEvent = null;
        // Yielding the enumerator waits for the whole submit, mine and message sequence, including
        // its 8 second pause, before continuing.
        yield return GetCreateQueueRequest(PersistentAccountManager.accountManager.GetPublicAddress(), queSizeNewGame, _betAmt, _betNum);
        // queueStateEvent is assigned inside GetCreateQueueRequest only when the transaction
        // succeeds and is mined, so without it no game was created.
        if(queueStateEvent == null) yield break;

        //Assign QueueID
        gameController.UpdateWheelTextureOnNewGame(betNumerator);
        gameController.SetQueueID(queueStateEvent.QueueID);
        gameController.LoadBoard();
        // Each step is followed by a frame yield so board loading and the balance refresh fall on
        // separate frames.
        yield return null;
        
        //NextGame 
        gameController.userInfo.DelayedBalancesUpdate();
        yield return null;

    }


    #region Request calls

    /*Request Coroutines*/


    public IEnumerator CheckQueueIdCountRequest(Action<BigInteger> Callback){

        // A read-only eth_call; no key or gas is involved.
        var httpClient = new Nethereum.JsonRpc.UnityClient.EthCallUnityRequest(_url);

        var callInput = bouncyRoulletteGameService.CreateQueueIdCounterInput();
        
        // Evaluated against the latest block, so results reflect the most recently mined state.
        yield return httpClient.SendRequest(callInput, BlockParameter.CreateLatest());
        
        if (httpClient.Exception == null)
        {            
            // The callback runs only on success; on error it is never called and the caller's
            // value stays unchanged.
            Callback(bouncyRoulletteGameService.DecodeQueueIdCounter(httpClient.Result));
        }
        else
        {
            Debug.Log("Error getting number of queues: " + httpClient.Exception.Message);
        }        
    }

    public IEnumerator CheckQueueWithIDRequest(string qID){

        var httpClient = new Nethereum.JsonRpc.UnityClient.EthCallUnityRequest(_url);

        // The string id is handed to the service, which builds the call input for that queue.
        var callInput = bouncyRoulletteGameService.CreateQueuesInput(qID);

        print("CheckQueueWithID: " + qID);
        
        yield return httpClient.SendRequest(callInput, BlockParameter.CreateLatest());
        
        if (httpClient.Exception == null)
        {
            /*Success logic*/
            queuesData = bouncyRoulletteGameService.DecodeQueues(httpClient.Result);
            logTXT.text = logTXT.text + "\n\nID: " + queuesData.ID + "\nSize: " + queuesData.Size
            + "\npStartBlock: " + queuesData.PStartBlock + "\noStartBlock: " + queuesData.OStartBlock
            + "\nState: " + queuesData.State
            + "\nBetAmount: " + queuesData.BetAmount;
        }
        else
        {
            print("Error Checking Queue with ID: " + httpClient.Exception.Message);
        }        
    }

    public IEnumerator CheckBetSlotRequest(string qID, string slID){

        var httpClient = new Nethereum.JsonRpc.UnityClient.EthCallUnityRequest(_url);

        // Builds the call for one slot of one queue from the two string ids.
        var callInput = bouncyRoulletteGameService.CreateQueuesSlotsBetsInput(qID, slID);

        print("CheckBetSlot WithID: " + qID + " slot ID" + slID );

        yield return httpClient.SendRequest(callInput, BlockParameter.CreateLatest());
        
        if (httpClient.Exception == null){
            /*Success logic*/
            qsbData = bouncyRoulletteGameService.DecodeQueSlotBets(httpClient.Result);

            // Commitment and randomness are byte arrays, shown as lowercase hex through
            // ByteArrayToString.
            logTXT.text = logTXT.text + "\n\nPlayer: " + qsbData.Player
            + "\nwinningPrNum: " + qsbData.WinningProbabilityNumerator
            + "\nrandomnessCom: " + ByteArrayToString(qsbData.RandomnessCommitment)
            + "\nrandomness: " + ByteArrayToString(qsbData.Randomness)
            + "\nSlotIndex: " + qsbData.SlotIndex;
        }
        else{
            print("Error getting BetSlot: " + httpClient.Exception.Message);
        } 
    }

    /// <summary>
    /// Same call as CheckBetSlotRequest, but results go only to qsbDataPolling and nothing is
    /// logged on success, so it can run repeatedly without cluttering the log.
    /// </summary>
    public IEnumerator CheckBetSlotRequestPolling(string qID, string slID){

        var httpClient = new Nethereum.JsonRpc.UnityClient.EthCallUnityRequest(_url);

        var callInput = bouncyRoulletteGameService.CreateQueuesSlotsBetsInput(qID, slID);

        print(" ### PollBetSlot WithID: " + qID + " slot ID" + slID );

        yield return httpClient.SendRequest(callInput, BlockParameter.CreateLatest());
        
        if (httpClient.Exception == null){
            /*Success logic*/
            qsbDataPolling = bouncyRoulletteGameService.DecodeQueSlotBets(httpClient.Result);
        }
        else{
            print("Error getting BetSlot: " + httpClient.Exception.Message);
        } 
    }

    public IEnumerator CHeckSlotsAvailabilityRequest(string qID){

        var httpClient = new Nethereum.JsonRpc.UnityClient.EthCallUnityRequest(_url);

        var callInput = bouncyRoulletteGameService.CreateSlotsAvailabilityInput(qID);

        print("CheckBetSlot WithID: " + qID );

        yield return httpClient.SendRequest(callInput, BlockParameter.CreateLatest());

        if (httpClient.Exception == null){
            /*Success logic*/
            slotsAvailabilityData = bouncyRoulletteGameService.DecodeSlotsAvailability(httpClient.Result);

            // Entry i is logged as numerator i + 1, so the first entry belongs to a winning
            // numerator of 1.
            for (int i = 0; i < slotsAvailabilityData.SlotsAvailabilityList.Count; i++){
                logTXT.text = logTXT.text + "\n\nprobabilityNum: " + (i+1) + "\nis available: " + slotsAvailabilityData.SlotsAvailabilityList[i];
            }
        }
        else{
            print("Error getting AvailabilityRequest: " + httpClient.Exception.Message);
        }
    }

    /*Transactions coroutines*/
    
    private IEnumerator GetCreateQueueRequest(string address, byte queueSize, BigInteger betAmount, byte winningProbabilityNumerator)
    {


        string _pKey = "";
        byte[] _randomness;

        // With no key nothing is sent and the coroutine ends quietly, so queueStateEvent stays
        // null and GameCreation stops.
        if(PersistentAccountManager.accountManager.GetPKey() == null){
            print("Warning - No private key");
        }
        else{
            _pKey = PersistentAccountManager.accountManager.GetPKey();
            // Only the hash goes into the transaction; the raw bytes stay in randHashPair for the
            // later reveal.
            _randomness = GenerateRandomness();//each bet has to be "committed" first with a sha3 hash 
            
            var createQueueFunctioninput = bouncyRoulletteGameService.CreateCreateQueueInput(address, queueSize, betAmount, winningProbabilityNumerator, _randomness);

            // Signs locally with the account key and sends the raw transaction for the given
            // address.
            var httpClient = new Nethereum.JsonRpc.UnityClient.TransactionSignedUnityRequest(_url, _pKey, address);
            
            Debug.Log("CreateQueue transaction being submitted..");
            logTXT.text = logTXT.text + "\n\nCreateQueue transaction being submitted..";
            transactionMessage.SetMessageText("transaction being submitted..");
            transactionMessage.HideHash();
            // The panel is shown before sending so the user sees progress while the request is
            // outstanding.
            transactionMessage.SetActive(true);
            


            yield return httpClient.SignAndSendTransaction(createQueueFunctioninput);

            // On a send error the panel stays open showing the error, and no pair is stored.
            if(httpClient.Exception != null)
            {
                print("ERROR " + httpClient.Exception.Message);
                logTXT.text = logTXT.text + "\n\n" + httpClient.Exception.Message;
                transactionMessage.SetMessageText("ERROR " + httpClient.Exception.Message);
            }
            else{

                // The random-bytes and hash pair is handed to the game controller only once the
                // transaction has been accepted.
                gameController.AddRHPairToList(randHashPair);

                var createQueueTransactionHash = httpClient.Result;

                print("CreateQueue transaction hash:" + createQueueTransactionHash);
                logTXT.text = logTXT.text + "\n\nCreateQueue transaction hash:" + createQueueTransactionHash;
                transactionMessage.SetHashTxt(createQueueTransactionHash);
                transactionMessage.SetMessageText("transaction pending\nplease wait");


                var transactionPollingService = new Nethereum.JsonRpc.UnityClient.TransactionReceiptPollingRequest(_url);
                // Waits until a receipt is available or the poll fails; the hash identifies the
                // transaction to poll for.
                yield return transactionPollingService.PollForReceipt(createQueueTransactionHash, 2);

                var transactionReceipt = transactionPollingService.Result;
                
                // The null-conditional yields null when polling produced no receipt, which the
                // next check treats as failure.
                var queueStateChangedOutput = transactionReceipt?.DecodeAllEvents<BouncyRoulletteGameService.QueueStateChanged>();

                // A failed poll leaves no receipt, and a reverted transaction has no events.
                if(queueStateChangedOutput == null || queueStateChangedOutput.Count == 0)
                {
                    print("ERROR transaction failed");
                    logTXT.text = logTXT.text + "\n\nERROR transaction failed";
                    transactionMessage.SetMessageText("ERROR transaction failed");
                    yield break;
                }

                // Only the first QueueStateChanged event is used; its QueueID becomes the new
                // game's id.
                queueStateEvent = queueStateChangedOutput[0].Event; 

                print("Transaction mined");
                print("New Game Id: " + queueStateEvent.QueueID + " Que State: " + queueStateEvent.QueueState );
                logTXT.text = logTXT.text + "\n\nTransaction mined";
                transactionMessage.SetHashTxt(createQueueTransactionHash);
                transactionMessage.SetMessageText("transaction mined\nNew Game Id: " + queueStateEvent.QueueID );

                
                // Keeps the mined message and hash on screen for 8 seconds before hiding.
                yield return new WaitForSeconds(8f);
                
                transactionMessage.HideHash();
                transactionMessageHideEvent.Raise();
                yield return null;

            }
        }
    }

    private IEnumerator GetPlaceBetRequest(string _address, BigInteger _queueId, byte _wpNumerator){

        string _pKey = "";
        byte[] _randomness;

        if(PersistentAccountManager.accountManager.GetPKey() == null){
            print("PKEY MISSING");
        }
        else{
            _pKey = PersistentAccountManager.accountManager.GetPKey();
            // Same commit step as queue creation: only the hash of fresh random bytes is
            // submitted.
            _randomness = GenerateRandomness();//each bet has to be "committed" first with a sha3 hash 
            
            var placeBetFunctioninput = bouncyRoulletteGameService.CreatePlaceBetInput(_address, _queueId, _wpNumerator, _randomness);

            // Gas limit and gas price are set explicitly on this input, whereas the create-queue
            // input is sent without setting them here.
            placeBetFunctioninput.Gas = new HexBigInteger(4712388);
            placeBetFunctioninput.GasPrice = new HexBigInteger(41000000000);

            var httpClient = new Nethereum.JsonRpc.UnityClient.TransactionSignedUnityRequest(_url, _pKey, _address);
            
            Debug.Log("PlaceBet transaction being submitted..");
            logTXT.text = logTXT.text + "\n\nPlaceBet transaction being submitted..";
            transactionMessage.SetMessageText("transaction being submitted..");
            transactionMessage.HideHash();
            transactionMessage.SetActive(true);
            


            yield return httpClient.SignAndSendTransaction(placeBetFunctioninput);

            if(httpClient.Exception != null)
            {
                print("ERROR " + httpClient.Exception.Message);
                logTXT.text = logTXT.text + "\n\n" + httpClient.Exception.Message;
                transactionMessage.SetMessageText("ERROR " + httpClient.Exception.Message);
            }
            else{
                // Stored after the send succeeds, so a rejected bet leaves no pair for a later
                // reveal.
                gameController.AddRHPairToList(randHashPair);

                var placeBetTransactionHash = httpClient.Result;

                print("PlaceBet transaction hash:" + placeBetTransactionHash);
                logTXT.text = logTXT.text + "\n\nPlaceBet transaction hash:" + placeBetTransactionHash;
                transactionMessage.SetHashTxt(placeBetTransactionHash);
                transactionMessage.SetMessageText("transaction pending\nplease wait");


                var transactionPollingService = new Nethereum.JsonRpc.UnityClient.TransactionReceiptPollingRequest(_url);
                yield return transactionPollingService.PollForReceipt(placeBetTransactionHash, 2);

                // Only a polling exception counts as failure here; unlike the create and open
                // paths, the receipt's events are not checked.
                if(transactionPollingService.Exception != null)
                {
                    print("ERROR " + transactionPollingService.Exception.Message);
                    logTXT.text = logTXT.text + "\n\n" + transactionPollingService.Exception.Message;
                    transactionMessage.SetMessageText("ERROR " + transactionPollingService.Exception.Message);
                    yield break;
                }

                print("Transaction mined");
                logTXT.text = logTXT.text + "\n\nTransaction mined";
                transactionMessage.SetHashTxt(placeBetTransactionHash);
                transactionMessage.SetMessageText("transaction mined");
                
                yield return new WaitForSeconds(8f);
                
                transactionMessage.HideHash();
                // The panel is hidden directly rather than through transactionMessageHideEvent.
                transactionMessage.SetActive(false);
                yield return null;

                // Board and balances are refreshed after the bet is mined, one per frame.
                gameController.LoadBoard();
                yield return null;

                gameController.userInfo.DelayedBalancesUpdate();
                yield return null;

            }

        }
    }


    private IEnumerator GetOpenBetRequest(string _address, BigInteger _queueId, BigInteger _slotIndex, byte[] _randomness){

        string _pKey = "";

        if(PersistentAccountManager.accountManager.GetPKey() == null){
            print("PKEY MISSING");
        }
        else{
            _pKey = PersistentAccountManager.accountManager.GetPKey();

            // Sends the raw randomness for the given slot, against the hash committed when the bet
            // was placed.
            var openBetFunctioninput = bouncyRoulletteGameService.CreateOpenCommitmentInput(_address, _queueId, _slotIndex, _randomness);

            openBetFunctioninput.Gas = new HexBigInteger(4712388);
            openBetFunctioninput.GasPrice = new HexBigInteger(41000000000);

            var httpClient = new TransactionSignedUnityRequest(_url, _pKey, _address);
            
            Debug.Log("OpenBet transaction being submitted..");
            logTXT.text = logTXT.text + "\n\nOpenBet transaction being submitted..";
            transactionMessage.SetMessageText("transaction being submitted..");
            transactionMessage.HideHash();
            transactionMessage.SetActive(true);


            yield return httpClient.SignAndSendTransaction(openBetFunctioninput);

            if(httpClient.Exception != null)
            {
                print("ERROR " + httpClient.Exception.Message);
                logTXT.text = logTXT.text + "\n\n" + httpClient.Exception.Message;
                transactionMessage.SetMessageText("ERROR " + httpClient.Exception.Message);
            }else{

                var openBetTransactionHash = httpClient.Result;

                print("OpenBet transaction hash:" + openBetTransactionHash);
                logTXT.text = logTXT.text + "\n\nOpenBet transaction hash:" + openBetTransactionHash;
                transactionMessage.SetHashTxt(openBetTransactionHash);
                transactionMessage.SetMessageText("transaction pending\nplease wait");

                var transactionPollingService = new TransactionReceiptPollingRequest(_url);
                yield return transactionPollingService.PollForReceipt(openBetTransactionHash, 2);

                var transactionReceipt = transactionPollingService.Result;
                
                var commitmentOpenedOuput = transactionReceipt?.DecodeAllEvents<BouncyRoulletteGameService.CommitmentOpened>();

                // A failed poll leaves no receipt, and a reveal that reverted or found the game timed
                // out opens no slot.
                if(commitmentOpenedOuput == null || commitmentOpenedOuput.Count == 0)
                {
                    print("ERROR transaction failed");
                    logTXT.text = logTXT.text + "\n\nERROR transaction failed";
                    transactionMessage.SetMessageText("ERROR transaction failed");
                    yield break;
                }

                // The first CommitmentOpened event gives the slot index that was opened.
                commitmentOpenedEvent = commitmentOpenedOuput[0].Event; 

                print("Transaction mined; --|-- Bet Opened at Slot : " + commitmentOpenedEvent.SlotIndex);
                
                logTXT.text = logTXT.text + "\n\nTransaction mined";
                transactionMessage.SetHashTxt(openBetTransactionHash);
                transactionMessage.SetMessageText("transaction mined\nBet Opened at Slot : " + commitmentOpenedEvent.SlotIndex);

                // The game controller learns of the opened slot before the queue state is re-read.
                gameController.OnBetOpened(commitmentOpenedEvent.SlotIndex);

                // A shorter 1 second pause than the other paths, so the finish check follows
                // quickly.
                yield return new WaitForSeconds(1f);
                
                transactionMessage.HideHash();
                transactionMessage.SetActive(false);

                Debug.Log("CHECKing FOR GameState CHANGE! for ID: " + queueID);
                // Runs the query as a nested coroutine and waits, so queuesData holds the fresh
                // state before it is compared.
                yield return StartCoroutine(CheckQueueWithIDRequest(queueID));

                // Only a FINISHED queue leads to the spin; otherwise the coroutine ends and other
                // players' reveals are still awaited.
                if(queuesData.State == (byte)GameState.FINISHED){
                    Debug.Log("Ready To SPIN!!!");
                    spinButton.SetActive(true);
                    // Stops the timeout countdown, since a finished game can no longer time out.
                    gameController.StopTimeoutRoutine();
                    // The opened-poll would otherwise find the same end and work out a second spin.
                    gameController.StopOpenedRoutine();

                    // Hides the object two levels above the timeout text, which holds the
                    // countdown display.
                    gameController.timeoutTxt.transform.parent.transform.parent.gameObject.SetActive(false);

                    // Waits for the winner logs to be read and the spin set up before this
                    // coroutine ends.
                    yield return StartCoroutine(CheckWiningToSpin());


                }
                yield return null;
            }
        }
    }

    /// <summary>
    /// Fetches every CommitmentOpened log for the current queue and marks each slot through
    /// CheckIsOpen, so reveals by other players show up, then runs the same finish check as the
    /// local reveal path.
    /// </summary>
    public IEnumerator CheckOpened(){

        var fetchLogs = new Nethereum.JsonRpc.UnityClient.EthGetLogsUnityRequest(_url);

        // Yields one frame before parsing queueID and sending the log query.
        yield return null;

        var queueID_bi = BigInteger.Parse(queueID);

        EventABI myEventAbi = BouncyRoulletteGameService.CommitmentOpenedDTO.GetEventABI();
        // The filter matches the event signature on the contract address literal, with the first
        // indexed parameter equal to the queue id, so only this queue's events return.
        yield return fetchLogs.SendRequest(Nethereum.Contracts.EventExtensions.CreateFilterInput<BigInteger>(myEventAbi, "0xab0f4a0b996363785a73ef4a14595403a89c7aee", queueID_bi));
        
        var betOpenedEvents = fetchLogs.Result.DecodeAllEvents<BouncyRoulletteGameService.CommitmentOpenedDTO>();

        Debug.Log("Check Opened event count : " + betOpenedEvents.Count + " for queueID: " + queueID);

        // Events arrive in log order; CheckIsOpen is called once per event, so a slot seen on
        // earlier polls is reported again.
        for (int i = 0; i < betOpenedEvents.Count; i++){
            Debug.Log(" $$$ OpenedEvent " + i + " qID " + betOpenedEvents[i].Event.QueueID + " slotIdx " + betOpenedEvents[i].Event.SlotIndex);
            gameController.CheckIsOpen(betOpenedEvents[i].Event.SlotIndex);
        }


        Debug.Log("CHECKing FOR GameState CHANGE! for ID: " + queueID);
        yield return StartCoroutine(CheckQueueWithIDRequest(queueID));

        if(queuesData.State == (byte)GameState.FINISHED){
            Debug.Log("Ready To SPIN!!!");
            spinButton.SetActive(true);
            gameController.StopTimeoutRoutine();
            // As the path after a local reveal does, this stops the opened-polling routine, which
            // drives this coroutine.
            gameController.StopOpenedRoutine();

            gameController.timeoutTxt.transform.parent.transform.parent.gameObject.SetActive(false);

            // Whoever reveals last, the winners are read and the spin worked out.
            yield return StartCoroutine(CheckWiningToSpin());
        }

        yield return null;
    }
    
    /// <summary>
    /// Reads the PlayerWon logs for the current queue, logs each one, then reports only the first
    /// event's slot to OnBetWon and refreshes balances.
    /// </summary>
    public IEnumerator CheckWining(){

        var fetchLogs = new Nethereum.JsonRpc.UnityClient.EthGetLogsUnityRequest(_url);

        yield return null;
        var queueID_bi = BigInteger.Parse(queueID);

        EventABI myEventAbi = BouncyRoulletteGameService.PlayerWonDTO.GetEventABI();

        // Same filter shape as CheckOpened, using the PlayerWon event ABI and the queue id as
        // first indexed topic.
        yield return fetchLogs.SendRequest(Nethereum.Contracts.EventExtensions.CreateFilterInput<BigInteger>(myEventAbi, "0xab0f4a0b996363785a73ef4a14595403a89c7aee", queueID_bi));
        var WinnerLogs = fetchLogs.Result.DecodeAllEvents<BouncyRoulletteGameService.PlayerWonDTO>();

        Debug.Log("Check Winings event count : " + WinnerLogs.Count + " for queueID: " + queueID);
        for (int i = 0; i < WinnerLogs.Count; i++){
            Debug.Log("event " + i + " qID " + WinnerLogs[i].Event.QueueID + " slotIdx " + WinnerLogs[i].Event.SlotIndex + " winAmt " + WinnerLogs[i].Event.WinAmount);

        }


        Debug.Log("event 0  qID " + WinnerLogs[0].Event.QueueID + " slotIdx " + WinnerLogs[0].Event.SlotIndex + " winAmt " + WinnerLogs[0].Event.WinAmount);

        // The slot index is narrowed from BigInteger to int for the game controller.
        gameController.OnBetWon((int)WinnerLogs[0].Event.SlotIndex); //show won calc in particular betslotindex 
        gameController.userInfo.DelayedBalancesUpdate();

    }

     /// <summary>
     /// Like CheckWining, but collects every winning slot index in log order and passes them all to
     /// SetupSpin, which is what the finish checks wait on.
     /// </summary>
     public IEnumerator CheckWiningToSpin(){

        var fetchLogs = new Nethereum.JsonRpc.UnityClient.EthGetLogsUnityRequest(_url);

        yield return null;
        var queueID_bi = BigInteger.Parse(queueID);

        EventABI myEventAbi = BouncyRoulletteGameService.PlayerWonDTO.GetEventABI();

        yield return fetchLogs.SendRequest(Nethereum.Contracts.EventExtensions.CreateFilterInput<BigInteger>(myEventAbi, "0xab0f4a0b996363785a73ef4a14595403a89c7aee", queueID_bi));
        var WinnerLogs = fetchLogs.Result.DecodeAllEvents<BouncyRoulletteGameService.PlayerWonDTO>();

        Debug.Log("Check Winings event count : " + WinnerLogs.Count + " for queueID: " + queueID);
        // Sized to the number of decoded events, so each winner's slot has one entry.
        BigInteger[] _slotsIdxs = new BigInteger[WinnerLogs.Count];
        for (int i = 0; i < WinnerLogs.Count; i++){
            Debug.Log("event " + i + " qID " + WinnerLogs[i].Event.QueueID + " slotIdx " + WinnerLogs[i].Event.SlotIndex + " winAmt " + WinnerLogs[i].Event.WinAmount);
            _slotsIdxs[i] = WinnerLogs[i].Event.SlotIndex;
        }

        Debug.Log("event 0  qID " + WinnerLogs[0].Event.QueueID + " slotIdx " + WinnerLogs[0].Event.SlotIndex + " winAmt " + WinnerLogs[0].Event.WinAmount);

        // The spin is set up from the full list of winning slots, for example two winners give a
        // two-element array.
        gameController.SetupSpin(_slotsIdxs);

    }



    
    /// PENDING TIMEOUT Requests
    public IEnumerator CheckPendingTimeoutRequest(Action<BigInteger> Callback){

        var httpClient = new Nethereum.JsonRpc.UnityClient.EthCallUnityRequest(_url);

        // Reads the contract's pending-timeout block count with a read-only call.
        var callInput = bouncyRoulletteGameService.CreatePendingTimeoutBlocksInput();
        
        yield return httpClient.SendRequest(callInput, BlockParameter.CreateLatest());
        
        if (httpClient.Exception == null)
        {            
            // The value reaches the caller only through the callback, and only on success.
            Callback(bouncyRoulletteGameService.DecodePendingTimeoutBlocks(httpClient.Result));
        }
        else
        {
            Debug.Log("Error getting getPendingTimeoutRequest: " + httpClient.Exception.Message);
        }        
        
    }

    /// OPENING TIMEOUT Requests
    public IEnumerator CheckOpeningTimeoutRequest(Action<BigInteger> Callback){

        var httpClient = new Nethereum.JsonRpc.UnityClient.EthCallUnityRequest(_url);

        // Reads the contract's opening-timeout block count with a read-only call.
        var callInput = bouncyRoulletteGameService.CreateOpeningTimeoutBlocksInput();
        
        yield return httpClient.SendRequest(callInput, BlockParameter.CreateLatest());
        
        if (httpClient.Exception == null)
        {            
            Callback(bouncyRoulletteGameService.DecodePendingTimeoutBlocks(httpClient.Result));
        }
        else
        {
            Debug.Log("Error getting getPendingTimeoutRequest: " + httpClient.Exception.Message);
        }        
       
    }
    
#endregion


    ///////Utils Functions
    static string ByteArrayToString(byte[] ba){
        // BitConverter gives "AB-01" for {0xAB, 0x01}; removing dashes and lowercasing yields
        // "0xab01".
        return "0x" + BitConverter.ToString(ba).Replace("-", "").ToLower();
    }

    /// <summary>
    /// Creates fresh random bytes and their hash, stores both as bytes and hex strings in
    /// randHashPair, and returns only the hash for the commitment.
    /// </summary>
    private byte[] GenerateRandomness(){
        byte[] randBytes = randHashUtils.CreateRandBytes();
        byte[] rHashBytes = randHashUtils.GetByteHash(randBytes);

        randHashPair = new RandHashUtils.RandHashPair();


        randHashPair.rBytes = randBytes;
        randHashPair.hashBytes = rHashBytes;
        // Hex forms are kept next to the bytes so the pair can be logged or shown as text.
        randHashPair.randomness = randHashUtils.GetByteToHexString(randBytes);
        randHashPair.rHash = randHashUtils.GetByteToHexString(rHashBytes);

        Debug.Log("RANDOMNESS: " + randHashPair.randomness);
        Debug.Log("RHASH: " + randHashPair.rHash);

        return rHashBytes;
    }

}
