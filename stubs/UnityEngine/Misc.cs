// Stand-in for the Unity engine (no rendering): logging, application paths, Resources from a folder
// beside the program, analytics that are only logged, and namespaces the code imports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Log and warnings to stdout; errors and exceptions to stderr.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message ?? "Null");
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Console.Out.WriteLine("Warning: " + (message ?? "Null"));
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + (message ?? "Null"));
        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public static class Application
    {
        /// <summary>$PERSISTENT_DATA_PATH if set, else a folder in the user's local application data.</summary>
        public static string persistentDataPath
        {
            get
            {
                // Unity derives this path from the platform and the company and product names.
                // Here it comes from an environment variable or a fixed folder, which is created
                // on every read.
                var path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>Sets Engine.QuitRequested; the host stops.</summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;

        public string text { get; }
    }

    /// <summary>Assets from the folder Resources beside the program: texts (.txt, .bytes, .json) and sprites (.png).</summary>
    public static class Resources
    {
        private static readonly Dictionary<(Type, string), Object> loaded = new Dictionary<(Type, string), Object>();

        public static T Load<T>(string path) where T : Object
        {
            if (loaded.TryGetValue((typeof(T), path), out var cached)) return (T)cached;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            Object asset = null;
            var textFile = new[] { ".txt", ".bytes", ".json" }.Select(e => file + e).FirstOrDefault(File.Exists);
            // Only text and sprite files are recognised. Any other T, such as a prefab GameObject,
            // gives null here, where Unity would load that asset from its Resources folders.
            if (typeof(T).IsAssignableFrom(typeof(TextAsset)) && textFile != null)
                asset = new TextAsset(File.ReadAllText(textFile)) { name = Path.GetFileName(path) };
            else if (typeof(T).IsAssignableFrom(typeof(Sprite)) && File.Exists(file + ".png"))
                asset = new Sprite(Path.GetFileName(path));
            if (asset != null) loaded[(typeof(T), path)] = asset;
            return (T)asset;
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    /// <summary>Events are logged with Debug.Log, not sent.</summary>
    public static class AnalyticsEvent
    {
        public static AnalyticsResult LevelStart(string levelName, IDictionary<string, object> eventData = null) =>
            Send("level_start", levelName, eventData);

        public static AnalyticsResult LevelComplete(string levelName, IDictionary<string, object> eventData = null) =>
            Send("level_complete", levelName, eventData);

        public static AnalyticsResult LevelFail(string levelName, IDictionary<string, object> eventData = null) =>
            Send("level_fail", levelName, eventData);

        public static AnalyticsResult LevelUp(string newLevelName, IDictionary<string, object> eventData = null) =>
            Send("level_up", newLevelName, eventData);

        public static AnalyticsResult FirstInteraction(string actionId = null, IDictionary<string, object> eventData = null) =>
            Send("first_interaction", actionId, eventData);

        private static AnalyticsResult Send(string eventName, string name, IDictionary<string, object> eventData)
        {
            var data = eventData == null ? "" : " {" + string.Join(", ", eventData.Select(kv => $"{kv.Key}={kv.Value}")) + "}";
            Debug.Log($"Analytics {eventName}: {name}{data}");
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message) : base(message)
        {
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) => this.oldName = oldName;

        public string oldName { get; }
    }
}
