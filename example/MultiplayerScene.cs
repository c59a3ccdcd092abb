using UnityEngine;
using UnityEngine.UI;
using static Kit;

public static partial class Scenes
{
    /// <summary>Scene 5, the local multiplayer roulette: the players bet in turn, then spin in turn;
    /// the page's queue can be joined, and a bet goes to the page until it is recorded.</summary>
    static void Multiplayer()
    {
        var canvas = UI("Canvas", null).transform;
        var gm = Obj("GameManager_LMP").Add<GameManager_LMP>();
        var api = Obj("JS_API_InteropLayer").Add<JS_API_InteropLayer>();
        api.infoPanel = InfoPanel(canvas);
        GameObject bowl;
        (gm.ball, gm.wheel, bowl) = Wheel((pocket, result) => pocket.Add<TriggerResult_LMP>(t => t.result = result));
        bowl.Add<BowlButton_LMP>();
        gm.resultText = PlainText("ResultText", canvas);
        // A confirmed bet goes to the page; its approval moves the turn on.
        gm.openBetPanel = BetPanel(canvas, () => { gm.CloseBetPanel(true); api.SendRequestOpenBet(); }, () => gm.CloseBetPanel(false));

        // The players' rows follow the queue size too. The wheel starts first, so its first size
        // comes before the panel has started, which UpdatePanels skips; the panel builds its rows
        // a second after its start.
        var odds = gm.dynTextureBehavior = Obj("DynamicTexture_LMP").Add<DynamicTexture_LMP>();
        (odds.dropdown, odds.dynamicImage, odds.thinImage, odds.separator, odds.greenTextPivot, odds.redTextPivot, odds.additionalTexts) =
            OddsWheel(canvas, odds.OnQsizeChanged, _ => gm.mpPanel.UpdatePanels());
        odds.betspaceParent = Table<BettingPlace_LMP>();
        var players = gm.mpPanel = Players(canvas);

        Chips(1, 2, 5, 20);
        Balance(canvas, 10);
        var history = Obj("BetHistoryManager_LMP").Add<BetHistoryManager_LMP>();
        (history.spinButton, history.undoButton, history.clearButton) =
            (Button("Spin", canvas, gm.Spin), Button("Undo", canvas, history.Undo), Button("Clear", canvas, history.ClearBets));
        Audio();

        var select = UI("SelectGame", canvas).Add<SelectGame>(s =>
        {
            s.mpPanel = (RectTransform)players.transform;
            s.mpButton = players.foldButton;
            s.apiLayer = api;
        });
        select.gameObject.Add<Animator>();
        select.gamesPanel = (RectTransform)UI("Games", select.transform).transform;
        var button = UI("GameButton", null).Add<Button>();
        PlainText("GameButtonText", button.transform);
        select.gameButtonPrefab = button.gameObject.AsPrefab();
    }

    /// <summary>The players' panel: a row per player in the player's colour, the current one's text
    /// white, and the button that folds it.</summary>
    static MultyPlayer_Panel Players(Transform canvas)
    {
        var panel = UI("Players", canvas);
        panel.Add<Mask>();
        var row = UI("PlayerRow", null).Add<Image>();
        PlainText("PlayerText", row.transform);
        return panel.Add<MultyPlayer_Panel>(p =>
        {
            p.ppanelPrefab = row.gameObject.AsPrefab();
            p.playerColors = new[] { new Color(0.9f, 0.2f, 0.2f), new Color(0.2f, 0.7f, 0.2f), new Color(0.2f, 0.4f, 0.9f), new Color(0.9f, 0.8f, 0.1f), new Color(0.6f, 0.2f, 0.8f),
                new Color(0.1f, 0.7f, 0.7f), new Color(0.9f, 0.5f, 0.1f), new Color(0.9f, 0.4f, 0.7f), new Color(0.5f, 0.5f, 0.5f), new Color(0.5f, 0.3f, 0.1f) };
            p.foldButton = (RectTransform)Button("Fold", canvas, p.FoldPanel).transform;
        });
    }
}
