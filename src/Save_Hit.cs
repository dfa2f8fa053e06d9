using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hit positions recorded during a session, kept in order so they can be stepped through one at a
/// time for review.
/// </summary>
public class Save_Hit : Singleton<Save_Hit>
{
    public List<hit_info> hit_Infos = new List<hit_info>();
    public struct hit_info
    {
        public Vector3 targetPosition;
        public Vector3 bulletPosition;
    }

    public void Save(Vector3 bullet_pos, Vector3 target_pos)
    {
        hit_Infos.Add(new hit_info
        {
            targetPosition = target_pos,
            bulletPosition = bullet_pos
        });
    }

    /// <summary>
    /// Review cursor; -1 means nothing has been shown yet, so the first step up returns entry 0.
    /// </summary>
    private int listNum = -1;

    /// <summary>
    /// 저장된 탄착 정보를 다음 순서로 넘겨 보여줌.
    /// 마지막 데이터 다음에는 다시 처음 데이터부터 돌아감.
    /// </summary>
    public Vector3[] Get_hitinfo_UP()
    {
        // Both step methods index the list directly, so they need at least one saved hit;
        // Clear_info puts the cursor back to the start.
        listNum++;
        if (listNum >= hit_Infos.Count)
        {
            listNum = 0;
        }
        return new Vector3[] { hit_Infos[listNum].targetPosition, hit_Infos[listNum].bulletPosition };
    }
    public Vector3[] Get_hitinfo_Down()
    {
        // From the -1 start, the first step down wraps to the last entry.
        listNum--;
        if (listNum < 0)
        {
            listNum = hit_Infos.Count - 1;
        }
        return new Vector3[] { hit_Infos[listNum].targetPosition, hit_Infos[listNum].bulletPosition };
    }

    public void Clear_info()
    {
        hit_Infos.Clear();
        listNum = -1;
    }
}
