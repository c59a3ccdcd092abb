/*
 * Shows the current account's address, ether balance, token balance and approved allowance, and
 * sends approval transactions that change the allowance. Each read is its own coroutine that makes
 * one JSON-RPC call against the latest block. On success it writes the decoded value into a field
 * and a text label; on failure it only logs. The three reads start together with no ordering
 * between them. Approval changes are signed with the key from PersistentAccountManager and
 * reported through transactionMessage while the receipt is polled. They are followed by a fresh
 * allowance read and, one second later, a full balance refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Nethereum.Hex.HexTypes;
using Nethereum.RPC.Eth.DTOs;
using UnityEngine;
using Nethereum.JsonRpc.UnityClient;

using TMPro;
using Nethereum.Signer;
using Nethereum.KeyStore;
using Nethereum.Util;
using System.Numerics;


public class UserInfo : MonoBehaviour
{
    public TextMeshProUGUI adressTxt;
    public TextMeshProUGUI ethTxt;
    public TextMeshProUGUI bouncyTxt;
    public TextMeshProUGUI allowanceTxt;
    public TransactionMessage transactionMessage;

    /// <summary>
    /// Every request in this class goes to this single endpoint.
    /// </summary>
    const string _url = "https://kovan.infura.io";

    /// <summary>
    /// Cached results of the last successful reads. They are zero until the first response arrives
    /// and keep their old value when a request fails.
    /// </summary>
    private decimal allowance;
    private decimal ethBalance;
    private decimal bouncyBalance;
    private BouncyTokenService bouncyTokenService = new BouncyTokenService();

    /// <summary>
    /// On first activation OnEnable runs before Start, so the first refresh is requested twice.
    /// </summary>
    private void Start()
    {
        transactionMessage.SetActive(false);
        UpdateComponents();
    }

    private void OnEnable()
    {
        UpdateComponents();
    }

    private void UpdateComponents()
    {
        adressTxt.text = PersistentAccountManager.accountManager.publicAddress;
        UpdateBalances();
    }

    /// <summary>
    /// Each call only starts a coroutine, so the three results arrive in any order.
    /// </summary>
    private void UpdateBalances()
    {
        GetBalance();
        GetTokenBalance();
        GetAllowance();
    }

    public decimal GetCurrentAllowance()
    {
        return allowance;
    }

    public decimal GetCurrentBalance()
    {
        return ethBalance;
    }

    public decimal GetCurrentBouncyBalance()
    {
        return bouncyBalance;
    }

    public void IncreaseAllowance(string _amount)
    {
        StartCoroutine(IncreaseAllowanceLogic(_amount));
    }

    public void DecreaseAllowance(string _amount)
    {
        // BigInteger.Parse throws on empty or non-numeric text before any coroutine starts. Like
        // the increase path, the whole-token amount is converted to wei before it is sent.
        StartCoroutine(GetDecreaseApprovalRequest(BigInteger.Parse(_amount), PersistentAccountManager.accountManager.publicAddress));
    }

    public void WithdrawAllowance()
    {
        StartCoroutine(WithdrawAllowanceLogic());
    }

    /// <summary>
    /// Invoke finds the method by its name string, so renaming UpdateBalances breaks this call and
    /// the two delayed refreshes below without a compile error.
    /// </summary>
    public void DelayedBalancesUpdate()
    {
        Invoke("UpdateBalances", 1f);
    }

    private void GetBalance()
    {
        StartCoroutine(GetAccountBalance(
            PersistentAccountManager.accountManager.publicAddress,
            (_balance) =>
            {
                ethBalance = _balance;
                ethTxt.text = _balance.ToString();
            }
        ));
    }

    private void GetTokenBalance()
    {
        StartCoroutine(GetBalanceOfRequest(PersistentAccountManager.accountManager.publicAddress));
    }

    private void GetAllowance()
    {
        StartCoroutine(GetAllowanceRequest(PersistentAccountManager.accountManager.publicAddress, (_allowance) =>
        {
            allowance = _allowance;
            // F0 shows the allowance as a whole number.
            allowanceTxt.text = _allowance.ToString("F0");
        }));
    }

    /// <summary>
    /// Static because it touches no instance state; the result reaches the instance only through
    /// Callback. FromWei divides by 10^18, so 1500000000000000000 wei becomes 1.5.
    /// </summary>
    static IEnumerator GetAccountBalance(string address, Action<decimal> Callback)
    {
        var balanceRequest = new EthGetBalanceUnityRequest(_url);

        yield return balanceRequest.SendRequest(address, BlockParameter.CreateLatest());

        if (balanceRequest.Exception == null)
        {
            var balance = balanceRequest.Result.Value;
            Callback.Invoke(UnitConversion.Convert.FromWei(balance));
        }
        else
        {
            Debug.Log("Get balance request failed");
        }
    }

    IEnumerator GetBalanceOfRequest(string address)
    {
        var requestor = new EthCallUnityRequest(_url);

        var call = bouncyTokenService.CreateBalanceOfInput(address);

        yield return requestor.SendRequest(call, BlockParameter.CreateLatest());

        if (requestor.Exception == null)
        {
            bouncyBalance = bouncyTokenService.DecodeBalance(requestor.Result);
            bouncyTxt.text = bouncyBalance.ToString("F0");
        }
        else
        {
            Debug.Log("Error getting bouncy balance: " + requestor.Exception.Message);
        }
    }

    IEnumerator GetAllowanceRequest(string address, Action<decimal> Callback)
    {
        var requestor = new EthCallUnityRequest(_url);
        var call = bouncyTokenService.CreateAllowanceInput(address);

        yield return requestor.SendRequest(call, BlockParameter.CreateLatest());

        if (requestor.Exception == null)
        {
            // Unlike the token balance, the allowance is handed back through the callback, which
            // stores it and updates the label.
            Callback(bouncyTokenService.DecodeAllowance(requestor.Result));
        }
        else
        {
            Debug.Log("Error getting balance: " + requestor.Exception.Message);
        }
    }

    /// <summary>
    /// The parsed whole-token amount is scaled to wei before the approve call is built; for
    /// example, 5 becomes 5000000000000000000.
    /// </summary>
    IEnumerator GetIncreaseApprovalRequest(BigInteger amount, string address)
    {
        var privateKey = "";
        if (PersistentAccountManager.accountManager.GetPKey() != null)
            privateKey = PersistentAccountManager.accountManager.GetPKey();

        var amountInWei = UnitConversion.Convert.ToWei((decimal)amount);

        var input = bouncyTokenService.CreateApproveInput(amountInWei, address);

        // The same address is the sender of the signed transaction and the address argument of the
        // approve input.
        var signedRequest = new TransactionSignedUnityRequest(_url, privateKey, address);

        Debug.Log("IncreaseApproval transaction being submitted..");
        transactionMessage.SetMessageText("transaction being submitted..");
        transactionMessage.HideHash();
        transactionMessage.SetActive(true);
        yield return signedRequest.SignAndSendTransaction(input);

        // On failure the panel stays open showing the error, and the coroutine ends early. The
        // calling coroutine still goes on to refresh the allowance.
        if (signedRequest.Exception != null)
        {
            MonoBehaviour.print("ERROR " + signedRequest.Exception.Message);
            transactionMessage.SetMessageText("ERROR " + signedRequest.Exception.Message);
            yield break;
        }

        var hash = signedRequest.Result;
        MonoBehaviour.print("Increase transaction hash:" + hash);

        transactionMessage.SetHashTxt(hash);
        transactionMessage.SetMessageText("transaction pending\nplease wait");

        var transactionReceiptPollingRequest = new TransactionReceiptPollingRequest(_url);
        // Waits on the receipt with 2 seconds as the polling interval, showing the hash meanwhile.
        yield return transactionReceiptPollingRequest.PollForReceipt(hash, 2f);

        if (transactionReceiptPollingRequest.Exception != null)
        {
            MonoBehaviour.print("ERROR " + transactionReceiptPollingRequest.Exception.Message);
            transactionMessage.SetMessageText("ERROR " + transactionReceiptPollingRequest.Exception.Message);
            yield break;
        }

        MonoBehaviour.print("Transaction mined");
        transactionMessage.SetHashTxt(hash);
        transactionMessage.SetMessageText("transaction mined");
        // Shows the mined message for 2 seconds before closing the panel.
        yield return new WaitForSeconds(2f);
        transactionMessage.HideHash();
        transactionMessage.SetActive(false);
        yield return null;
    }

    IEnumerator GetDecreaseApprovalRequest(BigInteger amount, string address)
    {
        var privateKey = "";
        if (PersistentAccountManager.accountManager.GetPKey() != null)
            privateKey = PersistentAccountManager.accountManager.GetPKey();

        // Scales the whole-token amount by 10^18, as the increase path does.
        var input = bouncyTokenService.CreateApproveInput(UnitConversion.Convert.ToWei((decimal)amount), address);

        var signedRequest = new TransactionSignedUnityRequest(_url, privateKey, address);

        Debug.Log("DecreaseApproval transaction being submitted..");
        transactionMessage.SetMessageText("transaction being submitted..");
        transactionMessage.HideHash();
        transactionMessage.SetActive(true);
        yield return signedRequest.SignAndSendTransaction(input);

        if (signedRequest.Exception != null)
        {
            MonoBehaviour.print("ERROR " + signedRequest.Exception.Message);
            transactionMessage.SetMessageText("ERROR " + signedRequest.Exception.Message);
            yield break;
        }

        var hash = signedRequest.Result;
        MonoBehaviour.print("Decrease transaction hash:" + hash);

        transactionMessage.SetHashTxt(hash);
        transactionMessage.SetMessageText("transaction pending\nplease wait");

        var transactionReceiptPollingRequest = new TransactionReceiptPollingRequest(_url);
        yield return transactionReceiptPollingRequest.PollForReceipt(hash, 2f);

        if (transactionReceiptPollingRequest.Exception != null)
        {
            MonoBehaviour.print("ERROR " + transactionReceiptPollingRequest.Exception.Message);
            transactionMessage.SetMessageText("ERROR " + transactionReceiptPollingRequest.Exception.Message);
            yield break;
        }

        MonoBehaviour.print("Transaction mined");
        transactionMessage.SetHashTxt(hash);
        transactionMessage.SetMessageText("transaction mined");
        yield return new WaitForSeconds(2f);
        transactionMessage.HideHash();
        transactionMessage.SetActive(false);
        yield return null;
    }

    /// <summary>
    /// Withdrawing runs the decrease path with an amount of zero.
    /// </summary>
    IEnumerator WithdrawAllowanceLogic()
    {
        BigInteger _amount = 0;
        // Yielding the nested enumerator makes Unity run it to completion before the refresh
        // below, including runs cut short by an error.
        yield return GetDecreaseApprovalRequest(_amount, PersistentAccountManager.accountManager.publicAddress);

        GetAllowance();
        // One frame passes before the full balance refresh is scheduled a second later.
        yield return null;

        Invoke("UpdateBalances", 1f);
    }

    IEnumerator IncreaseAllowanceLogic(string _amount)
    {
        // BigInteger.Parse runs when this coroutine first advances inside StartCoroutine, so empty
        // or non-numeric text throws there and nothing is sent.
        yield return GetIncreaseApprovalRequest(BigInteger.Parse(_amount), PersistentAccountManager.accountManager.publicAddress);

        GetAllowance();
        yield return null;

        Invoke("UpdateBalances", 1f);
    }
}
