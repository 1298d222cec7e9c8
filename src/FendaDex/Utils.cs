/*
 * Static helpers for several jobs: environment checks through Unity's Application and Debug,
 * logging that runs only in the editor or in development builds, null-checked callback calls, path
 * joining, synchronous reads from the streaming assets folder, and snake_case to camelCase
 * conversion. The two logging helpers share JoinObjects to build their message, and the other
 * helpers stand alone.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace FendaDex
{
    public static class Utils
    {
        private static readonly string[] TEST_ASSEMBLY_PREFIXES = { "xunit", "nunit.framework", "Microsoft.VisualStudio.TestPlatform" };

        /// <summary>
        /// Only ever set to true, so once a test assembly has been seen the result is cached and
        /// later calls skip the scan.
        /// </summary>
        private static bool runningUnitTests;

        public static readonly StringBuilder STRING_BUILDER = new StringBuilder();

        #region Environment

        public static bool IsUnityEditor
        {
            get { return Application.isEditor; }
        }

        public static bool IsDevelopmentBuild
        {
            get { return Debug.isDebugBuild; }
        }

        public static bool IsRunningUnitTests()
        {
            if (runningUnitTests)
            {
                return true;
            }

            // Compares each loaded assembly's name against the prefixes, ignoring case. A negative
            // result is not cached, so every call scans again until a match is found.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                string assemblyName = assembly.GetName().Name;
                foreach (string prefix in TEST_ASSEMBLY_PREFIXES)
                {
                    if (assemblyName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    {
                        runningUnitTests = true;
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool CheckInternetConnection()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        #endregion

        #region Logs

        public static void DebugLog(params object[] objs)
        {
            if (IsUnityEditor || IsDevelopmentBuild)
            {
                FenleLix.Log(JoinObjects(objs));
            }
        }

        public static void DebugLogWarning(params object[] objs)
        {
            if (IsUnityEditor || IsDevelopmentBuild)
            {
                // Unlike DebugLog, warnings go straight to Unity's Debug.LogWarning.
                Debug.LogWarning(JoinObjects(objs));
            }
        }

        /// <summary>
        /// Joins the values with single spaces and writes "null" for a null entry or a null array:
        /// (1, null, "a") gives "1 null a".
        /// </summary>
        private static string JoinObjects(object[] objs)
        {
            if (objs == null)
            {
                return "null";
            }

            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < objs.Length; i++)
            {
                if (i > 0)
                {
                    builder.Append(' ');
                }
                builder.Append(objs[i] == null ? "null" : objs[i].ToString());
            }
            return builder.ToString();
        }

        #endregion

        #region Events

        public static void DispatchEvent(Action action)
        {
            if (action != null)
            {
                action();
            }
        }

        #endregion

        #region Paths

        /// <summary>
        /// Joins the two parts with exactly one forward slash: "a/" and "\b" give "a/b". If one
        /// side is empty, the other is returned unchanged, and two empty sides give an empty
        /// string.
        /// </summary>
        public static string MergePath(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1))
            {
                return path2 ?? string.Empty;
            }
            if (string.IsNullOrEmpty(path2))
            {
                return path1;
            }
            return path1.TrimEnd('/', '\\') + "/" + path2.TrimStart('/', '\\');
        }

        public static string CombinePath(string[] paths)
        {
            paths.ThrowIfNull("paths");

            string result = string.Empty;
            foreach (string path in paths)
            {
                // Null and empty segments are skipped. Path.Combine restarts at any rooted
                // segment, so {"a", "/b"} gives "/b".
                if (!string.IsNullOrEmpty(path))
                {
                    result = Path.Combine(result, path);
                }
            }
            return result;
        }

        /// <summary>
        /// Calls back before returning, passing whether the file exists under
        /// Application.streamingAssetsPath.
        /// </summary>
        public static void isFileInStreamingAssets(string path, Action<bool> callback)
        {
            bool exists = File.Exists(Path.Combine(Application.streamingAssetsPath, path));
            if (callback != null)
            {
                callback(exists);
            }
        }

        public static void ReadFileInStreamingAssets(string path, Action<string> callback)
        {
            string fullPath = Path.Combine(Application.streamingAssetsPath, path);
            // A missing file passes null to the callback instead of throwing.
            string content = File.Exists(fullPath) ? File.ReadAllText(fullPath) : null;
            if (callback != null)
            {
                callback(content);
            }
        }

        #endregion

        #region Strings

        public static string SnakeToCamelCase(string snakeCase)
        {
            if (string.IsNullOrEmpty(snakeCase))
            {
                return snakeCase;
            }

            // Leading, trailing and doubled underscores leave empty segments, which are dropped:
            // "__foo__bar_" gives "fooBar", "HELLO_WORLD" gives "helloWorld", and "___" gives an
            // empty string.
            string[] words = snakeCase.Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder builder = new StringBuilder(snakeCase.Length);
            for (int i = 0; i < words.Length; i++)
            {
                string word = words[i].ToLowerInvariant();
                if (i == 0)
                {
                    builder.Append(word);
                }
                else
                {
                    // RemoveEmptyEntries guarantees every word has at least one character, so
                    // word[0] and a count of Length - 1 stay in range.
                    builder.Append(char.ToUpperInvariant(word[0]));
                    builder.Append(word, 1, word.Length - 1);
                }
            }
            return builder.ToString();
        }

        #endregion
    }
}
