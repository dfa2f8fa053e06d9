/*
 * Runs each offline job end to end through the scene that Play.Start builds, driving it only by
 * keypad keys and shots. Each test then reads the game state, Define statics, the visible objects
 * and the saved rank file. Every test starts from a fresh engine with reset statics and, where
 * given, seeded records written to the rank file. Dispose calls Play.End, so the rank file and
 * logs never carry over to the next test. The Engine.RunFor durations cover the game's own pauses,
 * such as the 10 s run before a round's shots.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

/// <summary>The offline jobs, each through the host's scene: keypad, shots, and what the screen then shows.</summary>
public class OfflineJobTests : IDisposable
{
    /// <summary>
    /// Runs after every test, pass or fail, because xUnit disposes the instance it made for that
    /// test.
    /// </summary>
    public void Dispose() => End();

    [Fact]
    public void StartUp_ShowsLoadingUntilTheDeviceAnswers_ThenTheDistanceMenu()
    {
        // The device answers 400 ms of real time after opening, so the loading page is still up
        // when Start returns.
        DeviceDelayMs = 400;
        Start();
        Assert.True(Game_Mgr.Instance.Page_Load.activeSelf);
        // A key pressed before the device answers is ignored, and the state stays NONE.
        Pad("S");
        Assert.Equal(Define.GAMESTATE.GAMESTATE_NONE, State);
        // A real sleep past the 400 ms delay, then game frames so that the answer is processed.
        System.Threading.Thread.Sleep(500);
        Engine.RunFor(0.2f);
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE2, State);
        Assert.False(Game_Mgr.Instance.Page_Load.activeSelf);
        Assert.True(Shown("Btn_3M") && Shown("Btn_10M") && Shown("CP"));
        Assert.Equal("TEST-1", MHSerialInterface.strMachineID);
        // Volume is the config's effectvolume percentage scaled to 0..1 and compared to three
        // decimals; for example 80 gives 0.8.
        Assert.Equal(SingletonA<Config>.Instance.GetValueInt("effectvolume") * 0.01f, AudioListener.volume, 3);
    }

    [Fact]
    public void DistanceMenu_EachRangeByKeypadAndByShot()
    {
        Start();
        string[] buttons = { "Btn_3M", "Btn_5M", "Btn_7M", "Btn_10M" };
        // Pass i presses D i times before S, so i = 0 picks 3M and i = 3 picks 10M; selectedRange
        // counts the other way, 3 for 3M down to 0 for 10M.
        for (int i = 0; i < 4; i++)
        {
            Pad(Enumerable.Repeat("D", i).Append("S").ToArray());
            Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE1, State);
            Assert.Equal(3 - i, Define.selectedRange);
            // Back returns to the distance menu, where a shot on the same button must give the
            // same range as the keypad did.
            Shot("Btn_Back");
            Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE2, State);
            Shot(buttons[i]);
            Assert.Equal(3 - i, Define.selectedRange);
            Pad("D", "D", "D", "S"); // Page1: down to Back by keypad
            Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE2, State);
        }
    }

    [Fact]
    public void TargetMenu_SlowFireGoesToTheRegistry_RapidFireStraightToPlay()
    {
        Start();
        Shot("Btn_10M");
        // Target 0 is slow fire, so it goes to the registry before any round.
        Shot("Btn_Select_Target0");
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE5_REGIST, State);
        Assert.Equal(0, Define.selectedTarget);
        Shot("Btn_Back");
        // S after the Back shot leaves the game on the registry; L then S is what returns to the
        // target menu.
        Pad("S");
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE5_REGIST, State);
        Pad("L", "S");
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE1, State);
        // Target 1 is rapid fire: it goes straight to the round with no shooter record.
        Shot("Btn_Select_Target1");
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE3, State);
        Assert.Equal(1, Define.selectedTarget);
        Assert.Null(Define.shooterData);
        // Lets the round's start-up run before the slide menu is used.
        Engine.RunFor(10f);
        Pad("S", "L", "S"); // slide menu: arrow, Stop, press
        Engine.RunFor(3f);
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE1, State);
        // D then S picks the rapid-fire target again, this time by keypad.
        Pad("D", "S");
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE3, State);
    }

    [Fact]
    public void Registry_ListsPagesSelectsDeletesCreatesAndOpensRecords()
    {
        // Ten records P0..P9 scoring 90 down to 81, plus a second P0 in class 2 scoring 10, make
        // eleven rows. Eight fit a page, so page two holds P8, P9 and the low-scoring P0.
        var recs = Enumerable.Range(0, 10).Select(i => Rec("P" + i, 1, 90 - i)).Append(Rec("P0", 2, 10)).ToArray();
        Start(recs);
        Shot("Btn_10M");
        Shot("Btn_Select_Target0");
        Assert.Equal(new[] { "P0", "P1", "P2", "P3", "P4", "P5", "P6", "P7" }, Texts("Page5_Regist", "Name"));
        Shot("Right_Page");
        Assert.Equal(new[] { "P8", "P9", "P0" }, Texts("Page5_Regist", "Name"));
        Shot("Left_Page");

        // Select P1: its info page with the graphs; delete it with the warning, which saves.
        Shot("PlayerData_1");
        Assert.True(Shown("Playerinfo"));
        Assert.Equal("P1", Define.shooterData.Name);
        // P1's top score of 89 is shown with one decimal.
        Assert.Equal("89.0", Obj("my_TopScore").transform.GetChild(0).GetComponent<Text>().text);
        Shot("Delete");
        Assert.True(Shown("PlayerDeleteNotice"));
        Shot("Warning_Yes");
        Assert.DoesNotContain(Saved(), r => r.Name == "P1");
        Assert.False(Shown("Playerinfo"));
        // Ten rows remain after deleting P1, and the first page again shows eight of them.
        Assert.Equal(8, Texts("Page5_Regist", "Name").Length);

        // Search: an unknown name leaves the row that confirms it; a saved name lists only its rows, a
        // chosen rank narrows them too, and a narrowed row opens that shooter.
        Shot("Name_InputField");
        // Z is no saved name, so the search gives a single row starting with the confirm text
        // instead of names.
        foreach (var k in new[] { "Key_Z", "Key_ENTER" }) Shot(k);
        Shot("Btn_Search");
        Assert.StartsWith("Confirm name", Texts("Page5_Regist", "Name").Single());
        Shot("Name_InputField");
        // Backspace removes Z, leaving P0, which matches both P0 records.
        foreach (var k in new[] { "Key_BACKSPACE", "Key_P", "Key_0", "Key_ENTER" }) Shot(k);
        Shot("Btn_Search");
        Assert.Equal(new[] { "P0", "P0" }, Texts("Page5_Regist", "Name"));
        Shot("Class");
        Shot("Class_2");
        Shot("Btn_Search");
        // Rank 2 narrows the two P0 rows to the class-2 one that scored 10.
        Assert.Equal(new[] { "P0" }, Texts("Page5_Regist", "Name"));
        Shot("PlayerData_0");
        Assert.Equal(2, Define.shooterData.Class);
        Assert.Equal("10.0", Obj("my_TopScore").transform.GetChild(0).GetComponent<Text>().text);
        Shot("Back_to_infos");

        // Create NEW by shots on the keyboard, then start with it.
        Shot("btn_AddProfile");
        Assert.True(Game_Mgr.Instance.keyboard_regist.gameObject.activeSelf);
        // Once a name has been typed, the create-and-start button must be interactable.
        foreach (var k in new[] { "Key_N", "Key_E", "Key_W", "Key_ENTER" }) Shot(k);
        Assert.True(Obj("Btn_Start_Create").GetComponent<Button>().interactable);
        Shot("Btn_Start_Create");
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE3, State);
        Assert.Equal("NEW", Define.shooterData.Name);
    }

    [Fact]
    public void Records_RankByScore_TenAPage_FilterByRankAndName()
    {
        // Twelve records R0..R11 scoring 50..61, with even indexes in class 1 and odd in class 2.
        // The best is 61.0 and the average (50+61)/2 is 55.5. At ten rows a page, ranks 11 and 12
        // fall on page two.
        var recs = Enumerable.Range(0, 12).Select(i => Rec("R" + i, i % 2 + 1, 50 + i)).ToArray();
        Start(recs);
        Shot("Btn_10M");
        Shot("Btn_Select_Target0");
        Shot("Btn_5M_record");
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE4_RECORD, State);
        Assert.Equal(10, Texts("Page4_record", "Score").Length);
        Assert.Equal("61.0", Texts("Page4_record", "Score")[0]);
        Assert.Equal("55.5", Text("text_avg"));
        Shot("Right_Page");
        Assert.Equal(new[] { "11", "12" }, Texts("Page4_record", "Rank"));

        Shot("Class");
        Shot("Class_2");
        Shot("Btn_Search");
        // Class 2 keeps the odd-indexed records, six of the twelve.
        Assert.Equal(6, Texts("Page4_record", "Name").Length);
        Assert.All(Texts("Page4_record", "Class"), c => Assert.Equal(Define.PoliceClassSetting2(2), c));

        Shot("Name_InputField");
        // Only R3 matches, and the list filters on ENTER without another search shot.
        foreach (var k in new[] { "Key_R", "Key_3", "Key_ENTER" }) Shot(k);
        Assert.Equal(new[] { "R3" }, Texts("Page4_record", "Name"));
    }

    [Fact]
    public void SlowFire_TenShotsScoreAndClearSaves_RetryAndHomeWork()
    {
        // A single record, so registry row PlayerData_0 is ACE.
        Start(Rec("ACE", 1, 50));
        Shot("Btn_10M");
        Shot("Btn_Select_Target0");
        Shot("PlayerData_0");
        Shot("Btn_Start");
        Engine.RunFor(10f);
        Assert.True(Game_Mgr.Instance.SlideMenu.gameObject.activeSelf);
        // Shots on rings 1..9 then the centre score 1 to 9 and 10.9, a total of 45 + 10.9 = 55.9.
        for (int n = 1; n <= 10; n++) { var p = Ring(n == 10 ? 11 : n); Shot(p.x, p.y); }
        Assert.Equal(new[] { "1", "2", "3", "4", "5", "6", "7", "8", "9", "10.9" }, Enumerable.Range(1, 10).Select(i => Text("Score_" + i)));
        Assert.Equal("55.9", Text("txt_totalscore"));
        Assert.Equal(10, Game_Mgr.Instance.shotGrid.shotInfoList.Count);
        Assert.Contains(" mm\n", Text("SpreadText"));
        Assert.Equal(Define.DIALOG_MESSAGE.DIALOG_Clear, Define.eDialogMessage);
        Engine.RunFor(4f);
        Assert.True(Shown("Btn_Retry") && Shown("Btn_Home"));
        // Clearing the round saves ACE with 55.9 beside the seeded record, making two entries.
        Assert.Contains(Saved(), r => r.Name == "ACE" && Math.Abs(r.Score - 55.9f) < 0.01f);

        Pad("S"); // Retry
        // After Retry and the round's start-up, the shot count is back to 0.
        Engine.RunFor(8f);
        Assert.Equal("0", Text("txt_shotcount"));
        for (int n = 1; n <= 10; n++) { var p = Ring(10); Shot(p.x, p.y); }
        Engine.RunFor(4f);
        // The retry's ten shots on ring 10 save a third record.
        Assert.Equal(3, Saved().Count);
        Pad("L", "S"); // Home
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE1, State);
    }

    [Fact]
    public void StopAndTimeout_EndTheRoundWithoutSaving()
    {
        Start();
        // Slow fire started without a record, so this round has nothing to save.
        ToRound(0);
        Pad("S", "S"); // slide arrow, then Stop
        Engine.RunFor(3f);
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE1, State);
        Pad("S", "S");
        Engine.RunFor(10f);
        // Sets the round's private timer to half a second left, so the round times out within the
        // following 4 s.
        typeof(Page3).GetField("m_fTimer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(Game_Mgr.Instance.page3, 0.5f);
        Engine.RunFor(4f);
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE1, State);
        // With no seeded records and no save, the rank file never appears and Saved returns null.
        Assert.Null(Saved());
    }

    [Fact]
    public void RapidFire_ScoresInOneSlot_AndClearEmptiesTheHits()
    {
        Start();
        ToRound(1);
        // Rapid fire keeps only the latest score in Score_1: 5 then 8 shows 8, with a total of
        // 13.0.
        var p = Ring(5);
        Shot(p.x, p.y);
        p = Ring(8);
        Shot(p.x, p.y);
        Assert.Equal("8", Text("Score_1"));
        Assert.Equal("13.0", Text("txt_totalscore"));
        Assert.Equal(2, Define.TargetBulletList.Count);
        Shot("SlideArrow");
        // Clear empties the hit list and resets the shot counter to 0.
        Shot("Clear");
        Assert.Empty(Define.TargetBulletList);
        Assert.Equal("0", Text("txt_shotcount"));
    }

    [Fact]
    public void SlideMenu_AnswersTheKeypad()
    {
        Start();
        ToRound(1);
        var menu = Game_Mgr.Instance.SlideMenu;
        // The selection frame is private; each check below puts its height within 0..10 px above
        // one button's.
        var frame = Field<GameObject>(menu, "Img_ButtonSelect");
        Pad("S");
        Assert.True(Define.bSlide);
        Assert.InRange(frame.transform.position.y - menu.Btn_Clear.transform.position.y, 0, 10);
        Pad("L");
        Assert.InRange(frame.transform.position.y - menu.Btn_Stop2.transform.position.y, 0, 10);
        // R twice from Stop reaches CP.
        Pad("R", "R");
        Assert.InRange(frame.transform.position.y - menu.Btn_CP.transform.position.y, 0, 10);
        Pad("U"); // lets the held-open menu slide back
        Assert.False(Define.bSlide);
        Assert.Equal("LeftSlide", menu.GetComponent<Animator>().CurrentState);
        Pad("S", "R", "S"); // open, to CP, press: the game quits
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void Keyboard_TypesByKeypadAndShots()
    {
        Start();
        Shot("Btn_10M");
        Shot("Btn_Select_Target0");
        Shot("Name_InputField");
        // On the open keyboard, NUM keys type digits, D and R move the key cursor and S presses
        // the key under it, adding W. SPACE then BACKSPACE cancel out.
        var field = Game_Mgr.Instance.keyboard_regist.customInputField;
        Pad("NUM_4", "NUM_2", "D", "R", "S", "SPACE", "BACKSPACE");
        Assert.Equal("42W", field.text);
        // The page's own input field mirrors the keyboard's text.
        Assert.Equal("42W", Game_Mgr.Instance.page5.NameInputField.inputField.text);
        Shot("Key_Q");
        Assert.Equal("42WQ", field.text);
        // DELETE clears the whole text, not one character.
        Pad("DELETE");
        Assert.Equal("", field.text);
        Shot("Key_CLOSE");
        Assert.False(Game_Mgr.Instance.keyboard_regist.gameObject.activeSelf);
    }

    [Fact]
    public void Cursor_ShowsOnMove_HidesOnPressAndAfterTwoIdleSeconds()
    {
        Start();
        // After 2.1 s without a move the cursor hides, and pressing button 0 hides it at once.
        var cursor = Field<Image>(CursorEvent.Instance, "cursor");
        Engine.SetMouse(new Vector3(300, 400, 0));
        Engine.RunFor(0.1f);
        Assert.True(cursor.gameObject.activeSelf);
        Engine.RunFor(2.1f);
        Assert.False(cursor.gameObject.activeSelf);
        Engine.SetMouse(new Vector3(310, 400, 0));
        Engine.RunFor(0.1f);
        Assert.True(cursor.gameObject.activeSelf);
        Engine.SetMouseButton(0, true);
        Engine.RunFor(0.1f);
        Assert.False(cursor.gameObject.activeSelf);
    }

    [Fact]
    public void Fades_TakeTheTimeAsked()
    {
        Start();
        Shot(150, 1750, 0.7f); // a shot beside the distance menu's buttons: its mark fades in 0.5 s
        Assert.NotEmpty(Define.BulletList);
        // The mark list is not empty, yet every entry compares equal to null because Unity's
        // overloaded == treats destroyed objects as null.
        Assert.All(Define.BulletList, b => Assert.True(b == null));
        var img = new GameObject("Fade", typeof(RectTransform)).AddComponent<Image>();
        Game_Mgr.Instance.StartCoroutine(IEnumerators.Instance.FadeINCoroutine(img.gameObject, 1f));
        Engine.RunFor(1.1f);
        // A 1 s fade-in reaches full alpha by 1.1 s.
        Assert.Equal(1f, img.color.a);
    }

    [Fact]
    public void HitReview_StepsUpAndDownThroughSavedHits()
    {
        Start();
        var hits = Save_Hit.Instance;
        // Three hits at x = 1, 2, 3. Up steps forward and wraps after the last, giving 1, 2, 3, 1;
        // Down from there returns to 3.
        for (int i = 1; i <= 3; i++) hits.Save(new Vector3(i, 0, 0), Vector3.zero);
        Assert.Equal(new[] { 1f, 2f, 3f, 1f }, Enumerable.Range(0, 4).Select(_ => hits.Get_hitinfo_UP()[1].x));
        Assert.Equal(3f, hits.Get_hitinfo_Down()[1].x);

        hits.Clear_info(); // cursor on the third hit; a shorter new list starts from its own end
        hits.Save(new Vector3(9, 0, 0), Vector3.zero);
        Assert.Equal(9f, hits.Get_hitinfo_Down()[1].x);
    }
}
