/*
 * Shared coroutines for UI timing: fading an Image in or out at a rate derived from a duration,
 * and firing a button's click after a short delay. Dialog_Page starts them with its own
 * StartCoroutine, so they stop when that object is deactivated.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class IEnumerators : Singleton<IEnumerators>
{

    public void Initialize()
    {

    }

    public IEnumerator FadeINCoroutine(GameObject Obj, float fSeconds)
    {
        //실행하는 Obj = Image(2D)가 있어야함
        //fSeconds == 내가 주고픈 시간
        // Alpha per second, stepped by each frame's time, so the fade takes fSeconds at any frame rate.
        float fFade = 1.0f / fSeconds;

        // A null object ends the fade before anything is touched. The check after each yield
        // covers an object destroyed mid-fade.
        if (Obj == null)
            yield break;

        // Alpha is forced to 0 and the object activated, so the fade always starts from invisible.
        // Example: fSeconds 0.5 gives 2 per second, about 0.033 per frame at 60 fps, done in about
        // 30 frames. The last value is clamped to exactly 1.
        Color color = Obj.transform.GetComponent<Image>().color;
        color.a = 0.0f;
        Obj.transform.GetComponent<Image>().color = color;
        Obj.gameObject.SetActive(true);

        while (true)
        {
            yield return null;
            if (Obj == null)
                yield break;

            color.a += fFade * Time.deltaTime;
            Obj.transform.GetComponent<Image>().color = color;
            if (color.a >= 1.0f)
            {
                color.a = 1.0f;
                Obj.transform.GetComponent<Image>().color = color;
                break;
            }
        }
    }

    #region FadeOut용(화살포함)
    /// <summary>
    /// Fades from the Image's current alpha, not from 1, so a half-faded object finishes sooner.
    /// With bDestroy the object is destroyed. Otherwise alpha goes back to 1 and the object is
    /// deactivated, ready to be shown again.
    /// </summary>
    public IEnumerator FadeOutCoroutine(GameObject Obj, float fSeconds,bool bDestroy = true)
    {
        float fFade = 1.0f / fSeconds;
        while(true)
        {
            yield return null;
            if(Obj == null)
                yield break;

            Color color = Obj.transform.GetComponent<Image>().color;
            color.a -= fFade * Time.deltaTime;
            Obj.transform.GetComponent<Image>().color = color;

            if (color.a <= 0.0f)
                break;
        }
        if(bDestroy)
            Destroy(Obj);
        else
        {
            Color color = Obj.transform.GetComponent<Image>().color;
            color.a = 1.0f;
            Obj.transform.GetComponent<Image>().color = color;
            Obj.SetActive(false);
        }
        yield break;
  
    }

    /// <summary>
    /// Works like FadeOutCoroutine, but fades the Image on the first child while destroying or
    /// hiding the parent. The object needs at least one child with an Image.
    /// </summary>
    public IEnumerator FadeOutChildCoroutine(GameObject Obj, float fSeconds, bool bDestroy = true)
    {
        float fFade = 1.0f / fSeconds;
        while (true)
        {
            yield return null;
            if (Obj == null)
                yield break;

            Color color = Obj.transform.GetChild(0).GetComponent<Image>().color;
            color.a -= fFade * Time.deltaTime;
            Obj.transform.GetChild(0).GetComponent<Image>().color = color;

            if (color.a <= 0.0f)
                break;
        }
        if (bDestroy)
            Destroy(Obj);
        else
        {
            Color color = Obj.transform.GetChild(0).GetComponent<Image>().color;
            color.a = 1.0f;
            Obj.transform.GetChild(0).GetComponent<Image>().color = color;
            Obj.SetActive(false);
        }
        yield break;

    }
    #endregion FadeOut

    #region 버튼 response를 천천히

    /// <summary>
    /// Ends at once if the button is not interactable when called. After the 0.2 scaled-second
    /// wait, interactable is not checked again and the onClick listeners are run directly.
    /// </summary>
    public IEnumerator DelayButtonOnClick(GameObject Btn_Obj)
    {
        if (!Btn_Obj.GetComponent<Button>().interactable)
            yield break;
        yield return new WaitForSeconds(0.2f);
        Btn_Obj.GetComponent<Button>().onClick.Invoke();

        yield break;
    }
    #endregion
}
