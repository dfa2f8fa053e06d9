/*
 * Controls a menu page with five entries (two targets, online, back and CP) and a highlight image
 * that follows the current entry. Input arrives either as a world position, which spawns a fading
 * bullet effect and hits a UI object by name, or as arcade keys that walk the highlight and press
 * its entry; both paths press the button through IEnumerators.DelayButtonOnClick. Public handlers
 * write shared Define fields and request the next screen through Define.eNewGameState. Initialize
 * shows and resets the page; Release hides it, destroying bullets and dropping the connection
 * callback.
 */
using UnityEngine;

public class Page1 : MonoBehaviour
{
    /// <summary>
    /// Values run 0 to 4 in this order, and MoveButtonSelect casts ints straight to them, so
    /// reordering changes which entry a number selects.
    /// </summary>
    private enum SELECTTAB
    {
        SELECTTAB_Target0 = 0,
        SELECTTAB_Target1   ,
        SELECTTAB_Online    ,
        SELECTTAB_CP        ,
        SELECTTAB_Back      ,
    };

    /// <summary>
    /// The highlighted entry; arcade keys and clicks change it, and MoveSelectTab places
    /// Img_ButtonSelect over the matching button.
    /// </summary>
    private SELECTTAB eSelect = SELECTTAB.SELECTTAB_Target0;

    [SerializeField]
    private GameObject Btn_Select_Target0;

    [SerializeField]
    private GameObject Btn_Select_Target1;

    [SerializeField]
    private GameObject Btn_Select_Online;

    [SerializeField]
    public GameObject btn_back;

    [SerializeField]
    public GameObject btn_CP;

    [SerializeField]
    private GameObject Img_ButtonSelect;

    public void Initialize()
    {
        Img_ButtonSelect.SetActive(true);
        gameObject.SetActive(true);
        GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        eSelect = SELECTTAB.SELECTTAB_Target0;
        Define.ButtonSelected(Img_ButtonSelect, Btn_Select_Target0);
    }

    public void Release()
    {
        // Clears any pending one-time miss-sound suppression so it does not carry into the next
        // page.
        Define.bUISound = false;

        if (SocketIOManager.Instance != null)
        {
            // Unsubscribed here so a connection that completes after the page is closed no longer
            // switches to the lobby.
            SocketIOManager.Instance.OnConnected -= OnOnlineConnected;
        }

        foreach (GameObject bullet in Define.BulletList)
        {
            Destroy(bullet);
        }

        // Empties the shared list after its objects are destroyed, so it keeps no destroyed
        // entries.
        Define.BulletList.RemoveAll((x) => { return true; });
        gameObject.SetActive(false);
    }

