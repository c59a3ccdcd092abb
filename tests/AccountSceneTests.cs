/*
 * Drives the start and accounts scenes through SceneTest, feeding Run command strings such as
 * click, type, wait and pick, then checks three things: the account book saved through SaveSystem,
 * the static PersistentAccountManager.accountManager holder and which objects are shown. Keystores
 * made by SceneTest.Keystore under a known password let the tests decrypt what was saved with
 * Nethereum's KeyStoreService and compare it with the held key. Each test opens its own SceneTest
 * with using, and files under t.Data stand for files picked or written through the file dialog.
 */
using System.IO;
using System.Linq;
using Nethereum.KeyStore;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AccountSceneTests
{
    /// <summary>
    /// True when the named object's Button accepts clicks; used below to check that NewExecute
    /// stays off until a password has been typed.
    /// </summary>
    static bool Pressable(SceneTest t, string name) => t.Find(name).GetComponent<Button>().interactable;

    [Fact]
    public void StartMenuFollowsTheBookAndTheAccountLivesAcrossScenes()
    {
        using var t = new SceneTest("start");
        Assert.True(t.Find("FirstTimeMenu").activeSelf);
        Assert.False(t.Find("LoginMenu").activeSelf);

        // With an account now saved, starting the same scene again must switch from the first-time
        // menu to the login menu.
        SaveSystem.SaveAccount(new AccountData("bob", "0xb0b", "{}"));
        t.Host.Start("start");
        Assert.True(t.Find("LoginMenu").activeSelf);
        // The holder is kept and given a key so that, after two scene changes, both its identity
        // and its key can be checked.
        var keeper = PersistentAccountManager.accountManager;
        keeper.SetPKey("0x01");

        t.Run("click Accounts");
        Assert.True(t.Find("AccountsMenu").activeInHierarchy);
        t.Run("click ToStart");
        Assert.True(t.Find("LoginMenu").activeSelf);
        // The first holder lives on with its key; each scene's own copy removed itself.
        Assert.Same(keeper, PersistentAccountManager.accountManager);
        Assert.Equal("0x01", PersistentAccountManager.accountManager.GetPKey());
        // Only one AccountManager object may remain in the engine after both scene loads, so the
        // copies brought in by each scene did not stay.
        Assert.Single(Engine.AllObjects, g => g.name == "AccountManager");
    }

    [Fact]
    public void CreatingAnAccountSavesItInTheBookAndTheHolder()
    {
        using var t = new SceneTest("accounts");
        // Only a name is typed at first, so the execute button must still be off; typing the
        // password turns it on.
        t.Run("click NewAccount", "type NewName alice");
        Assert.False(Pressable(t, "NewExecute"));
        t.Run("type NewPass secret");
        Assert.True(Pressable(t, "NewExecute"));
        t.Run("click NewExecute", "wait 2");

        var saved = SaveSystem.LoadBook().accounts.Single();
        Assert.Equal("alice", saved.name);
        Assert.Equal(saved.publicAddress, PersistentAccountManager.accountManager.GetPublicAddress());
        Assert.Equal(saved.eJson, PersistentAccountManager.accountManager.GetEncryptedJsonKey());
        // Decrypting the saved keystore with the typed password and comparing its hex form with
        // the held key shows that the holder keeps the same private key that was saved.
        var key = new KeyStoreService().DecryptKeyStoreFromJson("secret", saved.eJson);
        Assert.Equal(PersistentAccountManager.accountManager.ByteArrayToString(key), PersistentAccountManager.accountManager.GetPKey());
        // The screen moves on to the book.
        Assert.True(t.Find("Book").activeInHierarchy);
        Assert.False(t.Find("NewForm").activeSelf);
    }

    [Fact]
    public void ImportingChecksThePasswordBeforeSaving()
    {
        using var t = new SceneTest("accounts");
        var (address, json) = SceneTest.Keystore("right");
        t.Run("click ImportAccount", "type ImportName carol", "type ImportJson " + json, "type ImportPass wrong", "click ImportExecute", "wait 2");
        // A wrong password must leave a message and no book file at all, so nothing is saved
        // before the password checks out.
        Assert.Equal("wrong password", t.Find("ImportNotificationText").GetComponent<TMPro.TMP_Text>().text);
        Assert.False(SaveSystem.BookExists());

        t.Run("type ImportPass right", "click ImportExecute", "wait 2");
        Assert.Equal(address, SaveSystem.LoadBook().accounts.Single().publicAddress);
        Assert.Equal(address, PersistentAccountManager.accountManager.GetPublicAddress());

        // The same, with the keystore picked in the file dialog.
        var (address2, json2) = SceneTest.Keystore("other");
        // The second keystore is written under t.Data so that the pick step can choose it in the
        // file dialog instead of having the JSON typed in.
        File.WriteAllText(Path.Combine(t.Data, "key.json"), json2);
        t.Run("click BookBack", "click ImportAccount", "type ImportName dave", "click ImportLoad",
            "pick " + Path.Combine(t.Data, "key.json"), "type ImportPass other", "click ImportExecute", "wait 2");
        // The book keeps accounts in the order they were saved, so carol comes first and dave
        // second.
        Assert.Equal(new[] { "carol", "dave" }, SaveSystem.LoadBook().accounts.Select(a => a.name));
        Assert.Equal(address2, SaveSystem.LoadBook().accounts[1].publicAddress);
    }

    [Fact]
    public void TheBookUnlocksCopiesAndExportsTheSelectedAccount()
    {
        // No scene is started yet, so the two accounts can be saved before the accounts scene
        // loads and reads the book.
        using var t = new SceneTest();
        var first = SceneTest.Keystore("one");
        var second = SceneTest.Keystore("two");
        SaveSystem.SaveAccount(new AccountData("first", first.address, first.json));
        SaveSystem.SaveAccount(new AccountData("second", second.address, second.json));
        t.Host.Start("accounts");

        t.Run("click AccountsBook", "wait 0.1");
        // One entry is copied per saved account; Unity names an instantiated copy after its source
        // with "(Clone)" added.
        Assert.Equal(2, Engine.AllObjects.Count(g => g.name == "AccountEntry(Clone)"));
        // AccountEntry#2 selects the second entry, but "one" is the password of the first
        // keystore, so the unlock must fail.
        t.Run("click AccountEntry#2", "click Unlock", "type BookPass one", "click UnlockFinal", "wait 2");
        Assert.Equal("wrong password", t.Find("BookNotificationText").GetComponent<TMPro.TMP_Text>().text);
        // After the failed unlock no private key may be held.
        Assert.Null(PersistentAccountManager.accountManager.GetPKey());

        // The export is picked as "out" and the file is read back below as out.json, so the export
        // adds the .json extension.
        t.Run("type BookPass two", "click UnlockFinal", "wait 2", "click Copy", "click Export", "pick " + Path.Combine(t.Data, "out"), "wait 0.1");
        Assert.Equal(second.address, PersistentAccountManager.accountManager.GetPublicAddress());
        Assert.NotNull(PersistentAccountManager.accountManager.GetPKey());
        // The copy step is checked through the line reported with the clipboard tag and the
        // address of the second account.
        Assert.True(t.Said("[clipboard] " + second.address));
        var exported = File.ReadAllText(Path.Combine(t.Data, "out.json"));
        // The exported keystore must decrypt with the second account's password "two".
        Assert.NotEmpty(new KeyStoreService().DecryptKeyStoreFromJson("two", exported));
    }
}
