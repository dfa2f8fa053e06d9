/*
 * Shows one scoreboard at a time and slides the current one between two local positions.
 * ScoreBoardActive hides the previously stored board, then stores and shows the new one. The
 * coroutines move the stored board by up to 20 units per frame and snap it onto the target once it
 * is within 1 unit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 점수판 UP DOWN 애니메이션 효과 Script
public class Score_Move : Singleton<Score_Move>
{
    private GameObject scoreboard;

    Vector3 upPos = new Vector3(0, -600, 0);
    Vector3 downPos = new Vector3(0, -874.5f, 0);
    float speed = 20;

    public void ScoreBoardActive(GameObject scoreboard)
    {
        // The empty catch lets the first call continue while no board is stored yet.
        try { this.scoreboard.SetActive(false); }
        catch { };

        this.scoreboard = scoreboard;
        scoreboard.SetActive(true);
    }

    public void ScoreBoardUP()
    {
    }

    public void ScoreBoardDown()
    {
    }

    IEnumerator co_ScoreBoardUP()
    {
        if (scoreboard == null) yield break;
        // Going from the down position to the up position covers 274.5 units, which takes 14
        // frames at 20 units per frame.
        while (Vector3.Distance(scoreboard.transform.localPosition, upPos) > 1)
        {
            scoreboard.transform.localPosition = Vector3.MoveTowards(scoreboard.transform.localPosition, upPos, speed);
            yield return null;
        }
        scoreboard.transform.localPosition = upPos;
    }

    IEnumerator co_ScoreBoardDown()
    {
        if (scoreboard == null) yield break;
        while (Vector3.Distance(scoreboard.transform.localPosition, downPos) > 1)
        {
            scoreboard.transform.localPosition = Vector3.MoveTowards(scoreboard.transform.localPosition, downPos, speed);
            yield return null;
        }
        scoreboard.transform.localPosition = downPos;
    }
}
