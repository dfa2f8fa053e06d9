using System.IO;
using System.Net.Json;
using UnityEngine;

/// <summary>
/// JSON files of the game: the config beside the game data, and the launcher's ats.bin.
/// </summary>
public class MHFileManager
{
    /// <summary>
    /// The launcher writes ats.bin into its Output folder, the game's working folder.
    /// </summary>
    private const string strATSPath = "Output/ats.bin";

    public static JsonObject ReadConfig()
    {
        return JsonObject.Parse(File.ReadAllText(GetPath("config")));
    }

    public static void Write(string name, JsonObject json)
    {
        File.WriteAllText(GetPath(name), json.ToString());
    }

    public static bool IsFile(string folder, string file)
    {
        return File.Exists(Path.Combine(folder, file));
    }

    /// <summary>
    /// Throws when the launcher has not written the file.
    /// </summary>
    public static JsonObject LoadATS()
    {
        return JsonObject.Parse(File.ReadAllText(strATSPath));
    }

    private static string GetPath(string name)
    {
        return Path.Combine(Application.dataPath, name + ".json");
    }
}
