/*
 * Global static state shared across the game: rank-file paths, game and dialog states, selection
 * indexes, bullet prefabs and the lists tracking spawned markers. It also holds helpers that turn
 * a world position into a screen ray to find UI or physics objects, spawn and clear bullet
 * markers, save the shooter list through FileMgr and map class indexes to label strings. Awake
 * must run before CreateBullet or NewCreateBullet, because it loads the Bullet prefab they
 * instantiate.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Define : MonoBehaviour
{
    /// <summary>
    /// Embedded in every path, so the first path becomes "Output/RankData_Game101_0_5m".
    /// </summary>
    private const int iGameLabel = 101;

    // 파일 저장 경로
    // 매칭은 저장하지 않음
    public static readonly string strRankDataPath_0_5m = "Output/RankData_Game" + iGameLabel.ToString() + "_0_5m";

    /// <summary>
    /// Only the 0_5m path is used by the save methods below, paired with ShooterList_0_5m.
    /// </summary>
    public static readonly string strRankDataPath_0_7m = "Output/RankData_Game" + iGameLabel.ToString() + "_0_7m";

    public static readonly string strRankDataPath_0_10m = "Output/RankData_Game" + iGameLabel.ToString() + "_0_10m";

    public static readonly string strRankDataPath_0_15m = "Output/RankData_Game" + iGameLabel.ToString() + "_0_15m";

    //유선만 실사격 존재
    public static readonly string strRankDataPath_1_5m = "Output/RankData_Game" + iGameLabel.ToString() + "_1_5m";

    public static readonly string strRankDataPath_1_7m = "Output/RankData_Game" + iGameLabel.ToString() + "_1_7m";

    public static readonly string strRankDataPath_1_10m = "Output/RankData_Game" + iGameLabel.ToString() + "_1_10m";

    public static readonly string strRankDataPath_1_15m = "Output/RankData_Game" + iGameLabel.ToString() + "_1_15m";

    /// <summary>
    /// Values count up from 0, so GAMESTATE_END is 9.
    /// </summary>
    public enum GAMESTATE
    {
        GAMESTATE_NONE = 0,
        GAMESTATE_PAGE1,
        GAMESTATE_PAGE2,
        GAMESTATE_PAGE3,
        GAMESTATE_PAGE4_RECORD,
        GAMESTATE_PAGE5_REGIST,
        GAMESTATE_ONLINE_LOBBY,
        GAMESTATE_PAGE3_ONLINE,
        GAMESTATE_MATCHMAKING_PLAY,
        GAMESTATE_END,
    }

    public enum DIALOG_MESSAGE
    {
        DIALOG_NONE = 0,
        DIALOG_Ready,
        DIALOG_Clear,
        DIALOG_Continue,
        DIALOG_Stop,
        DIALOG_Message,
    }

    public static GAMESTATE eNowGameState;
    public static GAMESTATE eNewGameState;
    public static GAMESTATE eSaveGameState;

    public static float fSmt_Inch;

    public static bool isMatchmaking = false;
    public static bool bUISound = false;

    public static bool bSlide = false;
    public static bool bStopSlide = false;
    public static bool bDialog_Start = false;
    public static bool bStopTimer = false;

    public static bool bBtnRetry = false;

    /// <summary>
    /// CameraMoving sets this true after a camera move; nothing in this class clears it.
    /// </summary>
    public static bool TargetMove = false;

    public static bool bTargetSet = false;

    public static bool bBtnReadyActive = false;

    public static DIALOG_MESSAGE eDialogMessage;
    public static bool iskeyboard = false;
    public static int selectedTarget = 0;
    public static int selectedRange = 0;
    public static int selectedClass = 0;
    /// <summary>
    /// CameraMoving.ResetPos uses this as the camera's y.
    /// </summary>
    public static float cameraheight = 350;

    public static float[] target0size = new float[5];
    public static float[] target1size = new float[4];

    public static GameObject Bullet = null;
    public static GameObject targetBullet = null;
    public static GameObject Dirt_Effect = null;
    public static GameObject Metal_Effect = null;

    public static ShooterData shooterData;

    /// <summary>
    /// CreateBullet fills BulletList and NewCreateBullet fills TargetBulletList; ClearBullet
    /// empties both.
    /// </summary>
    public static List<GameObject> BulletList = new List<GameObject>();
    public static List<GameObject> TargetBulletList = new List<GameObject>();
    public static List<GameObject> TargetPaperList = new List<GameObject>();

    public class ShooterData
    {
        public int Class;
        public string Name;
        public float Score;

        /// <summary>
        /// Copies the three fields into a new instance. The Name string is shared, but strings are
        /// immutable, so the copy can be changed independently.
        /// </summary>
        public ShooterData DeepCopy()
        {
            ShooterData copy = new ShooterData();
            copy.Class = Class;
            copy.Name = Name;
            copy.Score = Score;

            return copy;
        }
    }

    private void Awake()
    {
        // Loaded once here; CreateBullet and NewCreateBullet instantiate Bullet and will fail if
        // it is still null.
        Bullet = Resources.Load<GameObject>("Prefabs/Bullet");
        targetBullet = Resources.Load<GameObject>("Prefabs/targetBullet");
    }

    public static List<ShooterData> ShooterList_0_5m = new List<ShooterData>();

    /// <summary>
    /// Returns a new list, but it holds the same ShooterData objects, so editing an entry changes
    /// the stored record.
    /// </summary>
    public static List<Define.ShooterData> GetAllPlayDatas()
    {
        List<ShooterData> all = new List<ShooterData>();
        all.AddRange(ShooterList_0_5m);
        return all;
    }


    /// <summary>
    /// Returns the live list only for target 0 with range 0, so adding to it changes saved data.
    /// Any other pair returns null, which callers must handle.
    /// </summary>
    public static List<Define.ShooterData> GetPlayDatas(int selectedTarget, int selectedRange)
    {
        if (selectedTarget == 0)
        {
            if (selectedRange == 0)
            {
                return ShooterList_0_5m;
            }
        }
        return null;
    }


    /// <summary>
    /// Projects the world point to the screen with the main camera and raycasts Game_Mgr's canvas.
    /// GraphicRaycaster orders results by depth, so the first is the topmost graphic. Returns null
    /// when nothing is hit.
    /// </summary>
    public static GameObject GetUIName(Vector3 worldpos)
    {
        GraphicRaycaster gr = Game_Mgr.Instance.m_canvas.GetComponent<GraphicRaycaster>();
        PointerEventData ped = new PointerEventData(null);
        List<RaycastResult> results = new List<RaycastResult>();
      
        Vector2 vec;

        vec = Camera.main.WorldToScreenPoint(worldpos);
        ped.position = vec;

        gr.Raycast(ped, results);

        if (results.Count == 0)
        {
            return null;
        }

        Debug.Log(results[0].gameObject.name);

        return results[0].gameObject;

    }

    /// <summary>
    /// Two-stage pick. First a 3D ray through the point's screen position; only if the first
    /// collider's name contains "TarPosCatcher" does a 2D raycast of length 1 from the hit point
    /// run, returning that collider's object. Returns null otherwise.
    /// </summary>
    public static GameObject GetClickGameObject2D(Vector3 vInputVector, Vector2 holdover)
    {
        PointerEventData ped = new PointerEventData(null);

        Vector2 vec;

        vec = Camera.main.WorldToScreenPoint(vInputVector);
        ped.position = vec;

        RaycastHit hit;

        Ray ray = Camera.main.ScreenPointToRay(ped.position);

        if (Physics.Raycast(ray, out hit))
        {
            Debug.Log("MOUSE CLICK OBJECT NAME : " + hit.collider.gameObject.name);
            if (hit.collider.name.Contains("TarPosCatcher"))
            {
                GameObject gameobj = null;

                RaycastHit2D hit2D = Physics2D.Raycast((Vector2)hit.point, (Vector2)hit.point, 1);

                // RaycastHit2D converts to false when it hit no collider.
                if (!hit2D)
                {
                    return null;
                }

                if (hit2D.collider != null)
                {
                    Debug.Log("MOUSE CLICK OBJECT NAME : " + hit2D.collider.gameObject.name);
                    gameobj = hit2D.collider.gameObject;
                }

                return gameobj;
            }
        }

        return null;
    }

    /// <summary>
    /// On a miss the returned RaycastHit is default with a null collider, so callers must test
    /// hit.collider.
    /// </summary>
    public static RaycastHit GetClickGameObject3D(Vector3 vInputVector)
    {
        PointerEventData ped = new PointerEventData(null);

        Vector2 vec;

        vec = Camera.main.WorldToScreenPoint(vInputVector);
        ped.position = vec;

        RaycastHit hit;

        Ray ray = Camera.main.ScreenPointToRay(ped.position);

        if (Physics.Raycast(ray, out hit))
        {
            Debug.Log("MOUSE CLICK OBJECT NAME : " + hit.collider.gameObject.name);
            // On an "ignore" collider the hit behind it is used instead; the buffer keeps only two
            // hits, and a non-allocating cast does not sort them, so the one that is not the
            // ignore collider is taken.
            if (hit.collider.name.Contains("ignore"))
            {
                RaycastHit[] result = new RaycastHit[2];

                Physics.RaycastNonAlloc(ray, result); // Ray 쏘아서 검색된 모든 좌표 result[]에 담긴다.
                // If the ray meets only the ignore collider, result[1] stays default and the
                // returned hit has a null collider.
                hit = result[0].collider == hit.collider ? result[1] : result[0];
            }
        }

        return hit;
    }

   

    /// <summary>
    /// Lays a selection frame over a button by copying its rotation, position and scale. The size
    /// grows by fWidth and fHeight; with the defaults, a 200×80 button gives a 212×92 frame.
    /// </summary>
    public static void ButtonSelected(GameObject Img_ButtonSelect, GameObject Btn_Obj, float fWidth = 12, float fHeight = 12)
    {
        Img_ButtonSelect.transform.eulerAngles = Btn_Obj.transform.eulerAngles;
        Img_ButtonSelect.transform.position = Btn_Obj.transform.position;
        // Moves the frame left by half fWidth and up by half fHeight.
        Img_ButtonSelect.GetComponent<RectTransform>().transform.localPosition = new Vector2(Img_ButtonSelect.GetComponent<RectTransform>().transform.localPosition.x - fWidth / 2, Img_ButtonSelect.GetComponent<RectTransform>().transform.localPosition.y + fHeight / 2);
        Img_ButtonSelect.GetComponent<RectTransform>().transform.localScale = Btn_Obj.GetComponent<RectTransform>().transform.localScale;
        Img_ButtonSelect.GetComponent<RectTransform>().sizeDelta = new Vector2(Btn_Obj.GetComponent<RectTransform>().sizeDelta.x + fWidth, Btn_Obj.GetComponent<RectTransform>().sizeDelta.y + fHeight);
    }

    /// <summary>
    /// Also sets bUISound; nothing here resets it.
    /// </summary>
    public static void PlayUISound()
    {
        SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_BTN);
        bUISound = true;
    }

    /// <summary>
    /// Each marker is added to BulletList so ClearBullet can destroy it later.
    /// </summary>
    public static GameObject CreateBullet(Transform Parent, Vector3 worldpos)
    {
        GameObject temp;
        temp = Instantiate(Bullet);
        BulletList.Add(temp);

        // Parenting with worldPositionStays false keeps local values, so the world position is set
        // afterwards.
        temp.transform.SetParent(Parent, false);
        temp.GetComponent<RectTransform>().position = new Vector3(worldpos.x, worldpos.y, worldpos.z);

        temp.transform.localScale = Vector3.one * 4f;


        temp.transform.Find("BulletEffect").gameObject.SetActive(true);

        return temp;
    }


    /// <summary>
    /// Spawns a target marker and keeps only the newest one's Mark visible. If the ray through the
    /// point hits a "TarPosCatcher" collider, the marker snaps to the hit point.
    /// </summary>
    public static GameObject NewCreateBullet(Transform Parent, Vector3 worldpos, Vector2 missover)
    {
        GameObject temp;
        temp = Instantiate(Bullet);

        if(TargetBulletList.Count > 0)
        {
            // Hides the Mark child of the previous newest marker before the new one is added.
            TargetBulletList[TargetBulletList.Count - 1].transform.Find("BulletEffect2").transform.Find("Mark").gameObject.SetActive(false);
        }

        TargetBulletList.Add(temp);

        temp.GetComponent<Image>().sprite = Resources.Load<Sprite>("Image/Bullet/targetBullet");

       

        temp.transform.SetParent(Parent, false);

        PointerEventData ped = new PointerEventData(null);

        Vector2 vec;

        vec = Camera.main.WorldToScreenPoint(worldpos);
        ped.position = vec;

        RaycastHit hit;

        Ray ray = Camera.main.ScreenPointToRay(ped.position);



        if (Physics.Raycast(ray, out hit))
        {
            Debug.Log("MOUSE CLICK OBJECT NAME : " + hit.collider.gameObject.name);
            if (hit.collider.name.Contains("TarPosCatcher"))
            {
                worldpos = hit.point;
            }
        }

        // Takes only x and y from the point; z stays as it was after parenting.
        temp.GetComponent<RectTransform>().position = new Vector3(worldpos.x, worldpos.y, temp.GetComponent<RectTransform>().position.z);


        return temp;
    }


    public static void BulletChange(GameObject Obj, string EffectName)
    {
        // All three effect children are turned off first, so only the named one ends up active.
        Obj.transform.Find("BulletEffect").gameObject.SetActive(false);
        Obj.transform.Find("BulletEffect2").gameObject.SetActive(false);
        Obj.transform.Find("BulletEffect3").gameObject.SetActive(false);

        Obj.transform.Find(EffectName).gameObject.SetActive(true);

        // Any exception is caught and ignored, such as a child with no Animator, which leaves the
        // child active but not playing.
        try
        {
            Obj.transform.Find(EffectName).GetComponent<Animator>().Play(EffectName);
        }
        catch
        {

        }
    }


    /// <summary>
    /// Works like GetUIName but does not log.
    /// </summary>
    public static GameObject GetUIObj(Vector3 worldpos)
    {
        GraphicRaycaster gr = Game_Mgr.Instance.m_canvas.GetComponent<GraphicRaycaster>();
        PointerEventData ped = new PointerEventData(null);
        List<RaycastResult> results = new List<RaycastResult>();

        Vector2 vec;

        vec = Camera.main.WorldToScreenPoint(worldpos);
        ped.position = vec;

        gr.Raycast(ped, results);

        if (results.Count == 0)
        {
            return null;
        }

        return results[0].gameObject;
    }

    public static void SaveAllPlayData()
    {
        // Sets the list with flag false, then writes it to the 0_5m path; SavePlayData does the
        // same with flag true.
        Singleton<FileMgr>.Instance.SaveRankDataSetting(ShooterList_0_5m, false);
        Singleton<FileMgr>.Instance.SaveData(Define.strRankDataPath_0_5m);
    }

    public static void SavePlayData()
    {
        // Checks only selectedTarget; selectedRange does not matter here.
        if (Define.selectedTarget == 0)
        {
            Singleton<FileMgr>.Instance.SaveRankDataSetting(ShooterList_0_5m, true);
            Singleton<FileMgr>.Instance.SaveData(Define.strRankDataPath_0_5m);
        }
    }

    public static void ClearBullet()
    {
        // Destroy is deferred to the end of the frame, and the loop does not change the list, so
        // iterating is fine. The list is emptied afterwards.
        foreach (GameObject obj in Define.BulletList)
            Destroy(obj);
        Define.BulletList.RemoveAll(x => true);

        foreach (GameObject obj in Define.TargetBulletList)
            Destroy(obj);
        Define.TargetBulletList.RemoveAll(x => true);
    }

    /// <summary>
    /// Maps indexes 0–11 to class labels. Any other value, such as -1 or 12, falls to the default
    /// label.
    /// </summary>
    public static string PoliceClassSetting(int index)
    {
        switch (index)
        {
            case 0: //공백
                return "전체/기타";
            case 1:
                return "갑종";
            case 2:
                return "을종";
            case 3:
                return "기사";
            case 4:
                return "감독";
            case 5:
                return "경감";
            case 6:
                return "경정";
            case 7:
                return "총경";
            case 8:
                return "경무관";
            case 9:
                return "치안감";
            case 10:
                return "치안정감";
            case 11:
                return "치안총감";
            default:
                return "전체";
        }
    }
    /// <summary>
    /// Same as PoliceClassSetting except for the label returned for index 0.
    /// </summary>
    public static string PoliceClassSetting2(int index)
    {
        switch (index)
        {
            case 0: //공백
                return "기타";
            case 1:
                return "갑종";
            case 2:
                return "을종";
            case 3:
                return "기사";
            case 4:
                return "감독";
            case 5:
                return "경감";
            case 6:
                return "경정";
            case 7:
                return "총경";
            case 8:
                return "경무관";
            case 9:
                return "치안감";
            case 10:
                return "치안정감";
            case 11:
                return "치안총감";
            default:
                return "전체";
        }
    }

    /// <summary>
    /// Only records the request in the two statics; whatever shows the dialog reads them and resets
    /// the flag elsewhere.
    /// </summary>
    public static void DialogStart(DIALOG_MESSAGE DiaLog_Msg)
    {
        bDialog_Start = true;
        eDialogMessage = DiaLog_Msg;
    }


}
