// Stand-in for UnityEngine's logging (Debug, ILogger, Logger, LogType) and UnityEngine.Assertions, written for the .NET build.
using System;
using System.Globalization;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        bool IsLogTypeAllowed(LogType logType);
        void Log(LogType logType, object message);
        void Log(LogType logType, object message, Object context);
        void Log(object message);
        void LogWarning(string tag, object message);
        void LogError(string tag, object message);
        void LogFormat(LogType logType, string format, params object[] args);
        void LogException(Exception exception);
    }

    // Writes each line to standard output, prefixed with its level for warnings, errors, assertions and exceptions.
    internal sealed class ConsoleLogHandler : ILogHandler
    {
        internal static string Prefix(LogType t) => t switch
        {
            LogType.Warning => "Warning: ",
            LogType.Error => "Error: ",
            LogType.Assert => "Error: ",
            LogType.Exception => "Exception: ",
            _ => ""
        };
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            Console.Out.WriteLine(Prefix(logType) + text);
        }
        public void LogException(Exception exception, Object context)
        {
            Console.Out.WriteLine(Prefix(LogType.Exception) + (exception == null ? "null" : exception.ToString()));
        }
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; logEnabled = true; filterLogType = LogType.Log; }
        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; }
        public LogType filterLogType { get; set; }

        // Unity's filter: Exception always passes; otherwise the type must be at or above filterLogType in severity order.
        public bool IsLogTypeAllowed(LogType logType)
        {
            if (!logEnabled) return false;
            if (logType == LogType.Exception || filterLogType == LogType.Exception) return true;
            return logType <= filterLogType;
        }

        static string Text(object message) => message == null ? "Null" : message is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : message.ToString();

        public void Log(LogType logType, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}", Text(message)); }
        public void Log(LogType logType, object message, Object context) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, "{0}", Text(message)); }
        public void Log(LogType logType, string tag, object message) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, "{0}: {1}", tag, Text(message)); }
        public void Log(object message) => Log(LogType.Log, message);
        public void Log(string tag, object message) => Log(LogType.Log, tag, message);
        public void LogWarning(string tag, object message) => Log(LogType.Warning, tag, message);
        public void LogError(string tag, object message) => Log(LogType.Error, tag, message);
        public void LogFormat(LogType logType, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, null, format, args); }
        public void LogFormat(LogType logType, Object context, string format, params object[] args) { if (IsLogTypeAllowed(logType)) logHandler.LogFormat(logType, context, format, args); }
        public void LogException(Exception exception) => LogException(exception, null);
        public void LogException(Exception exception, Object context) { if (logEnabled) logHandler.LogException(exception, context); }
    }

    public static class Debug
    {
        static readonly ILogger defaultLogger = new Logger(new ConsoleLogHandler());

        public static ILogger unityLogger => defaultLogger;
        public static ILogger logger => defaultLogger;
        /// <summary>
        /// Fixed at true in this stub. Unity gives true in the Editor and in development builds,
        /// and false in other player builds.
        /// </summary>
        public static bool isDebugBuild => true;

        internal static void ResetState() { defaultLogger.logEnabled = true; defaultLogger.filterLogType = LogType.Log; defaultLogger.logHandler = new ConsoleLogHandler(); }

        public static void Log(object message) => defaultLogger.Log(LogType.Log, message);
        public static void Log(object message, Object context) => defaultLogger.Log(LogType.Log, message, context);
        public static void LogWarning(object message) => defaultLogger.Log(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => defaultLogger.Log(LogType.Warning, message, context);
        public static void LogError(object message) => defaultLogger.Log(LogType.Error, message);
        public static void LogError(object message, Object context) => defaultLogger.Log(LogType.Error, message, context);
        public static void LogAssertion(object message) => defaultLogger.Log(LogType.Assert, message);
        public static void LogException(Exception exception) => defaultLogger.LogException(exception, null);
        public static void LogException(Exception exception, Object context) => defaultLogger.LogException(exception, context);
        public static void LogFormat(string format, params object[] args) => defaultLogger.LogFormat(LogType.Log, format, args);
        public static void LogFormat(Object context, string format, params object[] args) => ((Logger)defaultLogger).LogFormat(LogType.Log, context, format, args);
        public static void LogWarningFormat(string format, params object[] args) => defaultLogger.LogFormat(LogType.Warning, format, args);
        public static void LogWarningFormat(Object context, string format, params object[] args) => ((Logger)defaultLogger).LogFormat(LogType.Warning, context, format, args);
        public static void LogErrorFormat(string format, params object[] args) => defaultLogger.LogFormat(LogType.Error, format, args);
        public static void LogErrorFormat(Object context, string format, params object[] args) => ((Logger)defaultLogger).LogFormat(LogType.Error, context, format, args);

        /// <summary>
        /// The DrawLine and DrawRay methods do nothing in this stub. Unity draws the line or ray in
        /// the Scene view for the given duration, and in the Game view when gizmos are shown.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        readonly string userMessage;
        public AssertionException(string message, string userMessage) : base(message) { this.userMessage = userMessage; }
        public override string Message => userMessage == null ? base.Message : base.Message + "\n" + userMessage;
    }

    // Failed assertions are logged as errors ("Assertion failed. ..."), Unity's default; set raiseExceptions to throw instead.
    public static class Assert
    {
        public static bool raiseExceptions = false;

        static void Fail(string message, string userMessage)
        {
            var text = "Assertion failed. " + message;
            if (raiseExceptions) throw new AssertionException(text, userMessage);
            Debug.unityLogger.Log(LogType.Assert, userMessage == null ? text : text + "\n" + userMessage);
        }

        /// <summary>
        /// These checks always run in this stub. Unity marks its Assert methods with
        /// Conditional("UNITY_ASSERTIONS"), so their calls are compiled out of builds that lack
        /// that symbol.
        /// </summary>
        public static void IsTrue(bool condition) => IsTrue(condition, null);
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False\nExpected: True", message); }
        public static void IsFalse(bool condition) => IsFalse(condition, null);
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True\nExpected: False", message); }
        public static void IsNull<T>(T value) where T : class => IsNull(value, null);
        public static void IsNull<T>(T value, string message) where T : class { if (!IsNullValue(value)) Fail("Value was not Null\nExpected: Null", message); }
        public static void IsNotNull<T>(T value) where T : class => IsNotNull(value, null);
        public static void IsNotNull<T>(T value, string message) where T : class { if (IsNullValue(value)) Fail("Value was Null\nExpected: Value was not Null", message); }
        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);
        public static void AreEqual<T>(T expected, T actual, string message) { if (!Same(expected, actual)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message); }
        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);
        public static void AreNotEqual<T>(T expected, T actual, string message) { if (Same(expected, actual)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message); }

        static bool IsNullValue(object value) => value is Object o ? o == null : value == null;
        static bool Same<T>(T a, T b) => a is Object || b is Object ? (a as Object) == (b as Object) : System.Collections.Generic.EqualityComparer<T>.Default.Equals(a, b);
    }
}
