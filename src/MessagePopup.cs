/*
 * Shows one message at a time and closes it by its button or after showSeconds, whichever comes
 * first. A new Show while the panel is open replaces the texts and the callback without running
 * the old callback, and restarts the timer.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A short message over the lobby. No page hands it input, so besides its button it closes by itself
/// after showSeconds; onClose runs when it closes.
/// </summary>
public class MessagePopup : MonoBehaviour
{
    public static MessagePopup Instance;

    [SerializeField] private GameObject panel;
    [SerializeField] private Text titleText;
    [SerializeField] private Text messageText;
    [SerializeField] private Text buttonText;
    [SerializeField] private Button closeButton;
    [SerializeField] private float showSeconds = 3f;

    private Action onClose;
    private Coroutine closeRoutine;

    private void Awake()
    {
        Instance = this;
        closeButton.onClick.AddListener(Close);
        panel.SetActive(false);
    }

    public void Show(string title, string message, string button, Action onClose)
    {
        titleText.text = title;
        messageText.text = message;
        buttonText.text = button;
        this.onClose = onClose;
        panel.SetActive(true);
        if (closeRoutine != null)
        {
            StopCoroutine(closeRoutine);
        }
        closeRoutine = StartCoroutine(CloseLater());
    }

    private IEnumerator CloseLater()
    {
        yield return new WaitForSeconds(showSeconds);
        // The field is cleared before Close so that Close does not stop the coroutine that is
        // calling it.
        closeRoutine = null;
        Close();
    }

    private void Close()
    {
        // A second close, such as the button pressed after the timer has fired, finds the panel
        // hidden and returns, so onClose runs at most once per Show.
        if (!panel.activeSelf) return;
        if (closeRoutine != null)
        {
            StopCoroutine(closeRoutine);
            closeRoutine = null;
        }
        // The callback is taken and cleared before it runs, so a Show called from inside it keeps
        // the new callback and reopens the panel.
        Action callback = onClose;
        onClose = null;
        panel.SetActive(false);
        callback?.Invoke();
    }
}
