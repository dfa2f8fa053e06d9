/*
 * Drives a paged list of saved shooter profiles in which the user can pick a profile, create one
 * from a typed name and a chosen class, delete one, or start without a record. Input arrives two
 * ways. OnClickEvent maps a world-space hit to a named UI object, and OnArcadePush moves the
 * eSelect cursor with U/D/L/R keys and activates it with S; both route presses through
 * IEnumerators.DelayButtonOnClick on the matching button object. Each cursor change made through
 * MoveButtonSelect, or at the end of OnArcadePush, runs MoveSelectTab, which puts the
 * Img_ButtonSelect highlight over the object for the current tab. ListSetting turns shooter data
 * into PlayerLists and fills the rows of the current page, and the chosen profile is handed on
 * through Define.shooterData while page changes are requested through Define.eNewGameState.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.UI;

public class Page5_Regist : MonoBehaviour
{
    /// <summary>
    /// Each member names one focusable control for keypad navigation. The first eight values (0 to
    /// 7) double as indices into Btn_RecordSelect_Text: the code casts row indices to SELECTTAB and
    /// casts eSelect back to int to index rows and PlayerLists, so these eight must stay first and
    /// in order.
    /// </summary>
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
        SELECTTAB_Btn_Class,
        SELECTTAB_Btn_ClassList,
        SELECTTAB_Btn_Name_InputField,
        SELECTTAB_Btn_Search,
        SELECTTAB_Btn_Right,
        SELECTTAB_Btn_Left,
        SELECTTAB_Btn_Start,
        SELECTTAB_Back,
        SELECTTAB_Back_toInfo,
        SELECTTAB_Start,
        SELECTTAB_Delete,
        SELECTTAB_Warning_YES,
        SELECTTAB_Warning_NO,
        SELECTTAB_Btn_Start_noRecord,
        SELECTTAB_Btn_AddProfile,
        SELECTTAB_Btn_Create,
        SELECTTAB_Btn_AddProfile_Start,
        SELECTTAB_Btn_Start_CreateProfile_Back,
        SELECTTAB_Btn_Create_Search,
        SELECTTAB_Btn_Create_Retype,
        SELECTTAB_Btn_5M_record

    };

    /// <summary>
    /// Tab that currently holds the highlight. It changes directly in OnArcadePush and
    /// Button_Class, and through MoveButtonSelect everywhere else.
    /// </summary>
    SELECTTAB eSelect = SELECTTAB.SELECTTAB_Btn_Start_noRecord;

    [SerializeField] SelectClass selectClass;

    /// <summary>
    /// Set when the last ListSetting call got an empty list. Button_SelectPlayer then builds a new
    /// profile from the typed name instead of reading PlayerLists.
    /// </summary>
    bool checkNoList = false;

    /// <summary>
    /// Zero-based index of the last page, so a single page gives 0.
    /// </summary>
    int m_iMaxPage = 0;
    int m_iNowPage = 0;

    /// <summary>
    /// Holds one entry per Name and Class pair, keeping the highest-scoring record of each, sorted
    /// by score from highest to lowest. ListSetting rebuilds it.
    /// </summary>
    List<Define.ShooterData> PlayerLists = new List<Define.ShooterData>();
    /// <summary>
    /// Row objects for one page of the list. Each one needs children named "Class" and "Name"
    /// carrying Text components, because ListSetting looks them up by those names.
    /// </summary>
    [SerializeField] GameObject[] Btn_RecordSelect_Text;
    [SerializeField] GameObject NoResult;
    /// <summary>
    /// Rows per page, taken from the length of Btn_RecordSelect_Text in UserListing. ListSetting
    /// divides by it, so UserListing must run before the first ListSetting call.
    /// </summary>
    int ListCount = 0;

    [SerializeField]
    public GameObject btn_Class, btn_Search, btn_Right, btn_Left, btn_Start, btn_Back, btn_Create_Start, btn_Create_Back,
        btn_Back_to_infos, btn_Delete, btn_Warning_Yes, btn_Warning_No, btn_AddProfile, btn_Create, btn_Create_Retype ,btn_Start_noRecord, btn_5M_record;
    [SerializeField]
    public _InputField NameInputField;
    [Header("추가적 페이지")]
    [SerializeField]
    public PlayerInfo Playerinfo;
    [SerializeField]
    public GameObject PlayerDeleteNotice, PlayerCreate;
    [SerializeField]
    public PlayerInfo Playerinfo_Page;
    [SerializeField]
    public GameObject Playerinfo_Notice;

    [SerializeField]
    public Text Info;
    /// <summary>
    /// Highlight image that Define.ButtonSelected moves onto the focused control.
    /// </summary>
    [SerializeField]
    private GameObject Img_ButtonSelect;

    /// <summary>
    /// Resets the page to its entry state: hides the info, notice, create and delete panels, resets
    /// the class selector, snaps the page back to anchored position zero, returns to page 0,
    /// recounts the rows, and puts the highlight on the no-record start button.
    /// </summary>
    public void Initialize()
    {
        Playerinfo_Page.gameObject.SetActive(false);
        Playerinfo_Notice.gameObject.SetActive(false);
        PlayerCreate.gameObject.SetActive(false);
        Playerinfo.gameObject.SetActive(false);
        PlayerDeleteNotice.SetActive(false);
        gameObject.SetActive(true);
        selectClass.initialize();

        GetComponent<RectTransform>().anchoredPosition = Vector3.zero;

        m_iMaxPage = 0;
        m_iNowPage = 0;

        UserListing();

        MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Start_noRecord); //처음은 no user List
        
    }

    /// <summary>
    /// Clears the name field and sets ListCount from the row array before calling CheckInputField.
    /// Initialize, Btn_Back and Button_CreateUser_Back each call it, so returning to the list
    /// always empties the typed name.
    /// </summary>
    void UserListing()
    {
        NameInputField.ClearInputField();
        ListCount = Btn_RecordSelect_Text.Count();

        NameInputField.CheckInputField();
    }

    /// <summary>
    /// Builds the header label from Define.selectedTarget (0 gives "완사", 1 gives "속사") and
    /// Define.selectedRange (0 to 3 give -5M, -7M, -10M, -15M), then appends "-사용자목록". For example,
    /// target 1 and range 2 give "속사-10M-사용자목록". A value with no matching case adds nothing, so
    /// target 5 with range 0 gives "-5M-사용자목록".
    /// </summary>
    void InfoTextChange()
    {
        string info="";

        switch (Define.selectedTarget)
        {
            case 0:
                info = "완사";
                break;
            case 1:
                info = "속사";
                break;
        }
        switch (Define.selectedRange)
        {
            case 0:
                info += "-5M";
                break;
            case 1:
                info += "-7M";
                break;
            case 2:
                info += "-10M";
                break;
            case 3:
                info += "-15M";
                break;
        }
        Info.text = info + "-사용자목록";
    }

    /// <summary>
    /// Clears the UI sound flag, destroys every spawned bullet and empties Define.BulletList, then
    /// hides the page.
    /// </summary>
    public void Release()
    {
        Define.bUISound = false;

        foreach (var bullet in Define.BulletList)
        {
            Destroy(bullet);
        }
        Define.BulletList.RemoveAll(x => true);

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Handles a pointer hit at a world position. A bullet is spawned and faded out over 0.5
    /// seconds before any checks run, so every click leaves a mark even when it does nothing else.
    /// </summary>
    public void OnClickEvent(Vector3 worldpos)
    {
        var target = Define.GetUIName(worldpos);
        var bullet = Define.CreateBullet(gameObject.transform, worldpos);
        StartCoroutine(Singleton<IEnumerators>.Instance.FadeOutChildCoroutine(bullet, 0.5f, true));

        // An open class list is closed by any click, whatever the click lands on.
        if(eSelect == SELECTTAB.SELECTTAB_Btn_ClassList)
        {
            selectClass.ListingClass(false);
        }

        // While the on-screen keyboard is showing, a click only closes it. The return skips both
        // the button dispatch and the miss sound.
        if (Game_Mgr.Instance.keyboard_regist.gameObject.activeInHierarchy)
        {
            Game_Mgr.Instance.keyboard_regist.gameObject.SetActive(false);
            return;
        }

        else if (null != target)
        {
            // The branches match on name substrings and are tested in order, so a name containing
            // "Class" is caught here before any later test.
            if (target.name.Contains("Class")) //class button
            {
                // A name such as "Class_3" is split on '_' and part 1 is parsed as the class
                // index, so this example selects 3. A part that does not parse throws, and the
                // catch only logs the error.
                if (target.name.Contains("_"))
                {
                    try
                    {
                        var nameParts = target.name.Split('_');
                        selectClass.ChooseClass(int.Parse(nameParts[1]));
                        MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Class);
                    }
                    catch
                    {
                        Debug.LogError("select Player Error!");
                    }
                }
                else
                {
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Class));
                }
                return;
            }
            else if (target.name.Contains("Search")) // search button
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Search));
                return;
            }
            else if (target.name.Contains("Name_InputField")) // name input field
            {
                Button_Inputfield();
                return;
            }
            else if (target.name.Equals("Btn_Back")) //back
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Back));
                return;
            }
            else if (target.name.Equals("Back"))
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Create_Back));
                return;
            }
            else if (target.name.Contains("Left_Page")) //Left
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Left));
                return;
            }
            else if (target.name.Contains("Right_Page")) //Right
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Right));
                return;
            }
            else if (target.name.Contains("PlayerData")) // PlayerData
            {
                // A row name such as "PlayerData_2" is split on '_' and part 1 picks
                // Btn_RecordSelect_Text[2].
                if (target.name.Contains("PlayerData"))
                {
                    var nameParts = target.name.Split('_');
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(Btn_RecordSelect_Text[int.Parse(nameParts[1])]));
                }
                return;
            }
            else if (target.name.Contains("Btn_Start")) //Start
            {
                // A disabled start button swallows the click and returns, so no miss sound plays.
                // An enabled one falls through to the sound check below.
                if (!target.GetComponent<Button>().interactable)
                    return;
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(target));
            }
            else if (target.name.Contains("Back_to_infos"))
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Back_to_infos));
            }
            else if (target.name.Contains("Delete"))
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Delete));
            }
            else if (target.name.Contains("Warning_Yes"))
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Warning_Yes));
            }
            else if (target.name.Contains("Warning_No"))
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Warning_No));
            }
            else if (target.name.Contains("btn_AddProfile"))
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_AddProfile));
            }
            else if (target.name.Contains("btn_Create"))
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Create));
            }
            else if (target.name.Equals("Btn_5M_record"))
            {
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_5M_record));
                return;
            }
        }
        // Reached by a null target, an unmatched name, and the branches without a return. The miss
        // sound plays unless Define.bUISound is already set, in which case the flag is cleared
        // instead.
        if (!Define.bUISound)
            SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_MISS);
        else
            Define.bUISound = false;
    }

    /// <summary>
    /// Keypad handler: "U", "D", "L" and "R" move eSelect through a fixed grid of controls, and "S"
    /// presses the control under the highlight. Any other string changes nothing, but the highlight
    /// is still redrawn.
    /// </summary>
    public void OnArcadePush(string keys)
    {
        // Set when the class list consumes an up or down key, so the highlight redraw at the end
        // is skipped while the list scrolls.
        bool classFlag = false;

        if (keys == "U")
        {
            switch (eSelect)
            {
                case SELECTTAB.SELECTTAB_Back:
                case SELECTTAB.SELECTTAB_Btn_Start_noRecord:

                    // The rows are scanned from last to first. If three rows are visible, the
                    // first active one found is index 2, so eSelect becomes
                    // SELECTTAB_Btn_RecordList_2.
                    bool noRowShown = true;
                    // Up from the bottom buttons lands on the last visible row. If no row is
                    // active, it lands on the add-profile button.
                    for (int i = Btn_RecordSelect_Text.Count() - 1; i >= 0; i--)
                    {
                        if (Btn_RecordSelect_Text[i].activeInHierarchy)
                        {
                            eSelect = (SELECTTAB)i;
                            noRowShown = false;
                            break;
                        }
                    }

                    if (noRowShown)
                    {
                        eSelect = SELECTTAB.SELECTTAB_Btn_AddProfile;
                    }
                    break;
                case SELECTTAB.SELECTTAB_Btn_RecordList_0:
                case SELECTTAB.SELECTTAB_Btn_Right:
                case SELECTTAB.SELECTTAB_Btn_Left:
                    eSelect = SELECTTAB.SELECTTAB_Btn_AddProfile;
                    break;
                case SELECTTAB.SELECTTAB_Btn_RecordList_1:
                case SELECTTAB.SELECTTAB_Btn_RecordList_2:
                case SELECTTAB.SELECTTAB_Btn_RecordList_3:
                case SELECTTAB.SELECTTAB_Btn_RecordList_4:
                case SELECTTAB.SELECTTAB_Btn_RecordList_5:
                case SELECTTAB.SELECTTAB_Btn_RecordList_6:
                case SELECTTAB.SELECTTAB_Btn_RecordList_7:
                    // Up from row k moves to row k-1 when that row is active. Otherwise the
                    // highlight jumps to the add-profile button.
                    if (Btn_RecordSelect_Text[(int)eSelect - 1].activeInHierarchy)
                    {
                        eSelect = eSelect - 1;
                    }
                    else
                    {
                        eSelect = SELECTTAB.SELECTTAB_Btn_AddProfile;
                    }
                    break;
                // Up from the add-profile button wraps to the no-record start button at the
                // bottom.
                case SELECTTAB.SELECTTAB_Btn_AddProfile:
                    eSelect = SELECTTAB.SELECTTAB_Btn_Start_noRecord;
                    break;


                case SELECTTAB.SELECTTAB_Btn_ClassList:
                    classFlag = true;
                    selectClass.GetKey_U();
                    break;

                // On the create panel the retype button sits between the name field and the bottom
                // buttons, but it is only a stop while it is active.
                case SELECTTAB.SELECTTAB_Btn_AddProfile_Start:
                case SELECTTAB.SELECTTAB_Btn_Start_CreateProfile_Back:
                    if (btn_Create_Retype.gameObject.activeInHierarchy)
                    {
                        eSelect = SELECTTAB.SELECTTAB_Btn_Create_Retype;
                    }
                    else
                    {
                        eSelect = SELECTTAB.SELECTTAB_Btn_Name_InputField;
                    }

                    break;
                case SELECTTAB.SELECTTAB_Btn_Create_Retype:
                    eSelect = SELECTTAB.SELECTTAB_Btn_Name_InputField;

                    break;
                default:
                    break;
            }
        }
        else if (keys == "D")
        {
            switch (eSelect)
            {
                // Down from the top controls enters the list at row 0 when it is shown. With no
                // rows, the highlight drops straight to Back.
                case SELECTTAB.SELECTTAB_Btn_Search:
                case SELECTTAB.SELECTTAB_Btn_AddProfile:
                    if (Btn_RecordSelect_Text[0].activeInHierarchy)
                    {
                        eSelect = SELECTTAB.SELECTTAB_Btn_RecordList_0;
                    }
                    else
                    {
                        eSelect = SELECTTAB.SELECTTAB_Back;
                    }
                    break;
                case SELECTTAB.SELECTTAB_Btn_RecordList_0:
                case SELECTTAB.SELECTTAB_Btn_RecordList_1:
                case SELECTTAB.SELECTTAB_Btn_RecordList_2:
                case SELECTTAB.SELECTTAB_Btn_RecordList_3:
                case SELECTTAB.SELECTTAB_Btn_RecordList_4:
                case SELECTTAB.SELECTTAB_Btn_RecordList_5:
                case SELECTTAB.SELECTTAB_Btn_RecordList_6:
                    // Rows 0 to 6 step down to the next row while it is active. The last visible
                    // row drops to the no-record start button, and row 7 always does, since no row
                    // follows it.
                    if (Btn_RecordSelect_Text[(int)eSelect + 1].activeInHierarchy)
                    {
                        eSelect = eSelect + 1;
                    }
                    else
                    {
                        eSelect = SELECTTAB.SELECTTAB_Btn_Start_noRecord;
                    }
                    break;
                case SELECTTAB.SELECTTAB_Btn_RecordList_7:
                case SELECTTAB.SELECTTAB_Btn_Right:
                case SELECTTAB.SELECTTAB_Btn_Left:
                    eSelect = SELECTTAB.SELECTTAB_Btn_Start_noRecord;
                    break;
                // Down from the bottom buttons wraps to the add-profile button.
                case SELECTTAB.SELECTTAB_Back:
                case SELECTTAB.SELECTTAB_Btn_Start_noRecord:
                    eSelect = SELECTTAB.SELECTTAB_Btn_AddProfile;
                    break;


                case SELECTTAB.SELECTTAB_Btn_ClassList:
                    classFlag = true;
                    eSelect = SELECTTAB.SELECTTAB_Btn_ClassList;
                    selectClass.GetKey_D();
                    break;

                // Down from the name field or the create button goes to retype if it is showing,
                // otherwise to the create panel's start button.
                case SELECTTAB.SELECTTAB_Btn_Name_InputField:
                case SELECTTAB.SELECTTAB_Btn_Create:
                    if (btn_Create_Retype.gameObject.activeInHierarchy)
                    {
                        eSelect = SELECTTAB.SELECTTAB_Btn_Create_Retype;
                    }
                    else
                    {
                        eSelect = SELECTTAB.SELECTTAB_Btn_AddProfile_Start;
                    }

                    break;
                case SELECTTAB.SELECTTAB_Btn_Create_Retype:
                    eSelect = SELECTTAB.SELECTTAB_Btn_AddProfile_Start;

                    break;



                default:
                    break;
            }
        }
        else if (keys == "L")
        {
            switch (eSelect)
            {
                // Left from the right arrow goes to row 0 when it is shown, otherwise to Back.
                case SELECTTAB.SELECTTAB_Btn_Right:
                    if (Btn_RecordSelect_Text[0].activeInHierarchy)
                    {
                        eSelect = SELECTTAB.SELECTTAB_Btn_RecordList_0;
                    }

                    else
                    {
                        eSelect = SELECTTAB.SELECTTAB_Back;

                    }
                    break;
                // The bottom bar runs Back, no-record start, 5M record from left to right. Left
                // and right step along it without wrapping.
                case SELECTTAB.SELECTTAB_Btn_Start_noRecord:
                    eSelect = SELECTTAB.SELECTTAB_Back;
                    break;
                case SELECTTAB.SELECTTAB_Btn_5M_record:
                    eSelect = SELECTTAB.SELECTTAB_Btn_Start_noRecord;
                    break;

                case SELECTTAB.SELECTTAB_Btn_RecordList_0:
                case SELECTTAB.SELECTTAB_Btn_RecordList_1:
                case SELECTTAB.SELECTTAB_Btn_RecordList_2:
                case SELECTTAB.SELECTTAB_Btn_RecordList_3:
                case SELECTTAB.SELECTTAB_Btn_RecordList_4:
                case SELECTTAB.SELECTTAB_Btn_RecordList_5:
                case SELECTTAB.SELECTTAB_Btn_RecordList_6:
                case SELECTTAB.SELECTTAB_Btn_RecordList_7:
                    // From any row, left reaches the left arrow only while it is active. Otherwise
                    // the key is ignored.
                    if (btn_Left.activeInHierarchy)
                        eSelect = SELECTTAB.SELECTTAB_Btn_Left;
                    break;
                // Leaving the search button closes the class list before the highlight moves onto
                // the name field.
                case SELECTTAB.SELECTTAB_Btn_Search:
                    selectClass.ListingClass(false);
                    eSelect = SELECTTAB.SELECTTAB_Btn_Name_InputField;
                    break;

                // The info panel row runs Back_toInfo, Start, Delete from left to right, and the
                // warning dialog pairs YES on the left with NO on the right.
                case SELECTTAB.SELECTTAB_Delete:
                    eSelect = SELECTTAB.SELECTTAB_Btn_Start;
                    break;
                case SELECTTAB.SELECTTAB_Btn_Start:
                    eSelect = SELECTTAB.SELECTTAB_Back_toInfo;
                    break;
                case SELECTTAB.SELECTTAB_Warning_NO:
                    eSelect = SELECTTAB.SELECTTAB_Warning_YES;
                    break;

                case SELECTTAB.SELECTTAB_Btn_AddProfile_Start:
                    eSelect = SELECTTAB.SELECTTAB_Btn_Start_CreateProfile_Back;
                    break;
                case SELECTTAB.SELECTTAB_Btn_Create:
                    eSelect = SELECTTAB.SELECTTAB_Btn_Name_InputField;
                    break;

                default:
                    break;
            }
        }
        else if (keys == "R")
        {
            switch (eSelect)
            {
                // Right from the left arrow goes to row 0 when it is shown, otherwise to Back.
                case SELECTTAB.SELECTTAB_Btn_Left:
                    if (Btn_RecordSelect_Text[0].activeInHierarchy)
                    {
                        eSelect = SELECTTAB.SELECTTAB_Btn_RecordList_0;
                    }
                    else
                    {
                        eSelect = SELECTTAB.SELECTTAB_Back;
                    }
                    break;
                case SELECTTAB.SELECTTAB_Back:
                    eSelect = SELECTTAB.SELECTTAB_Btn_Start_noRecord;
                    break;
                case SELECTTAB.SELECTTAB_Btn_Start_noRecord:
                    eSelect = SELECTTAB.SELECTTAB_Btn_5M_record;
                    break;

                case SELECTTAB.SELECTTAB_Btn_RecordList_0:
                case SELECTTAB.SELECTTAB_Btn_RecordList_1:
                case SELECTTAB.SELECTTAB_Btn_RecordList_2:
                case SELECTTAB.SELECTTAB_Btn_RecordList_3:
                case SELECTTAB.SELECTTAB_Btn_RecordList_4:
                case SELECTTAB.SELECTTAB_Btn_RecordList_5:
                case SELECTTAB.SELECTTAB_Btn_RecordList_6:
                case SELECTTAB.SELECTTAB_Btn_RecordList_7:
                    // From any row, right reaches the right arrow only while it is active.
                    if (btn_Right.activeInHierarchy)
                        eSelect = SELECTTAB.SELECTTAB_Btn_Right;
                    break;
                // The header row runs class, name field, search from left to right. Moving along
                // it closes the class list.
                case SELECTTAB.SELECTTAB_Btn_Class:
                    selectClass.ListingClass(false);
                    eSelect = SELECTTAB.SELECTTAB_Btn_Name_InputField;
                    break;
                case SELECTTAB.SELECTTAB_Btn_Name_InputField:
                    selectClass.ListingClass(false);
                    eSelect = SELECTTAB.SELECTTAB_Btn_Search;
                    break;


                case SELECTTAB.SELECTTAB_Back_toInfo:
                    eSelect = SELECTTAB.SELECTTAB_Btn_Start;
                    break;
                case SELECTTAB.SELECTTAB_Btn_Start:
                    eSelect = SELECTTAB.SELECTTAB_Delete;
                    break;
                case SELECTTAB.SELECTTAB_Warning_YES:
                    eSelect = SELECTTAB.SELECTTAB_Warning_NO;
                    break;

                case SELECTTAB.SELECTTAB_Btn_Start_CreateProfile_Back:
                    eSelect = SELECTTAB.SELECTTAB_Btn_AddProfile_Start;
                    break;


                default:
                    break;
            }
        }
        else if (keys == "S")
        {
            switch (eSelect)
            {
                // Select presses the button for the current tab. Rows and most tabs go through
                // DelayButtonOnClick, while the name field opens the keyboard directly.
                case SELECTTAB.SELECTTAB_Btn_Class:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Class));
                    break;
                // Confirms the entry highlighted in the class list, then hands the highlight back
                // to the class button.
                case SELECTTAB.SELECTTAB_Btn_ClassList:
                    selectClass.ChooseClass();
                    MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Class);
                    break;
                case SELECTTAB.SELECTTAB_Btn_Name_InputField:
                    Button_Inputfield();
                    break;
                case SELECTTAB.SELECTTAB_Btn_Search:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Search));
                    break;
                case SELECTTAB.SELECTTAB_Back:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Back));
                    break;
                case SELECTTAB.SELECTTAB_Btn_Start_noRecord:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Start_noRecord));
                    break;
                case SELECTTAB.SELECTTAB_Btn_5M_record:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_5M_record));
                    break;
                case SELECTTAB.SELECTTAB_Btn_Left:
                     StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Left));
                    break;
                case SELECTTAB.SELECTTAB_Btn_Right:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Right));
                    break;
                case SELECTTAB.SELECTTAB_Btn_RecordList_0:
                case SELECTTAB.SELECTTAB_Btn_RecordList_1:
                case SELECTTAB.SELECTTAB_Btn_RecordList_2:
                case SELECTTAB.SELECTTAB_Btn_RecordList_3:
                case SELECTTAB.SELECTTAB_Btn_RecordList_4:
                case SELECTTAB.SELECTTAB_Btn_RecordList_5:
                case SELECTTAB.SELECTTAB_Btn_RecordList_6:
                case SELECTTAB.SELECTTAB_Btn_RecordList_7:
                    // eSelect is a row tab here, so its int value is the row index.
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(Btn_RecordSelect_Text[(int)eSelect]));
                    break;
                case SELECTTAB.SELECTTAB_Back_toInfo:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Back_to_infos));
                    break;
                case SELECTTAB.SELECTTAB_Btn_Start:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Start));
                    break;
                case SELECTTAB.SELECTTAB_Delete:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Delete));
                    break;
                case SELECTTAB.SELECTTAB_Warning_YES:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Warning_Yes));
                    break;
                case SELECTTAB.SELECTTAB_Warning_NO:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Warning_No));
                    break;

                case SELECTTAB.SELECTTAB_Btn_AddProfile:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_AddProfile));
                    break;
                case SELECTTAB.SELECTTAB_Btn_AddProfile_Start:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Create_Start));
                    break;
                case SELECTTAB.SELECTTAB_Btn_Start_CreateProfile_Back:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Create_Back));
                    break;
                case SELECTTAB.SELECTTAB_Btn_Create:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Create));
                    break;
                case SELECTTAB.SELECTTAB_Btn_Create_Retype:
                    StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(btn_Create_Retype));
                    break;
                default:
                    break;
            }
        }

        // Runs after every key except up or down on the class list, including keys that changed
        // nothing, so the highlight is always redrawn for the current tab.
        if (!classFlag)
        {
            MoveSelectTab();
        }
    }

    /// <summary>
    /// Maps eSelect to its control object and moves the highlight there through
    /// Define.ButtonSelected. SELECTTAB_Btn_ClassList and SELECTTAB_Start have no case, so for them
    /// the highlight stays where it was.
    /// </summary>
    public void MoveSelectTab()
    {
        switch (eSelect)
        {
            case SELECTTAB.SELECTTAB_Btn_Class:
                Define.ButtonSelected(Img_ButtonSelect, btn_Class,12,12);
                break;
            case SELECTTAB.SELECTTAB_Btn_Name_InputField:
                Define.ButtonSelected(Img_ButtonSelect, NameInputField.gameObject,12,12);
                break;
            case SELECTTAB.SELECTTAB_Btn_Search:
                Define.ButtonSelected(Img_ButtonSelect, btn_Search,12,12);
                break;
            case SELECTTAB.SELECTTAB_Back:
                Define.ButtonSelected(Img_ButtonSelect, btn_Back,12,12);
                break;
            case SELECTTAB.SELECTTAB_Btn_Start_noRecord:
                Define.ButtonSelected(Img_ButtonSelect, btn_Start_noRecord,12,12);
                break;
            case SELECTTAB.SELECTTAB_Btn_5M_record:
                Define.ButtonSelected(Img_ButtonSelect, btn_5M_record,12,12);
                break;
            case SELECTTAB.SELECTTAB_Btn_Left:
                Define.ButtonSelected(Img_ButtonSelect, btn_Left,12,12);
                break;
            case SELECTTAB.SELECTTAB_Btn_Right:
                Define.ButtonSelected(Img_ButtonSelect, btn_Right,12,12);
                break;

            case SELECTTAB.SELECTTAB_Btn_RecordList_0:
            case SELECTTAB.SELECTTAB_Btn_RecordList_1:
            case SELECTTAB.SELECTTAB_Btn_RecordList_2:
            case SELECTTAB.SELECTTAB_Btn_RecordList_3:
            case SELECTTAB.SELECTTAB_Btn_RecordList_4:
            case SELECTTAB.SELECTTAB_Btn_RecordList_5:
            case SELECTTAB.SELECTTAB_Btn_RecordList_6:
            case SELECTTAB.SELECTTAB_Btn_RecordList_7:
                // Row tabs map straight to the row object with the same index.
                Define.ButtonSelected(Img_ButtonSelect, Btn_RecordSelect_Text[(int)eSelect],12,12);
                break;

            case SELECTTAB.SELECTTAB_Back_toInfo:
                Define.ButtonSelected(Img_ButtonSelect, btn_Back_to_infos,12,12);
                break;
            case SELECTTAB.SELECTTAB_Btn_Start:
                Define.ButtonSelected(Img_ButtonSelect, btn_Start,12,12);
                break;
            case SELECTTAB.SELECTTAB_Delete:
                Define.ButtonSelected(Img_ButtonSelect, btn_Delete,12,12);
                break;
            case SELECTTAB.SELECTTAB_Warning_YES:
                Define.ButtonSelected(Img_ButtonSelect, btn_Warning_Yes,12,12);
                break;
            case SELECTTAB.SELECTTAB_Warning_NO:
                Define.ButtonSelected(Img_ButtonSelect, btn_Warning_No,12,12);
                break;

            case SELECTTAB.SELECTTAB_Btn_AddProfile:
                Define.ButtonSelected(Img_ButtonSelect, btn_AddProfile,12,12);
                break;
            case SELECTTAB.SELECTTAB_Btn_AddProfile_Start:
                Define.ButtonSelected(Img_ButtonSelect, btn_Create_Start,12,12);
                break;
            case SELECTTAB.SELECTTAB_Btn_Start_CreateProfile_Back:
                Define.ButtonSelected(Img_ButtonSelect, btn_Create_Back,12,12);
                break;
            case SELECTTAB.SELECTTAB_Btn_Create:
                Define.ButtonSelected(Img_ButtonSelect, btn_Create,12,12);
                break;
            case SELECTTAB.SELECTTAB_Btn_Create_Retype:
                Define.ButtonSelected(Img_ButtonSelect, btn_Create_Retype,12,12);
                break;

            default:
                break;
        }

    }

    /// <summary>
    /// Hides every row, rebuilds PlayerLists, and shows the rows for m_iNowPage. With records, it
    /// recomputes the page count and clamps the current page. With none, it shows the NoResult
    /// object, resets paging and sets checkNoList.
    /// </summary>
    void ListSetting(List<Define.ShooterData> shooterDatas)
    {
        foreach (var row in Btn_RecordSelect_Text)
        {
            row.SetActive(false);
        }

        // Records are grouped by Name and Class, the top score of each group is kept, and the
        // survivors are sorted by score. For example, A/class 1 at 50 and 80 plus B/class 1 at 60
        // give A 80, then B 60.
        PlayerLists = shooterDatas.GroupBy(x => new {
            x.Name, 
            x.Class
        })
        .Select(g => g
        .OrderByDescending(x => x.Score)
        .First())
        .OrderByDescending(x => x.Score).ToList();

        NoResult.SetActive(false);
        checkNoList = false;
        if (PlayerLists.Count != 0)
        {
            // Last page index is Count / ListCount, minus one when the division is exact. With 8
            // rows per page, 17 records give 2 (pages 0 to 2, the last holding one record), while
            // 16 records give 1.
            m_iMaxPage = PlayerLists.Count / ListCount;

            if (PlayerLists.Count != 0 && PlayerLists.Count % (ListCount) == 0)
            {
                m_iMaxPage--;
            }
            else
            {
                m_iMaxPage = m_iMaxPage;
            }

            // When the list has shrunk so that the current page no longer exists, the page is
            // pulled back to the last one and the right arrow is hidden. A highlight left on that
            // arrow moves to the left arrow.
            if (m_iNowPage > m_iMaxPage)
            {
                m_iNowPage = m_iMaxPage;
                btn_Right.SetActive(false);

                if (eSelect == SELECTTAB.SELECTTAB_Btn_Right && !btn_Right.activeSelf)
                {
                    MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Left);
                }
            }

            // Row i shows record i + m_iNowPage * ListCount. On page 2 of 17 records with 8 rows
            // per page, row 0 shows index 16 and row 1 stops the loop, because 17 reaches Count.
            for (int i = 0; i < PlayerLists.Count; i++)
            {
                if (ListCount == i)
                    break;
                if (i + m_iNowPage * ListCount >= PlayerLists.Count)
                    break;

                Btn_RecordSelect_Text[i].SetActive(true);
                Btn_RecordSelect_Text[i].transform.Find("Class").GetComponent<Text>().text = Define.PoliceClassSetting2(PlayerLists[i + m_iNowPage * ListCount].Class);
                Btn_RecordSelect_Text[i].transform.Find("Name").GetComponent<Text>().text = PlayerLists[i + m_iNowPage * ListCount].Name;
            }
        }
        else
        {
            // With no records, both arrows are hidden and the page is reset to 0.
            NoResult.SetActive(true);

            m_iMaxPage = 0;
            m_iNowPage = 0;
            btn_Left.SetActive(false);
            btn_Right.SetActive(false);
            Btn_RecordSelect_Text[0].SetActive(false);
            checkNoList = true;

            // When a name has been typed, row 0 is reused as a confirm entry. Pressing it reaches
            // Button_SelectPlayer, which builds a new profile because checkNoList is set.
            if (false == string.IsNullOrEmpty(NameInputField.InputText()))
            {
                Btn_RecordSelect_Text[0].SetActive(true);
                Btn_RecordSelect_Text[0].transform.Find("Class").GetComponent<Text>().text = "";
                Btn_RecordSelect_Text[0].transform.Find("Name").GetComponent<Text>().text = "Confirm name & start\n<color=grey>위의 이름으로 등록/플레이 하기</color>";
            }

            // The highlight goes to row 0 whether or not that row was just shown.
            MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_RecordList_0);

        }
    }

    /// <summary>
    /// Given any entries, it treats the name as already taken: it disables the create panel's start
    /// button, shows the notice and moves to retype. Given an empty list, it builds a fresh score-0
    /// profile from the selected class and typed name and shows it on the info page.
    /// </summary>
    public void CreateProfile(List<Define.ShooterData> shooterDatas)
    {
        if (shooterDatas.Count > 0)
        {
            btn_Create_Start.GetComponent<Button>().interactable = false;
            Playerinfo_Page.gameObject.SetActive(false);
            Playerinfo_Notice.gameObject.SetActive(true);
            MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Create_Retype);
            return;
        }

        Playerinfo_Notice.gameObject.SetActive(false);

        // With an empty list, ListSetting takes its no-record branch and moves the highlight to
        // row 0. The MoveButtonSelect at the end of this method overrides that, so it has to stay
        // last.
        ListSetting(shooterDatas);
        Define.shooterData = new Define.ShooterData()
        {
            Class = Define.selectedClass,
            Name = NameInputField.InputText(),
            Score = 0
        };

        Playerinfo_Page.ActivePage(Define.GetPlayDatas(0, 0), Define.shooterData);
        Define.ClearBullet();
        Playerinfo_Page.gameObject.SetActive(true);
        btn_Create_Start.GetComponent<Button>().interactable = true;
        MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_AddProfile_Start);
        Debug.Log("active Create profile");
    }

    /// <summary>
    /// Re-renders the current page, then sets arrow visibility from the page position: Left shows
    /// only after page 0, and Right shows only before m_iMaxPage. For example, with m_iMaxPage 2,
    /// page 0 shows only Right, page 1 shows both, and page 2 shows only Left.
    /// </summary>
    public void PageMove(List<Define.ShooterData> shooterDatas)
    {
        ListSetting(shooterDatas);

        if (m_iNowPage == 0)
        {
            btn_Left.SetActive(false);
            if (m_iNowPage < m_iMaxPage && PlayerLists.Count != ListCount)
            {
                btn_Right.SetActive(true);
            }
        }
        else if (0 < m_iNowPage)
        {
            btn_Left.SetActive(true);
            if(m_iNowPage == m_iMaxPage)
            {
                btn_Right.SetActive(false);
            }
        }
        if (m_iNowPage < m_iMaxPage)
        {
            btn_Right.SetActive(true);
            if (m_iNowPage == 0)
            {
                btn_Left.SetActive(false);
            }
        }
        else if (m_iNowPage == m_iMaxPage)
        {
            btn_Right.SetActive(false);
            if(0 < m_iNowPage)
            {
                btn_Left.SetActive(true);
            }
        }

        // When the highlighted arrow has just been hidden, the highlight moves to the other arrow
        // if it is showing, otherwise to Back.
        if (eSelect == SELECTTAB.SELECTTAB_Btn_Left && !btn_Left.activeSelf)
        {
            if (btn_Right.activeInHierarchy)
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Right);
            }
            else
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Back);
            }
        }
        else if (eSelect == SELECTTAB.SELECTTAB_Btn_Right && !btn_Right.activeSelf)
        {
            if (btn_Left.activeInHierarchy)
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Left);
            }
            else
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Back);
            }
        }
    }

    /// <summary>
    /// Builds the profile for the chosen row and opens the player info panel with the highlight on
    /// Start. It reads eSelect as the row index, so eSelect must be a row tab when this runs.
    /// </summary>
    public void Button_SelectPlayer() //user select button
    {
        if (checkNoList)
        {
            Define.shooterData = new Define.ShooterData()
            {
                Class = Define.selectedClass,
                Name = NameInputField.InputText(),
                Score = 0
            };
        }
        else
        {
            // Index is row plus page offset. Row 3 on page 1 with 8 rows per page reads
            // PlayerLists[11]. A deep copy is stored, so later edits to Define.shooterData leave
            // PlayerLists unchanged.
            Define.shooterData = PlayerLists[(int)eSelect + m_iNowPage * ListCount].DeepCopy();

        }
        Playerinfo.ActivePage(Define.GetPlayDatas(0, 0), Define.shooterData);

        foreach (var bullet in Define.BulletList)
        {
            Destroy(bullet);
        }
        Define.BulletList.RemoveAll(x => true);

        Playerinfo.gameObject.SetActive(true);
        MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Start);
    }

    /// <summary>
    /// Keeps the current Define.shooterData and requests the move to page 3.
    /// </summary>
    public void Button_Start() //start
    {
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE3;
    }

    /// <summary>
    /// Clears the chosen profile before requesting page 3, so the next page receives no player
    /// record.
    /// </summary>
    public void Button_Start_noRecord() //Start(no Record)
    {
        Define.shooterData = null;
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE3;
    }

    /// <summary>
    /// Opens the delete confirmation with NO highlighted by default, then clears bullets.
    /// </summary>
    public void Button_Delete() //user delete
    {
        PlayerDeleteNotice.SetActive(true);
        MoveButtonSelect((int)SELECTTAB.SELECTTAB_Warning_NO);
        foreach (var bullet in Define.BulletList)
        {
            Destroy(bullet);
        }
        Define.BulletList.RemoveAll(x => true);

    }

    /// <summary>
    /// With the player info panel open, Back closes it and returns to the list with the name field
    /// cleared. Otherwise it leaves this page for page 1.
    /// </summary>
    public void Btn_Back() // back button
    {
        if (Playerinfo.gameObject.activeInHierarchy)
        {
            Playerinfo.gameObject.SetActive(false);
            MoveButtonSelect((int)SELECTTAB.SELECTTAB_Back);
            UserListing();
        }
        else
        {
            Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
        }
    }

    /// <summary>
    /// Removes every record in Define.ShooterList_0_5m whose Name and Class match the current
    /// profile, saves all play data, and then goes back exactly as Btn_Back does.
    /// </summary>
    public void Button_Warning_Yes() // user delete
    {
        string userName = Define.shooterData.Name;
        int classe = Define.shooterData.Class;
        Define.ShooterList_0_5m.RemoveAll(s => s.Name.Equals(userName) && s.Class == classe);
        Define.SaveAllPlayData();

        foreach (var bullet in Define.BulletList)
        {
            Destroy(bullet);
        }
        Define.BulletList.RemoveAll(x => true);

        PlayerDeleteNotice.SetActive(false);
        Btn_Back();
    }

    /// <summary>
    /// Cancels the delete and returns the highlight to the info panel's Start button.
    /// </summary>
    public void Button_Warning_No()
    {
        PlayerDeleteNotice.SetActive(false);
        MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Start);
        foreach (var bullet in Define.BulletList)
        {
            Destroy(bullet);
        }
        Define.BulletList.RemoveAll(x => true);
    }

    /// <summary>
    /// The page index changes before PageMove, which re-runs ListSetting on the already grouped
    /// PlayerLists. ListSetting pulls an index past the end back to the last page, while page 0 is
    /// protected only by the left arrow being hidden there.
    /// </summary>
    public void Button_Left_Page()
    {
        m_iNowPage--;
        PageMove(PlayerLists);
    }
    public void Button_Right_Page()
    {
        m_iNowPage++;
        PageMove(PlayerLists);
    }

    /// <summary>
    /// Search and create share one input-field check. Its result comes back through other calls,
    /// such as PageMove or CreateProfile.
    /// </summary>
    public void Button_Search()
    {
        NameInputField.CheckInputField_page5_Search();
    }

    public void Button_Create()
    {
        NameInputField.CheckInputField_page5_Search();
    }

    /// <summary>
    /// Opens the class list and sets eSelect to the list tab without redrawing, so the highlight
    /// stays on the class button while the list takes up and down keys.
    /// </summary>
    public void Button_Class()
    {
        eSelect = SELECTTAB.SELECTTAB_Btn_ClassList;
        selectClass.ListingClass(true);
    }

    /// <summary>
    /// Shows the on-screen keyboard. OnClickEvent then uses the keyboard's visibility to make the
    /// next click only close it.
    /// </summary>
    public void Button_Inputfield()
    {
        Game_Mgr.Instance.keyboard_regist.gameObject.SetActive(true);
        MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Name_InputField);
    }

    public void Button_Retype()
    {
        Button_Inputfield();
    }

    /// <summary>
    /// Opens the create panel with its start button disabled, so a profile cannot be started until
    /// CreateProfile accepts a name. The keyboard opens right away with the highlight on the name
    /// field.
    /// </summary>
    public void Button_AddUser() //user add
    {
        PlayerCreate.gameObject.SetActive(true);

        foreach (var bullet in Define.BulletList)
        {
            Destroy(bullet);
        }
        Define.BulletList.RemoveAll(x => true);

        btn_Create_Start.GetComponent<Button>().interactable = false;
        Game_Mgr.Instance.keyboard_regist.gameObject.SetActive(true);
        Game_Mgr.Instance.keyboard_regist.gameObject.SetActive(true);
        MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Name_InputField);
    }

    /// <summary>
    /// Leaves the create panel: clears the name, hides the create, info and notice panels, and
    /// returns the highlight to the no-record start button.
    /// </summary>
    public void Button_CreateUser_Back()
    {
        UserListing();
        Playerinfo_Page.gameObject.SetActive(false);
        Playerinfo_Notice.gameObject.SetActive(false);
        PlayerCreate.gameObject.SetActive(false);
        MoveButtonSelect((int)SELECTTAB.SELECTTAB_Btn_Start_noRecord);
    }

    /// <summary>
    /// Casts the int to SELECTTAB without a range check and redraws the highlight. A value with no
    /// case in MoveSelectTab leaves the highlight where it was.
    /// </summary>
    public void MoveButtonSelect(int iSelectTab)
    {
        eSelect = (SELECTTAB)iSelectTab;
        MoveSelectTab();

    }

    /// <summary>
    /// Requests the 5M record page.
    /// </summary>
    public void SelectTargetRange5M_Record()
    {
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE4_RECORD;
    }
}
