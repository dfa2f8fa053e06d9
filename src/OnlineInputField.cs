using UnityEngine;

/// <summary>
/// A lobby input box; keyboard_online types into its customInputField.
/// </summary>
public class OnlineInputField : MonoBehaviour
{
    public CustomInputField customInputField;

    public void Clear()
    {
        customInputField.ClearBuffer();
    }

    public string GetTrimmedText()
    {
        return customInputField.text.Trim();
    }

    public void RefreshDisplay()
    {
        customInputField.UpdateDisplay();
    }
}
