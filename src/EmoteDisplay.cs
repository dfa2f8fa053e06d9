/*
 * One stored coroutine times the hide, so every new emote stops the old timer and restarts the
 * full delay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows an emote image over a player for showSeconds; a new emote replaces the one showing.
/// </summary>
public class EmoteDisplay : MonoBehaviour
{
    [SerializeField] private Image emoteImage;
    [SerializeField] private Sprite[] emoteSprites;
    [SerializeField] private float showSeconds = 2f;

    private Coroutine hideRoutine;

    private void Awake()
    {
        emoteImage.gameObject.SetActive(false);
    }

    public void ShowEmote(int emoteId)
    {
        // Bad ids are ignored, as are calls while inactive, because StartCoroutine fails on an
        // inactive object.
        if (emoteId < 0 || emoteId >= emoteSprites.Length || !gameObject.activeInHierarchy) return;
        emoteImage.sprite = emoteSprites[emoteId];
        emoteImage.gameObject.SetActive(true);
        // With showSeconds 2, an emote shown 1.5s after another stays until 3.5s instead of
        // vanishing at 2s.
        if (hideRoutine != null)
        {
            StopCoroutine(hideRoutine);
        }
        hideRoutine = StartCoroutine(HideLater());
    }

    private IEnumerator HideLater()
    {
        yield return new WaitForSeconds(showSeconds);
        emoteImage.gameObject.SetActive(false);
        hideRoutine = null;
    }
}
