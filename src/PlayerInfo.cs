/*
 * Fills a player detail page with rank and name labels and a bar chart. The chart compares the
 * player's best, worst and average scores with the average over every record passed in. ActivePage
 * rebuilds the bar lookup from the Graph object's children and filters the records for this
 * player. It then either sizes each bar from GetScoreInfos or falls back to the placeholders in
 * ResetGraph, and finally shows the page. Bars are told apart only by substrings in their object
 * names.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
public class PlayerInfo : MonoBehaviour
{
    [SerializeField] private Text Rank;
    [SerializeField] private Text Name;
    [SerializeField] private Text Mode;
    [SerializeField] private Text Range;

    [SerializeField] public GameObject btn_Start;
    [SerializeField] public GameObject btn_Back_to_infos;
    [SerializeField] public GameObject btn_Delete;
    [SerializeField] public GameObject Graph;

    private RectTransform[] graphs;
    private Text[] graphTexts;

    public void ActivePage(List<Define.ShooterData> shooterDatas, Define.ShooterData shooterData)
    {
        // The arrays are rebuilt on every call. Each Graph child is a bar whose first child holds
        // its value Text.
        graphs = new RectTransform[Graph.transform.childCount];
        graphTexts = new Text[Graph.transform.childCount];
        for (int i = 0; i < graphs.Length; i++)
        {
            graphs[i] = Graph.transform.GetChild(i).transform.GetComponent<RectTransform>();
            graphTexts[i] = graphs[i].gameObject.transform.GetChild(0).transform.GetComponent<Text>();
        }
        Rank.text = Define.PoliceClassSetting(shooterData.Class);
        Name.text = shooterData.Name;

        var myRecords = new List<Define.ShooterData>();
        // A record belongs to the player only when both its name and its class match the entry
        // being shown.
        myRecords = shooterDatas.Where(s => s.Name == Name.text && s.Class == shooterData.Class).ToList();

        // When the player has no records, their own bars show placeholders, but the
        // overall-average bar can still be drawn.
        if (myRecords.Count() <= 0)
        {
            for (int i = 0; i < graphs.Length; i++)
            {
                if (graphs[i] != null)
                {
                    ResetGraph(i, shooterDatas);
                }
            }
        }
        else
        {
            float[] scoreInfos = GetScoreInfos(myRecords);
            // The stats over all records feed only the All_AvgScore bar.
            float[] averageScoreInfos = GetScoreInfos(shooterDatas);
            for (int i = 0; i < graphs.Length; i++)
            {
                if (graphs[i] != null)
                {
                    if (graphs[i].name.Contains("my_TopScore"))
                    {
                        Vector2 temp = graphs[i].sizeDelta;
                        // Bar height is the score times 7. For example, an average of 8.5 gives a
                        // height of 59.5 and the label "8.5".
                        temp.y = scoreInfos[1] * 7;
                        graphs[i].sizeDelta = temp;
                        graphTexts[i].text = scoreInfos[1].ToString("n1");
                    }
                    if (graphs[i].name.Contains("my_LeastScore"))
                    {
                        Vector2 temp = graphs[i].sizeDelta;
                        temp.y = scoreInfos[2] * 7;
                        graphs[i].sizeDelta = temp;
                        graphTexts[i].text = scoreInfos[2].ToString("n1");
                    }
                    if (graphs[i].name.Contains("my_AvgScore"))
                    {
                        Vector2 temp = graphs[i].sizeDelta;
                        temp.y = scoreInfos[0] * 7;
                        graphs[i].sizeDelta = temp;
                        graphTexts[i].text = scoreInfos[0].ToString("n1");
                    }
                    if (graphs[i].name.Contains("All_AvgScore"))
                    {
                        Vector2 temp = graphs[i].sizeDelta;
                        temp.y = averageScoreInfos[0] * 7;
                        graphs[i].sizeDelta = temp;
                        graphTexts[i].text = averageScoreInfos[0].ToString("n1");
                    }
                }
            }
        }
        // The page is activated only after every bar is set, in both branches.
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// In the placeholder state the player's own bars drop to height 3 with zero labels. The
    /// overall-average bar still uses real data whenever any records exist.
    /// </summary>
    private void ResetGraph(int i, List<Define.ShooterData> shooterDatas)
    {
        if (graphs[i].name.Contains("my_TopScore"))
        {
            Vector2 temp = graphs[i].sizeDelta;
            temp.y = 3;
            graphs[i].sizeDelta = temp;
            graphTexts[i].text = "00";
        }
        if (graphs[i].name.Contains("my_LeastScore"))
        {
            Vector2 temp = graphs[i].sizeDelta;
            temp.y = 3;
            graphs[i].sizeDelta = temp;
            graphTexts[i].text = "00";
        }
        if (graphs[i].name.Contains("my_AvgScore"))
        {
            Vector2 temp = graphs[i].sizeDelta;
            temp.y = 3;
            graphs[i].sizeDelta = temp;
            graphTexts[i].text = "00.0";
        }
        if (graphs[i].name.Contains("All_AvgScore"))
        {
            // This count check keeps GetScoreInfos from averaging over an empty list.
            if (shooterDatas.Count() > 0)
            {
                var averageScoreInfos = GetScoreInfos(shooterDatas);

                Vector2 temp = graphs[i].sizeDelta;
                temp.y = averageScoreInfos[0] * 7;
                graphs[i].sizeDelta = temp;
                graphTexts[i].text = averageScoreInfos[0].ToString("n1");
            }
            else
            {
                Vector2 temp = graphs[i].sizeDelta;
                temp.y = 3;
                graphs[i].sizeDelta = temp;
                graphTexts[i].text = "00.0";
            }
        }
    }

    /// <summary>
    /// 추가된 Data로 Datas의 정보를 찾는다.
    /// </summary>
    private float[] GetScoreInfos(List<Define.ShooterData> datas)
    {
        // 0 = Average  1 = Maximum  2 = Minimum
        float[] scores = new float[4];
        // The array has length 4, but only indexes 0 to 2 are filled; index 3 stays 0.
        scores[0] = 0;
        scores[1] = 0;
        // The minimum starts at infinity and the maximum at 0. The first finite score therefore
        // replaces the minimum, and the maximum never goes below 0.
        scores[2] = Mathf.Infinity;
        float tempScore = 0;
        foreach (var data in datas)
        {
            tempScore = data.Score;
            scores[2] = scores[2] > tempScore ? tempScore : scores[2];
            scores[1] = scores[1] < tempScore ? tempScore : scores[1];
            scores[0] += tempScore;
        }
        // The sum becomes the mean here. For example, scores 7, 9 and 8 give a sum of 24, an
        // average of 8, a maximum of 9 and a minimum of 7.
        scores[0] = scores[0] / datas.Count();
        return scores;
    }

    /// <summary>
    /// Sets the mode and range labels from the shared target and range selections. Values outside
    /// the listed cases leave the labels as they were.
    /// </summary>
    private void TitleChange()
    {
        switch (Define.selectedTarget)
        {
            case 0:
                Mode.text = "완사";
                break;
            case 1:
                Mode.text = "속사";
                break;
        }
        switch (Define.selectedRange)
        {
            case 0:
                Range.text = "5M";
                break;
            case 1:
                Range.text = "7M";
                break;
            case 2:
                Range.text = "10M";
                break;
            case 3:
                Range.text = "15M";
                break;
        }
    }

}
