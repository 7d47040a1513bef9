// Stand-in for the Unity engine: time, screen, input, logging and resources, set by the host where a
// phone would set them.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Seconds that the current frame stands for; the frame loop sets it.
        /// </summary>
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;

        public static int height { get; set; } = 1920;
    }

    public static class Application
    {
        public static string persistentDataPath { get; } = Path.Combine(Path.GetTempPath(), "Wallpaper3D");
    }

    public enum KeyCode
    {
        UpArrow = 273,
        DownArrow = 274
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        /// <summary>
        /// The phone's acceleration; the host sets it.
        /// </summary>
        public static Vector3 acceleration { get; set; }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        /// <summary>
        /// The host: the key is down for the next frame.
        /// </summary>
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
        }
    }

    public static class Debug
    {
        public static readonly Logger unityLogger = new Logger();

        public static void Log(object message)
        {
            unityLogger.Write("Log", message);
        }

        public static void LogError(object message)
        {
            unityLogger.Write("Error", message);
        }
    }

    /// <summary>
    /// Writes to the console; nothing while logEnabled is false.
    /// </summary>
    public class Logger
    {
        public bool logEnabled { get; set; } = true;

        internal void Write(string type, object message)
        {
            if (logEnabled)
            {
                Console.WriteLine(type + ": " + message);
            }
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>
        /// The host: registers a prefab under its path. It leaves the scene and the frame loop.
        /// </summary>
        public static void Register(string path, GameObject prefab)
        {
            prefab.isAsset = true;
            assets[path] = prefab;
        }

        public static Object Load(string path)
        {
            return assets.TryGetValue(path, out Object asset) ? asset : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }
    }
}
