// Stand-in for the game engine (UnityEngine): the engine is not on these machines. Clock, screen, player settings,
// folders, log, JSON and downloads. The clock moves only as EngineLoop runs frames; the screen size, the folders and
// the settings file are set by the caller.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Frame time. Real and scaled time are the same clock here: the one EngineLoop moves on.</summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime => deltaTime;
        public static float realtimeSinceStartup => time;
        public static int frameCount { get; private set; }

        internal static void Advance(float seconds)
        {
            deltaTime = seconds;
            time += seconds;
            frameCount++;
        }

        internal static void Reset() => time = deltaTime = frameCount = 0;
    }

    /// <summary>The screen size in points; the caller sets it (1280 x 720 until then).</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    /// <summary>The player's folders and version; the caller may point the folders elsewhere.</summary>
    public static class Application
    {
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "engine-stand-in", "persistent");
        public static string version { get; set; } = "1.0";
        public static bool isEditor => false;
        /// <summary>The player named by ENGINE_PLATFORM (OSXPlayer, WindowsPlayer, LinuxPlayer), else the player of the
        /// machine this runs on; the caller may say another.</summary>
        public static RuntimePlatform platform { get; set; } = Enum.TryParse(Environment.GetEnvironmentVariable("ENGINE_PLATFORM"), out RuntimePlatform named) ? named
            : OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        /// <summary>Ends the player, as the engine does: the process exits.</summary>
        public static void Quit() => Environment.Exit(0);
    }

    public enum RuntimePlatform { OSXPlayer, WindowsPlayer, LinuxPlayer }

    /// <summary>Settings kept in memory; when FilePath is set they are read from it and Save writes them there.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values = new Dictionary<string, string>();
        static string file;

        public static string FilePath
        {
            get => file;
            set
            {
                file = value;
                values = file is not null && File.Exists(file)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
            }
        }

        public static string GetString(string key, string defaultValue) => values.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) => values[key] = value;
        public static void DeleteKey(string key) => values.Remove(key);

        public static void Save()
        {
            if (file is null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            File.WriteAllText(file, JsonSerializer.Serialize(values));
        }
    }

    /// <summary>The log, written to the console: messages to standard output, warnings and errors to standard error.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    /// <summary>JSON to objects as the engine does it: public fields only, missing ones keep their initial values.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    info =>
                    {
                        if (info.Kind != JsonTypeInfoKind.Object) return;
                        for (int i = info.Properties.Count - 1; i >= 0; i--)
                            if (info.Properties[i].AttributeProvider is PropertyInfo) info.Properties.RemoveAt(i);
                    },
                },
            },
        };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    /// <summary>A download started at construction: file:// URLs are read from disk, others fetched over HTTP.</summary>
    public class WWW
    {
        static readonly HttpClient http = new HttpClient();
        readonly string url;
        readonly Task<byte[]> download;

        public WWW(string url)
        {
            this.url = url;
            download = Task.Run(() => url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
                ? File.ReadAllBytesAsync(new Uri(url).LocalPath) : http.GetByteArrayAsync(url));
        }

        public bool isDone => download.IsCompleted;

        /// <summary>The downloaded sound (length from a WAV header); an empty clip if the download failed.</summary>
        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            byte[] data = download.IsCompletedSuccessfully ? download.Result : null;
            return AudioClip.FromBytes(Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath), data);
        }
    }
}
