using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// On-screen keyboard. Its KeyButtons are the children of the page, one row a parent; the keypad moves
/// a highlight over them and S presses the highlighted key. Typing goes to customInputField.
/// </summary>
public class WifiInputPage : MonoBehaviour
{
    public CustomInputField customInputField;
    [SerializeField] private GameObject Img_ButtonSelect;

    private List<List<KeyButton>> rows = new List<List<KeyButton>>();
    private int row = 0;
    private int col = 0;

    private void Awake()
    {
        // Keys sharing a parent form one row, in child order.
        Transform rowParent = null;
        foreach (KeyButton key in GetComponentsInChildren<KeyButton>(true))
        {
            if (rows.Count == 0 || key.transform.parent != rowParent)
            {
                rowParent = key.transform.parent;
                rows.Add(new List<KeyButton>());
            }
            rows[rows.Count - 1].Add(key);
        }
    }

    private void OnEnable()
    {
        row = 0;
        col = 0;
        MoveSelect();
    }

    public void Global_PassOnArcadeEvent(string keys)
    {
        switch (keys)
        {
            case "U": MoveRow(-1); break;
            case "D": MoveRow(1); break;
            case "L": MoveCol(-1); break;
            case "R": MoveCol(1); break;
            case "S":
                if (rows.Count > 0)
                {
                    rows[row][col].OnPointerDown(null);
                }
                break;
            case "SPACE":
            case "BACKSPACE":
            case "DELETE":
                PressKey(keys);
                break;
            default:
                if (keys.StartsWith("NUM_"))
                {
                    PressKey(keys.Substring(4));
                }
                break;
        }
    }

    /// <summary>
    /// SPACE types a blank, BACKSPACE removes the last character, DELETE clears the field, ENTER or
    /// CLOSE hands the text on and closes the keyboard; any other key types itself.
    /// </summary>
    public void PressKey(string key)
    {
        switch (key)
        {
            case "SPACE":
                customInputField.text += " ";
                break;
            case "BACKSPACE":
                if (customInputField.text.Length > 0)
                {
                    customInputField.text = customInputField.text.Substring(0, customInputField.text.Length - 1);
                }
                break;
            case "DELETE":
                customInputField.text = "";
                break;
            case "ENTER":
            case "CLOSE":
                // The searches check which keyboard is open, so they run before it closes.
                if (this == Game_Mgr.Instance.keyboard_online)
                {
                    Game_Mgr.Instance.KeyboardSearchOnline();
                }
                else
                {
                    Game_Mgr.Instance.KeyboardSearch();
                }
                gameObject.SetActive(false);
                break;
            default:
                customInputField.text += key;
                break;
        }
    }

    private void MoveRow(int step)
    {
        if (rows.Count == 0) return;
        // The new row's key nearest in x to the current one gets the highlight.
        float x = rows[row][col].transform.position.x;
        row = (row + step + rows.Count) % rows.Count;
        col = 0;
        for (int i = 1; i < rows[row].Count; i++)
        {
            if (Mathf.Abs(rows[row][i].transform.position.x - x) < Mathf.Abs(rows[row][col].transform.position.x - x))
            {
                col = i;
            }
        }
        MoveSelect();
    }

    private void MoveCol(int step)
    {
        if (rows.Count == 0) return;
        col = (col + step + rows[row].Count) % rows[row].Count;
        MoveSelect();
    }

    private void MoveSelect()
    {
        if (rows.Count == 0) return;
        Define.ButtonSelected(Img_ButtonSelect, rows[row][col].gameObject, 6, 6);
    }
}
