using UnityEngine;

namespace FendaDex
{
    /// <summary>
    /// Static singleton class that writes to the UnityEngine.Debug logs but also store a history of log entries in
    /// a limited capacity queue
    /// </summary>
    public static class FenleLix
    {
        /// <summary>
        /// Value used to calculate the extra ignore level used on stack trace
        /// </summary>
        private const int STACK_TRACE_BASE_IGNORE_LEVEL = 1;

        /// <summary>
        /// The log history capacity.
        /// </summary>
        private const int LOG_HISTORY_CAPACITY = 1000;

        /// <summary>
        /// The log template string.
        /// </summary>
        private const string LOG_TEMPLATE_STRING = "<color={0}>[{2}] {1} </color>";

        /// <summary>
        /// The log history.
        /// </summary>
        private static DataStructures.LimitedQueue<string> logHistory;

        /// <summary>
        /// Total log entries count
        /// </summary>
        /// <value>The log count.</value>
        internal static int LogCount { get { return logHistory.Count; } }

        /// <summary>
        /// Logs objects to log history, calling ToString on them and concatenating them
        /// </summary>
        /// <param name="objs">Objs.</param>
        public static void Log(params object[] objs)
        {
            // The shared builder is cleared first so text from an earlier call does not leak in.
            // Null elements append nothing.
            Utils.STRING_BUILDER.Clear();
            foreach (var o in objs)
            {
                Utils.STRING_BUILDER.Append(o);
            }
            // The build check lives in the string overload, so the concatenation above runs in
            // every build.
            Log(Utils.STRING_BUILDER.ToString());
        }

        /// <summary>
        /// Logs a string to logHistory
        /// </summary>
        /// <param name="str">String.</param>
        public static void Log(string str)
        {
            //Disable logging on publish build, trusting performance issues with concatenation operation
            if (Utils.IsUnityEditor || Utils.IsDevelopmentBuild)
            {
                Debug.Log(str);
                AddLogEntry(str);
            }
        }

        /// <summary>
        /// Logs to console. separates debug logs between development and release versions. On a release build the error
        /// will be recorded as a non fatal crashlytics  Also produces a stack trace log
        /// </summary>
        public static void LogError(string str, int ignoreStackLevel = 0)
        {
            // The extra level skips this method's own frame, so the trace starts at the caller.
            var stacktrace = GetStackTrace(ignoreStackLevel + 1);

            // Under unit tests errors go through LogWarning instead. The extra level keeps the
            // trace at the original caller.
            if (Utils.IsRunningUnitTests())
            {
                LogWarning(str, ignoreStackLevel + 1);
                return;
            }
            
            // When IsDevelopmentBuild is false the error is not printed and is only recorded as a
            // custom exception.
            if (Utils.IsDevelopmentBuild)
            {
                Debug.LogError(str);
                AddLogEntry(str, "red");
            }
            else
            {
                RecordCustomException("ERROR",str,stacktrace);
            }
        }

        /// <summary>
        /// The context is ignored. Level 1 skips this overload so the trace starts at its caller.
        /// </summary>
        public static void LogError(string str, Object context)
        {
            LogError(str, 1);
        }

        /// <summary>
        /// Logs to console accordingly to built type. Also produces a stack trace log
        /// </summary>
        /// <param name="str"></param>
        /// <param name="ignoreStackLevel"></param>
        public static void LogWarning(string str, int ignoreStackLevel = 0)
        {
            var stacktrace = GetStackTrace(ignoreStackLevel + 1);

            if (Utils.IsUnityEditor || Utils.IsDevelopmentBuild)
            {
                Debug.LogWarning(str);
                AddLogEntry(str,"orange");
            }
            // Warnings are recorded as custom exceptions in every build, not only outside
            // development.
            RecordCustomException("WARNING",str,stacktrace);
        }

        /// <summary>
        /// Just like Debug.Assert, if condition is not met logs to console and produces a stack trace
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="str"></param>
        /// <param name="ignoreStackLevel"></param>
        public static void Assert(bool condition, string str = "Assertion Failed!", int ignoreStackLevel = 0)
        {
            // The extra level accounts for Assert's own frame.
            if (!condition)
                FenleLix.LogError(str, ignoreStackLevel + 1);
        }

        public static void Assert(bool condition, string str, Object context)
        {
            // The context is ignored. Level 1 skips this overload's frame.
            Assert(condition, str, 1);
        }

        /// <summary>
        /// Gets log history entries
        /// </summary>
        /// <returns>The log history.</returns>
        /// <param name="count">Count.</param>
        internal static System.Collections.Generic.IEnumerable<string> GetLogHistory(int count)
        {
            // Returns null, not an empty sequence, until the first entry has been added.
            if (logHistory == null) return null;

            // Takes the last count entries. With 1000 entries and count 50 the interval is 950 to
            // 1000. A count above Count starts at 0.
            return logHistory.GetInterval(Mathf.Max(logHistory.Count - count, 0), logHistory.Count);
        }

        /// <summary>
        /// Gets the caller information in one line of string format, up tho the specified level. Very usefull for
        /// debugging in platforms with no GDB. Also used for crashlytics logs
        /// </summary>
        /// <returns>The stack trace.</returns>
        /// <param name="ignoreStackLevel">Ignore stack level.</param>
        private static string GetStackTrace(int ignoreStackLevel)
        {
            string s = System.Environment.StackTrace;
            int level = ignoreStackLevel + STACK_TRACE_BASE_IGNORE_LEVEL + 1;

            // Split stops at level + 1 pieces, so the last piece holds the remaining trace. With
            // ignoreStackLevel 1, level is 3, three lines are dropped and the fourth piece holds
            // everything after them.
            string[] lines = s.Split("\n".ToCharArray(), level + 1);
            if(lines.Length > 0)
            {
                return lines[lines.Length - 1];
            }
            return "Empty Stack";
        }

        /// <summary>
        /// Records the custom exception.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="str">String.</param>
        /// <param name="stack">Stack.</param>
        private static void RecordCustomException(string type, string str, string stack) {
            Fabric.Crashlytics.Crashlytics.RecordCustomException(type, str, stack);
        }

        /// <summary>
        /// Adds a log to a limited queue of logs for listing during runtime
        /// </summary>
        /// <param name="log">string entry, most likely entry from Debug.log functions</param>
        /// <param name="hexColor">string hexadecimal format color that the entry will be displayed on GUI enum</param>
        private static void AddLogEntry(string log, string hexColor = "white")
        {
            // Created lazily on the first entry and capped at LOG_HISTORY_CAPACITY entries.
            if (logHistory == null) logHistory = new DataStructures.LimitedQueue<string>(LOG_HISTORY_CAPACITY);
            // Arguments map to {0} colour, {1} message and {2} local time, e.g.
            // "<color=red>[HH:mm:ss] message </color>".
            logHistory.Add(LOG_TEMPLATE_STRING.FormatInvariant(hexColor, log, System.DateTime.Now.ToString("HH:mm:ss")));

            // The UI refresh runs on every added entry.
            FenleLixUI.RefreshLogs();
        }
    }
}
