/*
 * Selects the display language through Unity Localization and looks up UI strings by key. Start
 * runs a coroutine that waits for Unity Localization to initialize, reads a language code from the
 * ATS data, and selects the locale with that code, or the first available locale. It then marks
 * itself initialized and raises OnInitialized. Lookups before that point, or for missing tables
 * and keys, return the key itself. GetTextAsync waits for initialization instead of returning the
 * key. SetLanguage reuses the same locale selection and raises OnLanguageChanged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;
using Newtonsoft.Json.Linq;

/// <summary>
/// 로컬라이징 관리자 - Unity Localization API 기반
///
/// Unity Inspector: LocalizationSettings 사용 (Edit > Project Settings > Localization)
/// Code: LocalizationManager.Instance로 접근
/// </summary>
public class LocalizationManager : MonoBehaviour
{
    #region Singleton

    private static LocalizationManager _instance;
    /// <summary>
    /// Finds an existing manager in the scene or creates one that survives scene loads.
    /// AddComponent runs Awake at once, which claims _instance before this assignment stores the
    /// same object.
    /// </summary>
    public static LocalizationManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<LocalizationManager>();
                if (_instance == null)
                {
                    GameObject go = new GameObject("LocalizationManager");
                    _instance = go.AddComponent<LocalizationManager>();
                    DontDestroyOnLoad(go);
                }
            }
            return _instance;
        }
    }

    #endregion

    #region Settings

    [Header("Settings")]
    [SerializeField] private string settingsFilePath = "Config/language_settings";
    /// <summary>
    /// Overwritten with the ATS value by LoadLanguageFromATS; this serialized value remains only
    /// when that read throws.
    /// </summary>
    [SerializeField] private string defaultLanguage = "ko"; // ko, en
    [SerializeField] private string stringTableName = "UI_StringTable";

    #endregion

    #region State

    /// <summary>
    /// Updated only when a locale is actually selected, so it can differ from the code that was
    /// requested.
    /// </summary>
    private string currentLanguage = "ko";
    private bool isInitialized = false;

    public bool IsInitialized => isInitialized;
    public string CurrentLanguage => currentLanguage;

    #endregion

    #region Events

    /// <summary>
    /// 초기화 완료 시 호출
    /// </summary>
    public event System.Action OnInitialized;

    /// <summary>
    /// 언어 변경 시 호출
    /// </summary>
    public event System.Action<string> OnLanguageChanged;

    #endregion

    #region Unity Lifecycle

    /// <summary>
    /// Duplicates destroy themselves, so only one instance keeps handling events.
    /// </summary>
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        StartCoroutine(InitializeLocalization());
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Unity Localization 초기화 및 설정 파일 로드
    /// </summary>
    private IEnumerator InitializeLocalization()
    {
        // Unity Localization 초기화 대기
        yield return LocalizationSettings.InitializationOperation;

        // ATS 파일에서 언어 설정 로드 후 적용
        string targetLanguage = LoadLanguageFromATS();
        // Yielding the nested IEnumerator runs it to completion before initialization is marked
        // done.
        yield return SetLanguageInternal(targetLanguage);

        // Set only after a locale is selected, so GetTextRaw returns keys rather than text from an
        // unselected locale.
        isInitialized = true;
        Debug.Log($"[LocalizationManager] Initialized with language: {currentLanguage}");
        OnInitialized?.Invoke();
    }

    /// <summary>
    /// JSON 파일에서 언어 설정 로드 (기본값)
    /// </summary>
    private string LoadLanguageFromFile()
    {
        // Returns the JSON "language" value, and falls back to defaultLanguage on a missing asset,
        // a parse error, or an empty or absent value.
        try
        {
            TextAsset jsonFile = Resources.Load<TextAsset>(settingsFilePath);
            if (jsonFile != null)
            {
                var json = JObject.Parse(jsonFile.text);
                string language = json["language"]?.ToString();

                if (!string.IsNullOrEmpty(language))
                {
                    Debug.Log($"[LocalizationManager] Loaded language from file: {language}");
                    return language;
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"[LocalizationManager] Failed to load language settings: {e.Message}");
        }

        Debug.Log($"[LocalizationManager] Using default language: {defaultLanguage}");
        return defaultLanguage;
    }
    public string LoadLanguageFromATS()
    {
        try
        {
            // On an exception, defaultLanguage keeps its previous value. A code matching no locale
            // is handled later by SetLanguageInternal's fallback.
            defaultLanguage = SingletonA<MHJsonParser>.Instance.GetStringValue(MHFileManager.LoadATS(), "Language");

        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"[LocalizationManager] Failed to load language settings from ATS: {e.Message}");
        }

        Debug.Log($"[LocalizationManager] Using default language: {defaultLanguage}");
        return defaultLanguage;
    }

    /// <summary>
    /// 언어 설정 (내부 - 초기화용)
    /// </summary>
    private IEnumerator SetLanguageInternal(string langCode)
    {
        // Matches Identifier.Code by exact string equality, so "en" does not match a locale coded
        // "en-US". Without a match it selects locales[0]; with no locales at all, nothing changes.
        var locales = LocalizationSettings.AvailableLocales.Locales;
        UnityEngine.Localization.Locale targetLocale = null;

        // 언어 코드로 Locale 찾기
        foreach (var locale in locales)
        {
            if (locale.Identifier.Code == langCode)
            {
                targetLocale = locale;
                break;
            }
        }

        if (targetLocale != null)
        {
            LocalizationSettings.SelectedLocale = targetLocale;
            currentLanguage = langCode;
            Debug.Log($"[LocalizationManager] Language set to: {langCode}");
        }
        else
        {
            Debug.LogWarning($"[LocalizationManager] Locale not found: {langCode}, using default");

            // 기본 로케일 사용
            if (locales.Count > 0)
            {
                LocalizationSettings.SelectedLocale = locales[0];
                currentLanguage = locales[0].Identifier.Code;
            }
        }

        // Finishes one frame later, so callers waiting on it resume on the next frame.
        yield return null;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// 언어 변경 (런타임) - 외부 호출용
    /// </summary>
    public void SetLanguage(string langCode)
    {
        StartCoroutine(SetLanguageCoroutine(langCode));
    }

    private IEnumerator SetLanguageCoroutine(string langCode)
    {
        yield return SetLanguageInternal(langCode);
        // Passes currentLanguage rather than the request, so after a fallback listeners see the
        // code that was actually chosen.
        OnLanguageChanged?.Invoke(currentLanguage);
    }

    /// <summary>
    /// 텍스트 가져오기 (Unity Localization API 사용)
    /// </summary>
    /// <param name="key">스트링 테이블 키</param>
    /// <returns>번역된 텍스트</returns>
    public string GetText(string key)
    {
        return GetTextRaw(key);
    }

    /// <summary>
    /// 포맷 인자를 사용하여 텍스트 가져오기
    /// </summary>
    /// <param name="key">스트링 테이블 키</param>
    /// <param name="args">포맷 인자</param>
    /// <returns>번역된 텍스트 (인자 포맷팅 적용)</returns>
    public string GetText(string key, params object[] args)
    {
        string format = GetTextRaw(key);
        // Missing arguments return the raw text unchanged, and a format error also returns it
        // unformatted. A missing key returns the key, which is then formatted like any other text.
        if (args == null || args.Length == 0)
            return format;

        try
        {
            return string.Format(format, args);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"[LocalizationManager] String.Format failed for key '{key}': {e.Message}");
            return format;
        }
    }

    /// <summary>
    /// 텍스트 가져오기 (내부 - Unity Localization API)
    /// </summary>
    private string GetTextRaw(string key)
    {
        // For example, GetText("TITLE") before initialization returns "TITLE".
        if (!isInitialized)
        {
            Debug.LogWarning($"[LocalizationManager] Not initialized yet, returning key: {key}");
            return key;
        }

        try
        {
            // 스트링 데이터베이스에서 직접 테이블 로드 후 키로 조회 (CS0229 모호성 회피)
            var table = LocalizationSettings.StringDatabase.GetTable(stringTableName);
            if (table == null)
            {
                Debug.LogWarning($"[LocalizationManager] Table not found: {stringTableName}");
                return key;
            }

            var entry = table.GetEntry(key);
            // An empty translated value is treated the same as a missing key.
            if (entry == null || string.IsNullOrEmpty(entry.LocalizedValue))
            {
                Debug.LogWarning($"[LocalizationManager] Key not found in table '{stringTableName}': {key}");
                return key;
            }

            return entry.LocalizedValue;
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"[LocalizationManager] Failed to get text for key '{key}' from table '{stringTableName}': {e.Message}");
            return key;
        }
    }

    /// <summary>
    /// 비동기로 텍스트 가져오기
    /// </summary>
    public void GetTextAsync(string key, System.Action<string> callback)
    {
        StartCoroutine(GetTextAsyncCoroutine(key, callback));
    }

    /// <summary>
    /// Polls once per frame until initialization finishes; if it never does, the callback is never
    /// invoked.
    /// </summary>
    private IEnumerator GetTextAsyncCoroutine(string key, System.Action<string> callback)
    {
        while (!isInitialized)
        {
            yield return null;
        }

        string text = GetText(key);
        callback?.Invoke(text);
    }

    #endregion
}
