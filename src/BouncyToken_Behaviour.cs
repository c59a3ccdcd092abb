/*
 * Reads a token's balance and allowance and submits increase or decrease approval transactions
 * over JSON-RPC, using Nethereum's Unity coroutine requests. Public methods meant for UI hooks
 * first fetch the current address from the controller, then start a coroutine. Reads are calls at
 * the latest block, and their results go to a text field or to the controller. Writes sign with
 * the key from the persistent account manager, send the transaction, then poll for its receipt and
 * log the outcome. All coroutines share one service instance that builds inputs and decodes
 * results.
 */
using Nethereum.JsonRpc.UnityClient;
using System.Collections;
using System.Numerics;
using TMPro;
using UnityEngine;

public class BouncyToken_Behaviour : MonoBehaviour
{
    public TextMeshProUGUI tokenBalanceTxt;
    public TextMeshProUGUI tokensRawTxt;
    public NethereumTest_01 netereumTestController;
    /// <summary>
    /// Every public entry point except ClearTexts overwrites this from the controller before
    /// starting a coroutine, so the initial value only lasts until the first such call.
    /// </summary>
    private string accountAddress = "0x1111111111111111111111111111111111111111";

    private string _url = "https://kovan.infura.io";
    /// <summary>
    /// A single shared instance encodes the inputs for every request and decodes the balance and
    /// allowance results.
    /// </summary>
    private BouncyTokenService bouncyTokenService = new BouncyTokenService();

    public void CheckTokenBalance()
    {
        // The address is read at call time, so switching accounts in the controller affects the
        // next request.
        accountAddress = netereumTestController.GetCurrentPublicAddress();
        StartCoroutine(GetBalanceOfRequest(accountAddress));
    }

    public void ClearTexts()
    {
        tokenBalanceTxt.text = "";
        tokensRawTxt.text = "";
    }

    public void CheckTokenAllowance()
    {
        accountAddress = netereumTestController.GetCurrentPublicAddress();
        // The lambda runs only when the call succeeds; on failure the coroutine just logs, and the
        // displayed allowance is left unchanged.
        StartCoroutine(GetAllowanceRequest(accountAddress, (_allowance) =>
        {
            netereumTestController.DisplayAllowance(_allowance.ToString());
        }));
    }
    
    public void IncreaseAllowance(string _amount)
    {
        accountAddress = netereumTestController.GetCurrentPublicAddress();
        // BigInteger.Parse throws on an empty or non-numeric string before any coroutine starts;
        // the parsed value is passed on without scaling here, so "1000" becomes 1000.
        StartCoroutine(GetIncreaseApprovalRequest(BigInteger.Parse(_amount), accountAddress));
    }

    public void DecreaseAllowance(string _amount)
    {
        accountAddress = netereumTestController.GetCurrentPublicAddress();
        StartCoroutine(GetDecreaseApprovalRequest(BigInteger.Parse(_amount), accountAddress));
    }

    /// <summary>
    /// Request the balance of given address
    /// </summary>
    private IEnumerator GetBalanceOfRequest(string address)
    {
        // Each coroutine builds its own request object, so overlapping checks do not share Result
        // or Exception state.
        var balanceOfRequest = new EthCallUnityRequest(_url);
        var input = bouncyTokenService.CreateBalanceOfInput(address);

        Debug.Log("Getting balance of: " + address);

        // Yielding suspends the coroutine until the RPC finishes; Result and Exception are only
        // meaningful after this point.
        yield return balanceOfRequest.SendRequest(input, Nethereum.RPC.Eth.DTOs.BlockParameter.CreateLatest());

        if (balanceOfRequest.Exception == null)
        {
            // decode balance
            tokenBalanceTxt.text = bouncyTokenService.DecodeBalance(balanceOfRequest.Result).ToString();

            Debug.Log("Balance Decoded: " + tokenBalanceTxt.text);
            Debug.Log("Balance RAW: " + tokensRawTxt.text);

        } else
        {
            Debug.Log("Error getting balance: " + balanceOfRequest.Exception.Message);
        }
    }

