/*
 * Reproduces faults in the slow-fire round and its helpers. These are a round timer counted twice,
 * a range raised in the same frame as the ready flag, a shot through an ignored collider, and two
 * overlapping moves of one object. The first three tests build the scene with Play.Start; the last
 * makes its own object after Engine.Reset.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>Faults found in the slow-fire round's own code.</summary>
public class SlowFireFaultTests : IDisposable
{
    public void Dispose() => End();

    /// <summary>
    /// Joins the five Timer_ digit texts into one number and divides by 100, so 0,1,2,3,4 reads
    /// 1234 and gives 12.34 s.
    /// </summary>
    static float Timer() => float.Parse(string.Join("", Enumerable.Range(0, 5).Select(i => Text("Timer_" + i)))) / 100f;

    [Fact]
    public void LeavingTheReadyDialog_DoesNotMakeTheNextRoundsTimerRunTwice()
    {
        Start();
        Shot("Btn_10M");
        Pad("S", "S"); // slow fire, start without a record
        Engine.RunFor(1f);
        Pad("L", "S"); // still in the ready wait: NotReady goes home before the round starts
        Engine.RunFor(3f);
        Assert.Equal(Define.GAMESTATE.GAMESTATE_PAGE1, State);
        Pad("S", "S");
        Engine.RunFor(10f);
        float t = Timer();
        Engine.RunFor(5f);
        // Five seconds of game time must take about five off the display; a timer running twice
        // would take about ten.
        Assert.InRange(t - Timer(), 4.5f, 5.5f);
    }

    [Fact]
    public void ARangeRaisedInTheSameFrameAsTheReadyFlag_IsAppliedByTheReadyAndContinueWaits()
    {
        Start();
        Shot("Btn_10M");
        Pad("S", "S"); // slow fire, start without a record: the ready wait runs
        // Raises both flags within the same frame.
        Define.bTargetSet = Define.bBtnReadyActive = true;
        Engine.RunFor(0.2f);
        // Applying the range leaves a nonzero distance.
        Assert.NotEqual(0f, Field<float>(Target_Range_set.Instance, "distance"));
        Engine.RunFor(5f);
        Define.DialogStart(Define.DIALOG_MESSAGE.DIALOG_Continue);
        Engine.RunFor(0.1f);
        Define.bTargetSet = Define.bBtnReadyActive = true;
        Engine.RunFor(0.2f);
        Assert.False(Define.bTargetSet); // taken and applied before the wait ended
    }

    [Fact]
    public void AShotThroughAnIgnoreCollider_HitsTheColliderBehindIt()
    {
        Start();
        ToRound(0);
        var catcher = Obj("TarPosCatcher");
        var behind = catcher.transform.TransformPoint(catcher.GetComponent<BoxCollider>().center);
        var ignore = new GameObject("ignore").AddComponent<BoxCollider>();
        // The extra collider sits halfway between the camera and the catcher, so a ray from the
        // camera meets it first.
        ignore.transform.position = Vector3.Lerp(Camera.main.transform.position, behind, 0.5f);
        Assert.Equal("TarPosCatcher", Define.GetClickGameObject3D(behind).collider.name);
    }

    [Fact]
    public void ASecondMoveBeforeTheFirstEnds_ReachesItsOwnPlace()
    {
        Engine.Reset();
        var c = new GameObject("Mask", typeof(RectTransform)).AddComponent<ObjSizePosController>();
        typeof(ObjSizePosController).GetField("obj", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(c, c.gameObject);
        c.objPos = new[] { Vector3.zero, new Vector3(880, 0, 0) };
        c.objSize = new[] { new Vector3(100, 100, 0), new Vector3(500, 500, 0) };
        c.SetPos(1);
        c.SetSize(1);
        // After 0.3 s the move toward index 1 is interrupted by a move back to index 0, which must
        // end exactly at index 0's place and size.
        Engine.RunFor(0.3f);
        c.SetPos(0);
        c.SetSize(0);
        Engine.RunFor(1f);
        Assert.Equal(Vector3.zero, c.transform.localPosition);
        Assert.Equal(new Vector2(100, 100), c.GetComponent<RectTransform>().sizeDelta);
    }
}
