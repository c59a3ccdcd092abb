using UnityEngine;
using static Kit;

public static partial class Scenes
{
    /// <summary>Scene 3, the wallet test functions: an address and its ether balance, a keystore
    /// made behind a password dialog, sending ether, the token's balance and allowance, sharing
    /// the address to a messaging app, and the GPS readout.</summary>
    static void Wallet()
    {
        AccountManager();
        var scenes = ScenesManager();
        var canvas = UI("Canvas", null).transform;
        Button("ToStart", canvas, scenes.LoadStartMenuScene);

        var test = Obj("WalletTest", canvas).Add<NethereumTest_01>();
        test.accountAdressTxt = Label("Address", canvas);
        test.accountBalanceTxt = Label("EthBalance", canvas);
        Button("GetBalance", canvas, test.GetBalance);
        Button("ChangeAddress", canvas, test.OpenTxtField);
        test.inputField = Field("AddressField", canvas);
        Button("AddressOk", test.inputField.transform, test.CloseTxtField);
        test.inputField.gameObject.SetActive(false);

        // The password dialog in front of keystore creation, and what it made.
        var dialog = UI("PassDialog", canvas, active: false).Add<CreateAccountForm>(f => f.netereumTestController = test);
        var d = dialog.transform;
        Field("CreatePass", d, dialog.UpdatePass, password: true);
        Button("CreateShowPass", d, dialog.ShowPass);
        Button("CreateHidePass", d, dialog.HidePass);
        dialog.executeBtn = Button("CreateExecute", d, dialog.ExecuteOperation);
        Button("CreateCancel", d, dialog.CancelOperation);
        Button("NewKeystore", canvas, () => dialog.gameObject.SetActive(true));
        test.notificationTxt = Label("CreateNotification", canvas, "creating keystore please wait", active: false);
        test.createResultInfo = UI("ResultInfo", canvas, active: false);
        test.resultInfoTxt = Field("ResultText", test.createResultInfo.transform);
        Button("HideResult", test.createResultInfo.transform, test.HideResultInfo);

        // Sending ether, signed with the key the password decrypts from the keystore.
        var transfer = UI("TransferForm", canvas, active: false).Add<TransferETHForm>(f => f.netereumTestController = test);
        var tf = transfer.transform;
        transfer.transferFormPanel = transfer.gameObject;
        transfer.toAddressField = Field("ToAddress", tf, transfer.SetToAddress);
        transfer.amtField = Field("Amount", tf, transfer.UpdateAmount);
        transfer.passField = Field("TransferPass", tf, transfer.UpdatePass, password: true);
        transfer.keyField = Field("Keystore", tf, _ => transfer.UpdateJson());
        transfer.sendBtn = Button("Send", tf, transfer.SendETH);
        transfer.notification = Label("TransferNotification", tf, active: false).gameObject;
        Button("Transfer", canvas, () => transfer.gameObject.SetActive(true));

        // The token: balance, and the game contract's allowance raised or lowered by an amount.
        var token = Obj("Token", canvas).Add<BouncyToken_Behaviour>(b => b.netereumTestController = test);
        test.tokenBehaviour = token;
        token.tokenBalanceTxt = Label("TokenBalance", canvas);
        token.tokensRawTxt = Label("TokensRaw", canvas);
        test.allowanceTxt = Label("Allowance", canvas);
        Button("GetTokenBalance", canvas, token.CheckTokenBalance);
        Button("ClearTokens", canvas, token.ClearTexts);
        Button("GetAllowance", canvas, test.GetAllowance);
        var raise = Field("RaiseAmount", canvas);
        Button("Raise", canvas, () => token.IncreaseAllowance(raise.text));
        var lower = Field("LowerAmount", canvas);
        Button("Lower", canvas, () => token.DecreaseAllowance(lower.text));

        var share = Obj("Share", canvas).Add<NativeShare>(s => s.netereumTestController = test);
        Button("ShareAddress", canvas, share.ShareText);
        Obj("GPS", canvas).Add<GPS>(g => g.gpsTxt = Label("GpsText", canvas));
    }
}