    /// <summary>
    /// Request the allowance of given address
    /// </summary>
    private IEnumerator GetAllowanceRequest(string address, System.Action<decimal> Callback)
    {
        var allowanceRequest = new EthCallUnityRequest(_url);
        var input = bouncyTokenService.CreateAllowanceInput(address);

        Debug.Log("Checking Token Allowance of: " + address);

        yield return allowanceRequest.SendRequest(input, Nethereum.RPC.Eth.DTOs.BlockParameter.CreateLatest());

        if (allowanceRequest.Exception == null)
        {
            // The callback receives the decoded decimal and decides how to show it.
            Callback(bouncyTokenService.DecodeAllowance(allowanceRequest.Result));
        }
        else
        {
            Debug.Log("Error getting balance: " + allowanceRequest.Exception.Message);
        }
    }

    /// <summary>
    /// Request the increase approval to contract transfer
    /// </summary>
    private IEnumerator GetIncreaseApprovalRequest(BigInteger amount, string address)
    {
        // The key stays at this initial value when the account manager returns null, which avoids
        // passing null into the signed request.
        var privateKey = "";
        if (PersistentAccountManager.accountManager.GetPKey() != null)
            privateKey = PersistentAccountManager.accountManager.GetPKey();

        var transactionInput = bouncyTokenService.CreateIncreaseApprovalInput(amount, address);

        // Signing uses the stored key, and the address is given as the sender, so the two must
        // belong to the same account for the transaction to be accepted.
        var transactionStatusRequest = new TransactionSignedUnityRequest(_url, privateKey, address);

        Debug.Log("IncreaseApproval transaction being submitted..");
        // Only the transaction hash comes back from this step; waiting for mining happens below.
        yield return transactionStatusRequest.SignAndSendTransaction(transactionInput);

        //Getting the hash for the transaction
        if (transactionStatusRequest.Exception != null)
            print("ERROR " + transactionStatusRequest.Exception.Message);
        else
        {
            var transactionHash = transactionStatusRequest.Result;
            print("Increase transaction hash:" + transactionHash);

            //create a poll to get the receipt when it is mined
            var transactionReceiptPolling = new TransactionReceiptPollingRequest(_url);

            // PollForReceipt checks every 2 seconds until a receipt exists or the poll fails;
            // "Transaction mined" only means a receipt came back, not that the contract call
            // succeeded.
            yield return transactionReceiptPolling.PollForReceipt(transactionHash, 2);
            // A poll error is only logged: nothing retries, and no UI text changes.
            if (transactionReceiptPolling.Exception != null)
                print("ERROR " + transactionReceiptPolling.Exception.Message);
            else
                print("Transaction mined");
        }
    }

    /// <summary>
    /// Request the decrease approval to contract transfer
    /// </summary>
    private IEnumerator GetDecreaseApprovalRequest(BigInteger amount, string address)
    {
        var privateKey = "";
        if (PersistentAccountManager.accountManager.GetPKey() != null)
            privateKey = PersistentAccountManager.accountManager.GetPKey();

        // This mirrors the increase path step for step, differing only in the input built.
        var transactionInput = bouncyTokenService.CreateDecreaseApprovalInput(amount, address);

        var transactionStatusRequest = new TransactionSignedUnityRequest(_url, privateKey, address);

        Debug.Log("DecreaseApproval transaction being submitted..");
        yield return transactionStatusRequest.SignAndSendTransaction(transactionInput);

        //Getting the hash for the transaction
        if (transactionStatusRequest.Exception != null)
            print("ERROR " + transactionStatusRequest.Exception.Message);
        else
        {
            var transactionHash = transactionStatusRequest.Result;
            print("Decrease transaction hash:" + transactionHash);

            //create a poll to get the receipt when it is mined
            var transactionReceiptPolling = new TransactionReceiptPollingRequest(_url);

            // Polls every 2 seconds, as in the increase path.
            yield return transactionReceiptPolling.PollForReceipt(transactionHash, 2);
            if (transactionReceiptPolling.Exception != null)
                print("ERROR " + transactionReceiptPolling.Exception.Message);
            else
                print("Transaction mined");
            // Waits one more frame, after which the coroutine ends.
            yield return null;
        }
    }
}
