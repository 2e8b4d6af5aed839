// Stand-in for the Unity engine: Debug (logs go to standard error and to Application's log callbacks) and LogType.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity's LogType also has Assert = 1, which this stub leaves out. The other values match
    /// Unity.
    /// </summary>
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        internal static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type == LogType.Log ? "" : type.ToString().ToUpperInvariant() + ": ";
            try
            {
                Console.Error.WriteLine(prefix + message);
            }
            catch (Exception)
            {
            }
            Application.RaiseLog(message, stackTrace ?? "", type);
        }

        static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public static void Log(object message)
        {
            Write(LogType.Log, Text(message), null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, Text(message), null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, Text(message), null);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
            try
            {
                Console.Error.WriteLine(exception.StackTrace);
            }
            catch (Exception)
            {
            }
        }

        // Nothing is drawn.
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}
