/*
 * Drives the in-round dialog: it waits for a target range choice, plays the standby sequence,
 * shows the Clear/Stop results and routes touch or arcade-key input to its buttons. DialogSetting
 * hides every sub-panel, shows the dialog and lets DialogActive pick a path from
 * Define.eNowGameState and Define.eDialogMessage. The Continue and Ready paths poll the shared
 * Define flags bTargetSet and bBtnReadyActive once per frame. Ready, or a press on the ready
 * button, leads to DelayStandBy, which fires Page3_startHandler and then calls Release. Clear,
 * Stop and Message fade in the background; End then either returns home or saves play data and
 * shows the Retry/Home result panel. eSelect holds the highlighted button, and touch clicks,
 * arcade keys and the coroutines all share it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Dialog_Page : MonoBehaviour
{
    GameObject Target;

    /// <summary>
    /// Highlight positions for the selection image. MoveButtonSelect receives them as ints, so
    /// their order fixes the numbers: NONE 0, Ready 1, NotReady 2, Home 3, Retry 4, Target_Check 5,
    /// CP 6.
    /// </summary>
    enum SELECTTAB
    {
        SELECTTAB_NONE,
        SELECTTAB_Ready,
        SELECTTAB_NotReady,
        SELECTTAB_Home,
        SELECTTAB_Retry,
        SELECTTAB_Target_Check,
        SELECTTAB_CP
        
    }
    /// <summary>
    /// Button currently highlighted. While it is NONE, the arcade S key triggers nothing. Release,
    /// DelayStart, CountDown and Button_ImReady all set it to NONE before or during standby.
    /// </summary>
    SELECTTAB eSelect = SELECTTAB.SELECTTAB_Ready;

    [SerializeField]
    Camera camera;
    [SerializeField]
    GameObject Fade_Background;
    [SerializeField]
    GameObject Timer;
    //rangeobj
    [SerializeField]
    GameObject Target0;
    [SerializeField]
    GameObject Target1;

    [SerializeField]
    GameObject BackGround;
    [SerializeField]
    GameObject ManualText;
    [SerializeField]
    GameObject Text_StandBy;

    //button
    [SerializeField]
    GameObject Btn_Ready;
    [SerializeField]
    GameObject Btn_NotReady;
    [SerializeField]
    GameObject Btn_Home;
    [SerializeField]
    GameObject Btn_Retry;
    [SerializeField]
    GameObject Btn_TargetCheck;
    //UI 버튼들이 있는 곳하나로 대표임. Set, Clear, Stop, Message
    [SerializeField]
    GameObject UI_Range_Select;
    [SerializeField]
    GameObject UI_Ready;
    [SerializeField]
    GameObject UI_Result;

    //이미지 버튼 선택
    [SerializeField]
    GameObject Img_ButtonSelect;

    //페이지3 시작 이벤트
    public event System.Action Page3_startHandler;    //페이지 시작 시 이벤트

    /// <summary>
    /// Handles to the running DelayStart and DelayStandBy coroutines. Each is stopped before it is
    /// restarted, so at most one of each runs through these fields, and StopDelayPlay can cancel
    /// both.
    /// </summary>
    IEnumerator delayStart;
    IEnumerator delayStandby;
    

    #region 다이얼로그 셋팅
    //주의! 페이지2에서 켜진 다이얼로그 이므로, 페이지1에서 바로 불러오지 말것! 페이지 2를 거쳐야함
    //1페이지에서의 다이얼로그는 TMP_Dialog 를 참고할것. 필요하면 합칠 수도 있음.
    public void DialogSetting()
    {
        // All panels and the highlight start hidden, so each DialogActive path shows only what it
        // needs.
        UI_Result.SetActive(false); //Clear, Stop, Message
        UI_Range_Select.SetActive(false);   //Target set
        UI_Ready.SetActive(false);  //OK, NG
        Img_ButtonSelect.SetActive(false);
        gameObject.SetActive(true);
        // Resets the panel to its anchor origin. The object is activated before DialogActive
        // because Unity refuses StartCoroutine on an inactive object.
        this.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        DialogActive();
    }


    /// <summary>
    /// Tears the dialog down. It lowers the score board and destroys every bullet in
    /// Define.BulletList. It rewinds the standby text animator so the text replays from the start
    /// next time. It clears the selection so S presses are ignored, then deactivates the object,
    /// which also stops every coroutine running on it.
    /// </summary>
    public void Release()
    {
        Define.bUISound = false;    //버튼 눌렀는대, 움직이지 않은 이유는 해당 버튼이 선택되어있기에 그러한 이유.
        Singleton<Score_Move>.Instance.ScoreBoardDown();
        foreach (GameObject Bullet in Define.BulletList)
        {
            Destroy(Bullet);
        }
        // A predicate that is always true empties the shared list after its objects were
        // destroyed, so the list holds no destroyed references afterwards.
        Define.BulletList.RemoveAll(x => true);
        ManualText.SetActive(false);
        Text_StandBy.GetComponent<Animator>().Rebind();
        Text_StandBy.SetActive(false);
        eSelect = SELECTTAB.SELECTTAB_NONE;
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// DIalog 타입에 맞게 활성화
    /// </summary>
    private void DialogActive()
    {
        // Only the two play states produce dialog content. In any other state the panel stays
        // active with every sub-panel hidden.
        switch (Define.eNowGameState)
        {
            case Define.GAMESTATE.GAMESTATE_PAGE3:
            case Define.GAMESTATE.GAMESTATE_MATCHMAKING_PLAY:
                
                // Continue and Ready start their own coroutines and return early. Clear, Stop and
                // Message break out to ManualMessage, and any other message returns without
                // showing anything.
                switch (Define.eDialogMessage)
                {
                    //Dialog_Set_Continue
                    case Define.DIALOG_MESSAGE.DIALOG_Continue:
                        // Continue waits for a range choice, then shows the ready panel with Ready
                        // highlighted.
                        Game_Mgr.Instance.SlideMenu.Release();
                        StartCoroutine(DelayUIset());
                        MoveButtonSelect((int)SELECTTAB.SELECTTAB_Ready);
                        return;
                    //Dialog_Set_Start
                    case Define.DIALOG_MESSAGE.DIALOG_Ready:
                        // Ready removes leftover bullets. Any earlier DelayStart is stopped before
                        // a new one starts, so two pollers never race over the same
                        // Define.bTargetSet.
                        Game_Mgr.Instance.SlideMenu.Release();
                        foreach (GameObject Bullet in Define.BulletList)
                        {
                            Destroy(Bullet);
                        }
                        Define.BulletList.RemoveAll(x => true);
                        foreach (GameObject Bullet in Define.BulletList)
                        {
                            Destroy(Bullet);
                        }
                        Define.BulletList.RemoveAll(x => true);
                        if (delayStart != null)
                        {
                            StopCoroutine(delayStart);
                            delayStart = null;
                        }
                        delayStart = DelayStart();
                        StartCoroutine(delayStart);
                        MoveButtonSelect((int)SELECTTAB.SELECTTAB_Ready);
                        return;
                    //Dialog_Clear 매뉴얼
                    case Define.DIALOG_MESSAGE.DIALOG_Clear:
                    //Dialog_Stop
                    case Define.DIALOG_MESSAGE.DIALOG_Stop:
                    //Dialog_Message
                    case Define.DIALOG_MESSAGE.DIALOG_Message:
                        break;
                    default:
                        return;
                }
                //Dialog_Set 매뉴얼
                ManualMessage();
                break;
        }
    }


    /// <summary>
    /// Polls once per frame. Each time bTargetSet is raised, the camera range is applied and the
    /// flag is consumed. The loop ends once bBtnReadyActive is set with no range pending, and then
    /// the ready buttons are shown.
    /// </summary>
    IEnumerator DelayUIset()
    {
        while(true)
        {
            if (Define.bTargetSet)//사용자의 선택 대기
            {
                Define.bTargetSet = false;
                Singleton<Target_Range_set>.Instance.Camera_Range_Set(Define.target0size[Define.selectedRange]);
            }

            yield return null;
            // The flag is checked after the yield, and not while a range is pending, so a range
            // chosen in the same frame is still applied before the loop exits.
            if (Define.bBtnReadyActive && !Define.bTargetSet)
                break;//종료
        }
        Singleton<Score_Move>.Instance.ScoreBoardUP();
        UI_Ready.SetActive(true);
        Img_ButtonSelect.SetActive(true);
    }

    /// <summary>
    /// OK 클릭시 사용되는 코루틴
    /// </summary>
    /// <returns></returns>
    IEnumerator DelayStart()
    {
        // Polls the same way as DelayUIset, but shows no ready panel: once the range is settled,
        // the flow goes straight to the standby sequence.
        while (true)
        {
            if (Define.bTargetSet)//사용자의 선택 대기
            {
                Define.bTargetSet = false;
                Singleton<Target_Range_set>.Instance.Camera_Range_Set(Define.target0size[Define.selectedRange]);
            }
            yield return null;
            if (Define.bBtnReadyActive && !Define.bTargetSet)
                break;//종료
        }
        // Clearing the flag makes the next DelayStart or DelayUIset wait for a fresh ready signal,
        // instead of exiting on its first frame.
        Define.bBtnReadyActive = false; //버튼 활성화. 
        Singleton<Score_Move>.Instance.ScoreBoardDown();
        eSelect = SELECTTAB.SELECTTAB_NONE;
        // Any standby already running is stopped, so the sequence and its Page3_startHandler call
        // happen once.
        if(delayStandby!=null)
        {
            StopCoroutine(delayStandby);
            delayStandby = null;                                        
        }
        delayStandby = DelayStandBy();
        StartCoroutine(delayStandby);
    }

    //Dialog_Message
    IEnumerator CountDown()    //Dialog_Message
    {
        // Starting at 3.9 makes the integer display hold each digit for about a second. From 3.9
        // to 3.0 it shows 3, then 2, then 1, and 0 in the last second. The loop exits on the first
        // frame where the time reaches zero or below.
        float time = 3.9f;
        Text countdown = ManualText.GetComponent<Text>();                                   
        countdown.text = "3";    //3,2,1,Start!
        ManualText.SetActive(true);
        while(true)
        {
            if (time <= 0)
                break;
            yield return null;
            time -= Time.deltaTime;
            countdown.text = ((int)time).ToString();
        }
        // Once the count ends, control passes to the same standby sequence the ready paths use.
        Singleton<Score_Move>.Instance.ScoreBoardDown();
        eSelect = SELECTTAB.SELECTTAB_NONE;
        if (delayStandby != null)
        {
            StopCoroutine(delayStandby);
            delayStandby = null;
        }
        delayStandby = DelayStandBy();
        StartCoroutine(delayStandby);
    }

    #endregion

    #region 버튼 2종 이벤트
    /// <summary>
    /// Handles a touch at a world position. A hit effect is always spawned there and faded out over
    /// 0.5 seconds; then the UI object under the point is matched by name to a button.
    /// </summary>
    public void OnClickEvent(Vector3 worldpos)
    {
        GameObject clickedUI = Define.GetUIObj(worldpos);

        GameObject Dynamite_explosion = Define.CreateBullet(this.gameObject.transform, worldpos);
        StartCoroutine(Singleton<IEnumerators>.Instance.FadeOutChildCoroutine(Dynamite_explosion, 0.5f, true));

        if (null != clickedUI)
        {
            // Names are matched by substring. 'Btn_NotReady' does not contain 'Btn_Ready', so
            // those two never both match. Each match moves the highlight, then invokes that
            // button's onClick after DelayButtonOnClick's 0.2 second delay.
            if (clickedUI.name.Contains("Btn_Ready"))
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Ready);
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(Btn_Ready));
                return;
            }
            else if(clickedUI.name.Contains("Btn_NotReady"))
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_NotReady);
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(Btn_Home)); //커질 버튼이므로 홈 버튼 선택됨
                return;
            }
            else if (clickedUI.name.Contains("Target_Check"))
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Target_Check);
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(Btn_TargetCheck));
                return;
            }
            else if (clickedUI.name.Contains("Btn_Home"))
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Home);
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(Btn_Home));
                return;
            }
            else if (clickedUI.name.Contains("Btn_Retry"))
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Retry);
                StartCoroutine(Singleton<IEnumerators>.Instance.DelayButtonOnClick(Btn_Retry));
                return;
            }
        }

        //버튼이 아닌 다른 Obj 가 클릭된경우엔 사운드 적용
        if (Define.bUISound == false)
            SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_MISS);
        else
            Define.bUISound = false;
    }
    #endregion //버튼 2종 이벤트


    #region 아케이드 이벤트
    /// <summary>
    /// 아케이드
    /// </summary>
    public void OnArcadePush(string keys)
    {
        // Keys are compared as exact strings. L and R behave the same: each toggles within the
        // current pair, Ready/NotReady on the ready panel or Home/Retry on the result panel. NONE
        // and Target_Check are left unchanged.
        if (keys == "L") //Button_NotReady
        {
            switch(eSelect)
            {
                case SELECTTAB.SELECTTAB_Retry:
                    eSelect = SELECTTAB.SELECTTAB_Home;
                    break;
                case SELECTTAB.SELECTTAB_Home:
                    eSelect = SELECTTAB.SELECTTAB_Retry;
                    break;
                case SELECTTAB.SELECTTAB_Ready:
                    eSelect = SELECTTAB.SELECTTAB_NotReady;
                    break;
                case SELECTTAB.SELECTTAB_NotReady:
                    eSelect = SELECTTAB.SELECTTAB_Ready;
                    break;
            }
        }

        if(keys == "R")        //Button_Ready
        {
            switch (eSelect)
            {
                case SELECTTAB.SELECTTAB_Retry:
                    eSelect = SELECTTAB.SELECTTAB_Home;
                    break;
                case SELECTTAB.SELECTTAB_Home:
                    eSelect = SELECTTAB.SELECTTAB_Retry;
                    break;
                case SELECTTAB.SELECTTAB_Ready:
                    eSelect = SELECTTAB.SELECTTAB_NotReady;
                    break;
                case SELECTTAB.SELECTTAB_NotReady:
                    eSelect = SELECTTAB.SELECTTAB_Ready;
                    break;
            }
        }
        
        // U climbs from either result button to Target_Check. D from Target_Check always lands on
        // Retry, whichever button U came from.
        if(keys == "U")
        {
            switch (eSelect)
            {
                case SELECTTAB.SELECTTAB_Home:
                    eSelect = SELECTTAB.SELECTTAB_Target_Check;
                    break;
                case SELECTTAB.SELECTTAB_Retry:
                    eSelect = SELECTTAB.SELECTTAB_Target_Check;
                    break;
            }
        }

        if (keys == "D")
        {
            if(eSelect == SELECTTAB.SELECTTAB_Target_Check)
            {
                eSelect = SELECTTAB.SELECTTAB_Retry;
            }                
        }

        // S triggers the highlighted button. Target_Check and CP have no action here. NONE returns
        // at once and skips the re-highlight below.
        if (keys == "S")        //Button_START
        {
            switch (eSelect)
            {
                case SELECTTAB.SELECTTAB_NONE:
                    return;
                case SELECTTAB.SELECTTAB_Ready:
                    Button_ImReady();
                    break;
                case SELECTTAB.SELECTTAB_NotReady:
                    Button_NotReady();
                    break;
                case SELECTTAB.SELECTTAB_Home:
                    Button_Home();
                    break;
                case SELECTTAB.SELECTTAB_Retry:
                    Button_TryAgain();
                    break;
            }
        }

        // Runs after every other key, so the highlight follows eSelect even when the key changed
        // nothing or the action reset it, as Button_TryAgain does.
        MoveSelectTab(); //이미지 버튼 선택시 사용하는 버튼 선택 함수
    }
    #endregion

    #region 버튼 선택
    //실질적으로 선택된 버튼에 이벤트 주기
    public void MoveSelectTab()
    {
        // Places Img_ButtonSelect on the button matching eSelect. NONE and CP match no case, so
        // the image keeps its last position.
        switch (eSelect)
        {
            case SELECTTAB.SELECTTAB_Ready:
                Define.ButtonSelected(Img_ButtonSelect, Btn_Ready, 12.0f, 12.0f);
                break;

            case SELECTTAB.SELECTTAB_NotReady:
                Define.ButtonSelected(Img_ButtonSelect, Btn_NotReady, 12.0f, 12.0f);
                break;

            case SELECTTAB.SELECTTAB_Target_Check:
                Define.ButtonSelected(Img_ButtonSelect, Btn_TargetCheck, 12.0f, 12.0f);
                break;

            case SELECTTAB.SELECTTAB_Retry:
                Define.ButtonSelected(Img_ButtonSelect, Btn_Retry, 12.0f, 12.0f);
                break;

            case SELECTTAB.SELECTTAB_Home:  //홈으로 돌아가는버튼, 현재까진 다이얼로그에 붙어있음
                Define.ButtonSelected(Img_ButtonSelect, Btn_Home, 12.0f, 12.0f);
                break;
        }
    }

    //선택된 버튼에 애니메이션 주기
    public void MoveButtonSelect(int iSelectTab)
    {
        // The int is cast straight to SELECTTAB with no range check, so callers pass enum values
        // cast to int; for example, 4 gives Retry.
        eSelect = (SELECTTAB)iSelectTab;
        MoveSelectTab();
    }
    #endregion

    #region 버튼 시작

    public void Button_NotReady()
    {
        // Lowers the score board, raises Define.bStopTimer and asks Define to start the Stop
        // dialog. In this class, the Stop message runs through ManualMessage and End to
        // Button_Home.
        Singleton<Score_Move>.Instance.ScoreBoardDown();
        Define.bStopTimer = true;
        Define.DialogStart(Define.DIALOG_MESSAGE.DIALOG_Stop);
    }

    public void Button_ImReady()
    {
        // Acts only once Define.bBtnReadyActive is set, so S or the Ready button does nothing
        // while the range is still being chosen.
        if (Define.bBtnReadyActive)
        {
	        Debug.Log("삭제 시작");
	        foreach(GameObject Bullet in Define.BulletList)
	        {
		        Destroy(Bullet);
	        }
	        Define.BulletList.RemoveAll(x => true);
	        foreach(GameObject Bullet in Define.BulletList)
	        {
		        Destroy(Bullet);
	        }
	        Debug.Log("삭제 종료");
            
            Singleton<Score_Move>.Instance.ScoreBoardDown();
	        // Clearing the selection blocks further S presses while the standby sequence runs.
	        eSelect = SELECTTAB.SELECTTAB_NONE;
	        if(delayStandby!=null)
	        {
                StopCoroutine(delayStandby);
                delayStandby = null;
	        }
	        delayStandby = DelayStandBy();
	        StartCoroutine(delayStandby);
        }
    }

    public void Button_TryAgain()
    {
        UI_Result.SetActive(false);
        UI_Ready.SetActive(false);
        Singleton<Score_Move>.Instance.ScoreBoardDown();
        Define.DialogStart(Define.DIALOG_MESSAGE.DIALOG_Ready);

        Define.bTargetSet = false;  //오케이버튼 누를 때 다시 리셋
        Define.bBtnReadyActive = false;//오케이버튼 누를 때 다시 리셋
        // Retry stays highlighted, and Target0 is set again from the previously chosen
        // Define.selectedRange, so a retry keeps the last range.
        Define.bBtnRetry = true;

        MoveButtonSelect((int)SELECTTAB.SELECTTAB_Retry);
        Singleton<Target_Range_set>.Instance.Target_Range_Set(Target0, 0, Define.selectedRange);    //타겟 사거리 조정 셋팅
    }

    public void Button_Home()
    {
        //페이지2의 위치로 만들어 놓음
        Singleton<Target_Range_set>.Instance.Target_Range_Set(Target0, 10, 132, 99);    //왼쪽 표적
        Singleton<Target_Range_set>.Instance.Target_Range_Set(Target1, 10, 132, 508);
        Singleton<Target_Range_set>.Instance.Camera_Range_Reset();
        Release();      //페이지3의 다이얼로그는 릴리스
        // Only eNewGameState is written here; this class does not act on it.
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
    }

    #endregion


   
    #region 끝날 때 이벤트
    void ManualMessage()
    {
        Img_ButtonSelect.SetActive(false);
        Text_StandBy.SetActive(false);
        ManualText.SetActive(true);
        // Clear and Stop get their words. Message keeps whatever text ManualText already holds.
        // The background fade that follows leads to End.
        switch (Define.eDialogMessage)
        {
            case Define.DIALOG_MESSAGE.DIALOG_Clear:
                ManualText.GetComponent<Text>().text = "Clear";
                break;
                
            case Define.DIALOG_MESSAGE.DIALOG_Stop:
                ManualText.GetComponent<Text>().text = "Stop";
                break;
        }
        StartCoroutine(DelayBackGroundOut());
    }
    /// <summary>
    /// 게임이 끝났을 때 실행되는 함수. 다이얼로그 매니저에 종속됨.
    /// </summary>
    void End()
    {
        // Closes and hides the slide menu before the result is handled.
        Game_Mgr.Instance.SlideMenu.Release();
        Game_Mgr.Instance.SlideMenu.gameObject.SetActive(false);
        ManualText.SetActive(false);

        // A Stop returns straight home. Any other message saves play data, then builds the result
        // panel.
        switch (Define.eDialogMessage)
        {
            case Define.DIALOG_MESSAGE.DIALOG_Stop:
                Button_Home();
                break;
            default:
                Define.SavePlayData();
                StartCoroutine(DelayTargetCheck()); 
                 break;
        }
    }

    /// <summary>
    /// Uses real-time waits, so the 0.7 and 1.0 second pauses still run when Time.timeScale is
    /// zero. It ends with the result panel shown and Retry highlighted, which is the state the
    /// arcade L/R/U/D keys expect.
    /// </summary>
    IEnumerator DelayTargetCheck()
    {
        //타겟 없애질 때까정 기다림
        yield return new WaitForSecondsRealtime(0.7f); //0.7까진 순수하게 기다리기

        Singleton<Target_Range_set>.Instance.TargetResultSetting();
        //ScoreBoard 이미 올라간 상태에서 해당 스코어보드 사이즈 불러오기
        yield return new WaitForSecondsRealtime(1.0f); //타겟 내려가길 기다리기

        Game_Mgr.Instance.page3.DynamicUISet(1, false);//페이지2도 page3의 다이얼로그 바뀐 것 확인
        Singleton<Score_Move>.Instance.ScoreBoardUP();
        UI_Result.SetActive(true);
        Img_ButtonSelect.SetActive(true);
        // Setting eSelect here keeps arcade input in step with the highlight drawn on the next
        // line.
        eSelect = SELECTTAB.SELECTTAB_Retry;
        Define.ButtonSelected(Img_ButtonSelect, Btn_Retry, 12.0f, 12.0f);
    }
    #endregion

    #region Corutine_Dialog
    /// <summary>
    /// Standby before a round. It hides every panel, waits one frame and clears the bullets. It
    /// waits 0.5 scaled seconds, plays the standby sound, waits 2.3 real seconds and beeps. Then it
    /// fires Page3_startHandler and releases the dialog.
    /// </summary>
    IEnumerator DelayStandBy()
    {
        Game_Mgr.Instance.page3.DynamicUISet(0, false);//페이지2도 page3의 다이얼로그 바뀐 것 확인
        ManualText.SetActive(false);
        Img_ButtonSelect.SetActive(false);
        UI_Range_Select.SetActive(false);
        UI_Result.SetActive(false);
        UI_Ready.SetActive(false);
        yield return null;
        Debug.Log("삭제 시작");
        foreach(GameObject Bullet in Define.BulletList)
        {
            Destroy(Bullet);
        }
        Define.BulletList.RemoveAll(x => true);
        foreach (GameObject Bullet in Define.BulletList)
        {
            Destroy(Bullet);
        }
        Debug.Log("삭제 종료");
        // WaitForSeconds follows Time.timeScale, unlike the real-time wait below.
        yield return new WaitForSeconds(0.5f);
        //원래 대기화면임
        SoundMgr.Instance.Play_Eftsound(SoundMgr.eEFT_SOUND.eEFT_SOUND_STANDBY);
        yield return new WaitForSecondsRealtime(2.3f);  //Standby == 2.3f
        SoundMgr.Instance.Play_Eftsound(SoundMgr.eEFT_SOUND.eEFT_SOUND_BEEP);
        //3페이지 시작
        //***페이지3 이벤트 호출***(페이지3 :Page3_Script 스크립트 참조, 타겟시작/표적 순차제거(공용)/표적생성(멀티))
        Page3_startHandler?.Invoke();
        // Clearing the event after one invoke means each listener fires once per round and must
        // subscribe again before the next standby.
        Page3_startHandler = null;
        Debug.Log("[EventSub] : event destroy");
        Release();  //위에것 다 할 시 페이지 off
        yield break;
    }

    /// <summary>
    /// Cancels whichever tracked coroutine is running, then releases the dialog. Release
    /// deactivates the object, which also halts untracked coroutines such as DelayUIset or
    /// DelayBackGroundOut.
    /// </summary>
    public void StopDelayPlay()
    {
        if(delayStandby!=null)
        {
            StopCoroutine(delayStandby);
            delayStandby = null;
        }
        if (delayStart != null)
        {
            StopCoroutine(delayStart);
            delayStart = null;
        }
        Release();
    }
    #endregion

    #region Corutine etc...
    //배경 <-- 천천히 내려옴
    IEnumerator DelayBackGroundOut()
    {
        // Alpha jumps to 0, then after 0.8 s rises by 1/85 (3/255) per 0.01 s step until it
        // reaches 56/255. Eighteen steps give 54/255, so the 19th step stops at 57/255. Each step
        // waits at least one frame.
        Color color = BackGround.GetComponent<Image>().color;
        color.a = 0.0f;
        BackGround.GetComponent<Image>().color = color;
        yield return new WaitForSecondsRealtime(0.8f);

        while (true)
        {
            yield return new WaitForSecondsRealtime(0.01f);
            color.a += (1 / 85f);
            BackGround.GetComponent<Image>().color = color;

            if (color.a >= (56 / 255f))
                break;
        }

        // After a further 0.5 real seconds, End decides between returning home and showing the
        // result.
        yield return new WaitForSecondsRealtime(0.5f);
        End();
        yield break;
    }

    /// <summary>
    /// Waits one scaled second, then lowers the text alpha by 1/255 per step. Each step waits at
    /// least a frame, so fully opaque text needs 255 steps. The alpha is then restored to 1 and End
    /// runs. If the object is destroyed mid-fade, the coroutine stops without calling End.
    /// </summary>
    IEnumerator FadeOutText(GameObject ObjText, float fSeconds)
    {
        //fSeconds == 내가 주고픈 시간

        yield return new WaitForSeconds(1.0f);
        float fFade = 1.0f / (255.0f * fSeconds);

        while (true)
        {
            yield return new WaitForSeconds(0.001f);
            if (ObjText == null)
                yield break;

            Color color = ObjText.GetComponent<Text>().color;
            color.a -= (1 / 255.0f);
            ObjText.GetComponent<Text>().color = color;

            if (color.a <= 0.0f)
                break;
        }
        Color color2 = ObjText.GetComponent<Text>().color;
        color2.a = 1.0f;
        ObjText.GetComponent<Text>().color = color2;
        End();
        yield break;
    }
    #endregion
    
}
