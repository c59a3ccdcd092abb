/*
 * Lists the saved accounts as selectable UI rows and unlocks one of them with a password. Start
 * loads the book and creates one AccountEntry per account, and each entry's number matches its
 * index in both the book and accountEntries; OnEnable reloads the book and appends rows for any
 * new accounts. Clicking a row calls SelectAccount, which decides which buttons are shown.
 * Unlocking runs through UpdatePass, then UnlockAccount, then a coroutine that decrypts the
 * keystore JSON and hands the address, JSON and hex key to PersistentAccountManager. Copy and
 * export act on the selected account, so an account must be selected first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using Nethereum.Signer;
using Nethereum.Util;
using UnityEngine;
using UnityEngine.UI;
using Nethereum.KeyStore;
using System;
using Nethereum.Hex.HexConvertors.Extensions;

using TMPro;
using SimpleFileBrowser;



/// <summary>
/// Container returned by SaveSystem.LoadBook; the order of its list sets the index each
/// AccountEntry uses.
/// </summary>
[Serializable]
public class AccountsBook
{
    public List<AccountData> accounts;
}

public class AccountEntry : MonoBehaviour
{

    /// <summary>
    /// Index of this row's account in the form's lists; Select passes it back to SelectAccount.
    /// </summary>
    public int number;
    public TextMeshProUGUI _name;
    public TextMeshProUGUI _address;
    public Image selectedImage;
    public TextMeshProUGUI _lockIcon;
    public Color lockedColor;
    public Color unlockedColor;

    /// <summary>
    /// Set by the form when the row is instantiated; Select needs it.
    /// </summary>
    [HideInInspector] public AccountsBookForm bookForm;

    private const string LOCK = "\uF023";
    private const string UNLOCK = "\uF09C";

    /// <summary>
    /// Lock and Unlock keep this in step with the lock icon; SelectAccount reads it to choose
    /// between the unlock and done buttons.
    /// </summary>
    bool unlocked = false;

    public void Select()
    {
        bookForm.SelectAccount(number);
    }

    public void Unlock()
    {
        _lockIcon.text = UNLOCK;
        _lockIcon.color = unlockedColor;
        unlocked = true;
    }

    public void Lock()
    {
        _lockIcon.text = LOCK;
        _lockIcon.color = lockedColor;
        unlocked = false;
    }

    public bool IsUnlocked()
    {
        return unlocked;
    }
}


public class AccountsBookForm : MonoBehaviour
{
    public GameObject scrollContent;
    public AccountEntry accountEntryPrefab;
    public Color selectedColor;
    public Color unselectedColor;

    public Button unlockBtn;
    public Button doneBtn;
    public Button copyBtn;
    public Button exportBtn;

    public GameObject passDialog;
    public TextMeshProUGUI publicAddressMessage;
    public TextMeshProUGUI nameLabel;
    public TextMeshProUGUI message1;
    public TMP_InputField passInputField;
    public Button unlockFinal;

    public TextMeshProUGUI notificationsLabel;
    public TextMeshProUGUI copyMsg;

    public UI_AnimatorSequence scrollAnimatorSequence;

    AccountsBook accountsBook;
    List<AccountEntry> accountEntries;
    /// <summary>
    /// Stays -1 until a row is chosen. The pass dialog, copy, export and unlock all index the book
    /// with it, so each of them needs a selection first.
    /// </summary>
    int selected = -1;
    /// <summary>
    /// Latest text from the password field, stored by UpdatePass and read when UnlockLogic runs.
    /// </summary>
    string _password;

    const string CHOOSE = "choose account to unlock";
    const string UNLOCKED = "account is unlocked";

    // Start is called before the first frame update
    void Start()
    {
        InitializeBook(true);
    }

    private void OnEnable()
    {

        // On the first activation OnEnable runs before Start, when no rows exist yet, so Start
        // builds them instead.
        if (this.accountEntries == null)
            return;

        UpdateBook();


        message1.text = CHOOSE;
        // If an account is already unlocked, it becomes the selection and the message switches to
        // the unlocked text.
        SelectUnlocked();
    }

    public void SelectAccount(int _idx)
    {
        // Clears every highlight so that only the clicked row keeps the selected color.
        for (int i = 0; i < accountEntries.Count; i++)
        {
            accountEntries[i].selectedImage.color = unselectedColor;
        }

        accountEntries[_idx].selectedImage.color = selectedColor;
        selected = _idx;

        // A locked account offers only the unlock button; an unlocked one offers done and export
        // instead. Copy is shown in both cases.
        if (accountEntries[_idx].IsUnlocked() == false)
        {
            unlockBtn.gameObject.SetActive(true);
            unlockBtn.interactable = true;
            doneBtn.gameObject.SetActive(false);
            exportBtn.gameObject.SetActive(false);
        }
        else
        {
            unlockBtn.gameObject.SetActive(false);
            doneBtn.gameObject.SetActive(true);
            exportBtn.gameObject.SetActive(true);
        }

        copyBtn.gameObject.SetActive(true);
    }



    public void SelectUnlocked()
    {
        // Picks only the first unlocked entry; if none is unlocked, the selection and the message
        // stay as they are.
        for (int i = 0; i < accountEntries.Count; i++)
        {
            if (accountEntries[i].IsUnlocked())
            {
                SelectAccount(i);
                message1.text = UNLOCKED;
                break;
            }
        }
    }

    public void ShowPassDialog()
    {
        passDialog.SetActive(true);
        publicAddressMessage.text = accountsBook.accounts[selected].publicAddress;
        nameLabel.text = accountsBook.accounts[selected].name;
        // Clears the field so UpdatePass sees fresh input, then focuses the field for typing.
        passInputField.text = "";
        passInputField.Select();
    }

    public void ShowPass()
    {
        passInputField.contentType = TMP_InputField.ContentType.Standard;
        // Redraws the field so the new content type takes effect at once.
        passInputField.ForceLabelUpdate();
    }

    public void HidePass()
    {
        passInputField.contentType = TMP_InputField.ContentType.Password;
        passInputField.ForceLabelUpdate();
    }

    public void UpdatePass(string _pass)
    {
        _password = _pass;
        // Input made only of whitespace, such as three spaces, counts as empty and keeps the final
        // unlock button disabled.
        if (IsEmptyOrWhitespace(_password))
        {
            unlockFinal.interactable = false;
        }
        else
        {
            unlockFinal.interactable = true;
        }
    }

    public void UnlockAccount()
    {
        StartCoroutine(UnlockLogic());
    }

    public void CopyPublicAddress()
    {
        UniClipboard.SetText(accountsBook.accounts[selected].publicAddress);
        print("Public Address Copied to Clipboard");
        copyMsg.text = "Public Address Copied to Clipboard";
        copyMsg.gameObject.SetActive(true);
    }

    public void DisplaySaveJsonDialog()
    {
        StartCoroutine(ShowSaveJsonDialogCoroutine());
    }

    IEnumerator ShowSaveJsonDialogCoroutine()
    {
        yield return FileBrowser.WaitForSaveDialog(false, null, "Export Json", "Export");

        Debug.Log(FileBrowser.Success + " " + FileBrowser.Result);
        // Only a confirmed save dialog writes the selected account's encrypted JSON to the chosen
        // path; cancelling does nothing.
        if (FileBrowser.Success)
        {
            string jsonPath = FileBrowser.Result;
            SaveSystem.SaveAccount(accountsBook.accounts[selected].eJson, jsonPath);
        }
    }

    void UpdateLockIcon()
    {
        // Locks every row first so that afterwards only the selected account shows as unlocked.
        for (int i = 0; i < accountEntries.Count; i++)
        {
            accountEntries[i].Lock();
        }

        accountEntries[selected].Unlock();
    }

    void GetPrivateKey(string password)
    {
        var service = new KeyStoreService();
        try
        {
            // Any exception from here through the UI updates below lands in the catch and is
            // reported as a wrong password.
            byte[] privateKey = service.DecryptKeyStoreFromJson(password, accountsBook.accounts[selected].eJson);
            var key = ByteArrayToString(privateKey);
            PersistentAccountManager.accountManager.SetPublicAddress(accountsBook.accounts[selected].publicAddress);
            PersistentAccountManager.accountManager.SetEncryptedJsonKey(accountsBook.accounts[selected].eJson);
            PersistentAccountManager.accountManager.SetPKey(key);
            UpdateLockIcon();
            // Hides the panel two levels above the label, which UnlockLogic showed.
            notificationsLabel.transform.parent.parent.gameObject.SetActive(false);
            passDialog.SetActive(false);
            unlockBtn.gameObject.SetActive(false);
            doneBtn.gameObject.SetActive(true);
            message1.text = UNLOCKED;
            copyBtn.interactable = true;
            exportBtn.gameObject.SetActive(true);
        }
        catch (Exception e)
        {
            Debug.Log("ERROR!!!" + e.Message);
            notificationsLabel.text = "wrong password";
            notificationsLabel.transform.parent.parent.gameObject.SetActive(true);
        }


    }

    IEnumerator UnlockLogic()
    {
        notificationsLabel.text = "unlocking...";
        notificationsLabel.transform.parent.parent.gameObject.SetActive(true);
        // Keeps the unlocking message on screen for a second before the synchronous decryption in
        // GetPrivateKey runs.
        yield return new WaitForSeconds(1);
        GetPrivateKey(_password);
        yield return null;
        yield break;
    }

    void InitializeBook(bool reset = false)
    {
        // Only a reset creates the list; without a reset, accountEntries must already exist or Add
        // throws.
        if (reset)
            accountEntries = new List<AccountEntry>();

        this.accountsBook = SaveSystem.LoadBook();
        AccountEntry _accEntry;
        // Each row's number is its loop index, which keeps entry indices and account indices
        // aligned.
        for (int i = 0; i < accountsBook.accounts.Count; i++)
        {
            //create instance of AccountEntry
            _accEntry = Instantiate(accountEntryPrefab, scrollContent.transform);
            _accEntry.number = i;
            _accEntry._name.text = accountsBook.accounts[i].name;
            _accEntry._address.text = accountsBook.accounts[i].publicAddress;
            _accEntry.bookForm = this;

            accountEntries.Add(_accEntry);
        }
    }


    void UpdateBook()
    {
        this.accountsBook = SaveSystem.LoadBook();

        // Handles growth only. Rows are appended from the current entry count onward, existing
        // rows keep their old text, and a shorter book adds nothing.
        if (accountsBook.accounts.Count != accountEntries.Count)
        {
            AccountEntry _accEntry;
            for (int i = accountEntries.Count; i < accountsBook.accounts.Count; i++)
            {
                //create instance of AccountEntry
                _accEntry = Instantiate(accountEntryPrefab, scrollContent.transform);
                _accEntry.number = i;
                _accEntry._name.text = accountsBook.accounts[i].name;
                _accEntry._address.text = accountsBook.accounts[i].publicAddress;
                _accEntry.bookForm = this;

                accountEntries.Add(_accEntry);
                //--- AddOneToSequence
                scrollAnimatorSequence.AddOneToSeq(_accEntry.GetComponent<UI_AnimatorBase>());
            }
        }
    }


    private static string ByteArrayToString(byte[] ba)
    {
        // BitConverter gives upper-case bytes joined by dashes, so {0xAB, 0x01} becomes AB-01,
        // which this turns into 0xab01.
        return "0x" + BitConverter.ToString(ba).Replace("-", "").ToLower();
    }

    private bool IsEmptyOrWhitespace(string value)
    {
        // Returns true for null, empty and whitespace-only strings.
        return value == null || string.IsNullOrEmpty(value.Trim());
    }

}
