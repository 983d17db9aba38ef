// Stand-in for Unity's Debug: messages go to the console (warnings and errors prefixed) and to
// Application.logMessageReceived; drawing and Break do nothing.
using System;
namespace UnityEngine
{
    public static class Debug
    {
        // Only exceptions carry a stack trace.
        static void Write(LogType type, string prefix, string text, string stackTrace)
        {
            Console.WriteLine(prefix + text);
            Application.RaiseLogMessage(text, stackTrace, type);
        }

        static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public static void Log(object message) { Write(LogType.Log, "", Text(message), ""); }
        /// <summary>
        /// The context is ignored here, whereas in Unity it links the message to that object in the
        /// Editor console.
        /// </summary>
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Write(LogType.Warning, "Warning: ", Text(message), ""); }
        public static void LogError(object message) { Write(LogType.Error, "Error: ", Text(message), ""); }
        public static void LogError(object message, Object context) { LogError(message); }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, "Exception: ", exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        public static void DrawLine(Vector3 start, Vector3 end) {}
        public static void DrawLine(Vector3 start, Vector3 end, Color color) {}
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) {}
        public static void DrawRay(Vector3 start, Vector3 dir) {}
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) {}
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) {}
        public static void Break() {}
    }
}
