/*
 * Holds the active account for a test screen: its address, its encrypted keystore JSON and a
 * private key string. Each change is mirrored into the PersistentAccountManager singleton so it
 * outlives scene loads. The user can type an address (OpenTxtField, then CloseTxtField), which
 * clears any keys. Alternatively, the user can create an account from a password, which generates
 * a key pair and keystore and shows them in a result panel. GetBalance fetches the address's
 * balance over JSON-RPC and converts it from wei with 18 decimals. GetAllowance forwards to the
 * token behaviour, and DisplayAllowance writes a given string to allowanceTxt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Nethereum.RPC.Eth.DTOs;
using Nethereum.JsonRpc.UnityClient;
using Nethereum.Util;
using System;
using Nethereum.Signer;
using Nethereum.KeyStore;
using TMPro;

public class NethereumTest_01 : MonoBehaviour
{

    public TextMeshProUGUI accountBalanceTxt;

    public TextMeshProUGUI accountAdressTxt;

    public TMP_InputField inputField;

    public TextMeshProUGUI notificationTxt;

    public GameObject createResultInfo;

    public TMP_InputField resultInfoTxt;

    public BouncyToken_Behaviour tokenBehaviour;

    public TextMeshProUGUI allowanceTxt;

    private bool requestIsRunning;

    private string currentJson;

    private string currentPKey;

    /// <summary>
    /// Default address written to the label in Start; it is not sent to PersistentAccountManager
    /// until the user enters or creates an address.
    /// </summary>
    private string accountAdress = "0x1111111111111111111111111111111111111111";


    private void Start(){

        accountAdressTxt.text = accountAdress;
    }


    public string GetCurrentPublicAddress(){return accountAdress;}

    public string GetCurrentEncryptedJson(){return currentJson;}

    public string GetCurrentPkey() { return currentPKey; }

    public void SetCurreentPkey(string _currentPKey) {

        currentPKey = _currentPKey;
        // The setters write both the field and the singleton, so
        // PersistentAccountManager.accountManager must already be assigned by its Awake, or this
        // throws a NullReferenceException.
        PersistentAccountManager.accountManager.SetPKey(currentPKey);
    }

    public void SetCurrentJson(string _json) {

        currentJson = _json;

        PersistentAccountManager.accountManager.SetEncryptedJsonKey(currentJson);
    }

    public void GetBalance() {

        // Only one balance request runs at a time; the flag is cleared in the success callback,
        // or by GetAccountBalance when the request fails.
        if(requestIsRunning){return;}
        
        requestIsRunning = true;

        StartCoroutine(GetAccountBalance(accountAdress, delegate (decimal _balance) {

            print(_balance);
            accountBalanceTxt.text = _balance.ToString();
            requestIsRunning = false;
        }));

    }


    public void OpenTxtField() {

        inputField.text = "";
        inputField.gameObject.SetActive(true);
    }

    public void CloseTxtField() {

        // The typed text becomes the address. Since no stored key belongs to it, the private key,
        // keystore and shown balance are cleared both here and in the singleton.
        accountAdress = inputField.text;
        accountAdressTxt.text = accountAdress;
        inputField.gameObject.SetActive(false);

        currentPKey = null;
        currentJson = null;
        accountBalanceTxt.text = "";

        PersistentAccountManager.accountManager.SetPublicAddress(accountAdress);
        PersistentAccountManager.accountManager.SetPKey(null);
        PersistentAccountManager.accountManager.SetEncryptedJsonKey(null);
    }

    public void ExecuteCreateForm(string _pass) {

        // CreateAccount runs synchronously, so this callback finishes before ExecuteCreateForm
        // returns.
        CreateAccount(_pass, delegate (string address, string encryptedJson) {

            print(address);


            accountAdress = address;
            accountAdressTxt.text = accountAdress;

            currentJson = encryptedJson;

            resultInfoTxt.text = "Address: " + address + "\nKeystore: " + currentJson;

            createResultInfo.SetActive(true);


            // The new account's key exists only inside the encrypted JSON, so any key string from
            // the previous account is dropped.
            currentPKey = null;

            PersistentAccountManager.accountManager.SetPublicAddress(accountAdress);
            PersistentAccountManager.accountManager.SetEncryptedJsonKey(currentJson);
        });


        
    }


    IEnumerator GetAccountBalance(string address, Action<decimal> Callback) {

        var balanceRequest = new EthGetBalanceUnityRequest("https://kovan.infura.io");
         
        // SendRequest is yielded as a coroutine and leaves either Result or Exception set when it
        // finishes.
        yield return balanceRequest.SendRequest(address, BlockParameter.CreateLatest());
 

        if (balanceRequest.Exception == null)
        {
            var balanceWei = balanceRequest.Result.Value;
            // Divides by 10^18, so a raw value of 1500000000000000000 wei becomes 1.5.
            var balance = UnitConversion.Convert.FromWei(balanceWei, 18);
        
            Callback(balance);
        }
        else {

            // The exception is thrown inside the coroutine, so the callback never runs; the flag is
            // cleared first so later balance requests still run.
            requestIsRunning = false;
            throw new InvalidOperationException("Get balance request failed");
        }
  
    }

    void CreateAccount(string password, Action<string, string> callback) {

        // A fresh random key each call; the address is derived from its public key.
        var ecKey = EthECKey.GenerateKey();
        var address = ecKey.GetPublicAddress();
        var privateKey = ecKey.GetPrivateKeyAsBytes();

        var service = new KeyStoreService();

        // The private key bytes are encrypted with the password into keystore JSON using the
        // library's default settings; only the address and the JSON reach the callback.
        var encryptedJson = service.EncryptAndGenerateDefaultKeyStoreAsJson(password, privateKey, address);
        
        callback(address, encryptedJson);
    }


    public void ShowNotification() {

        notificationTxt.gameObject.SetActive(true);
    }

    public void HideNotification() {

        notificationTxt.gameObject.SetActive(false);
    }

    public void HideResultInfo() {

        resultInfoTxt.text = "";

        createResultInfo.SetActive(false);
    }


    public void GetAllowance() {

        tokenBehaviour.CheckTokenAllowance();


    }

    public void DisplayAllowance(string _value) {

        allowanceTxt.text = _value;
    }
}
