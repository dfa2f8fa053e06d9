using UnityEngine;

/// <summary>
/// Puts the window back into full screen when it has left it.
/// </summary>
public class NativeInternaluart : Singleton<NativeInternaluart>
{
    public void FullScreenCheck()
    {
        if (!Screen.fullScreen)
        {
            Screen.SetResolution(Screen.width, Screen.height, true);
        }
    }
}
