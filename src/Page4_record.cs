/*
 * Drives a paged, score-ranked record board for a touch and arcade-key UI. Initialize resets the
 * page and renders the default list through PageMove, which calls ListSetting to sort, slice and
 * fill the ten row slots and then sets which page buttons are visible. Touches go through
 * OnClickEvent and key presses through OnArcadePush. Both share the eSelect cursor, and
 * MoveSelectTab moves the highlight image to the button that cursor names. While the class list is
 * open, vertical keys are handed to selectClass instead of moving the cursor.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class Page4_record : MonoBehaviour
{
    /// <summary>
    /// Class picker. It is reset in Initialize, opened by Button_Class, and closed by most other
    /// inputs through ListingClass(false).
    /// </summary>
    [SerializeField] private SelectClass selectClass;

    // Do Not Touch
    private int m_iMaxPage;// 최대 페이지 카운트
    /// <summary>
    /// Zero-based index of the page shown now. It is multiplied by ListCount to find the first
    /// record on screen.
    /// </summary>
    private int m_iNowPage;// 현재 페이지
    
    //10개씩 출력 버튼 10개.
    [SerializeField] private GameObject[] Btn_RecordSelect_Text;
    /// <summary>
    /// Number of row slots, taken from Btn_RecordSelect_Text in Initialize. It is the page size for
    /// every paging formula.
    /// </summary>
    private int ListCount;

    [SerializeField] public GameObject btn_Class;
    [SerializeField] public _InputField NameInputField;
    [SerializeField] public GameObject btn_Search;
    [SerializeField] public GameObject btn_Right;
    [SerializeField] public GameObject btn_Left;
    [SerializeField] public GameObject btn_Back;
    [SerializeField] public Text Info;
    [SerializeField] GameObject NoResult;
    [SerializeField] public Text text_avg;
    [SerializeField] public Text text_playcount;

    /// <summary>
    /// Select List
    /// </summary>
    [SerializeField] GameObject Img_ButtonSelect;
    //리스트 순서대로 배치해주길 바람.
    public enum SELECTTAB
    {
        SELECTTAB_Btn_RecordList_0,
        SELECTTAB_Btn_RecordList_1,
        SELECTTAB_Btn_RecordList_2,
        SELECTTAB_Btn_RecordList_3,
        SELECTTAB_Btn_RecordList_4,
        SELECTTAB_Btn_RecordList_5,
        SELECTTAB_Btn_RecordList_6,
        SELECTTAB_Btn_RecordList_7,
        SELECTTAB_Btn_RecordList_8,
        SELECTTAB_Btn_RecordList_9,

        SELECTTAB_Btn_Class,
        SELECTTAB_Btn_ClassList,
        SELECTTAB_Btn_Name_InputField,
        SELECTTAB_Btn_Search,
        SELECTTAB_Btn_Right,
        SELECTTAB_Btn_Left,
        SELECTTAB_Back,
    };
    /// <summary>
    /// Cursor shared by touch and key input. It starts on the back button.
    /// </summary>
    private SELECTTAB eSelect = SELECTTAB.SELECTTAB_Back;
    /// <summary>
    /// Search results sorted by descending score. Paging and Button_MasterSelect index into this
    /// list.
    /// </summary>
    private List<Define.ShooterData> ShooterLists = new List<Define.ShooterData>();

    public void Initialize()
    {
        // Do Not Touch
        gameObject.SetActive(true);
        // Reset the class picker before any list is drawn, so a previous class selection does not
        // carry into this visit.
        selectClass.initialize();
        GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        // The page must be back at 0 before PageMove, or ListSetting would clamp a stale page from
        // the last visit.
        m_iMaxPage = 0; m_iNowPage = 0;
        NameInputField.ClearInputField();
        NameInputField.CheckInputField();
        // ListCount has to be set before PageMove, because ListSetting divides and multiplies by
        // it.
        ListCount = Btn_RecordSelect_Text.Count();
        PageMove();
        // Goes through MoveButtonSelect so the highlight is placed as well as the cursor set.
        MoveButtonSelect((int)SELECTTAB.SELECTTAB_Back);
    }

    // 사거리, 사격 종류에 따라 info 셋팅
    private void InfoTextChange()
    {
        // Builds a label from two global indices. If either index matches no case, its part is
        // left out.
        string sRecordInfo = "";
        // 0 and 1 pick the fire-type word.
        switch (Define.selectedTarget)
        {
            case 0: sRecordInfo = "완사"; break;
            case 1: sRecordInfo = "속사"; break;
        }
        // 0 to 3 pick a distance suffix. For example, target 1 with range 2 gives the rapid-fire
        // word followed by "-10M" and then "-기록".
        switch (Define.selectedRange)
        {
            case 0: sRecordInfo += "-5M"; break;
            case 1: sRecordInfo += "-7M"; break;
            case 2: sRecordInfo += "-10M"; break;
            case 3: sRecordInfo += "-15M"; break;
        }
        Info.text = string.Format(sRecordInfo + "-기록");
    }

    // Do Not Touch
    public void Release()
    {
        // Clears the sound-consumed flag so the next page starts with a clean state.
        Define.bUISound = false;
        foreach (var bullet in Define.BulletList)
            Destroy(bullet);
        // The objects are already destroyed, so the list is emptied to drop the dead references.
        Define.BulletList.RemoveAll(x => true);
        gameObject.SetActive(false);
    }

    // 키패드 & 버튼 누른 곳 확인
    public void OnClickEvent(Vector3 worldpos)
    {
        // Resolves the UI object under the touch point. It may be null when nothing is hit.
        GameObject clickedUI = Define.GetUIName(worldpos);
        // A bullet mark is spawned for every touch, hit or miss, and faded out over 0.5 seconds.
        GameObject bullet = Define.CreateBullet(gameObject.transform, worldpos);
        StartCoroutine(Singleton<IEnumerators>.Instance.FadeOutChildCoroutine(bullet, 0.5f, true));

        // Any touch closes an open class list. eSelect itself is left on ClassList.
        if (eSelect == SELECTTAB.SELECTTAB_Btn_ClassList)
        {
            selectClass.ListingClass(false);
        }

        // An open keyboard absorbs the touch: it is hidden and nothing else is handled.
        if (Game_Mgr.Instance.keyboard.gameObject.activeInHierarchy == true)
        {
            Game_Mgr.Instance.keyboard.gameObject.SetActive(false);
            return;
        }

        if (null != clickedUI)
        {
            // Matching uses Contains on object names, so the order of these checks matters. Any
            // name containing "Class" is handled here before the later checks.
            if (clickedUI.name.Contains("Class"))
            {
                // An underscore marks a list entry. The text after the first underscore is the
                // class index, so "Class_3" chooses class 3.
                if ( clickedUI.name.Contains("_") ) // 클래스 선택
                {
                    try
                    {
                        string[] strs = clickedUI.name.Split('_');
                        selectClass.ChooseClass(int.Parse(strs[1]));
                        selectClass.ListingClass(false);
                    }
                    catch
                    {
                        // A missing or non-numeric index lands here and is only logged. The list
                        // stays as it was.
                        Debug.LogError("select Class Error!");
                    }
                }
                else
                {
                    // A name without an underscore is the class button itself. Its click is fired
                    // through the delayed-click coroutine.
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Class));
                }
                return;
            }
            else if (clickedUI.name.Contains("Search"))
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Search));
                return;
            }
            else if (clickedUI.name.Contains("Name_InputField"))
            {
                // The input field is selected and the keyboard opened at once, without the
                // delayed-click path.
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Name_InputField);
                Game_Mgr.Instance.keyboard.gameObject.SetActive(true);
                return;
            }
            else if (clickedUI.name.Contains("Btn_Back"))
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Back));
                return;
            }
            else if (clickedUI.name.Contains("Left_Page"))
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Left));
                return;
            }
            else if (clickedUI.name.Contains("Right_Page"))
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Right));
                return;
            }
        }

        // Reached only when no named button handled the touch. If the flag is set, it is consumed
        // instead of playing the miss sound.
        if (Define.bUISound == false)
            SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_MISS);
        else
            Define.bUISound = false;
    }
        


    // Do Not Touch
    public void OnArcadePush(string keys)
    {
        // Set when a key belongs to the class list, so the highlight is not moved afterwards.
        bool bClassList = false;
        switch (keys)
        {
            case "U":// 상
                {
                    switch (eSelect)
                    {
                        // Up and Down toggle between the name field and the back button. Both keys
                        // behave the same way for these two.
                        case SELECTTAB.SELECTTAB_Btn_Name_InputField:// 이름 인풋필드에서 뒤로가기버튼으로
                            eSelect = SELECTTAB.SELECTTAB_Back;
                            break;
                        case SELECTTAB.SELECTTAB_Btn_ClassList:// 클래스 리스트 창에서 위로
                            {
                                bClassList = true;
                                // Up and Down inside the class list move that list's own cursor
                                // and leave eSelect on ClassList.
                                selectClass.GetKey_U();
                                break;
                            }
                        case SELECTTAB.SELECTTAB_Back:// 뒤로가기버튼에서 이름 인풋필드로
                            eSelect = SELECTTAB.SELECTTAB_Btn_Name_InputField;
                            break;
                    }
                }
                break;
            case "D":// 하
                {
                    switch (eSelect)
                    {
                        case SELECTTAB.SELECTTAB_Btn_Name_InputField:// 이름 인풋필드 창에서 뒷로가기버튼으로
                            eSelect = SELECTTAB.SELECTTAB_Back;
                            break;
                        case SELECTTAB.SELECTTAB_Btn_ClassList:// 클래스 리스트 창에서 아래로
                            {
                                bClassList = true;
                                eSelect = SELECTTAB.SELECTTAB_Btn_ClassList;
                                selectClass.GetKey_D();
                                break;
                            }
                        case SELECTTAB.SELECTTAB_Back:// 뒤로가기버튼에서 이름 인풋필드로
                            eSelect = SELECTTAB.SELECTTAB_Btn_Name_InputField;
                            break;
                    }
                }
                break;
            case "L":// 좌
                {
                    switch (eSelect)
                    {
                        // Row slots do not react to Left.
                        case SELECTTAB.SELECTTAB_Btn_RecordList_0:// 기록 탭인 경우
                        case SELECTTAB.SELECTTAB_Btn_RecordList_1:
                        case SELECTTAB.SELECTTAB_Btn_RecordList_2:
                        case SELECTTAB.SELECTTAB_Btn_RecordList_3:
                        case SELECTTAB.SELECTTAB_Btn_RecordList_4:
                        case SELECTTAB.SELECTTAB_Btn_RecordList_5:
                        case SELECTTAB.SELECTTAB_Btn_RecordList_6:
                        case SELECTTAB.SELECTTAB_Btn_RecordList_7:
                        case SELECTTAB.SELECTTAB_Btn_RecordList_8:
                        case SELECTTAB.SELECTTAB_Btn_RecordList_9:
                            break;

                        case SELECTTAB.SELECTTAB_Btn_Class:// 클래스 버튼 창인 경우
                            break;
                        case SELECTTAB.SELECTTAB_Btn_ClassList:// 클래스 리스트 창인 경우
                            break;
                        case SELECTTAB.SELECTTAB_Btn_Name_InputField:// 이름 인풋필드 창인 경우
                            break;
                        case SELECTTAB.SELECTTAB_Btn_Search:// 검색 버튼에서 이름 인풋필드로
                            // Moving off Search also closes the class list if it is open.
                            selectClass.ListingClass(false);
                            eSelect = SELECTTAB.SELECTTAB_Btn_Name_InputField;
                            break;

                        case SELECTTAB.SELECTTAB_Btn_Right:// 다음버튼에서 이전버튼으로
                            // Left from the next-page button goes to the back button, which sits
                            // between the two page buttons.
                            eSelect = SELECTTAB.SELECTTAB_Back;
                            break;
                        case SELECTTAB.SELECTTAB_Btn_Left:// 이전버튼에 있는 경우
                            break;
                        case SELECTTAB.SELECTTAB_Back:// 뒤로가기버튼에서 이전페이지가 활성화 되어있으면 이전버튼으로
                            {
                                // The previous-page button is reached only while it is shown, so
                                // the cursor never lands on a hidden button.
                                if (btn_Left.activeInHierarchy)
                                    eSelect = SELECTTAB.SELECTTAB_Btn_Left;
                            }
                            break;
                    }
                }
                break;
            case "R":// 우
                {
                    switch (eSelect)
                    {
                        // Row slots do not react to Right.
                        case SELECTTAB.SELECTTAB_Btn_RecordList_0:// // 기록 탭인 경우
                        case SELECTTAB.SELECTTAB_Btn_RecordList_1:
                        case SELECTTAB.SELECTTAB_Btn_RecordList_2:
                        case SELECTTAB.SELECTTAB_Btn_RecordList_3:
                        case SELECTTAB.SELECTTAB_Btn_RecordList_4:
                        case SELECTTAB.SELECTTAB_Btn_RecordList_5:
                        case SELECTTAB.SELECTTAB_Btn_RecordList_6:
                        case SELECTTAB.SELECTTAB_Btn_RecordList_7:
                        case SELECTTAB.SELECTTAB_Btn_RecordList_8:
                        case SELECTTAB.SELECTTAB_Btn_RecordList_9:
                            break;

                        case SELECTTAB.SELECTTAB_Btn_Class:// 클래스 버튼 창인 경우
                            // The class list is closed whenever the cursor leaves the class area
                            // or the name field to the right.
                            selectClass.ListingClass(false);
                            eSelect = SELECTTAB.SELECTTAB_Btn_Name_InputField;
                            break;
                        case SELECTTAB.SELECTTAB_Btn_Name_InputField:// 이름 인풋필드 창인 경우
                            selectClass.ListingClass(false);
                            eSelect = SELECTTAB.SELECTTAB_Btn_Search;
                            break;

                        case SELECTTAB.SELECTTAB_Btn_Left:// 이전버튼에서 뒤로가기 버튼으로
                            eSelect = SELECTTAB.SELECTTAB_Back;
                            break;
                        case SELECTTAB.SELECTTAB_Back:// 뒤로가기버튼에서 이전페이지가 활성화 되어있으면 이전버튼으로
                            {
                                // Same guard on the right side: the next-page button is reached
                                // only while it is shown.
                                if (btn_Right.activeInHierarchy)
                                    eSelect = SELECTTAB.SELECTTAB_Btn_Right;
                            }
                            break;
                        case SELECTTAB.SELECTTAB_Btn_Search:// 검색 버튼인 경우
                            break;
                    }
                }
                break;
            case "S":// 확인
                {
                    switch (eSelect)
                    {
                        case SELECTTAB.SELECTTAB_Btn_Class:// 클래스 선택창
                            // Confirm on a button goes through the same delayed-click coroutine as
                            // a touch, so both inputs trigger the same handler.
                            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Class));
                            break;
                        case SELECTTAB.SELECTTAB_Btn_ClassList:// 클래스 리스트
                            // Commits the entry under the list's own cursor, then closes the list.
                            selectClass.ChooseClass();
                            selectClass.ListingClass(false);
                            break;
                        case SELECTTAB.SELECTTAB_Btn_Name_InputField:// 이름 입력
                            // Confirm on the name field opens the on-screen keyboard.
                            Game_Mgr.Instance.keyboard.gameObject.SetActive(true);
                            break;
                        case SELECTTAB.SELECTTAB_Btn_Search:// 검색
                            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Search));
                            break;
                        case SELECTTAB.SELECTTAB_Back:// 뒤로가기
                            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Back));
                            break;
                        case SELECTTAB.SELECTTAB_Btn_Left:// 왼쪽
                            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Left));
                            break;
                        case SELECTTAB.SELECTTAB_Btn_Right:// 오른쪽
                            StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Right));
                            break;
                    }
                }
                break;
        }
        // After any key outside the class list, the highlight is redrawn even if eSelect did not
        // change.
        if (bClassList == false)
            MoveSelectTab();// 터치 패드 입력시 버튼 선택.
    }

    // Do Not Touch
    public void MoveSelectTab()
    {
        // Only the named buttons move the highlight. Row slots and ClassList leave it where it
        // was.
        switch (eSelect)
        {
            case SELECTTAB.SELECTTAB_Btn_Class:
                {
                    Define.ButtonSelected(Img_ButtonSelect, btn_Class, 12, 12);
                }
                break;
            case SELECTTAB.SELECTTAB_Btn_Name_InputField:
                {
                    Define.ButtonSelected(Img_ButtonSelect, NameInputField.gameObject, 12, 12);
                }
                break;
            case SELECTTAB.SELECTTAB_Btn_Search:
                {
                    Define.ButtonSelected(Img_ButtonSelect, btn_Search, 12, 12);
                }
                break;
            case SELECTTAB.SELECTTAB_Back:
                {
                    Define.ButtonSelected(Img_ButtonSelect, btn_Back, 12, 12);
                }
                break;
            case SELECTTAB.SELECTTAB_Btn_Left:
                {
                    Define.ButtonSelected(Img_ButtonSelect, btn_Left, 12, 12);
                }
                break;
            case SELECTTAB.SELECTTAB_Btn_Right:
                {
                    Define.ButtonSelected(Img_ButtonSelect, btn_Right, 12, 12);
                }
                break;
        }
    }

    //Do Not Touch
    private void ListSetting(List<Define.ShooterData> shooterDatas)
    {
        // Initialize
        foreach (var i in Btn_RecordSelect_Text)
            i.SetActive(false);

        // A fresh sorted copy. OrderByDescending is stable, so equal scores keep their input
        // order.
        ShooterLists = shooterDatas.OrderByDescending(x => x.Score).ToList();

        NoResult.SetActive(false);
        if( ShooterLists.Count != 0 )// 검색한 결과에 해당하는 데이터가 있다
        {
            // The floor of count divided by slots. The next step turns it into a last-page index.
            m_iMaxPage = ShooterLists.Count / ListCount; //페이지 수
            if (ShooterLists.Count != 0) // 출력한 데이터가 0이 아니면서
            {
                // An exact multiple leaves a page-sized remainder of 0, which would add an empty
                // page. For 20 records, 20/10 = 2 becomes 1, giving pages 0 and 1. For 25 records
                // the remainder is 5, so 2 is kept.
                m_iMaxPage = ((ShooterLists.Count % ListCount) == 0) ? m_iMaxPage - 1 : m_iMaxPage; // 최대 페이지보다 출력할 데이터가 남아있으면 페이지 하나 추가, 값이 없으면 페이지 줄이기
            }
            // A new, shorter result set can leave the current page past the end. It is clamped to
            // the last page.
            if (m_iNowPage > m_iMaxPage) // 내가 보고 있는 페이지의 최대값이 검색 등의 결과로 나온 페이지보다 높다면
            {
                m_iNowPage = m_iMaxPage;
                btn_Right.SetActive(false);
                // If the cursor was on the now-hidden next-page button, it is moved to the
                // previous-page button.
                if (eSelect == SELECTTAB.SELECTTAB_Btn_Right && !btn_Right.activeSelf)
                    MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Left);
            }

            int playCount = 0;
            float scoreSum = 0.0f;
            for (int iDisplayCount = 0; iDisplayCount < ShooterLists.Count; ++iDisplayCount)
            {
                // Stops when all slots are filled.
                if (ListCount == iDisplayCount) // 최대 출력 수에 도달하면은 break
                    break;

                // Stops on the last page once the records run out. Slots not filled here stay
                // hidden from the reset above.
                if (iDisplayCount + m_iNowPage * ListCount >= ShooterLists.Count)// 개수만큼만 출력하기
                    break;

                Btn_RecordSelect_Text[iDisplayCount].SetActive(true);
                Text RankCount = Btn_RecordSelect_Text[iDisplayCount].transform.Find("Rank").GetComponent<Text>();
                // One-based rank across all pages. Slot 3 on page 1 with 10 slots shows rank 14.
                int iRankCount = 1 + iDisplayCount + m_iNowPage * ListCount;
                RankCount.text = iRankCount.ToString();
                Text ClassText = Btn_RecordSelect_Text[iDisplayCount].transform.Find("Class").GetComponent<Text>();
                // Each row reads its record at slot plus page offset in the sorted list.
                ClassText.text = Define.PoliceClassSetting2(ShooterLists[iDisplayCount + m_iNowPage * ListCount].Class);
                Text NameText = Btn_RecordSelect_Text[iDisplayCount].transform.Find("Name").GetComponent<Text>();
                NameText.text = ShooterLists[iDisplayCount + m_iNowPage * ListCount].Name;
                Text ScoreText = Btn_RecordSelect_Text[iDisplayCount].transform.Find("Score").GetComponent<Text>();
                float fScore = ShooterLists[iDisplayCount + m_iNowPage * ListCount].Score;
                // Score is shown with one decimal place.
                ScoreText.text = fScore.ToString("n1");
            }

            // 평균, 플레이 팀 수 쌓기
            for (int shooter = 0; shooter < shooterDatas.Count; shooter++)
            {
                // Reads the sorted list with the input list's count. The two lists hold the same
                // number of entries.
                scoreSum += ShooterLists[shooter].Score;
                playCount = playCount + 1;
            }

            ShowAVG_PLAY(playCount, scoreSum);
        }
        else // 결과 값이 없다
        {
            // Empty result: show the no-result marker and reset paging.
            NoResult.SetActive(true);

            m_iMaxPage = 0;
            m_iNowPage = 0;

            ShowAVG_PLAY(0,0);

            // Page Button Setting
            btn_Left.SetActive(false);
            btn_Right.SetActive(false);

            // With both page buttons hidden, the cursor is moved to the search button.
            MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Search);
        }
    }

    // 평균 출력
    private void ShowAVG_PLAY(int c_play, float c_score)
    {
        // A sum of zero or less shows the fixed placeholder text instead of an average.
        if (c_score > 0)
            text_avg.text = (c_score / float.Parse(c_play.ToString())).ToString("n1");
        else
            text_avg.text = "00.00";
        text_playcount.text = c_play.ToString();
    }




    /// <summary>
    /// EventSystem
    /// </summary>

    public void PageMove(List<Define.ShooterData> datas = null)
    {
        // With no list given, the default global list is shown. Paging passes ShooterLists back in
        // so the current results stay.
        if (datas == null)
            ListSetting(Define.ShooterList_0_5m);
        else
            ListSetting(datas);

        // 활성화 체크
        if (0 == m_iNowPage)//첫페이지
        {
            btn_Left.SetActive(false);
            if (m_iNowPage < m_iMaxPage)
                btn_Right.SetActive(true);
        }
        else if (0 < m_iNowPage)//뒷페이지
        {
            btn_Left.SetActive(true);
            if (m_iNowPage == m_iMaxPage)
                btn_Right.SetActive(false);
        }

        // This second pass sets both buttons again from the final page values, so the two blocks
        // agree with each other.
        if (m_iNowPage < m_iMaxPage)//다음 페이지가 있다면
        {
            btn_Right.SetActive(true);
            if (m_iNowPage == 0)//앞에 페이지 없으면 숨김
                btn_Left.SetActive(false);
        }
        else if (m_iNowPage == m_iMaxPage)//현재가 마지막 페이지
        {
            btn_Right.SetActive(false);
            if (0 < m_iNowPage)//앞에 페이지 있으면 버튼 보이게
                btn_Left.SetActive(true);
        }

        // 페이지 버튼 비활성화 될때.
        // 이전 버튼이 없는 경우
        if (eSelect == SELECTTAB.SELECTTAB_Btn_Left && !btn_Left.activeSelf)
        {
            // 다음 버튼이 있는 경우
            if (btn_Right.activeInHierarchy && eSelect == SELECTTAB.SELECTTAB_Btn_Left)
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Right);
            else
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Back);
        }
        else if (eSelect == SELECTTAB.SELECTTAB_Btn_Right && !btn_Right.activeSelf)
        {
            // 이전 버튼이 있는 경우
            if (btn_Left.activeInHierarchy && eSelect == SELECTTAB.SELECTTAB_Btn_Right)
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Left);
            else
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Back);
        }
    }

    // 버튼 누를시 데이터 Master에 복사
    public void Button_MasterSelect()
    {
        // Uses eSelect's numeric value as the slot, which fits the row values 0 to 9. For example,
        // slot 3 on page 2 with 10 slots gives index 23.
        int index = (int)eSelect + (m_iNowPage * ListCount);
        // DeepCopy is called on the chosen record.
        ShooterLists[index].DeepCopy();
    }

    public void Btn_Back()
    {
        // Leaves this page by setting the next global state. The state switch happens wherever
        // that state is read.
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE5_REGIST;
    }

    public void Button_Left_Page()
    {
        // Only the page index moves here. PageMove redraws and updates the buttons.
        m_iNowPage--;
        PageMove(ShooterLists);
    }

    public void Button_Right_Page()
    {
        // The next-page button is shown only when a later page exists, and ListSetting clamps the
        // page anyway.
        m_iNowPage++;
        PageMove(ShooterLists);
    }

    public void Button_Search()
    {
        // The keyboard buffer is cleared first, then the input field is checked again.
        Game_Mgr.Instance.keyboard_regist.customInputField.ClearBuffer();
        NameInputField.CheckInputField();
    }

    public void Button_Class()
    {
        // The cursor is set before the list opens, so Up, Down and Confirm are routed into
        // selectClass.
        eSelect = SELECTTAB.SELECTTAB_Btn_ClassList;
        selectClass.ListingClass(true);
    }

    public void MoveButtonSelect(int iSelectTab)
    {
        // The int is cast without a range check. A value outside the enum leaves the highlight
        // unchanged, because MoveSelectTab has no default case.
        eSelect = (SELECTTAB)iSelectTab;
        MoveSelectTab();
    }
}
