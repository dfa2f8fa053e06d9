using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// The game server's notice, fetched when the lobby is entered and shown once a day; a shot or S
/// closes it. A failed fetch means no notice, and onComplete is still called so the lobby opens.
/// </summary>
public class NoticePopup : MonoBehaviour
{
    private const string SHOWN_KEY = "NoticeLastShown";

    [SerializeField] private string noticeUrl = "http://game-server.example/notice";
    [SerializeField] private GameObject panel;
    [SerializeField] private Text titleText;
    [SerializeField] private Text messageText;

    private string noticeId, noticeTitle, noticeMessage;

    public bool IsActive => panel.activeSelf;

    private void Awake()
    {
        panel.SetActive(false);
    }

    public void FetchNotice(Action onComplete)
    {
        StartCoroutine(FetchRoutine(onComplete));
    }

    private IEnumerator FetchRoutine(Action onComplete)
    {
        noticeTitle = null;
        noticeMessage = null;
        UnityWebRequest request = UnityWebRequest.Get(noticeUrl);
        request.timeout = 5;
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            try
            {
                JObject json = JObject.Parse(request.downloadHandler.text);
                noticeId = (string)json["id"] ?? "";
                noticeTitle = (string)json["title"];
                noticeMessage = (string)json["message"];
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[NOTICE] Bad notice: {e.Message}");
            }
        }
        else
        {
            Debug.LogWarning($"[NOTICE] Fetch failed: {request.error}");
        }
        request.Dispose();
        onComplete?.Invoke();
    }

    /// <summary>
    /// Shows the fetched notice unless this notice was already shown today.
    /// </summary>
    public void ShowIfNeeded()
    {
        if (string.IsNullOrEmpty(noticeTitle) || string.IsNullOrEmpty(noticeMessage)) return;
        string shown = DateTime.Now.ToString("yyyy-MM-dd") + "/" + noticeId;
        if (PlayerPrefs.GetString(SHOWN_KEY, "") == shown) return;

        PlayerPrefs.SetString(SHOWN_KEY, shown);
        PlayerPrefs.Save();
        titleText.text = noticeTitle;
        messageText.text = noticeMessage;
        panel.SetActive(true);
    }

    public void OnClickEvent(Vector3 worldpos)
    {
        panel.SetActive(false);
    }

    public void OnArcadePush(string keys)
    {
        if (keys == "S")
        {
            panel.SetActive(false);
        }
    }
}
