/*
 * Builds the start-menu and accounts scenes in code. Each scene first calls AccountManager and
 * ScenesManager, then hangs everything on a canvas with no parent. StartMenu wires two hidden
 * menus to scene loads and to a LoginManager, which is handed the menus only after both are built.
 * Accounts builds one menu, two forms from AccountForm and a book from Book. Each menu button
 * shows one panel and hides the menu, and each panel's way back turns the menu on again. The
 * book's rows come from the prefab AccountEntryPrefab builds.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Kit;

public static partial class Scenes
{
    /// <summary>Scene 0: the login or first-time menu and the way to the other scenes.</summary>
    static void StartMenu()
    {
        AccountManager();
        var scenes = ScenesManager();
        var canvas = UI("Canvas", null).transform;
        var login = Obj("LoginManager", canvas).Add<LoginManager>();

        // Both menus are created inactive, and nothing in this method turns either one on. The
        // LoginManager only receives them through the two fields set at the end.
        var firstTime = UI("FirstTimeMenu", canvas, active: false).transform;
        Label("Welcome", firstTime, "create or import an account to start");
        Button("CreateAccount", firstTime, scenes.LoadAccountManagementScene);
        Button("HaveAccount", firstTime, login.SwitchCreateMenus);

        var loginMenu = UI("LoginMenu", canvas, active: false).transform;
        Button("Play", loginMenu, scenes.LoadGameScene);
        Button("Accounts", loginMenu, scenes.LoadAccountManagementScene);
        Button("Wallet", loginMenu, scenes.LoadTestFuncScene);
        Button("Back", loginMenu, login.SwitchMenus);

        login.firstTimeMenu = firstTime.gameObject;
        login.loginMenu = loginMenu.gameObject;
    }

    /// <summary>Scene 1: creating and importing accounts, and the accounts book.</summary>
    static void Accounts()
    {
        AccountManager();
        var scenes = ScenesManager();
        var canvas = UI("Canvas", null).transform;

        // Unlike the forms and the book, the menu is built without active: false.
        var menu = UI("AccountsMenu", canvas);
        var create = AccountForm("New", canvas, true, menu);
        var import = AccountForm("Import", canvas, false, menu);
        var book = Book(canvas, scenes);
        Button("BookBack", book.transform, () => book.gameObject.SetActive(false), () => menu.SetActive(true));

        Button("NewAccount", menu.transform, () => create.gameObject.SetActive(true), () => menu.SetActive(false));
        Button("ImportAccount", menu.transform, () => import.gameObject.SetActive(true), () => menu.SetActive(false));
        Button("AccountsBook", menu.transform, () => book.gameObject.SetActive(true), () => menu.SetActive(false));
        Button("ToStart", menu.transform, scenes.LoadStartMenuScene);

        // A saved account moves the screen on to the book, where it can be unlocked.
        create.newAccountCreatedEvent = Event("NewAccountCreated");
        import.existingAccountSavedEvent = Event("ExistingAccountSaved");
        // CancelOperation serves as the form's exit step here. Unlike the Cancel button built in
        // AccountForm, these listeners do not turn the menu back on, so the book replaces the form
        // directly.
        Listener("OnAccountCreated", canvas, create.newAccountCreatedEvent, create.CancelOperation, () => book.gameObject.SetActive(true));
        Listener("OnAccountSaved", canvas, import.existingAccountSavedEvent, import.CancelOperation, () => book.gameObject.SetActive(true));
    }

    /// <summary>
    /// Builds either form. The prefix keeps object names apart ("NewName" against "ImportName").
    /// With newAccount false it also adds the locked JSON field and its Load button. The menu is
    /// both the Cancel target and the form's loginPanel.
    /// </summary>
    static CreateAccountForm_MVP AccountForm(string prefix, Transform canvas, bool newAccount, GameObject menu)
    {
        var form = UI(prefix + "Form", canvas, active: false).Add<CreateAccountForm_MVP>(f => f.newAccount = newAccount);
        var t = form.transform;
        form.nameInputField = Field(prefix + "Name", t, form.UpdateName);
        form.passInputField = Field(prefix + "Pass", t, form.UpdatePass, password: true);
        if (!newAccount)
        {
            form.eJsonField = Field(prefix + "Json", t, form.UpdateEJson);
            // The JSON field is locked against typing, and the Load button beside it calls
            // ShowLoadJson.
            form.eJsonField.interactable = false;
            Button(prefix + "Load", t, form.ShowLoadJson);
        }
        Button(prefix + "ShowPass", t, form.ShowPass);
        Button(prefix + "HidePass", t, form.HidePass);
        form.executeBtn = Button(prefix + "Execute", t, form.ExecuteOperation);
        // Cancel runs the form's own cancel first, then brings the menu back.
        Button(prefix + "Cancel", t, form.CancelOperation, () => menu.SetActive(true));
        form.notificationTxt = Notification(prefix + "Notification", t);
        form.loginPanel = menu;
        return form;
    }

    static AccountsBookForm Book(Transform canvas, ScenesManager scenes)
    {
        var book = UI("Book", canvas, active: false).Add<AccountsBookForm>();
        var t = book.transform;
        book.selectedColor = new Color(0.2f, 0.6f, 1f);
        book.unselectedColor = Color.white;

        var content = UI("BookContent", t);
        book.scrollContent = content;
        // The sequence plays each time the content is enabled, waiting 0.2 s before, between and
        // after its steps.
        book.scrollAnimatorSequence = content.Add<UI_AnimatorSequence>(s =>
        {
            s.sequenceOnEnable = true;
            s.delayBefore = s.delayBetween = s.delayAfter = 0.2f;
        });
        book.accountEntryPrefab = AccountEntryPrefab();

        book.message1 = Label("BookMessage", t);
        book.unlockBtn = Button("Unlock", t, book.ShowPassDialog);
        book.doneBtn = Button("Done", t, scenes.LoadStartMenuScene);
        book.copyBtn = Button("Copy", t, book.CopyPublicAddress);
        book.exportBtn = Button("Export", t, book.DisplaySaveJsonDialog);
        // The four action buttons are wired first and then hidden together, so each book field
        // already holds its button.
        foreach (var b in new[] { book.unlockBtn, book.doneBtn, book.copyBtn, book.exportBtn }) b.gameObject.SetActive(false);
        book.copyMsg = Label("CopyMessage", t, active: false);
        book.notificationsLabel = Notification("BookNotification", t);

        // The password dialog sits inside the book and starts hidden. Its cancel button only hides
        // it.
        var dialog = UI("PassDialog", t, active: false).transform;
        book.passDialog = dialog.gameObject;
        book.publicAddressMessage = Label("DialogAddress", dialog);
        book.nameLabel = Label("DialogName", dialog);
        book.passInputField = Field("BookPass", dialog, book.UpdatePass, password: true);
        Button("BookShowPass", dialog, book.ShowPass);
        Button("BookHidePass", dialog, book.HidePass);
        book.unlockFinal = Button("UnlockFinal", dialog, book.UnlockAccount);
        Button("DialogCancel", dialog, () => dialog.gameObject.SetActive(false));
        return book;
    }

    static AccountEntry AccountEntryPrefab()
    {
        var row = UI("AccountEntry", null);
        var entry = row.Add<AccountEntry>(e =>
        {
            e.lockedColor = Color.red;
            e.unlockedColor = Color.green;
        });
        entry._name = Label("EntryName", row.transform);
        entry._address = Label("EntryAddress", row.transform);
        entry._lockIcon = Label("EntryLock", row.transform, "\uF023");
        entry.selectedImage = Image("EntrySelected", row.transform, Color.white);
        // The whole row is the button: a click anywhere on it calls Select on the entry.
        row.Add<Button>().onClick.AddListener(entry.Select);
        row.Add<RectTransform_Animator>(a =>
        {
            a.duration = 0.3f;
            // Rows slide in from x = -400 over 0.3 s on an ease-in-out curve. No end position is
            // set here.
            a.startPosition = new Vector2(-400, 0);
            a.curve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        });
        row.AsPrefab();
        return entry;
    }
}
