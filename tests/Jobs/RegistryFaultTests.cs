/*
 * Reproduces registry and records faults through the scene Play.Start builds. It covers the
 * records page's paging and play count under a rank filter, and the registry's keypad cursor and
 * no-record start. Dispose ends each test with Play.End.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>Registry and records faults: keypad moves, paging of a filtered list, the play count.</summary>
public class RegistryFaultTests : System.IDisposable
{
    public void Dispose() => End();

    /// <summary>
    /// Reads the page's private keypad selection field eSelect.
    /// </summary>
    static T Sel<T>(object page) => Field<T>(page, "eSelect");

    [Fact]
    public void Records_PagingKeepsTheRankFilter_AndShowsTheCount()
    {
        // Twelve class-1 A records score 80..91 and twelve class-2 B records score 50..61.
        // Filtering on class 1 leaves twelve, so page two holds the two lowest, A1 and A0, ranked
        // 11 and 12.
        var recs = Enumerable.Range(0, 12).Select(i => Rec("A" + i, 1, 80 + i))
            .Concat(Enumerable.Range(0, 12).Select(i => Rec("B" + i, 2, 50 + i))).ToArray();
        Start(recs);
        Shot("Btn_10M");
        Shot("Btn_Select_Target0");
        Shot("Btn_5M_record");
        Assert.Equal("24", Text("text_playcount"));
        Shot("Class");
        Shot("Class_1");
        Shot("Btn_Search");
        Assert.Equal("12", Text("text_playcount"));
        Shot("Right_Page");
        Assert.Equal(new[] { "A1", "A0" }, Texts("Page4_record", "Name"));
        Assert.Equal(new[] { "11", "12" }, Texts("Page4_record", "Rank"));
    }

    [Fact]
    public void Registry_UpFromTheBottomReachesTheLastRow_RightFromTheNameReachesSearch_NoRecordShotDropsTheShooter()
    {
        Start(Rec("P0", 1, 90), Rec("P1", 1, 80), Rec("P2", 1, 70));
        Shot("Btn_10M");
        Shot("Btn_Select_Target0");
        var page5 = Game_Mgr.Instance.page5;
        // Up from the start wraps to the last of the three rows.
        Pad("U");
        Assert.Equal(Page5_Regist.SELECTTAB.SELECTTAB_Btn_RecordList_2, Sel<Page5_Regist.SELECTTAB>(page5));
        Pad("S");
        Assert.Equal("P2", Define.shooterData.Name);

        Pad("L", "S"); // Back_to_infos
        Shot("Class");
        Shot("Class_1");
        Pad("R", "R"); // class, name, search
        Assert.Equal(Page5_Regist.SELECTTAB.SELECTTAB_Btn_Search, Sel<Page5_Regist.SELECTTAB>(page5));
        Shot("Btn_Start_noRecord"); // P2 was chosen and backed out of: this round has no record
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE3, State);
        Assert.Null(Define.shooterData);
    }
}
