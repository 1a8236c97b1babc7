// Stand-in for the Unity engine (UnityEngine): Time, Debug, Application with scene loading, Screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        static float _fixedDeltaTime = 0.02f;

        public static float time { get { return (float)EngineLoop._time; } }
        public static float deltaTime { get { return EngineLoop._inFixed ? _fixedDeltaTime : (float)EngineLoop._delta; } }
        public static float fixedDeltaTime { get { return _fixedDeltaTime; } set { _fixedDeltaTime = value; } }
        public static float realtimeSinceStartup { get { return (float)EngineLoop.RealTime; } }
        public static int frameCount { get { return EngineLoop._frameCount; } }
        // Kept for callers; the stand-in's clock always runs at real speed.
        public static float timeScale { get; set; } = 1f;
    }

    public static class Debug
    {
        static readonly object _lock = new object();

        public static void Log(object message) { Write(string.Empty, message); }
        public static void LogWarning(object message) { Write("[W] ", message); }
        public static void LogError(object message) { Write("[E] ", message); }
        public static void LogException(Exception exception)
        {
            string at = exception.StackTrace?.Split('\n')[0].Trim();
            Write("[E] ", exception.GetType().Name + ": " + exception.Message + (string.IsNullOrEmpty(at) ? string.Empty : " (" + at + ")"));
        }

        static void Write(string prefix, object message)
        {
            // Unlike Unity, each message goes to standard error on one line, with its line breaks
            // turned into " | ".
            string text = (message == null ? "Null" : message.ToString()).Replace("\r", "").Replace("\n", " | ");
            lock (_lock) Console.Error.WriteLine(prefix + text);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed, assignable values here; in Unity they are read-only and follow the
        /// actual window.
        /// </summary>
        public static int width = 1024;
        public static int height = 768;
    }

    public static class Application
    {
        static readonly Dictionary<string, Action> _levels = new Dictionary<string, Action>();

        /// <summary>
        /// Always true in this stub; in Unity it is false in edit mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }

        // Stand-in-own: what a scene holds; the builder runs when the level is activated.
        public static void RegisterLevel(string name, Action build) { _levels[name] = build; }

        public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
        {
            AsyncOperation op = new AsyncOperation();
            if (levelName == null || !_levels.TryGetValue(levelName, out op._build))
            {
                Debug.LogError("Level '" + levelName + "' couldn't be loaded because it has not been added to the build settings.");
                op.progress = 1f;
                op.isDone = true;
                return op;
            }
            EngineLoop._loads.Add(op);
            return op;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal Action _build;

        internal AsyncOperation() { }

        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        // Called once per frame: loading goes to 0.9 over three frames, activation waits for allowSceneActivation.
        internal void Advance()
        {
            if (progress < 0.9f) { progress = Math.Min(0.9f, progress + 0.3f); return; }
            if (!allowSceneActivation) return;
            EngineLoop._loads.Remove(this);
            try { _build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            progress = 1f;
            isDone = true;
        }
    }
}
