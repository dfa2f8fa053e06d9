using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The text an on-screen keyboard types into. Every change is shown in textComponent, with a caret
/// while the field is focused.
/// </summary>
public class CustomInputField : MonoBehaviour
{
    [SerializeField] private Text textComponent;

    private string buffer = "";
    private bool focused = false;

    public string text
    {
        get { return buffer; }
        set { buffer = value ?? ""; UpdateDisplay(); }
    }

    public bool isFocused
    {
        get { return focused; }
        set { focused = value; UpdateDisplay(); }
    }

    public void ClearBuffer()
    {
        text = "";
    }

    public void UpdateDisplay()
    {
        textComponent.text = focused ? buffer + "|" : buffer;
    }
}
