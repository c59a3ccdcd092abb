/*
 * Drives the wallet scene through host commands and checks its texts and buttons, while
 * ChainTests.Chain funds addresses on the local chain. FundedKeystore creates a keystore behind
 * the password dialog and funds the address it shows; Send fills and submits the transfer form
 * with that keystore's password, so it needs FundedKeystore to have run in the same scene.
 */
using System.Collections.Generic;
using System.Linq;
using Nethereum.KeyStore;
using Nethereum.Signer;
using Tests;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The wallet scene (3) against the local chain; the faucet funds the wallets it makes.</summary>
public class WalletSceneTests
{
    static string Text(SceneTest t, string name) => t.Find(name).GetComponent<TMP_Text>().text;
    static bool Pressable(SceneTest t, string name) => t.Find(name).GetComponent<Button>().interactable;
    static string NewAddress() => EthECKey.GenerateKey().GetPublicAddress();

    // A keystore made behind the password dialog, its address funded with ether and tokens.
    static string FundedKeystore(SceneTest t)
    {
        t.Run("click NewKeystore", "type CreatePass secret", "click CreateExecute", "wait 3", "click HideResult");
        // Funding happens before the address is read back, so callers get an address holding 5
        // ether and the 50 tokens the allowance test expects.
        ChainTests.Chain("fund " + Text(t, "Address") + " 5 50");
        return Text(t, "Address");
    }

    // Sends ether with the keystore's password; the decrypted key stays with the account holder.
    static void Send(SceneTest t, string to, string amount) =>
        t.Run("click Transfer", "type ToAddress " + to, "type Amount " + amount, "type TransferPass secret", "click Send", "wait 5");

    [Fact]
    public void TypedAddressBalanceAndAKeystoreBehindThePasswordDialog()
    {
        using var t = new SceneTest("wallet");
        var address = NewAddress();
        ChainTests.Chain("fund " + address + " 3");
        // A failed request (a mistyped address) leaves later balance requests working.
        t.Run("click ChangeAddress", "type AddressField 0xG12", "click AddressOk", "click GetBalance", "wait 1");
        // The mistyped request only has to fail; this second request must still update the balance
        // with the 3 funded above.
        t.Run("click ChangeAddress", "type AddressField " + address, "click AddressOk", "click GetBalance", "wait 1");
        Assert.Equal("3", Text(t, "EthBalance"));

        t.Run("click NewKeystore");
        Assert.False(Pressable(t, "CreateExecute"));
        t.Run("type CreatePass secret");
        // The create button stays disabled until a password is typed.
        Assert.True(Pressable(t, "CreateExecute"));
        t.Run("click CreateExecute", "wait 3");
        Assert.False(t.Find("PassDialog").activeSelf);
        var made = Text(t, "Address");
        var shown = t.Find("ResultText").GetComponent<TMP_InputField>().text.Split('\n');
        Assert.Equal("Address: " + made, shown[0]);
        // The result box holds two lines, the address and the keystore JSON; decrypting that JSON
        // with the same password must give a key for the shown address.
        var key = new KeyStoreService().DecryptKeyStoreFromJson("secret", shown[1].Substring("Keystore: ".Length));
        Assert.Equal(made, new EthECKey(key, true).GetPublicAddress());

        t.Run("click HideResult");
        Assert.False(t.Find("ResultInfo").activeSelf);

        // Another typed address drops the keystore too, so nothing can be sent with it.
        t.Run("click ChangeAddress", "type AddressField " + address, "click AddressOk",
            "click Transfer", "type ToAddress " + NewAddress(), "type Amount 1", "type TransferPass secret");
        // Changing the address drops the keystore, so Send stays disabled even with recipient,
        // amount and password filled in.
        Assert.False(Pressable(t, "Send"));
    }

