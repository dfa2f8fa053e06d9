/*
 * Controls a range-selection page with four distance buttons, an online entry and CP, with two
 * input paths: a world-position hit spawns a fading bullet effect and presses a button found by
 * name, while arcade keys move a highlight image and press its entry. The range handlers store an
 * index in Define.selectedRange and request GAMESTATE_PAGE1, while SelectOnline sets the range and
 * connects straight to the server. Initialize also hides the loading page, and Release destroys
 * bullets and drops the connection callback.
 */
using UnityEngine;

public class Page2 : MonoBehaviour
{
    /// <summary>
    /// Values run 0 to 5 in this order; MoveButtonSelect casts ints straight to them.
    /// </summary>
    private enum SELECTTAB
    {
        SELECTTAB_Btn_5M = 0,
        SELECTTAB_Btn_7M,
        SELECTTAB_Btn_10M,
        SELECTTAB_Btn_15M,
        SELECTTAB_Btn_Online,
        SELECTTAB_CP
    };

    private SELECTTAB eSelect = SELECTTAB.SELECTTAB_Btn_5M;

    [SerializeField]
    public GameObject btn_5M;

    [SerializeField]
    public GameObject btn_7M;

    [SerializeField]
    public GameObject btn_10M;

    [SerializeField]
    public GameObject btn_15M;

    [SerializeField]
    public GameObject btn_Online;

    [SerializeField]
    private GameObject Btn_CP;

    [SerializeField]
    private GameObject Img_ButtonSelect;

    public void Initialize()
    {
        gameObject.SetActive(true);
        GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        eSelect = SELECTTAB.SELECTTAB_Btn_5M;

        Define.ButtonSelected(Img_ButtonSelect, btn_5M);

        // Needs Game_Mgr.Instance and its loadingPageController to exist when the page opens.
        Game_Mgr.Instance.loadingPageController.Hide();
    }

    public void Release()
    {
        // Clears any pending one-time miss-sound suppression and, below, the connection callback,
        // so neither outlasts the page.
        Define.bUISound = false;

        if (SocketIOManager.Instance != null)
        {
            SocketIOManager.Instance.OnConnected -= OnOnlineConnected;
        }

        foreach(GameObject bullet in Define.BulletList)
        {
            Destroy(bullet);
        }

        Define.BulletList.RemoveAll((x) => { return true; });
        gameObject.SetActive(false);
    }

