/*
 * Reads typed text from a UI Text and runs a name-and-class search for the current page.
 * CheckInputField sends the result to the record page or the registration page, depending on the
 * game state. CheckInputField_page5_Search builds a profile from the result instead. Both skip the
 * search while the loading page is shown. Searching looks only in Define.ShooterList_0_5m, while
 * NameSearching looks in all play data.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class _InputField : MonoBehaviour
{
    public Text inputField;
    [SerializeField] private GameObject placeholder;
    private string bufferString = "";
        
    public void ClearInputField()
    {
        bufferString = "";
        inputField.text = "";

        // This also clears the input buffers of both on-screen keyboards.
        Game_Mgr.Instance.keyboard.customInputField.ClearBuffer();
        Game_Mgr.Instance.keyboard_regist.customInputField.ClearBuffer();
    }

    //Player_info_Check
    public void CheckInputField()
    {
        bufferString = inputField.text; 
        // While the loading page is active, the search is skipped: the record page gets null and
        // the field is reset.
        if (!Game_Mgr.Instance.Page_Load.activeInHierarchy)
        {
            Debug.Log("검색");
            string sameName;
            sameName = bufferString;
            // Any exception during the page update is silently dropped.
            try
            {
                switch (Define.eNowGameState)
                {
                    case Define.GAMESTATE.GAMESTATE_PAGE4_RECORD:
                        Game_Mgr.Instance.page4.PageMove(Searching(sameName)); break;

                    case Define.GAMESTATE.GAMESTATE_PAGE5_REGIST:
                        Game_Mgr.Instance.page5.PageMove(NameSearching(sameName)); break;
                }
                
            }
            catch { }
        }
        else
        {
            Game_Mgr.Instance.page4.PageMove(null);
            ClearInputField();
        }
    }

    //Player_info_Search
    public void CheckInputField_page5_Search()
    {
        bufferString = inputField.text;
        if (!Game_Mgr.Instance.Page_Load.activeInHierarchy)
        {
            Debug.Log("검색");
            string sameName;
            sameName = bufferString;
            try
            {
                if (Define.eNowGameState == Define.GAMESTATE.GAMESTATE_PAGE5_REGIST)
                    Game_Mgr.Instance.page5.CreateProfile(NameSearching(sameName));
            }
            catch { }
        }
    }

    public List<Define.ShooterData> Searching(string _strName)
    {
        try
        {
            // An empty name filters by class only. selectedClass 0 matches every class, so an
            // empty name with class 0 returns the whole list.
            return Define.ShooterList_0_5m.Where(s =>
                string.IsNullOrEmpty(_strName)?
                s.Class == Define.selectedClass ||Define.selectedClass==0:
                s.Name.Equals(_strName) && (s.Class == Define.selectedClass || Define.selectedClass == 0)
                ).ToList();
        }
        catch { return null; }
    }

    public List<Define.ShooterData> NameSearching(string _strName)
    {
        try
        {
            return Define.GetAllPlayDatas().Where(s =>
                string.IsNullOrEmpty(_strName)?
                s.Class == Define.selectedClass || Define.selectedClass == 0:
                s.Name.Equals(_strName) && (s.Class == Define.selectedClass || Define.selectedClass == 0)
                ).ToList();
        }
        catch { Debug.LogError("error"); return null; }
    }

    IEnumerator Delay_Input()
    {
        // The realtime wait completes the 0.5 second delay even when the time scale is 0.
        yield return new WaitForSecondsRealtime(0.5f);
        Debug.Log("qr잠금 해제");
    }

    public string InputText()
    {
        // Returns the text captured by the last check or clear, not the live text of the field.
        return bufferString;
    }
}
