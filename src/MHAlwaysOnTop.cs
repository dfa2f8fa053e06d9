using UnityEngine;

/// <summary>
/// Keeps the game window in front. The only window here is the engine's Screen, so this makes it
/// full screen.
/// </summary>
public class MHAlwaysOnTop
{
    public void BringWindowToTop()
    {
        Screen.fullScreen = true;
    }
}
