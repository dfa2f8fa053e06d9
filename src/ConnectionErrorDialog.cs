using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Connection error dialog over every page. Game_Mgr hands it the touches and keys while it is up; a
/// shot on the confirm button or S closes it and runs the callback.
/// </summary>
public class ConnectionErrorDialog : MonoBehaviour
{
    public static ConnectionErrorDialog Instance;

    [SerializeField] private GameObject panel;
    [SerializeField] private Text titleText;
    [SerializeField] private Text messageText;
    [SerializeField] private Text buttonText;
    [SerializeField] private Button confirmButton;

    private Action onConfirm;

    public bool IsActive => panel.activeSelf;

    private void Awake()
    {
        Instance = this;
        confirmButton.onClick.AddListener(Confirm);
        panel.SetActive(false);
    }

    public void Show(SocketIOManager.ConnectionErrorType errorType, bool isInitial, Action onConfirm)
    {
        string title = isInitial ? Loc.Get("error.connect_failed_title") : Loc.Get("error.disconnected_title");
        string message = errorType == SocketIOManager.ConnectionErrorType.InternetError
            ? Loc.Get("error.internet_error") : Loc.Get("error.server_error");
        Show(title, message, Loc.Get("common.confirm"), onConfirm);
    }

    public void Show(string title, string message, string button, Action onConfirm)
    {
        titleText.text = title;
        messageText.text = message;
        buttonText.text = button;
        this.onConfirm = onConfirm;
        panel.SetActive(true);
    }

    public void OnClickEvent(Vector3 worldpos)
    {
        GameObject hit = Define.GetUIObj(worldpos);
        // A hit on the button's label counts as a hit on the button.
        for (Transform t = hit != null ? hit.transform : null; t != null; t = t.parent)
        {
            if (t == confirmButton.transform)
            {
                Confirm();
                return;
            }
        }
    }

    public void OnArcadePush(string keys)
    {
        if (keys == "S")
        {
            Confirm();
        }
    }

    private void Confirm()
    {
        Action callback = onConfirm;
        onConfirm = null;
        panel.SetActive(false);
        callback?.Invoke();
    }
}
