// Stand-in for UnityEngine.Debug (Unity is not part of this build): messages go to the console (warnings and errors to stderr) and to Application.logMessageReceived.
using System;

namespace UnityEngine {
    public enum LogType {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug {
        public static void Log(object message) {
            Write(LogType.Log, message, null);
        }

        /// <summary>
        /// The context object is ignored here and in every other overload that takes one, while
        /// Unity uses it to point at that object in the Editor console.
        /// </summary>
        public static void Log(object message, Object context) {
            Write(LogType.Log, message, null);
        }

        public static void LogFormat(string format, params object[] args) {
            Write(LogType.Log, string.Format(format, args), null);
        }

        public static void LogWarning(object message) {
            Write(LogType.Warning, message, null);
        }

        public static void LogWarning(object message, Object context) {
            Write(LogType.Warning, message, null);
        }

        public static void LogWarningFormat(string format, params object[] args) {
            Write(LogType.Warning, string.Format(format, args), null);
        }

        public static void LogError(object message) {
            Write(LogType.Error, message, null);
        }

        public static void LogError(object message, Object context) {
            Write(LogType.Error, message, null);
        }

        public static void LogErrorFormat(string format, params object[] args) {
            Write(LogType.Error, string.Format(format, args), null);
        }

        public static void LogException(Exception exception) {
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace);
        }

        public static void LogException(Exception exception, Object context) {
            LogException(exception);
        }

        private static void Write(LogType type, object message, string stackTrace) {
            var text = message == null ? "Null" : message.ToString();
            if (type == LogType.Log) {
                Console.Out.WriteLine(text);
            } else {
                Console.Error.WriteLine(stackTrace == null ? text : text + "\n" + stackTrace);
            }
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }
}