    public void OnClickEvent(Vector3 worldpos)
    {
        GameObject target = null;
        target = Define.GetUIName(worldpos);
        GameObject effect = Define.CreateBullet(gameObject.transform, worldpos);
        StartCoroutine(IEnumerators.Instance.FadeOutChildCoroutine(effect, 0.5f));

        if (null != target)
        {
            // Hit names are matched exactly and shifted by one step: an object named Btn_3M
            // presses btn_5M, Btn_5M presses btn_7M, Btn_7M presses btn_10M and Btn_10M presses
            // btn_15M.
            if (target.name.Equals("Btn_3M"))
            {
                StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(btn_5M));
            }
            else if (target.name.Equals("Btn_5M"))
            {
                StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(btn_7M));
            }
            else if (target.name.Equals("Btn_7M"))
            {
                StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(btn_10M));
            }
            else if (target.name.Equals("Btn_10M"))
            {
                StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(btn_15M));
            }
            else if (target.name.Equals("Btn_Online"))
            {
                StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(btn_Online));
            }
            else if (target.name.Contains("CP"))
            {
                MoveButtonSelect((int)SELECTTAB.SELECTTAB_CP);
                StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(Btn_CP));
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
    /// A true bUISound skips exactly one miss sound and resets the flag; the next miss plays.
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
    /// U and D walk 5M, 7M, 10M, 15M, CP and stop at each end; the online entry is outside that
    /// chain, so keys never move to it and leave it unchanged once selected. S presses the
    /// highlighted entry, and every key ends by redrawing the highlight.
    /// </summary>
    public void OnArcadePush(string keys)
    {
        if (keys == "U")
        {
            switch (eSelect)
            {
                case SELECTTAB.SELECTTAB_Btn_7M: eSelect = SELECTTAB.SELECTTAB_Btn_5M; break;
                case SELECTTAB.SELECTTAB_Btn_10M: eSelect = SELECTTAB.SELECTTAB_Btn_7M; break;
                case SELECTTAB.SELECTTAB_Btn_15M: eSelect = SELECTTAB.SELECTTAB_Btn_10M; break;
                case SELECTTAB.SELECTTAB_CP: eSelect = SELECTTAB.SELECTTAB_Btn_15M; break;
            }
        }
        else if (keys == "D")
        {
            switch (eSelect)
            {
                case SELECTTAB.SELECTTAB_Btn_5M: eSelect = SELECTTAB.SELECTTAB_Btn_7M; break;
                case SELECTTAB.SELECTTAB_Btn_7M:   eSelect = SELECTTAB.SELECTTAB_Btn_10M; break;
                case SELECTTAB.SELECTTAB_Btn_10M:  eSelect = SELECTTAB.SELECTTAB_Btn_15M; break;
                case SELECTTAB.SELECTTAB_Btn_15M:  eSelect = SELECTTAB.SELECTTAB_CP;      break;
            }
        }
        else if (keys == "S")
        {
            switch (eSelect)
            {
                case SELECTTAB.SELECTTAB_Btn_5M: StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(btn_5M)); break;
                case SELECTTAB.SELECTTAB_Btn_7M: StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(btn_7M)); break;
                case SELECTTAB.SELECTTAB_Btn_10M: StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(btn_10M)); break;
                case SELECTTAB.SELECTTAB_Btn_15M: StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(btn_15M)); break;
                case SELECTTAB.SELECTTAB_Btn_Online: StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(btn_Online)); break;
                case SELECTTAB.SELECTTAB_CP: StartCoroutine(IEnumerators.Instance.DelayButtonOnClick(Btn_CP)); break;
            }
        }
        MoveSelectTab();
    }

    public void MoveSelectTab()
    {
        switch (eSelect)
        {
            case SELECTTAB.SELECTTAB_Btn_5M: Define.ButtonSelected(Img_ButtonSelect, btn_5M); break;
            case SELECTTAB.SELECTTAB_Btn_7M: Define.ButtonSelected(Img_ButtonSelect, btn_7M); break;
            case SELECTTAB.SELECTTAB_Btn_10M: Define.ButtonSelected(Img_ButtonSelect, btn_10M); break;
            case SELECTTAB.SELECTTAB_Btn_15M: Define.ButtonSelected(Img_ButtonSelect, btn_15M); break;
            case SELECTTAB.SELECTTAB_Btn_Online: Define.ButtonSelected(Img_ButtonSelect, btn_Online); break;
            case SELECTTAB.SELECTTAB_CP: Define.ButtonSelected(Img_ButtonSelect, Btn_CP); break;
        }
    }

    /// <summary>
    /// The cast is unchecked; a number outside 0 to 5 matches no case in MoveSelectTab, so the
    /// highlight does not move.
    /// </summary>
    public void MoveButtonSelect(int iSelectTab)
    {
        eSelect = (SELECTTAB)iSelectTab;
        MoveSelectTab();
    }

    public void Button_CP()
    {
        Game_Mgr.Instance.QuitGame();
    }

    /// <summary>
    /// Range indices run opposite to distance: 3M stores 3, 5M 2, 7M 1 and 10M 0; all four then
    /// request GAMESTATE_PAGE1.
    /// </summary>
    public void SelectTargetRange3M()
    {
        Define.selectedRange = 3;
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
    }

    public void SelectTargetRange5M()
    {
        Define.selectedRange = 2;
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
    }

    public void SelectTargetRange7M()
    {
        Define.selectedRange = 1;
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
    }

    public void SelectTargetRange10M()
    {
        Define.selectedRange = 0;
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_PAGE1;
    }

    public void SelectOnline()
    {
        // Online always uses range index 0, the same value as the 10M choice.
        Define.selectedRange = 0;

        if (OnlineGameManager.Instance != null && SocketIOManager.Instance != null)
        {
            // Removing before adding keeps one subscription across repeated presses.
            SocketIOManager.Instance.OnConnected -= OnOnlineConnected;
            SocketIOManager.Instance.OnConnected += OnOnlineConnected;

            if (Game_Mgr.Instance?.onlineLobbyUI != null)
            {
                Game_Mgr.Instance.onlineLobbyUI.gameObject.SetActive(true);
                Game_Mgr.Instance.onlineLobbyUI.ShowConnectingLoading();
            }

            // If either manager is missing, only an error is logged and the range stays at 0.
            OnlineGameManager.Instance.ConnectToServer();
        }
        else
        {
            Debug.LogError("[PAGE2] OnlineGameManager.Instance or SocketIOManager.Instance is null!");
        }
    }

    /// <summary>
    /// One-shot: removes itself before requesting the lobby, so a later connection does not trigger
    /// it again.
    /// </summary>
    private void OnOnlineConnected()
    {
        Debug.Log("[PAGE2] Online server connected, transitioning to lobby");
        if (SocketIOManager.Instance != null)
        {
            SocketIOManager.Instance.OnConnected -= OnOnlineConnected;
        }
        Define.eNewGameState = Define.GAMESTATE.GAMESTATE_ONLINE_LOBBY;
    }
}
