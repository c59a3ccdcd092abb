/*
 * Drives a form that either generates a new Ethereum key encrypted with a password, or imports an
 * existing encrypted keystore JSON that is decrypted with the password. Both paths store the
 * address, encrypted JSON and hex private key in PersistentAccountManager, save AccountData
 * through SaveSystem, and raise a GameEvent. The input handlers unlock the fields in order: the
 * name comes first, then the keystore JSON when importing, then the password, which enables the
 * execute button. The keystore JSON can be typed in or loaded from a .json file through the file
 * browser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Nethereum.KeyStore.Crypto;
using Nethereum.Signer;
using Nethereum.KeyStore;
using UnityEngine.Audio;
using SimpleFileBrowser;

public class CreateAccountForm_MVP : MonoBehaviour
{
    public Button executeBtn;
    public TMP_InputField nameInputField;
    public TMP_InputField passInputField;
    public TMP_InputField eJsonField;
    /// <summary>
    /// Picks the generate path when true and the import path when false, and is read by most
    /// handlers.
    /// </summary>
    public bool newAccount;

    public TextMeshProUGUI notificationTxt;
    public GameObject loginPanel;

    public GameEvent newAccountCreatedEvent;
    public GameEvent existingAccountSavedEvent;

    private string _name;
    private string _password;
    private string _eJson;

    private const string GENERATING = "generating a new secret key please wait";
    private const string VERIFYING = "checking account please wait";
    string filePath;

    // Start is called before the first frame update
    void Start()
    {
        // Both stay locked until UpdateName receives a non-blank name.
        executeBtn.interactable = false;
        passInputField.interactable = false;
        InitFileBrowser();
    }
    private void OnEnable()
    {
        // The notification panel is the text's grandparent, and it is hidden each time the form is
        // shown.
        notificationTxt.transform.parent.transform.parent.gameObject.SetActive(false);
    }


    private bool IsEmptyOrWhitespace(string value)
    {
        // Trim makes a value of only spaces count as empty.
        return value == null || string.IsNullOrEmpty(value.Trim());
    }
    IEnumerator Execution()
    {
        notificationTxt.transform.parent.transform.parent.gameObject.SetActive(true);

        if (newAccount)
        {
            notificationTxt.text = GENERATING;
        }
        else
        {
            notificationTxt.text = VERIFYING;
        }
        // The one-second wait lets the message draw before the key work, which runs synchronously
        // in a single frame.
        yield return new WaitForSeconds(1);

        ExecuteCreateForm(_password);
    }

    void ExecuteCreateForm(string _pass)
    {
        if (newAccount)
        {
            // CreateAccount calls this callback synchronously, before it returns.
            CreateAccount(_pass, (address, encryptedJson, pKey) =>
            {
                print(address);
                AccountData accountData = new AccountData(_name, address, encryptedJson);
                PersistentAccountManager.accountManager.SetPublicAddress(address);
                PersistentAccountManager.accountManager.SetEncryptedJsonKey(encryptedJson);
                PersistentAccountManager.accountManager.SetPKey(pKey);
                SaveSystem.SaveAccount(accountData);

                newAccountCreatedEvent.Raise();
            });
        }
        else
        {
            KeyStoreService ksService = new KeyStoreService();
            try
            {
                // A wrong password makes decryption throw, but any exception in this block, saving
                // included, shows the "wrong password" text.
                var prvKey = ksService.DecryptKeyStoreFromJson(_pass, _eJson);
                string pKey = ByteArrayToString(prvKey);

                var address = ksService.GetAddressFromKeyStore(_eJson);

                Debug.Log("new adress is : " + address.Length + " long");
                // A 40-character address has "0x" prepended, and any other length is stored
                // exactly as returned.
                if (address.Length == 40)
                {
                    Debug.Log("adress was 40 char in length");
                    address = "0x" + address;
                    Debug.Log("adress now is : " + address.Length + " long");
                }
                PersistentAccountManager.accountManager.SetPublicAddress(address);
                PersistentAccountManager.accountManager.SetEncryptedJsonKey(_eJson);
                PersistentAccountManager.accountManager.SetPKey(pKey);
                AccountData accountData = new AccountData(_name, address, _eJson);
                SaveSystem.SaveAccount(accountData);

                existingAccountSavedEvent.Raise();
            }
            catch (Exception e)
            {
                Debug.Log("ERROR!!!" + e.Message);
                notificationTxt.text = "wrong password";
                notificationTxt.transform.parent.transform.parent.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Makes a fresh random key and encrypts its raw bytes with the password in the default
    /// keystore JSON. It then hands the address, the JSON and the hex private key to the callback.
    /// </summary>
    void CreateAccount(string password, Action<string, string, string> callback)
    {
        EthECKey myKey = EthECKey.GenerateKey();

        string _address = myKey.GetPublicAddress();
        byte[] _privateKey = myKey.GetPrivateKeyAsBytes();

        string _privateKeyHex = myKey.GetPrivateKey();

        var ks = new KeyStoreService();
        string encryptedjson = ks.EncryptAndGenerateDefaultKeyStoreAsJson(password, _privateKey, _address);

        callback(_address, encryptedjson, _privateKeyHex);

    }

    /// <summary>
    /// Execute is enabled exactly when the password is not blank. The name is not checked here,
    /// because the password field stays locked until a name exists.
    /// </summary>
    public void UpdatePass(string _pass)
    {
        _password = _pass;
        if (IsEmptyOrWhitespace(_password))
        {
            executeBtn.interactable = false;
        }
        else
        {
            executeBtn.interactable = true;
        }
    }
    public void ShowPass()
    {
        passInputField.contentType = TMP_InputField.ContentType.Standard;
        passInputField.ForceLabelUpdate();
    }
    public void UpdateName(string _nam)
    {
        _name = _nam;
        if (IsEmptyOrWhitespace(_name))
        {
            executeBtn.interactable = false;
            // Both branches lock the password, and the import branch also locks the JSON field.
            if (newAccount)
            {
                passInputField.interactable = false;
            }
            else
            {
                passInputField.interactable = false;
                eJsonField.interactable = false;
            }
        }
        else
        {
            // A password typed before the name was cleared enables execute again.
            UpdatePass(_password);
            // When importing, the password field unlocks only later, once UpdateEJson receives
            // non-blank JSON.
            if (newAccount)
            {
                passInputField.interactable = true;
            }
            else
            {
                eJsonField.interactable = true;
            }
        }
    }
    public void UpdateEJson(string _ejson)
    {
        _eJson = _ejson;
        // Blank JSON locks the password field, but a password already typed keeps execute enabled.
        if (IsEmptyOrWhitespace(_eJson))
        {
            passInputField.interactable = false;
        }
        else
        {
            passInputField.interactable = true;
        }
    }


    public void HidePass()
    {
        passInputField.contentType = TMP_InputField.ContentType.Password;
        passInputField.ForceLabelUpdate();
    }
    /// <summary>
    /// Clears the visible fields and the cached values, then deactivates the form so OnEnable hides
    /// the notification next time.
    /// </summary>
    public void CancelOperation()
    {
        if(!IsEmptyOrWhitespace(passInputField.text))
        {
            passInputField.text = "";
        }
        if (!IsEmptyOrWhitespace(_password))
        {
            _password = "";
        }
        if (!IsEmptyOrWhitespace(nameInputField.text))
        {
            nameInputField.text = "";
        }
        if (!IsEmptyOrWhitespace(_name))
        {
            _name = "";
        }
        if (!newAccount)
        {
            if (!IsEmptyOrWhitespace(eJsonField.text))
            {
                eJsonField.text = "";
            }
            if (!IsEmptyOrWhitespace(_eJson))
            {
                _eJson = "";
            }
        }
        gameObject.SetActive(false);
    }
    public void ExecuteOperation()
    {
        StartCoroutine(Execution());
    }

    #region fileBrowser
    void InitFileBrowser()
    {
        // Limits the file browser to .json files.
        FileBrowser.SetFilters(true, new FileBrowser.Filter("JSON", ".json"));
        FileBrowser.SetDefaultFilter(".json");
    }
    public void ShowLoadJson()
    {
        StartCoroutine(ShowLoadDialogCoroutine());
    }
    public void ShowSaveJson()
    {
        FileBrowser.ShowSaveDialog(null, null, false, null, "Save As", "Save");
    }

    IEnumerator ShowLoadDialogCoroutine()
    {
        // Show a load file dialog and wait for a response from user
        yield return FileBrowser.WaitForLoadDialog(false, null, "Load File", "Load");

        // Dialog is closed
        Debug.Log(FileBrowser.Success + " " + FileBrowser.Result);

        if (FileBrowser.Success)
        {
            filePath = FileBrowser.Result;
            // The loaded file goes through UpdateEJson, so the same locking rules apply as for
            // typed JSON.
            UpdateEJson(SaveSystem.LoadJsonFile(filePath));
        }


    }

    #endregion

    private static string ByteArrayToString(byte[] ba)
    {
        // Bytes AB and 01 give "AB-01" from BitConverter, which becomes "0xab01".
        return "0x" + BitConverter.ToString(ba).Replace("-", "").ToLower();
    }
}
