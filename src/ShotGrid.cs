/*
 * Adds one row per shot to a list layout, with the newest row on top. The rows are kept in
 * shotInfoList so that shotInfoClear can destroy them all.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShotGrid : MonoBehaviour
{
    public GameObject shotInfoPrefab;
    public List<GameObject> shotInfoList;

    public void shotInfoAdd(int count, float score, Quaternion dir)
    {
        GameObject shotInfo = Instantiate(shotInfoPrefab, transform);
        // Moving the row to first sibling puts the latest shot above the earlier ones.
        shotInfo.transform.SetAsFirstSibling();

        shotInfo.transform.Find("ShotNum").GetComponent<Text>().text = count.ToString();
        shotInfo.transform.Find("PointNum").GetComponent<Text>().text = score.ToString("n1");
        shotInfo.transform.Find("Arrow").transform.rotation = dir;


        shotInfoList.Add(shotInfo);
    }

    public void shotInfoClear()
    {
        foreach (var shotInfo in shotInfoList)
        {
            Destroy(shotInfo);
        }
        shotInfoList.Clear();
    }
}
