/*
 * Static shortcuts to LocalizationManager.Instance that keep working without one: with no manager,
 * Get returns the key itself with any format arguments dropped, CurrentLanguage reads "ko" and
 * IsReady reads false.
 */
using UnityEngine;

public static class Loc
{
    public static string Get(string key)
    {
        if (LocalizationManager.Instance == null)
        {
            return key;
        }
        return LocalizationManager.Instance.GetText(key);
    }

    public static string Get(string key, params object[] args)
    {
        if (LocalizationManager.Instance == null)
        {
            return key;
        }
        return LocalizationManager.Instance.GetText(key, args);
    }

    public static string CurrentLanguage => LocalizationManager.Instance?.CurrentLanguage ?? "ko";
    public static bool IsReady => LocalizationManager.Instance?.IsInitialized ?? false;
}
