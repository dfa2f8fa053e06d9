/*
 * Keeps the program's settings as one JSON object in a shared singleton. The object is loaded once
 * when the instance is built and written back only when Save is called. All reads and writes go
 * through the MHJsonParser singleton against that in-memory object, so changes stay in memory
 * until Save runs.
 */
using System.Net.Json;

// Config Class
public class Config : SingletonA<Config>
{
    public JsonObject m_json { get; private set; }

    private Config()
    {
        // The file is read only here, so later changes to the stored file are not picked up by
        // this instance.
        m_json = MHFileManager.ReadConfig();
    }

    public void Release()
    {
        // After this the getters and setters pass null to the parser, and no method here loads the
        // file again.
        m_json = null;
    }

    public void Save()
    {
        MHFileManager.Write("config", m_json);
    }

    public bool GetValueBool(string key)
    {
        return SingletonA<MHJsonParser>.Instance.GetBoolValue(m_json, key);
    }

    public int GetValueInt(string key)
    {
        return SingletonA<MHJsonParser>.Instance.GetIntegerValue(m_json, key);
    }

    public int GetValueInt(string key, int nIdx)
    {
        // Indexed reads take the object stored under the key and fetch element nIdx as text before
        // converting it.
        JsonObject json = SingletonA<MHJsonParser>.Instance.GetJsonObject(m_json, key);
        string strData = SingletonA<MHJsonParser>.Instance.GetArrayValue(json, nIdx);
        // A missing element reads as 0, so a stored 0 cannot be told apart from an absent value.
        if (strData == null) return 0;
        return System.Convert.ToInt32(strData);
    }

    public double GetValueDouble(string key)
    {
        return SingletonA<MHJsonParser>.Instance.GetDoubleValue(m_json, key);
    }

    public double GetValueDouble(string key, int nIdx)
    {
        JsonObject json = SingletonA<MHJsonParser>.Instance.GetJsonObject(m_json, key);
        string strData = SingletonA<MHJsonParser>.Instance.GetArrayValue(json, nIdx);
        if (strData == null) return 0;
        // Invariant culture makes "2.5" parse as 2.5 on any machine locale, which matches JSON's
        // dot decimal separator.
        return System.Convert.ToDouble(strData, System.Globalization.CultureInfo.InvariantCulture);
    }

    public string GetValueString(string key)
    {
        return SingletonA<MHJsonParser>.Instance.GetStringValue(m_json, key);
    }

    public void SetObjectValue(string key, string value)
    {
        SingletonA<MHJsonParser>.Instance.SetObjectValue(m_json, key, value);
    }

    public void SetObjectValue(string key, int value)
    {
        SingletonA<MHJsonParser>.Instance.SetObjectValue(m_json, key, value);
    }

    public void SetArrayValue(string key, int nIdx, string value)
    {
        JsonObject json = SingletonA<MHJsonParser>.Instance.GetJsonObject(m_json, key);
        // If the key is missing, the write silently does nothing and no new entry is created.
        if (json == null) return;
        SingletonA<MHJsonParser>.Instance.SetArrayValue(json, nIdx, value);
    }

    public void SetArrayValue(string key, int nIdx, int value)
    {
        JsonObject json = SingletonA<MHJsonParser>.Instance.GetJsonObject(m_json, key);
        if (json == null) return;
        SingletonA<MHJsonParser>.Instance.SetArrayValue(json, nIdx, value);
    }
}
