/*
 * Drives a form that sends ether from the current wallet: input handlers store the address, amount
 * and password and re-check whether Send may be enabled, and SendETH starts a coroutine that shows
 * a notice, gets a private key and hands it to TransferEther. The key is reused from the
 * controller if one is stored, otherwise it is decrypted from the controller's encrypted JSON with
 * the password and then stored there. TransferEther submits the transfer, polls for the receipt,
 * reports each stage in the notification text, and on success clears and hides the form. The
 * transfering flag, set at the click and cleared on every ending path, keeps sends from
 * overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Nethereum.JsonRpc.UnityClient;
using UnityEngine.UI;
using TMPro;
using System.Numerics;
using Nethereum.KeyStore;

public class TransferETHForm : MonoBehaviour {

    public NethereumTest_01 netereumTestController;
    public Button sendBtn;
    public GameObject transferFormPanel;
    public GameObject notification;
    public TMP_InputField toAddressField, amtField, passField, keyField;
    TextMeshProUGUI notificationTxt;

    private string toAddress;
    private decimal amount;
    private string password;
    
    /// <summary>
    /// Guards against overlapping sends; each exit of SendCoroutine and TransferEther resets it to
    /// false.
    /// </summary>
    private bool transfering = false;

    private const string SIGNING = "signing transaction please wait";
    private const string HASH = "Transfer transaction hash: ";
    private const string MINED = "Transaction mined";

    /// <summary>
    /// Starts true, so Send stays disabled until UpdatePass receives a non-blank password.
    /// </summary>
    bool invalidPass = true;

    void Start() {
        sendBtn.interactable = false;
        invalidPass = true;
        notificationTxt = notification.GetComponent<TextMeshProUGUI>();
    }

    void OnEnable() {
        CheckEnableSend();
    }

    bool IsEmptyOrWhitespace(string value) {
        return value == null || string.IsNullOrEmpty(value.Trim());
    }

    void CheckEnableSend() {
        // Send is enabled only when all four hold; for example typing "abc" as the amount makes
        // TryParse leave amount at 0, which disables it.
        if (IsEmptyOrWhitespace(toAddress) || amount <= 0 || invalidPass || netereumTestController.GetCurrentEncryptedJson() == null) {
            sendBtn.interactable = false;
        } else {
            sendBtn.interactable = true;
        }
    }
    
    #region helper methods

    static string ByteArrayToString(byte[] ba) {
        // Produces lowercase hex with a 0x prefix, for example bytes 0A FF become "0x0aff".
        return "0x" + BitConverter.ToString(ba).Replace("-", "").ToLower();
    }

    string GetPrivateKey() {
        KeyStoreService service = new KeyStoreService();

        byte[] privateKey;
        // Decryption runs synchronously, so a wrong password throws here and is caught in
        // SendCoroutine.
        privateKey = service.DecryptKeyStoreFromJson(password, netereumTestController.GetCurrentEncryptedJson());

        string privateHex = ByteArrayToString(privateKey);
        // Storing the key lets later sends skip decryption, because SendCoroutine checks
        // GetCurrentPkey first.
        netereumTestController.SetCurreentPkey(privateHex);
        return privateHex;
    }

    #endregion

    IEnumerator TransferEther(string _privateKey) {
        transfering = true;
        string url = "https://kovan.infura.io";
   
        // The request signs with the given key and sends from the controller's current public
        // address.
        EthTransferUnityRequest transactionTransferRequest = new EthTransferUnityRequest(url, _privateKey, netereumTestController.GetCurrentPublicAddress());
        
        // Waits until the request finishes; afterwards either Exception or Result is set.
        yield return transactionTransferRequest.TransferEther(toAddress, amount, 2);

        if (transactionTransferRequest.Exception != null) {
            print(transactionTransferRequest.Exception.Message);
            notificationTxt.text = transactionTransferRequest.Exception.Message;
            // On failure the error replaces the signing notice and the flag is cleared so the user
            // can retry; the fields and panel stay as they are.
            transfering = false;
        } else {
            var transactionHash = transactionTransferRequest.Result;
            print("Transfer transaction hash:" + transactionHash);

            notificationTxt.text = HASH + transactionHash;

            //create a poll to get the receipt when mined
           var transactionReceiptPolling = new TransactionReceiptPollingRequest(url);
            //checking every 2 seconds to see if it is mined.
            
            yield return transactionReceiptPolling.PollForReceipt(transactionHash, 2); 

            if (transactionReceiptPolling.Exception != null) {
                print(transactionReceiptPolling.Exception.Message);
                notificationTxt.text = transactionReceiptPolling.Exception.Message;
                transfering = false;
                yield break;
            }

            print(MINED);

            notificationTxt.text = MINED;

            // The pause keeps the mined message visible before the form is cleared and hidden.
            yield return new WaitForSeconds(2);
            ClearFields();
            yield return null;
            transfering = false;

            notification.SetActive(false);
            transferFormPanel.SetActive(false);
        }
    }

    IEnumerator SendCoroutine() {
        
        notificationTxt.text = SIGNING;
        
        notification.SetActive(true);

        // Yielding lets the signing notice render before decryption blocks the frame.
        yield return new WaitForSeconds(.2f);

        // use the stored private key if there is one, otherwise decrypt the json file
        if (netereumTestController.GetCurrentPkey() == null) {
            // GetPrivateKey is evaluated before StartCoroutine, so only decryption errors reach
            // this catch; errors inside TransferEther are reported through the request Exception
            // fields.
            try {
                StartCoroutine(TransferEther(GetPrivateKey()));
            } catch (Exception e) {
                // A wrong password ends the send here, so the flag SendETH set is cleared for a retry.
                print(e.Message);
                notificationTxt.text = "wrong password";
                transfering = false;
            }
        }
        else {
            StartCoroutine(TransferEther(netereumTestController.GetCurrentPkey()));
        }

    }

    #region clean up
    void ClearFields() {
        toAddressField.text = "";
        amtField.text = "";
        passField.text = "";
        keyField.text = "";

        toAddress = "";
        password = "";
        amount = 0;
    }
    #endregion

    #region public methods
    public void SetToAddress(string _toAddress) {
        toAddress = _toAddress;
        CheckEnableSend();
    }

    public void UpdatePass(string _pass) {
        password = _pass;
        if (IsEmptyOrWhitespace(password)) {
            invalidPass = true;
        } else {
            invalidPass = false;
        }

        CheckEnableSend();
    }

    public void UpdateAmount(string _amt) {
        // On a parse failure TryParse sets amount to 0, which keeps Send disabled.
        decimal.TryParse(_amt, out amount);
        CheckEnableSend();
    }

    public void UpdateJson() {
        CheckEnableSend();
    }

    public void SendETH() {
        if (transfering)
            return;
        // Set at the click, so a second click during the signing pause is ignored too.
        transfering = true;

        StartCoroutine(SendCoroutine());

    }
    

    #endregion
}
