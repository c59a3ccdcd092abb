using System.Linq;
using daltanor.DataRenderer2D;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SandboxSceneTests
{
    [Fact]
    public void APredictedTossIsReplayedLiveUntilAPocketReportsTheResult()
    {
        using var t = new SceneTest("sandbox");
        var ball = t.Find("ball").transform;
        t.Run("click Predict", "click Predict");
        // 4 s of 0.02 s steps and one more; the first prediction's markers are gone.
        var path = Engine.AllObjects.Where(g => g.name == "marker(Clone)").Select(g => g.transform.position).ToArray();
        Assert.Equal(201, path.Length);
        Assert.Equal(path[^1], ball.position);

        // The replay runs the same toss one step a frame; nothing is reported before 100 frames.
        t.Run("click Replay");
        Assert.Equal(path[0], ball.position);
        t.Run("wait 1.8");
        Assert.Equal(path[90], ball.position);
        Assert.True(ResultManager.spinning);
        Assert.True(Engine.RunUntil(() => !ResultManager.spinning, 4));
        Assert.InRange(ResultManager.lastResult, 1, 4);
        Assert.Equal("result: " + ResultManager.lastResult, t.Find("Result").GetComponent<Text>().text);
        Assert.True(t.Said("result is : " + ResultManager.lastResult));
    }

    [Fact]
    public void TheMenuSlidesInTurnAndBackToThePanelItsEventNames()
    {
        using var t = new SceneTest("sandbox");
        float X(string name) => ((RectTransform)t.Find(name).transform).anchoredPosition.x;
        bool Active(string name) => t.Find(name).activeInHierarchy;

        t.Run("click Open", "wait 0.75");
        Assert.InRange(X("Slide1"), -700, -100);
        Assert.Equal(-800, X("Slide2"));
        t.Run("wait 2");
        Assert.All(new[] { "Slide1", "Slide2", "Slide3" }, s => Assert.Equal(0, X(s)));
        Assert.True(t.Said("MenuShown Raised"));

        // Closed without a parameter: the slides go back last first, and nothing opens.
        t.Run("click Close", "wait 3");
        Assert.All(new[] { "Slide1", "Slide2", "Slide3" }, s => Assert.Equal(-800, X(s)));
        var said = t.Output.FindIndex(l => l == "Slide3Hidden Raised");
        Assert.True(said >= 0 && said < t.Output.IndexOf("Slide1Hidden Raised") && t.Output.Contains("MenuHidden Raised"));
        Assert.False(Active("FadePanel") || Active("Info"));

        // With 0 it leads to the fading panel, which fades in, then out, switches off and reopens the menu.
        t.Run("click Open", "wait 3", "click CloseToFade");
        Assert.True(Engine.RunUntil(() => Active("FadePanel"), 3));
        var group = t.Find("FadePanel").GetComponent<CanvasGroup>();
        Assert.InRange(group.alpha, 0, 0.5f);
        t.Run("wait 1");
        Assert.Equal(1, group.alpha);
        t.Run("click FadeOut", "wait 1", "wait 2");
        Assert.False(Active("FadePanel"));
        Assert.Equal(0, X("Slide3"));

        // With 1 it leads to the info panel; its success mark shows for three seconds.
        Assert.False(Active("Info"));
        t.Run("click CloseToInfo");
        Assert.True(Engine.RunUntil(() => Active("Info"), 3));
        Assert.Equal("menu closed", t.Find("InfoText").GetComponent<TMP_Text>().text);
        t.Run("click InfoOk", "wait 2.9");
        Assert.True(t.Said("[animator] Info: trigger exitInfo"));
        Assert.True(Active("InfoSuccess"));
        t.Run("wait 0.2");
        Assert.False(Active("InfoSuccess"));
    }

    [Fact]
    public void TheOffScreenPanelSlidesIntoViewTheRotatorTurnsAndTheLineGrows()
    {
        using var t = new SceneTest("sandbox");
        var fit = (RectTransform)t.Find("FitPanel").transform;
        var spinner = t.Find("Spinner").transform;
        float turned = spinner.localEulerAngles.z;
        t.Run("wait 1");
        Assert.Equal(turned + 90, spinner.localEulerAngles.z, 2);

        // Partly off screen from the start, it slides into view.
        var corners = new Vector3[4];
        fit.GetWorldCorners(corners);
        Assert.All(corners, c => Assert.InRange(c.x, 0, 1280));
        // Centred across but over the top edge when enabled again, it slides down.
        t.Run("click TogglePanel");
        fit.anchoredPosition = new Vector2(0, 300);
        t.Run("click TogglePanel", "wait 1");
        fit.GetWorldCorners(corners);
        Assert.All(corners, c => Assert.InRange(c.y, 0, 720));

        var line = t.Find("Line").GetComponent<UILine>().line;
        t.Run("click DrawLine", "wait 0.5");
        Assert.InRange(line.option.endRatio, 0.3f, 0.7f);
        Assert.Equal(t.Find("Line").transform.position, line.points[0].position);
        Assert.Equal(t.Find("LineTarget").transform.position + new Vector3(0, 10, 0), line.points[1].position);
        t.Run("wait 1");
        Assert.True(line.option.endRatio >= 1);
    }
}
