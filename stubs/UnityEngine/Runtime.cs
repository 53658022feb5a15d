// Stand-in for the Unity engine (not the engine itself): time, log, resources and the data folder.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float fixedTime { get; internal set; }

        public static float realtimeSinceStartup { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Game");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public static class Resources
    {
        /// <summary>
        /// Reads Resources/NAME.txt beside the program; null when there is none.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            var file = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            // Only TextAsset loads here, from a .txt file, and any other type gives null. Unity's
            // Resources.Load also returns other asset types.
            if (typeof(T) != typeof(TextAsset) || !File.Exists(file))
            {
                return null;
            }

            return (T) (Object) new TextAsset(File.ReadAllText(file)) { name = path };
        }
    }
}
