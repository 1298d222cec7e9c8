// Stand-in for UnityEngine's Debug (headless engine stand-in): logs go to standard error, drawing is ignored.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Always true in this stub, whereas Unity reports false in non-development player builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        static void Write(string kind, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.Error.WriteLine(kind == null ? text : kind + ": " + text);
        }

        public static void Log(object message) { Write(null, message); }
        public static void Log(object message, Object context) { Write(null, message); }
        public static void LogWarning(object message) { Write("Warning", message); }
        public static void LogWarning(object message, Object context) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogError(object message, Object context) { Write("Error", message); }
        public static void LogException(Exception exception) { Write("Exception", exception); }
        public static void LogException(Exception exception, Object context) { Write("Exception", exception); }
        public static void LogFormat(string format, params object[] args) { Write(null, string.Format(format, args)); }
        public static void LogWarningFormat(string format, params object[] args) { Write("Warning", string.Format(format, args)); }
        public static void LogErrorFormat(string format, params object[] args) { Write("Error", string.Format(format, args)); }

        public static void Assert(bool condition) { if (!condition) Write("Assertion failed", "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write("Assertion failed", message); }
        public static void Assert(bool condition, string message) { if (!condition) Write("Assertion failed", message); }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }

        /// <summary>
        /// Does nothing in this stub, while in the Unity editor it pauses play mode.
        /// </summary>
        public static void Break() { }
    }
}