    [Fact]
    public void SendsEtherWithTheDecryptedKeyUntilMined()
    {
        using var t = new SceneTest("wallet");
        FundedKeystore(t);
        var to = NewAddress();
        t.Run("click Transfer", "type ToAddress " + to, "type TransferPass secret");
        Assert.False(Pressable(t, "Send"));
        t.Run("type Amount 0");
        // An amount of 0 keeps Send disabled, just as an empty amount does.
        Assert.False(Pressable(t, "Send"));
        t.Run("type Amount 1.5");
        Assert.True(Pressable(t, "Send"));

        // A wrong password or a failing transfer says so, and the next click tries again.
        t.Run("type TransferPass wrong", "click Send", "wait 1");
        Assert.Equal("wrong password", Text(t, "TransferNotification"));
        t.Run("type TransferPass secret", "type Amount 100", "click Send", "wait 1");
        // 100 is more than the 5 ether funded, so the transfer fails and the notification carries
        // the error.
        Assert.Contains("insufficient funds", Text(t, "TransferNotification"));

        // A second click during the signing pause sends nothing more.
        t.Run("type Amount 1.5", "click Send", "click Send", "wait 5");
        Assert.True(t.Said("Transfer transaction hash:0x"));
        Assert.True(t.Said("Transaction mined"));
        Assert.False(t.Find("TransferForm").activeSelf);

        t.Run("click ChangeAddress", "type AddressField " + to, "click AddressOk", "click GetBalance", "wait 1");
        // The recipient is a freshly generated address, so its balance equals the 1.5 sent.
        Assert.Equal("1.5", Text(t, "EthBalance"));
    }

    [Fact]
    public void RaisesAndLowersTheTokenAllowance()
    {
        using var t = new SceneTest("wallet");
        FundedKeystore(t);
        Send(t, NewAddress(), "1");
        t.Run("click GetTokenBalance", "click GetAllowance", "wait 1");
        Assert.Equal(("50", "0"), (Text(t, "TokenBalance"), Text(t, "Allowance")));

        t.Run("type RaiseAmount 7", "click Raise", "wait 1", "type LowerAmount 2", "click Lower", "wait 1", "click GetAllowance", "wait 1");
        // Starting from 0, raising by 7 and lowering by 2 leaves 5.
        Assert.Equal("5", Text(t, "Allowance"));

        // Clearing the output means the check below sees only lines printed by the invalid raise.
        t.Output.Clear();
        t.Run("type RaiseAmount abc", "click Raise", "wait 1", "click GetAllowance", "wait 1");
        Assert.False(t.Said("IncreaseApproval transaction being submitted"));
        // The non-numeric amount submits no transaction, so the allowance stays at 5.
        Assert.Equal("5", Text(t, "Allowance"));
    }

    [Fact]
    public void SharesTheAddressToTheMessagingAppAndReadsTheLocation()
    {
        // Started without a scene so the installed package list is in place before the wallet
        // starts.
        using var t = new SceneTest();
        AndroidJavaObject.installedPackages = new List<string> { "com.other.app", "org.telegram.messenger" };
        t.Host.Start("wallet");
        // Focus leaves for the other app: a second share waits until it comes back.
        t.Run("click ShareAddress", "click ShareAddress");
        var shares = t.Output.Where(l => l.StartsWith("[phone] startActivity")).ToList();
        // The first share hands focus to the messaging app, so the second click starts no new
        // activity.
        Assert.Single(shares);
        Assert.Contains("package=\"org.telegram.messenger\"", shares[0]);
        Assert.Contains("0x1111111111111111111111111111111111111111", shares[0]);
        t.Run("focus on", "click ShareAddress");
        Assert.Equal(2, t.Output.Count(l => l.StartsWith("[phone] startActivity")));

        AndroidJavaObject.installedPackages = new List<string>();
        t.Host.Start("wallet");
        t.Run("click ShareAddress");
        Assert.True(t.Said("telegram app needed to share"));

        t.Run("gps 52.37 4.89 3", "wait 4");
        // Only latitude, longitude and altitude come from the gps command; the accuracy values in
        // the expected text do not.
        Assert.Equal("Lat: 52.37 Lon: 4.89 Alt: 3 hAcc: 5 vAcc: 8", Text(t, "GpsText"));
        t.Host.Gps = "off";
        t.Host.Start("wallet");
        Assert.Equal("Location not Enabled by User", Text(t, "GpsText"));
        t.Host.Gps = "never";
        t.Host.Start("wallet");
        // With the location service never starting, 21 seconds is long enough for the scene to
        // give up and report a timeout.
        t.Run("wait 21");
        Assert.Equal("Timed out", Text(t, "GpsText"));
    }
}
