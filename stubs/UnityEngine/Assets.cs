// Stand-ins for Unity's assets and asset-like services: Resources (a registry the host/tests fill), Texture/Sprite/
// Font/TextAsset/AudioClip, AudioSource (records what it plays), AudioListener, Animator (records the state
// it is told to play) and PlayerPrefs (kept in a JSON file, written on Save and on Engine.ApplicationQuit).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        /// <summary>Registers an asset under a Resources path (no extension). A GameObject becomes a prefab asset (Engine.MarkAsPrefab).</summary>
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject g) Engine.MarkAsPrefab(g);
            if (asset != null && string.IsNullOrEmpty(asset.name)) asset.name = Path.GetFileName(path);
            assets[path] = asset;
        }
        internal static void Clear() => assets.Clear();
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        /// <summary>What was registered under path if it is of the type; a TextAsset not registered is read from Application.dataPath/Resources/path.(txt|json|bytes|csv|xml) if present.</summary>
        public static Object Load(string path, Type type)
        {
            if (assets.TryGetValue(path, out var a) && Object.Alive(a))
            {
                if (type.IsInstanceOfType(a)) return a;
                if (a is GameObject g && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            }
            if (type == typeof(TextAsset) || type == typeof(Object))
                foreach (var ext in new[] { ".txt", ".json", ".bytes", ".csv", ".xml" })
                {
                    var f = Path.Combine(Application.dataPath, "Resources", path + ext);
                    if (File.Exists(f)) return new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileName(path) };
                }
            return null;
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        public Sprite() { }
        public Sprite(string name) { this.name = name; }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; set; } = 14;
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text
        {
            get
            {
                var b = m_Bytes;
                return b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? Encoding.UTF8.GetString(b, 3, b.Length - 3) : Encoding.UTF8.GetString(b);
            }
        }
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }

    public sealed class AudioClip : Object
    {
        public AudioClip() { }
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
        public float length { get; private set; }
        public int frequency { get; private set; } = 44100;
        public int channels { get; private set; } = 1;
        public int samples => (int)(length * frequency);
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip(name, (float)lengthSamples / frequency) { channels = channels, frequency = frequency };
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Raised for Play, PlayOneShot and PlayClipAtPoint (the source is null for PlayClipAtPoint).</summary>
        public static event Action<AudioSource, AudioClip> Played;
        public AudioClip clip;
        public float volume = 1f, pitch = 1f, time;
        public bool loop, mute;
        public bool playOnAwake;
        float startedAt = float.NegativeInfinity, playLength;
        bool playing;

        /// <summary>
        /// Playback is timed on Time.time against the clip's length, so time scale changes it while
        /// pitch and time do not. Unity's audio runs on its own clock, and there pitch changes how
        /// long a clip lasts. No sound is made, so volume, mute and volumeScale have no effect.
        /// </summary>
        public bool isPlaying => playing && !destroyed && isActiveAndEnabled && (loop || Time.time < startedAt + playLength);
        public void Play()
        {
            if (clip == null) return;
            playing = true; startedAt = Time.time; playLength = clip.length;
            Played?.Invoke(this, clip);
        }
        public void PlayOneShot(AudioClip c) => PlayOneShot(c, 1f);
        public void PlayOneShot(AudioClip c, float volumeScale)
        {
            if (c == null) return;
            if (!playing || Time.time >= startedAt + playLength) { playing = true; startedAt = Time.time; playLength = c.length; }
            Played?.Invoke(this, c);
        }
        public void Stop() => playing = false;
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { if (clip != null) Played?.Invoke(null, clip); }
        void OnEnable() { if (playOnAwake && clip != null && !playing) Play(); }
        void OnDisable() => playing = false;
    }

    public class Animator : Behaviour
    {
        /// <summary>The state last given to Play (null after Rebind or before any Play).</summary>
        public string CurrentState { get; private set; }
        public void Play(string stateName) => Play(stateName, -1, 0f);
        public void Play(string stateName, int layer) => Play(stateName, layer, 0f);
        /// <summary>
        /// Only the name is kept: layer and normalizedTime are ignored, and no state machine,
        /// parameters or transitions run, unlike Unity's Animator.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) => CurrentState = stateName;
        public void Rebind() => CurrentState = null;
    }

    public static class PlayerPrefs
    {
        class Store { public Dictionary<string, int> ints = new(); public Dictionary<string, float> floats = new(); public Dictionary<string, string> strings = new(); }
        static Store store;
        /// <summary>The JSON file; null means Path.Combine(Application.persistentDataPath, "PlayerPrefs.json").</summary>
        public static string FilePath;
        static string PathNow => FilePath ?? Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Store S
        {
            get
            {
                if (store != null) return store;
                try { store = File.Exists(PathNow) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(PathNow)) : null; }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
                return store ??= new Store();
            }
        }
        internal static void ResetMemory() => store = null;
        internal static void SaveIfLoaded() { if (store != null) Save(); }
        static void Remove(string key) { S.ints.Remove(key); S.floats.Remove(key); S.strings.Remove(key); }
        public static void SetInt(string key, int v) { Remove(key); S.ints[key] = v; }
        public static void SetString(string key, string v) { Remove(key); S.strings[key] = v ?? ""; }
        public static int GetInt(string key, int def = 0) => S.ints.TryGetValue(key, out var v) ? v : def;
        public static string GetString(string key, string def = "") => S.strings.TryGetValue(key, out var v) ? v : def;
        public static bool HasKey(string key) => S.ints.ContainsKey(key) || S.floats.ContainsKey(key) || S.strings.ContainsKey(key);
        public static void DeleteKey(string key) => Remove(key);
        public static void DeleteAll() { S.ints.Clear(); S.floats.Clear(); S.strings.Clear(); }
        public static void Save()
        {
            var p = PathNow;
            var dir = Path.GetDirectoryName(p);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(p, JsonConvert.SerializeObject(S, Formatting.Indented));
        }
    }
}
