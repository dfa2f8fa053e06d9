/*
 * Typed getters and setters over a JsonObject, with no state of their own. Each getter converts
 * through Convert with the invariant culture, so a stored string "12" reads as 12. A stored 3.5
 * read through GetIntegerValue gives 4, because Convert rounds halves to even; 2.5 gives 2.
 */
using System.Globalization;
using System.Net.Json;

/// <summary>
/// Typed reads and writes on a JsonObject. A null object, a missing key or an index out of range
/// gives the default value (false, 0, 0.0, null).
/// </summary>
public class MHJsonParser
{
    public bool GetBoolValue(JsonObject json, string key)
    {
        return System.Convert.ToBoolean(json?[key], CultureInfo.InvariantCulture);
    }

    public int GetIntegerValue(JsonObject json, string key)
    {
        // A value outside the int range throws instead of giving 0, and so does text that is not a
        // number.
        return System.Convert.ToInt32(json?[key], CultureInfo.InvariantCulture);
    }

    public double GetDoubleValue(JsonObject json, string key)
    {
        return System.Convert.ToDouble(json?[key], CultureInfo.InvariantCulture);
    }

    public string GetStringValue(JsonObject json, string key)
    {
        return ToText(json?[key]);
    }

    public JsonObject GetJsonObject(JsonObject json, string key)
    {
        // A key that holds any other kind of value gives null, just as a missing key does.
        return json?[key] as JsonObject;
    }

    public string GetArrayValue(JsonObject json, int nIdx)
    {
        return ToText(json?[nIdx]);
    }

    public void SetObjectValue(JsonObject json, string key, string value)
    {
        // Unlike the getters, the setters dereference the object directly, so a null object throws
        // here.
        json[key] = value;
    }

    public void SetObjectValue(JsonObject json, string key, int value)
    {
        json[key] = value;
    }

    public void SetArrayValue(JsonObject json, int nIdx, string value)
    {
        json[nIdx] = value;
    }

    public void SetArrayValue(JsonObject json, int nIdx, int value)
    {
        json[nIdx] = value;
    }

    private static string ToText(object value)
    {
        return value == null ? null : System.Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
