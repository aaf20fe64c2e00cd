// Stand-in for Unity's UnityEngine.Debug (engine not available): Log prints only when DORRADEX_LOG is set; warnings and errors go to stderr.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly bool verbose = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DORRADEX_LOG"));

        public static void Log(object message) { if (verbose) Console.WriteLine(message); }
        /// <summary>
        /// The context argument is dropped. In Unity it ties the Console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception)
        {
            EngineHost.Exceptions.Add(exception);
            Console.Error.WriteLine("Exception: " + exception);
        }
        public static void LogException(Exception exception, Object context) => LogException(exception);
        /// <summary>
        /// Nothing is drawn here, while Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
    }
}
