using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The loading page (Page_Load). Game_Mgr marks the stage when the serial device is up and Page2 hides
/// the page when it opens.
/// </summary>
public class LoadingPageController : MonoBehaviour
{
    public enum LoadingStage
    {
        DeviceConnected,
    }

    [SerializeField] private Text stageText;

    // Game_Mgr adds a bare controller when Page_Load has none, so stageText may be missing.
    public void SetStage(LoadingStage stage)
    {
        if (stageText == null) return;
        switch (stage)
        {
            case LoadingStage.DeviceConnected:
                stageText.text = Loc.Get("loading.device_connected");
                break;
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
