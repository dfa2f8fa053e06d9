/*
 * Runs the slide-out button panel on the right side of the screen. Define.selectedTarget picks the
 * button set: 0 shows button with Stop and CP, and any other value shows button2 with Stop2, Clear
 * and CP. eSelect records the highlighted button, and MoveSelectTab moves the highlight image onto
 * it. OnArcadePush maps the keys L, R, U, D and S to moves and actions. SlideArrow slides the
 * panel out, and AnimationPause waits for Define.bStopSlide to be cleared before sliding it back.
 * Stop and CP cancel matchmaking first when it is active.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// SlideButton
/// 화면 우측의 버튼을 관리하는 스크립트
/// </summary>
public class SlideButton : MonoBehaviour
{
    // 버튼 Enum
    enum SELECTTAB
    {
        /// <summary>
        /// The values run from 0 to 4 in this order, and MoveButtonSelect casts integers straight
        /// to them.
        /// </summary>
        SELECTTAB_SlideArrow = 0,
        SELECTTAB_Stop,
        SELECTTAB_Stop2,
        SELECTTAB_Clear,
        SELECTTAB_CP
    }

    private SELECTTAB eSelect;

    // 완사 모드에서만 표시되는 Stop버튼
    public GameObject button;

    // 속사 모드에서만 표시되는 Clear버튼
    public GameObject button2;

    // 레프트 슬라이드 버튼
    public GameObject Btn_SlideArrow;

    // 정지 버튼
    public GameObject Btn_Stop;

    // 정지 버튼
    public GameObject Btn_Stop2;

    // 탄착 제거 버튼
    public GameObject Btn_Clear;

    public GameObject Btn_CP;

    [SerializeField]
    // 각 버튼에 따른 이벤트 이미지
    private GameObject Img_ButtonSelect;

    /// <summary>
    /// 버튼 초기화
    /// </summary>    
    public void initialize()
    {
        button.SetActive(false);
        button2.SetActive(false);
        this.gameObject.SetActive(true);

        // Target 0 gets the Stop set and any other value gets the Clear set. Both are hidden first
        // so that only one shows.
        if (Define.selectedTarget == 0)
        {
            button.SetActive(true);
        }
        else
        {
            button2.SetActive(true);
        }

        eSelect = SELECTTAB.SELECTTAB_SlideArrow;
        // Initialization always starts with the slide arrow highlighted.
        Define.ButtonSelected(this.Img_ButtonSelect, this.Btn_SlideArrow, 12, 12);
    }

    /// <summary>
    /// 레프트 슬라이드 버튼
    /// </summary>
    public void SlideArrow()
    {
        // bSlide marks the panel as out until StopSlideCheck or Release clears it.
        this.gameObject.GetComponent<Animator>().Play("RightSlide");
        Define.bSlide = true;

        // Opening the panel moves the highlight to the first button of the active set.
        if (Define.selectedTarget == 0) {
            eSelect = SELECTTAB.SELECTTAB_Stop;
            Define.ButtonSelected(this.Img_ButtonSelect, this.Btn_Stop, 12, 12);
        }
        else {
            eSelect = SELECTTAB.SELECTTAB_Clear;
            Define.ButtonSelected(this.Img_ButtonSelect, this.Btn_Clear, 12, 12);
        }

    }

    /// <summary>
    /// 정지 버튼
    /// </summary>
    public void Stop()
    {
        // While matchmaking is active, Stop cancels it and goes back to the online lobby instead
        // of pausing.
        if (Define.isMatchmaking)
        {
            CancelMatchmakingAndReturnToLobby();
            return;
        }
        // The timer is halted before the stop dialog opens.
        Define.bStopTimer = true;
        Define.DialogStart(Define.DIALOG_MESSAGE.DIALOG_Stop);
    }

    /// <summary>
    /// 매칭 중이면 매칭 취소
    /// </summary>
    public void StopMatchMaking()
    {
        if (Define.isMatchmaking)
        {
            Debug.Log("[SLIDE_BUTTON] Cancelling matchmaking");
            Define.isMatchmaking = false;
            Game_Mgr.Instance.onlineLobbyUI.SetMatchMakingStatusGameOBJ_SetActive(Define.isMatchmaking);
            CleanupMatchmakingResources();
        }
    }

    /// <summary>
    /// 매칭 취소 후 로비로 복귀
    /// </summary>
    private void CancelMatchmakingAndReturnToLobby()
    {
        Debug.Log("[SLIDE_BUTTON] Cancelling matchmaking and returning to lobby");
        Define.isMatchmaking = false;
        Game_Mgr.Instance.onlineLobbyUI.SetMatchMakingStatusGameOBJ_SetActive(Define.isMatchmaking);

        if (SocketIOManager.Instance != null)
        {
            // The callback only logs. The cleanup and the lobby state change below run at once,
            // without waiting for the cancel result.
            SocketIOManager.Instance.CancelMatchmaking(success =>
            {
                Debug.Log(string.Format("[SLIDE_BUTTON] Matchmaking cancel result: {0}", success));
            });
        }

        CleanupMatchmakingResources();
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY;
    }

    /// <summary>
    /// 탄착 제거 버튼
    /// </summary>
    public void Clear()
    {
        // Clearing bStopSlide also ends any StopSlideCheck wait, so the panel slides back after
        // the clear.
        Define.bStopSlide = false;

        Define.ClearBullet();
        Game_Mgr.Instance.page3.Score_Time_Clear();
        Game_Mgr.Instance.closeupTarge.clearBullet();
    }

    public void CP()
    {
        if (Define.isMatchmaking)
        {
            CancelMatchmakingAndQuit();
            return;
        }
        Game_Mgr.Instance.QuitGame();
    }

    /// <summary>
    /// 매칭 취소 후 종료
    /// </summary>
    private void CancelMatchmakingAndQuit()
    {
        Debug.Log("[SLIDE_BUTTON] Cancelling matchmaking and quitting");
        Define.isMatchmaking = false;
        Game_Mgr.Instance.onlineLobbyUI.SetMatchMakingStatusGameOBJ_SetActive(Define.isMatchmaking);

        if (SocketIOManager.Instance != null)
        {
            // When a socket manager exists, cleanup and quit run only inside the callback, and the
            // return keeps them from running twice.
            SocketIOManager.Instance.CancelMatchmaking(success =>
            {
                Debug.Log(string.Format("[SLIDE_BUTTON] Matchmaking cancel for quit: {0}", success));
                CleanupMatchmakingResources();
                Game_Mgr.Instance.QuitGame();
            });
            return;
        }

        // Without a socket manager there is no server cancel, so cleanup and quit run at once.
        CleanupMatchmakingResources();
        Game_Mgr.Instance.QuitGame();
    }

    /// <summary>
    /// 매칭 관련 탄착 및 화면 정리
    /// </summary>
    private void CleanupMatchmakingResources()
    {
        Define.bStopTimer = true;

        foreach (GameObject i in Define.BulletList) Destroy(i);
        Define.BulletList.RemoveAll(x => true);

        foreach (GameObject i in Define.TargetBulletList) Destroy(i);
        Define.TargetBulletList.RemoveAll(x => true);

        // Release hides this panel, so the cleanup also closes the slide-out.
        Release();
        Game_Mgr.Instance.DialogPage.StopDelayPlay();
        Debug.Log("[SLIDE_BUTTON] Matchmaking resources cleaned up");
    }

    public void AnimationPause()
    {
        // StopSlideCheck yields at least one frame, then checks the flag each frame until it is
        // cleared, for example by U, D or Clear.
        Define.bStopSlide = true;
        StartCoroutine(StopSlideCheck());
    }

    IEnumerator StopSlideCheck()
    {
        do { yield return null; } while (Define.bStopSlide);
        Define.bSlide = false;

        // Closing resets the highlight to the slide arrow, which is the only tab that
        // MoveSelectTab does not place itself.
        this.gameObject.GetComponent<Animator>().Play("LeftSlide");
        eSelect = SELECTTAB.SELECTTAB_SlideArrow;
        Define.ButtonSelected(this.Img_ButtonSelect, this.Btn_SlideArrow, 12, 12);
    }

    public void OnArcadePush(string keys)
    {
        switch (keys)
        {
            // In mode 0, L and R toggle between Stop and CP. In the other mode they step along
            // Stop2, Clear and CP and stop at either end.
            case "L":
                if (Define.selectedTarget == 0) {
                    if (eSelect == SELECTTAB.SELECTTAB_CP)
                        eSelect = SELECTTAB.SELECTTAB_Stop;
                }
                else {
                    switch (eSelect)
                    {
                        case SELECTTAB.SELECTTAB_Clear:
                            eSelect = SELECTTAB.SELECTTAB_Stop2;
                            break;
                        case SELECTTAB.SELECTTAB_CP:
                            eSelect = SELECTTAB.SELECTTAB_Clear;
                            break;
                    }
                }
                break;
            case "R":
                if (Define.selectedTarget == 0) {
                    if (eSelect == SELECTTAB.SELECTTAB_Stop)
                        eSelect = SELECTTAB.SELECTTAB_CP;
                }
                else {
                    switch (eSelect)
                    {
                        case SELECTTAB.SELECTTAB_Stop2:
                            eSelect = SELECTTAB.SELECTTAB_Clear;
                            break;
                        case SELECTTAB.SELECTTAB_Clear:
                            eSelect = SELECTTAB.SELECTTAB_CP;
                            break;
                    }
                }
                break;
            // U and D do not move the highlight. On any button other than the arrow they clear
            // bStopSlide, which lets a paused panel slide back.
            case "U":
                switch (eSelect)
                {
                    case SELECTTAB.SELECTTAB_Stop:
                    case SELECTTAB.SELECTTAB_Stop2:
                    case SELECTTAB.SELECTTAB_Clear:
                    case SELECTTAB.SELECTTAB_CP:
                        Define.bStopSlide = false;
                        break;
                }
                break;
            case "D":
                switch (eSelect)
                {
                    case SELECTTAB.SELECTTAB_Stop:
                    case SELECTTAB.SELECTTAB_Stop2:
                    case SELECTTAB.SELECTTAB_Clear:
                    case SELECTTAB.SELECTTAB_CP:
                        Define.bStopSlide = false;
                        break;
                }
                break;
            // S runs the highlighted button's action, and the UI sound plays on every S press.
            case "S":
                switch (eSelect)
                {
                    case SELECTTAB.SELECTTAB_SlideArrow:   SlideArrow(); break;
                    case SELECTTAB.SELECTTAB_Stop:         Stop();       break;
                    case SELECTTAB.SELECTTAB_CP:           CP();         break;
                    case SELECTTAB.SELECTTAB_Stop2:        Stop();       break;
                    case SELECTTAB.SELECTTAB_Clear:        Clear();      break;
                }
                Define.PlayUISound();
                break;
        }

        // The highlight refresh runs after every key, including unknown ones.
        MoveSelectTab();

    }

    public void Release()
    {
        // Rebind resets the animator to its initial state. Deactivating the object also stops
        // coroutines this component started, such as StopSlideCheck.
        this.gameObject.GetComponent<Animator>().Rebind();
        Define.bStopSlide = false;
        Define.bSlide = false;
        this.gameObject.SetActive(false);
    }


    public void MoveSelectTab()
    {
        // SELECTTAB_SlideArrow has no case here, so moving to it leaves the highlight where it
        // was.
        switch (eSelect)
        {
            case SELECTTAB.SELECTTAB_Stop: Define.ButtonSelected(this.Img_ButtonSelect, this.Btn_Stop, 12, 12); break;       //완사
            case SELECTTAB.SELECTTAB_CP:  Define.ButtonSelected(this.Img_ButtonSelect, this.Btn_CP, 12, 12); break;         //완사
            case SELECTTAB.SELECTTAB_Stop2: Define.ButtonSelected(this.Img_ButtonSelect, this.Btn_Stop2, 12, 12); break;       //속사
            case SELECTTAB.SELECTTAB_Clear: Define.ButtonSelected(this.Img_ButtonSelect, this.Btn_Clear, 12, 12); break;     //속사
        }
    }

    public void MoveButtonSelect(int iSelectTab)
    {
        // The integer is cast to the enum without a range check.
        eSelect = (SELECTTAB)iSelectTab;
        MoveSelectTab();
    }


}
