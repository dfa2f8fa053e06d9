using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>Scoring and page navigation rules, through the host's scene.</summary>
public class RuleTests : System.IDisposable
{
    public void Dispose() => End();

    [Fact]
    public void Scoring_RingValue_CentreByDistance_ClearOnlyAfterTenSlowFireShots()
    {
        Start();
        ToRound(0);
        var c = SceneBuilder.TargetCentre;
        // Centre ring: 10.9 within 3 units of the centre, then 0.036 less a unit (2 px a unit here).
        (Vector2 at, string score)[] shots =
        {
            (c, "10.9"), (c + new Vector2(20, 0), "10.5"), (c + new Vector2(0, -40), "10.2"),
            (Ring(10), "10"), (Ring(7), "7"), (Ring(1), "1"), (c + new Vector2(-125, 0), "9"),
            (c + new Vector2(0, 600), null), (Ring(4), "4"),
        };
        foreach (var s in shots) Shot(s.at.x, s.at.y);
        var texts = Enumerable.Range(1, 9).Select(i => Text("Score_" + i)).ToArray();
        Assert.Equal(shots.Select(s => s.score ?? "0"), texts);
        Assert.NotEqual(Define.DIALOG_MESSAGE.DIALOG_Clear, Define.eDialogMessage);
        Shot(c.x, c.y);
        Assert.Equal(Define.DIALOG_MESSAGE.DIALOG_Clear, Define.eDialogMessage);
    }

    [Fact]
    public void Scoring_RapidFireNeverClears()
    {
        Start();
        ToRound(1);
        for (int i = 0; i < 11; i++) { var p = Ring(9); Shot(p.x, p.y); }
        Assert.Equal("99.0", Text("txt_totalscore"));
        Assert.NotEqual(Define.DIALOG_MESSAGE.DIALOG_Clear, Define.eDialogMessage);
    }

    [Fact]
    public void Navigation_KeypadLimits_ReleaseOnChange_AndCPQuits()
    {
        Start();
        // Page2: up at the top stays on 3M; down past 10M lands on CP, never on Online.
        Pad("U", "S");
        Assert.Equal(3, Define.selectedRange);
        Assert.False(Game_Mgr.Instance.page2.gameObject.activeSelf);
        // Page1: L and R only swap Back and CP; down stops at Back.
        Pad("D", "D", "D", "D", "R", "L", "S");
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE2, State);
        Assert.False(Game_Mgr.Instance.page1.gameObject.activeSelf);
        Pad("D", "D", "D", "D", "D", "U", "S");
        Assert.Equal(0, Define.selectedRange);
        Shot("Btn_Back");
        Pad("D", "D", "D", "D", "S");
        Assert.True(Engine.QuitRequested);
    }
}
