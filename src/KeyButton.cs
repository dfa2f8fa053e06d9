using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One key of a WifiInputPage. Its key is the serialized text, or else the part of the object name
/// after the last underscore (Key_A types "A", Key_ENTER is Enter).
/// </summary>
public class KeyButton : MonoBehaviour, IPointerDownHandler
{
    [SerializeField] private string key = "";

    // eventData is null when Game_Mgr presses the key for a serial hit, so it is not read.
    public void OnPointerDown(PointerEventData eventData)
    {
        string k = string.IsNullOrEmpty(key) ? name.Substring(name.LastIndexOf('_') + 1) : key;
        GetComponentInParent<WifiInputPage>().PressKey(k);
    }
}
