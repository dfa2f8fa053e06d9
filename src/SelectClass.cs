/*
 * Drives a drop-down list of rank entries with key-style navigation. Start caches the list's
 * children. ListingClass either opens the list with the first entry highlighted, or closes it and
 * returns focus to the class button of the record or registration page. The arrow methods move a
 * clamped index along with the highlight, and ChooseClass commits the index to
 * Define.selectedClass and the label.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class SelectClass : MonoBehaviour
{
    [SerializeField] private GameObject classList;
    private GameObject[] policeClass;

    [SerializeField] private GameObject image;

    [SerializeField] private Text text;

    public int select_index;

    void Start()
    {
        policeClass = new GameObject[classList.transform.childCount];
        for (int i = 0; i < policeClass.Count(); i++)
        {
            policeClass[i] = classList.transform.GetChild(i).gameObject;
        }
    }

    public void initialize()
    {
        // Resetting stores class 0 as the shared selection, and the search code treats 0 as
        // matching every class.
        select_index = 0;
        Define.selectedClass = 0;
        ListingClass(false);
        text.text = "계급";
    }

    /// <summary>
    /// Class 리스팅 ON OFF
    /// </summary>
    public void ListingClass(bool b)
    {
        this.classList.SetActive(b);
        if (b)
        {
            select_index = 0;
            Define.ButtonSelected(this.image, policeClass[0], 12, 12);
        }
        else
        {
            switch (Define.eNowGameState)
            {
                case Define.GAMESTATE.GAMESTATE_PAGE4_RECORD:
                    Game_Mgr.Instance.page4.MoveButtonSelect((int)Page4_record.SELECTTAB.SELECTTAB_Btn_Class);
                    break;
                case Define.GAMESTATE.GAMESTATE_PAGE5_REGIST:
                    Game_Mgr.Instance.page5.MoveButtonSelect((int)Page5_Regist.SELECTTAB.SELECTTAB_Btn_Class);
                    break;
            }
        }
    }

    /// <summary>
    /// 방향키 D, S
    /// </summary>
    public void GetKey_D()
    {
        // The index is clamped to the last entry. With 5 entries and the index at 4, the increment
        // gives 5, which is set back to 4.
        select_index = ++select_index > classList.transform.childCount - 1 ? select_index = classList.transform.childCount - 1 : select_index;
        Define.ButtonSelected(this.image, policeClass[select_index], 12, 12);
    }

    /// <summary>
    /// 방향키 W, A
    /// </summary>
    public void GetKey_U()
    {
        select_index = --select_index < 0 ? select_index = 0 : select_index;
        Define.ButtonSelected(this.image, policeClass[select_index], 12, 12);
    }

    /// <summary>
    /// Enter
    /// </summary>
    public void ChooseClass()
    {
        // The list index is stored directly as the class number, so the list order is the class
        // numbering.
        Define.selectedClass = select_index;
        text.text = Define.PoliceClassSetting(select_index);
        ListingClass(false);
    }

    /// <summary>
    /// Sets the selection from code without opening or closing the list and without a range check.
    /// </summary>
    public void ChooseClass(int index)
    {
        Define.selectedClass = index;
        select_index = index;
        text.text = Define.PoliceClassSetting(index);
    }



    public int NowIndex()
    {
        return select_index;
    }

}
