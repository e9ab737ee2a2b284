// Stand-in for the Unity engine (UnityEngine): Application, Time, Debug, SystemInfo and PlayerPrefs (persisted to a file); only the members the project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string s_DataPath;

        public static event LogCallback logMessageReceivedThreaded;

        public static event Action<bool> focusChanged;

        public static event Action quitting;

        public static bool isPlaying => true;

        public static bool isEditor => false;

        public static string version => PlayerLoopHost.Version;

        public static int targetFrameRate { get; set; } = -1;

        // The path in UNITY_PERSISTENT_DATA_PATH, or ~/.config/unity3d/<company>/<product>; created on first use.
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    path = Path.Combine(home, ".config", "unity3d", PlayerLoopHost.CompanyName, PlayerLoopHost.ProductName);
                }
                path = Path.GetFullPath(path);
                if (path != s_DataPath)
                {
                    Directory.CreateDirectory(path);
                    s_DataPath = path;
                }
                return path;
            }
        }

        public static string consoleLogPath => Debug.LogFilePath;

        public static void Quit() => PlayerLoopHost.RequestQuit(0);

        public static void Quit(int exitCode) => PlayerLoopHost.RequestQuit(exitCode);

        internal static bool HasLogListeners => logMessageReceivedThreaded != null;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);


        internal static void RaiseQuitting() => quitting?.Invoke();
    }

    public static partial class Time
    {
        internal static double s_Time;
        internal static double s_UnscaledTime;
        internal static float s_DeltaTime;
        internal static float s_UnscaledDeltaTime;
        internal static float s_TimeScale = 1f;
        internal static int s_FrameCount;

        public static float time => (float)s_Time;

        public static float deltaTime => s_DeltaTime;

        public static float unscaledTime => (float)s_UnscaledTime;

        public static int frameCount => s_FrameCount;

        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = Math.Max(0f, value);
        }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Advance(float step)
        {
            s_FrameCount++;
            s_UnscaledDeltaTime = step;
            s_UnscaledTime += step;
            s_DeltaTime = step * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = 0;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            s_TimeScale = 1f;
            s_FrameCount = 0;
            fixedDeltaTime = 0.02f;
        }
    }

    // Logs go to the console (errors and warnings to stderr) and to Player.log in the persistent data folder,
    // and raise Application.logMessageReceivedThreaded.
    public static partial class Debug
    {
        static readonly object s_Lock = new object();
        static StreamWriter s_File;
        static bool s_FileFailed;
        [ThreadStatic] static bool s_InHandler;

        internal static string LogFilePath => Path.Combine(Application.persistentDataPath, "Player.log");

        public static void Log(object message) => Write(LogType.Log, Format(message), null);

        public static void LogWarning(object message) => Write(LogType.Warning, Format(message), null);

        public static void LogError(object message) => Write(LogType.Error, Format(message), null);

        public static void LogException(Exception exception)
        {
            if (exception == null)
            {
                return;
            }
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace ?? "");
        }

        static string Format(object message) => message?.ToString() ?? "Null";

        static void Write(LogType type, string message, string stackTrace)
        {
            bool wantsStack = Application.HasLogListeners && !s_InHandler;
            if (stackTrace == null)
            {
                stackTrace = wantsStack ? new System.Diagnostics.StackTrace(2, false).ToString() : "";
            }
            var text = type == LogType.Exception && stackTrace.Length > 0 ? message + "\n" + stackTrace : message;
            lock (s_Lock)
            {
                if (type == LogType.Log)
                {
                    Console.Out.WriteLine(text);
                }
                else
                {
                    Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "" : "Error: ") + text);
                }
                WriteFile(text);
            }
            if (wantsStack)
            {
                s_InHandler = true;
                try
                {
                    Application.RaiseLog(message, stackTrace, type);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
                finally
                {
                    s_InHandler = false;
                }
            }
        }

        static void WriteFile(string text)
        {
            if (s_FileFailed)
            {
                return;
            }
            try
            {
                if (s_File == null)
                {
                    var stream = new FileStream(LogFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                    s_File = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                }
                s_File.WriteLine(text);
            }
            catch (Exception)
            {
                s_FileFailed = true;
            }
        }
    }

    public static partial class SystemInfo
    {
        static string s_Id;

        public static string deviceName => Environment.MachineName;

        // A stable hash of the machine id (or the machine name when there is none).
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_Id == null)
                {
                    string source = Environment.MachineName;
                    try
                    {
                        if (File.Exists("/etc/machine-id"))
                        {
                            source = File.ReadAllText("/etc/machine-id").Trim();
                        }
                    }
                    catch (IOException)
                    {
                    }
                    var hash = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(source));
                    s_Id = Convert.ToHexString(hash).ToLowerInvariant();
                }
                return s_Id;
            }
        }
    }

    // Kept in memory and written to PlayerPrefs.json in the persistent data folder by Save (and when the application quits).
    public static partial class PlayerPrefs
    {
        static readonly object s_Lock = new object();
        static string s_Path;
        static Dictionary<string, object> s_Values;
        static readonly JsonSerializerOptions s_Options = new JsonSerializerOptions
        {
            WriteIndented = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
        };

        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Dictionary<string, object> Values
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_Values == null || s_Path != path)
                {
                    s_Path = path;
                    s_Values = new Dictionary<string, object>();
                    try
                    {
                        if (File.Exists(path))
                        {
                            var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path), s_Options) ?? new Store();
                            foreach (var p in store.Ints ?? new Dictionary<string, int>())
                            {
                                s_Values[p.Key] = p.Value;
                            }
                            foreach (var p in store.Floats ?? new Dictionary<string, float>())
                            {
                                s_Values[p.Key] = p.Value;
                            }
                            foreach (var p in store.Strings ?? new Dictionary<string, string>())
                            {
                                s_Values[p.Key] = p.Value;
                            }
                        }
                    }
                    catch (Exception e) when (e is IOException || e is JsonException)
                    {
                        Debug.LogWarning("PlayerPrefs could not be read: " + e.Message);
                    }
                }
                return s_Values;
            }
        }

        static void Set(string key, object value)
        {
            lock (s_Lock)
            {
                Values[key] = value;
            }
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (s_Lock)
            {
                return Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
            }
        }

        public static void SetInt(string key, int value) => Set(key, value);

        public static void SetFloat(string key, float value) => Set(key, value);

        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);

        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);

        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);

        public static bool HasKey(string key)
        {
            lock (s_Lock)
            {
                return Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Lock)
            {
                Values.Remove(key);
            }
        }

        public static void Save()
        {
            lock (s_Lock)
            {
                var store = new Store();
                foreach (var p in Values)
                {
                    switch (p.Value)
                    {
                        case int i:
                            store.Ints[p.Key] = i;
                            break;
                        case float f:
                            store.Floats[p.Key] = f;
                            break;
                        case string s:
                            store.Strings[p.Key] = s;
                            break;
                    }
                }
                var tmp = s_Path + ".tmp";
                File.WriteAllText(tmp, JsonSerializer.Serialize(store, s_Options));
                File.Move(tmp, s_Path, true);
            }
        }

        // Forgets the values held in memory, so the next call reads the file again.
        internal static void Unload()
        {
            lock (s_Lock)
            {
                s_Values = null;
            }
        }
    }
}