    public void OnClickEvent(Vector3 worldpos)
    {
        GameObject target = null;
        target = Define.GetUIName(worldpos);
        // Every click spawns a bullet effect that fades over 0.5 s, whether or not it hits a
        // button.
        GameObject effect = Define.CreateBullet(gameObject.transform, worldpos);
        StartCoroutine(IEnumerators.Instance.FadeOutChildCoroutine(effect, 0.5f));

        if (null != target)
        {
            // Names are matched with Contains, so any object whose name includes the button name
            // counts; CP needs an exact name and, unlike the others, does not move the highlight.
            if (target.name.Contains("Btn_Select_Target0"))
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Target0);
                StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(Btn_Select_Target0));
            }
            else if (target.name.Contains("Btn_Select_Target1"))
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Target1);
                StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(Btn_Select_Target1));
            }
            else if (target.name.Contains("Btn_Select_Online"))
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Online);
                StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(Btn_Select_Online));
            }
            else if (target.name.Contains("Btn_Back"))
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_Back);
                StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(btn_back));
            }
            else if (target.name.Equals("CP"))
            {
                StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(btn_CP));
            }
            else
            {
                PlayMissSound();
            }
        }
        else
        {
            PlayMissSound();
        }
    }

    /// <summary>
    /// A true bUISound swallows exactly one miss sound: the call resets the flag instead of
    /// playing, and the next miss plays again.
    /// </summary>
    private void PlayMissSound()
    {
        if (!Define.bUISound)
        {
            SoundMgr.Instance.Play_UIsound(SoundMgr.eUI_SOUND.eUI_SOUND_MISS);
        }
        else
        {
            Define.bUISound = false;
        }
    }

    /// <summary>
    /// U and D walk Target0, Target1, Online, Back; L and R swap only between Back and CP, and U
    /// from CP goes to Online. From Target0, D three times reaches Back, R moves to CP, U returns
    /// to Online. S presses the highlighted entry without moving it, and every key, known or not,
    /// ends by redrawing the highlight.
    /// </summary>
    public void OnArcadePush(string keys)
    {
        if (keys == "L" && eSelect == SELECTTAB.SELECTTAB_CP)
        {
            eSelect = SELECTTAB.SELECTTAB_Back;
        }
        else if (keys == "R" && eSelect == SELECTTAB.SELECTTAB_Back)
        {
            eSelect = SELECTTAB.SELECTTAB_CP;
        }
        else if (keys == "U")
        {
            switch (eSelect)
            {
                case SELECTTAB.SELECTTAB_Target1: eSelect = SELECTTAB.SELECTTAB_Target0; break;
                case SELECTTAB.SELECTTAB_Online:  eSelect = SELECTTAB.SELECTTAB_Target1; break;
                case SELECTTAB.SELECTTAB_Back:    eSelect = SELECTTAB.SELECTTAB_Online; break;
                
                case SELECTTAB.SELECTTAB_CP:      eSelect = SELECTTAB.SELECTTAB_Online; break;
            }
        }
        else if (keys == "D")
        {
            switch (eSelect)
            {
                case SELECTTAB.SELECTTAB_Target0: eSelect = SELECTTAB.SELECTTAB_Target1; break;
                case SELECTTAB.SELECTTAB_Target1:   eSelect = SELECTTAB.SELECTTAB_Online; break;
                case SELECTTAB.SELECTTAB_Online:    eSelect = SELECTTAB.SELECTTAB_Back; break;
            }
        }
        else if (keys == "S")
        {
            switch (eSelect)
            {
                case SELECTTAB.SELECTTAB_Target0: StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(Btn_Select_Target0)); break;
                case SELECTTAB.SELECTTAB_Target1: StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(Btn_Select_Target1)); break;
                
                case SELECTTAB.SELECTTAB_Online: StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(Btn_Select_Online)); break;
                case SELECTTAB.SELECTTAB_Back: StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(btn_back)); break;
                case SELECTTAB.SELECTTAB_CP: StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(btn_CP)); break;
            }
        }
        MoveSelectTab();
    }

    public void MoveSelectTab()
    {
        switch (eSelect)
        {
            case SELECTTAB.SELECTTAB_Target0: Define.ButtonSelected(Img_ButtonSelect, Btn_Select_Target0); break;
            case SELECTTAB.SELECTTAB_Target1: Define.ButtonSelected(Img_ButtonSelect, Btn_Select_Target1); break;
            
            case SELECTTAB.SELECTTAB_Online: Define.ButtonSelected(Img_ButtonSelect, Btn_Select_Online); break;
            case SELECTTAB.SELECTTAB_Back: Define.ButtonSelected(Img_ButtonSelect, btn_back); break;
            case SELECTTAB.SELECTTAB_CP: Define.ButtonSelected(Img_ButtonSelect, btn_CP); break;
        }
    }

    /// <summary>
    /// The cast is unchecked; a number outside 0 to 4 matches no case in MoveSelectTab, so the
    /// highlight stays where it was.
    /// </summary>
    public void MoveButtonSelect(int iSelectTab)
    {
        eSelect = (SELECTTAB)iSelectTab;
        MoveSelectTab();
    }

    private void GotoPlay()
    {
        // Target 0 goes to the registration page and keeps shooterData; any other target clears it
        // and goes to PAGE3.
        if (Define.selectedTarget == 0)
        {
            Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE5_REGIST;
            return;
        }
        Define.shooterData = null;
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE3;
    }

    public void Select_Target0()
    {
        Define.selectedTarget = 0;
        GotoPlay();
    }

    public void Select_Target1()
    {
        Define.selectedTarget = 1;
        GotoPlay();
    }

    public void Btn_Back()
    {
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE2;
    }

    public void Button_CP()
    {
        Game_Mgr.Instance.QuitGame();
    }

    public void SelectOnline()
    {
        Debug.Log($"[PAGE1] SelectOnline - Using range from Page2: {OnlineDefine.GetRangeName(Define.selectedRange)}");

        if (OnlineGameManager.Instance != null && SocketIOManager.Instance != null)
        {
            // Removing before adding keeps a single subscription when the button is pressed more
            // than once.
            SocketIOManager.Instance.OnConnected -= OnOnlineConnected;
            SocketIOManager.Instance.OnConnected += OnOnlineConnected;

            // The lobby UI shows its loading state before connecting; if either manager is
            // missing, the else branch only logs and the page stays.
            if (Game_Mgr.Instance?.onlineLobbyUI != null)
            {
                Game_Mgr.Instance.onlineLobbyUI.gameObject.SetActive(true);
                Game_Mgr.Instance.onlineLobbyUI.ShowConnectingLoading();
            }

            OnlineGameManager.Instance.ConnectToServer();
        }
        else
        {
            Debug.LogError("[PAGE1] OnlineGameManager.Instance or SocketIOManager.Instance is null!");
        }
    }

    /// <summary>
    /// One-shot: removes itself before requesting the lobby, so a later connection does not trigger
    /// it again.
    /// </summary>
    private void OnOnlineConnected()
    {
        Debug.Log("[PAGE1] Online server connected, transitioning to lobby");
        if (SocketIOManager.Instance != null)
        {
            SocketIOManager.Instance.OnConnected -= OnOnlineConnected;
        }
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY;
    }
}
