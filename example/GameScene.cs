/*
 * Builds the on-chain game scene in code. One object carries both the GameController and the
 * BouncyRoulletteGame_Behaviour. Most of the method hands each of them the panels, labels and
 * events it drives, including one transaction message they share with the user panel. Board must
 * run before Wheel and the spin wiring, because it creates brg.spinButton. WheelTexture must also
 * run before Wheel, whose SpinController takes that texture's camera and render texture. The
 * create and load panels close through named game events, which the invokers and the GamesList
 * hold and a multi-response listener answers.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Kit;

public static partial class Scenes
{
    /// <summary>Scene 2, the on-chain table: the user's figures and allowance, creating and loading
    /// games (with the list of the newest), the board with its bets, reveals and the spin of the
    /// wheel, whose low ring shows the dynamic wheel texture.</summary>
    static void Game()
    {
        AccountManager();
        var scenes = ScenesManager();
        var canvas = UI("Canvas", null).transform;
        var controller = Obj("GameController", canvas);
        controller.tag = "GameController";
        var game = controller.Add<GameController>();
        // The behaviour is given the controller inside its Add callback, with its log switched on.
        var brg = controller.Add<BouncyRoulletteGame_Behaviour>(b => { b.gameController = game; b.showLog = true; });
        // The clip is made in code with only its name set.
        game.audioSource = controller.Add<AudioSource>(s => s.clip = new AudioClip { name = "token" });
        // Seven token colours in a fixed order. Yellow and Grey are the constants declared further
        // down.
        game.tokenColors = new[] { new Color(0, 0, 1), new Color(1, 0, 1), Color.cyan, new Color(1, 0.5f, 0), Yellow, Color.white, Grey };

        // The transaction message the user's and the game's transactions share.
        var tx = UI("TxMessage", canvas, active: false).Add<TransactionMessage>();
        tx.messageTxt = Label("TxText", tx.transform);
        tx.hashTxt = Label("TxHash", tx.transform);
        brg.transactionMessage = tx;
        // Raising HideTransaction hides the shared message, which also starts hidden.
        brg.transactionMessageHideEvent = Event("HideTransaction");
        Listener("OnHideTransaction", canvas, brg.transactionMessageHideEvent, () => tx.SetActive(false));

        // The user panel gets the same TransactionMessage as the behaviour.
        var user = UI("UserInfo", canvas).Add<UserInfo>(u => u.transactionMessage = tx);
        game.userInfo = user;
        user.adressTxt = Label("Address", user.transform);
        user.ethTxt = Label("Ether", user.transform);
        user.bouncyTxt = Label("Tokens", user.transform);
        user.allowanceTxt = Label("Allowance", user.transform);
        var allowance = UI("AllowancePanel", user.transform, active: false);
        game.allowanceButtonsPanel = allowance;
        // The field only takes integers, but both buttons pass its raw text on, empty text
        // included.
        var amount = Field("AllowanceAmount", allowance.transform);
        amount.contentType = TMP_InputField.ContentType.IntegerNumber;
        Button("RaiseAllowance", allowance.transform, () => user.IncreaseAllowance(amount.text));
        Button("LowerAllowance", allowance.transform, () => user.DecreaseAllowance(amount.text));
        Button("WithdrawAllowance", allowance.transform, user.WithdrawAllowance);
        Button("AllowanceClose", allowance.transform, () => allowance.SetActive(false));
        Button("ChangeAllowance", user.transform, () => allowance.SetActive(true));
        // Reopening the panel reads the figures again.
        Button("User", canvas, () => user.gameObject.SetActive(!user.gameObject.activeSelf));

        game.notificationsLabel = Notification("Notification", canvas);
        // The OK button goes into the label's parent and hides the label's grandparent. This needs
        // the label to sit at least two levels below another object.
        Button("NotificationOK", game.notificationsLabel.transform.parent, () => game.notificationsLabel.transform.parent.parent.gameObject.SetActive(false));

        var board = UI("Board", canvas).transform;
        // Board has to run before Wheel and the spin wiring below, because it is where
        // brg.spinButton is created.
        Board(board, game, brg);
        // The wheel camera is found among the texture root's children, so WheelTexture must run
        // before Wheel.
        var wheelTexture = WheelTexture(canvas);
        game.dynamicWheelTexture = wheelTexture.GetComponent<DynTexture>();
        game.spinController = Wheel(game, wheelTexture.GetComponentInChildren<Camera>(), brg.spinButton.GetComponent<Button>());

        // The spin button replays the spin worked out for the game and opens the wheel's panel.
        var spinPanel = UI("SpinPanel", canvas, active: false);
        // The panel fades in over 0.5 s on a straight curve each time it is enabled.
        spinPanel.Add<UI_Fade_Animator>(f => { f.duration = 0.5f; f.curve = AnimationCurve.Linear(0, 0, 1, 1); f.animateOnEnable = true; });
        Label("SpinTitle", spinPanel.transform, "the wheel");
        Button("Skip", spinPanel.transform, game.Skip);
        game.spinPanel = spinPanel;
        var spin = brg.spinButton.GetComponent<Button>();
        // game.Spin goes on the same Button that the SpinController was given as spinBtn.
        spin.onClick.AddListener(game.Spin);

        // The token's address line, found by its tag.
        var addressPanel = UI("AddressPanel", canvas);
        addressPanel.tag = "AdressTxt";
        var address = UI("AddressMessage", addressPanel.transform).Add<TransactionMessage>();
        address.messageTxt = Label("AddressTitle", address.transform);
        address.hashTxt = Label("AddressText", address.transform);
        UI("AddressLine", address.transform).Add<Control_UILine>();

        // Picking or creating a game hides the start panels and goes on with that step; the user's
        // panel opens.
        var create = CreatePanel(canvas, game, brg);
        var load = LoadPanel(canvas, game);
        Button("NewGame", board, () => create.SetActive(true));
        Button("LoadGame", board, () => load.SetActive(true));
        // Leaving runs ExitCurrentGame, then hides the spin button again.
        Button("Leave", board, game.ExitCurrentGame, () => brg.spinButton.SetActive(false));
        Button("Home", board, scenes.LoadStartMenuScene);
        var hideStart = Event("HideStart");
        var userOpen = Event("UserOpen");
        var invokers = Obj("Invokers", canvas);
        // Two invokers on one object, one per event: createGameInvoker raises HideStart and
        // createGameInvoker1 raises UserOpen. The GamesList gets the same two events, so both
        // creating and loading reach the same listeners.
        game.createGameInvoker = invokers.Add<GameEventInvoker>(i => i.Event = hideStart);
        game.createGameInvoker1 = invokers.Add<GameEventInvoker>(i => i.Event = userOpen);
        load.GetComponent<GamesList>().startHideEvent = hideStart;
        load.GetComponent<GamesList>().userOpenEvent = userOpen;
        // One event, with Response and Response1 set to empty events. The three Responses bundle
        // the ways out of the start: hide both panels, hide the load panel and load the board, or
        // hide the create panel and create the game. Which entry runs is not chosen here.
        Obj("OnHideStart", canvas).Add<GameEventListenerMulty>(l =>
        {
            l.Events = new[] { hideStart };
            l.Response = new UnityEvent();
            l.Response1 = new GameEventListener.MyUnityEvent();
            l.Responses = new[]
            {
                Respond(() => create.SetActive(false), () => load.SetActive(false)),
                Respond(() => load.SetActive(false), game.LoadBoard),
                Respond(() => create.SetActive(false), brg.CreateNewGame),
            };
        });
        Listener("OnUserOpen", canvas, userOpen, () => user.gameObject.SetActive(true));
    }

    /// <summary>
    /// Bundles the calls into one UnityEvent in the given order. With no calls, the event has no
    /// listeners.
    /// </summary>
    static UnityEvent Respond(params UnityAction[] calls)
    {
        var e = new UnityEvent();
        foreach (var c in calls) e.AddListener(c);
        return e;
    }

    /// <summary>The table: the game's id, the bet slots, the confirm buttons, the timeout, the
    /// spin and share buttons and the contract log.</summary>
    static void Board(Transform board, GameController game, BouncyRoulletteGame_Behaviour brg)
    {
        game.gameID_Txt = Label("GameId", board);
        game.betsOnSlots = Label("BetsOnSlots", board);
        // The loading panel is built without active: false and is hidden only when HideLoadingGame
        // is raised.
        game.loadingGameMessagePanel = UI("Loading", board);
        Label("LoadingText", game.loadingGameMessagePanel.transform, "loading game...");
        game.hideLoadingGameMessage = Event("HideLoadingGame");
        Listener("OnHideLoading", board, game.hideLoadingGameMessage, () => game.loadingGameMessagePanel.SetActive(false));

        var bets = UI("Bets", board);
        game.betsParent = bets;
        var shown = Event("BetSlotsShown");
        // When the slots' sequence finishes playing forward it raises BetSlotsShown. Its listener
        // then calls ShowAllTokens, so the tokens come after the slots have moved into place.
        bets.Add<UI_AnimatorSequence>(s => { s.delayBefore = s.delayBetween = s.delayAfter = 0.1f; s.sequenceForwardDoneEvent = shown; });
        Listener("OnBetSlotsShown", board, shown, game.ShowAllTokens);
        // One token prefab, shared by all five slots.
        var token = TokenPrefab();
        // Five slots numbered from 1, named Slot1 to Slot5. Each rises 300 units into place over
        // 0.2 s at x = n * 120, so Slot3 moves from (360, -300) to (360, 0).
        for (int n = 1; n <= 5; n++)
        {
            var slot = UI("Slot" + n, bets.transform).Add<BetSlotImage>(s => s.tokenPrefab = token);
            slot.slotBtn = slot.gameObject.Add<Button>();
            slot.percentTxt = Label("Percent" + n, slot.transform);
            slot.multiplerTxt = Label("Multiplier" + n, slot.transform);
            slot.tokenHolder = (RectTransform)UI("Holder" + n, slot.transform).transform;
            slot.gameObject.Add<RectTransform_Animator>(a =>
            {
                a.duration = 0.2f;
                a.startPosition = new Vector2(n * 120, -300);
                a.endPosition = new Vector2(n * 120, 0);
                a.curve = AnimationCurve.EaseInOut(0, 0, 1, 1);
            });
        }
        // The second action reads game.placeBetConfirmButton only at click time, after this line's
        // assignment has run. The button is then hidden at once.
        game.placeBetConfirmButton = Button("ConfirmBet", board, game.PlaceBet, () => game.placeBetConfirmButton.SetActive(false)).gameObject;
        game.placeBetConfirmButton.SetActive(false);

        game.timeoutTxt = Notification("Timeout", board);
        game.expiredImage = Image("Expired", board, Color.red, active: false).gameObject;
        Label("ExpiredText", game.expiredImage.transform, "game expired");

        game.betConfirm_Panel = UI("BetConfirm", board, active: false);
        Label("BetConfirmText", game.betConfirm_Panel.transform, "reveal your bet?");
        // Confirming calls OpenBet and closes the panel; cancelling only closes it.
        Button("ConfirmReveal", game.betConfirm_Panel.transform, game.OpenBet, () => game.betConfirm_Panel.SetActive(false));
        Button("CancelReveal", game.betConfirm_Panel.transform, () => game.betConfirm_Panel.SetActive(false));

        // The spin button gets no action here; Game adds Spin to it. It starts hidden, and Leave
        // hides it again.
        brg.spinButton = Button("Spin", board).gameObject;
        brg.spinButton.SetActive(false);
        // TelegramShare sits on the button's own object, and the button calls its ShareText.
        var share = Button("Share", board).gameObject.Add<TelegramShare>(s => s.gameController = game);
        share.GetComponent<Button>().onClick.AddListener(share.ShareText);

        // The contract log with its checks of the loaded queue.
        var scroll = UI("ScrollLog", board, active: false);
        brg.scrollLog = scroll;
        brg.logTXT = Label("LogText", scroll.transform);
        Button("CloseLog", scroll.transform, () => scroll.SetActive(false));
        var checks = UI("LogChecks", board).transform;
        Field("LogSlot", checks, brg.SetSlotID).contentType = TMP_InputField.ContentType.IntegerNumber;
        Button("CheckQueue", checks, brg.CheckQueueWithID);
        Button("CheckSlot", checks, brg.CheckBetSlot);
        Button("CheckAvailability", checks, brg.CheckSlotsAvailability);
    }

    /// <summary>
    /// Token colours: grey when closed, green when opened, gold for a win. The reveal image and
    /// both effect images start hidden, and a click on the token calls ToggleAddressText.
    /// </summary>
    static Token TokenPrefab()
    {
        var root = UI("Token", null);
        var token = root.Add<Token>(t =>
        {
            t.colorClosed = Grey;
            t.colorOpened = Color.green;
            t.colorWin = Gold;
        });
        token.backGroundImg = Image("Colour", root.transform, Color.white);
        token.revealImage = Image("Reveal", root.transform, Grey, active: false);
        token.fxSystem = Image("Ready", root.transform, Yellow, active: false).gameObject;
        token.winFxSystem = Image("WinGlow", root.transform, Gold, active: false).gameObject;
        root.Add<Button>().onClick.AddListener(token.ToggleAddressText);
        root.AsPrefab();
        return token;
    }

    static GameObject CreatePanel(Transform canvas, GameController game, BouncyRoulletteGame_Behaviour brg)
    {
        var panel = UI("CreatePanel", canvas, active: false);
        var t = panel.transform;
        // Five queue sizes in order: option index 0 shows 2 and index 4 shows 6. The WinChance
        // dropdown gets no options here; the behaviour keeps it as betSelectDropdown.
        Dropdown("QueueSize", t, brg.SetQueSizeNewGame).AddOptions(new List<string> { "2", "3", "4", "5", "6" });
        brg.betSelectDropdown = Dropdown("WinChance", t, brg.SetBetNumeratorNewGame);
        Field("BetAmount", t, game.SetBetAmount).contentType = TMP_InputField.ContentType.IntegerNumber;
        // The OK button starts disabled, and nothing here enables it.
        game.createGameOK = Button("CreateOK", t, game.OnCreateNewGame);
        game.createGameOK.interactable = false;
        Button("CreateClose", t, () => panel.SetActive(false));
        return panel;
    }

    static GameObject LoadPanel(Transform canvas, GameController game)
    {
        var panel = UI("LoadPanel", canvas, active: false);
        var t = panel.transform;
        // The list's animator starts before the list fills it.
        var content = UI("GamesContent", t);
        var sequence = content.Add<UI_AnimatorSequence>(s => s.delayBefore = s.delayBetween = s.delayAfter = 0.1f);
        panel.Add<GamesList>(g =>
        {
            g.gameController = game;
            g.scrollContent = content;
            g.scrollAnimatorSequence = sequence;
            g.gamelistEntryPrefab = GameEntryPrefab();
            g.selectedColor = new Color(0.2f, 0.6f, 1f);
            g.unselectedColor = Color.white;
        });
        Field("QueueId", t, game.SetQueueID).contentType = TMP_InputField.ContentType.IntegerNumber;
        // Loading calls LoadBoard and then closes the panel. Like CreateOK, it starts disabled.
        game.loadGameOK = Button("LoadOK", t, game.LoadBoard, () => panel.SetActive(false));
        game.loadGameOK.interactable = false;
        Button("LoadClose", t, () => panel.SetActive(false));
        return panel;
    }

    static GameListEntry GameEntryPrefab()
    {
        var row = UI("GameEntry", null);
        // Game rows mirror the account rows: red and green state colours, a button across the
        // whole row that calls Select, and a slide in from x = -400, here over 0.2 s.
        var entry = row.Add<GameListEntry>(e => { e.lockedColor = Color.red; e.unlockedColor = Color.green; });
        entry.idTxt = Label("EntryId", row.transform);
        entry.stateTxt = Label("EntryState", row.transform);
        entry.detailsTxt = Label("EntryDetails", row.transform);
        entry.selectedImage = Image("EntrySelected", row.transform, Color.white);
        row.Add<Button>().onClick.AddListener(entry.Select);
        row.Add<RectTransform_Animator>(a =>
        {
            a.duration = 0.2f;
            a.startPosition = new Vector2(-400, 0);
            a.curve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        });
        row.AsPrefab();
        return entry;
    }

    /// <summary>
    /// Layer 9 holds the wheel-texture images and is the only layer the wheel camera draws. Layer 8
    /// is the low ring's.
    /// </summary>
    const int WheelTextureLayer = 9, LowRingLayer = 8;
    static readonly Color Yellow = new Color(1, 1, 0), Grey = new Color(0.5f, 0.5f, 0.5f), Gold = new Color(1, 0.84f, 0);

    /// <summary>The dynamic wheel texture: a red disc under the green share of the bet's chance,
    /// on the layer the wheel camera draws into the ring's render texture. The camera's view is
    /// the 2 x 2 square of the images.</summary>
    static GameObject WheelTexture(Transform canvas)
    {
        var root = UI("WheelTexture", canvas);
        var dyn = root.Add<DynTexture>();
        // Every disc goes on layer 9 at 2 x 2, matching the camera's view. An orthographicSize of
        // 1 gives a half-height of 1, so a square 2 units high fills the square 512 x 512 target.
        Image Disc(string name, Color color)
        {
            var image = Image(name, root.transform, color);
            image.gameObject.layer = WheelTextureLayer;
            image.rectTransform.sizeDelta = new Vector2(2, 2);
            return image;
        }
        Disc("WheelRed", Color.red);
        // Only the green disc is Filled, starting at fillAmount 0.5 over the full red disc. The
        // wheel therefore begins split evenly, as both 50.0 % labels say.
        dyn.dynamicImage = Disc("WheelGreen", Color.green);
        dyn.dynamicImage.type = UnityEngine.UI.Image.Type.Filled;
        dyn.dynamicImage.fillAmount = 0.5f;
        dyn.thinImage = new[] { Disc("WheelIndicator", Color.white) };
        dyn.separator = UI("Separator", root.transform).transform;
        RectTransform Pivot(string name, string text)
        {
            var pivot = UI(name + "Pivot", root.transform);
            Label(name + "Percent", pivot.transform, text).gameObject.Add<TMPro.Examples.SkewTextExample>();
            return (RectTransform)pivot.transform;
        }
        dyn.greenTextPivot = Pivot("Green", "50.0 %");
        dyn.redTextPivot = Pivot("Red", "50.0 %");
        Obj("WheelCam", root.transform).Add<Camera>(c =>
        {
            c.targetTexture = new RenderTexture(512, 512, 24);
            // 1 << 9 is 512, a mask with only bit 9 set, so the camera draws layer 9 alone.
            c.cullingMask = 1 << WheelTextureLayer;
            c.orthographicSize = 1;
        });
        return root;
    }

    /// <summary>The wheel: a bowl of walls around the low ring, which turns with the rotor. The
    /// ring's top (0.6 x 0.6) carries the wheel texture: its texture coordinate under the ball is
    /// the point of the camera's view. A toss rolls the ball along the walls until it rests on the
    /// ring, inside its trigger; the toss and the rotor's turn decide the colour under it.</summary>
    static SpinController Wheel(GameController game, Camera wheelCam, Button spinButton)
    {
        var wheel = Obj("Wheel").transform;
        // The rotor is kinematic with no gravity, held in place and free only to turn about Y,
        // with its spin capped at 50 rad/s.
        var rotor = Obj("Rotor", wheel).Add<Rigidbody>(r =>
        {
            r.useGravity = false;
            r.isKinematic = true;
            r.angularDrag = 1;
            r.maxAngularVelocity = 50;
            r.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        });
        var ring = Obj("LowRing", wheel);
        ring.layer = LowRingLayer;
        // Both boxes share the ring's 0.6 x 0.6 footprint. The solid one is 0.02 thick and centred
        // at y = -0.01, so its top is at y = 0. The trigger is 0.03 thick and centred at y =
        // 0.015, so it spans y = 0 to 0.03 just above.
        ring.Add<BoxCollider>(b => { b.center = new Vector3(0, -0.01f, 0); b.size = new Vector3(0.6f, 0.02f, 0.6f); });
        ring.Add<BoxCollider>(b => { b.isTrigger = true; b.center = new Vector3(0, 0.015f, 0); b.size = new Vector3(0.6f, 0.03f, 0.6f); });
        // Sixteen walls, one every 22.5 degrees on a circle of radius 0.3, each 0.1 high from y =
        // 0. Turning wall i by 90 - 22.5i degrees lays its 0.125 width along the circle: wall 0
        // sits at (0.3, 0.05, 0), turned 90 degrees, and runs along z. The circle is about 1.885
        // around, 0.118 per wall, so neighbouring walls overlap slightly.
        for (int i = 0; i < 16; i++)
        {
            float angle = i * 22.5f * Mathf.Deg2Rad;
            var wall = Obj("Wall" + i, wheel, position: new Vector3(0.3f * Mathf.Cos(angle), 0.05f, 0.3f * Mathf.Sin(angle)));
            wall.transform.localRotation = Quaternion.Euler(0, 90 - i * 22.5f, 0);
            wall.Add<BoxCollider>(b => b.size = new Vector3(0.125f, 0.1f, 0.02f));
        }

        // The ball starts inactive and kinematic, with mass 0.01, drag 3 and radius 0.01.
        var ball = Obj("Ball", wheel, active: false);
        ball.Add<Rigidbody>(r => { r.mass = 0.01f; r.drag = 3; r.isKinematic = true; });
        ball.Add<SphereCollider>(s => s.radius = 0.01f);
        ball.Add<AudioSource>(s => s.loop = true);
        ball.Add<BallAudio>(a =>
        {
            a.gameController = game;
            a.impactVelTreshold = 1f;
            a.linearVelTreshold = 0.01f;
            a.rollEvent = Sound("BallRoll", "roll");
            // The impact event combines the soft and hard impact sounds, paired with 3 and 1.
            a.impactEvent = Composite("BallImpact", (Sound("SoftImpact", "impact-soft"), 3), (Sound("HardImpact", "impact-hard"), 1));
            a.audioSourceImpact = Obj("BallImpact", ball.transform).Add<AudioSource>();
        });

        // The SpinController takes the wheel camera's render texture, the one WheelTexture
        // created, as its mainTexture. It also gets the rotor, ring, ball and spin button built
        // above.
        return Obj("SpinController", wheel).Add<SpinController>(s =>
        {
            s.wheelCam = wheelCam;
            s.mainTexture = wheelCam.targetTexture;
            s.ball = ball.GetComponent<Rigidbody>();
            s.rotor = rotor;
            s.lowRingTransform = ring.transform;
            s.spinBtn = spinButton;
            s.dropBall = true;
            s.torqueMultipler = 20;
            s.ballTossMultipler = 0.015f;
        });
    }
}
