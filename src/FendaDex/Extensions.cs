/*
 * Extension helpers used across the library: argument guards, invariant and ordinal string
 * helpers, file-name cleaning, path tests against a root directory, dictionary helpers and logging
 * tagged with the caller's type name. MakeRelativeTo relies on IsUnderDirectory. Both resolve the
 * path against the root with EnsureAbsolute and compare it with the root as NormalizeDirectory
 * returns it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace FendaDex
{
    public static partial class Extensions
    {
        private const string LOG_FORMAT = "[{0}] {1}";

        private static readonly char[] INVALID_FILE_NAME_CHARS = BuildInvalidFileNameChars();

        #region Validation

        /// <summary>
        /// As an extension method it runs even on a null receiver, so path.ThrowIfNull("path")
        /// throws ArgumentNullException naming that parameter.
        /// </summary>
        public static void ThrowIfNull(this object obj, string name)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>
        /// Null gives ArgumentNullException and a zero-length string gives ArgumentException;
        /// whitespace-only strings pass.
        /// </summary>
        public static void ThrowIfNullOrEmpty(this string str, string name)
        {
            if (str == null)
            {
                throw new ArgumentNullException(name);
            }
            if (str.Length == 0)
            {
                throw new ArgumentException("Value cannot be empty.", name);
            }
        }

        #endregion

        #region Strings

        public static string FormatInvariant(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public static bool EqualsOrdinal(this string str, string other)
        {
            return string.Equals(str, other, StringComparison.Ordinal);
        }

        public static bool ToBool(this string str)
        {
            return StringUtils.ToBool(str);
        }

        /// <summary>
        /// Drops, rather than replaces, each character found in the table, so "a:b?.txt" becomes
        /// "ab.txt". Null and empty input come back unchanged, and the result is empty if every
        /// character was invalid.
        /// </summary>
        public static string RemoveInvalidFileNameCharacters(this string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            StringBuilder builder = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
            {
                if (Array.IndexOf(INVALID_FILE_NAME_CHARS, c) < 0)
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }

        #endregion

        #region Paths

        public static string EnsureAbsolute(this string path, string root)
        {
            path.ThrowIfNull("path");
            if (Path.IsPathRooted(path))
            {
                return path;
            }
            return Path.Combine(root, path);
        }

        /// <summary>
        /// Returns the path unchanged when it isn't under the root. Otherwise, with root "/data"
        /// and path "saves/a.json", the full path "/data/saves/a.json" loses the normalized root
        /// "/data/" and leaves "saves/a.json".
        /// </summary>
        public static string MakeRelativeTo(this string path, string root)
        {
            path.ThrowIfNull("path");
            if (!path.IsUnderDirectory(root))
            {
                return path;
            }

            string fullPath = Path.GetFullPath(path.EnsureAbsolute(root));
            string fullRoot = NormalizeDirectory(root);
            return fullPath.Substring(fullRoot.Length);
        }

        /// <summary>
        /// False for null or empty arguments, and a relative path counts as relative to the root.
        /// The comparison is ordinal, so case matters. The trailing separator added to the root
        /// keeps "/database" from matching root "/data".
        /// </summary>
        public static bool IsUnderDirectory(this string path, string root)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(root))
            {
                return false;
            }

            string fullPath = Path.GetFullPath(path.EnsureAbsolute(root));
            string fullRoot = NormalizeDirectory(root);
            return fullPath.StartsWith(fullRoot, StringComparison.Ordinal);
        }

        private static string NormalizeDirectory(string directory)
        {
            string fullDirectory = Path.GetFullPath(directory);
            if (!fullDirectory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                fullDirectory += Path.DirectorySeparatorChar;
            }
            return fullDirectory;
        }

        #endregion

        #region Collections

        /// <summary>
        /// createValue runs only on a miss, and its result is stored before being returned.
        /// </summary>
        public static TValue Ensure<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> createValue)
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
            {
                value = createValue();
                dictionary.Add(key, value);
            }
            return value;
        }

        /// <summary>
        /// Adds both maps key by key into a new dictionary and skips a null side, so {A: 5} and {A:
        /// 3, B: 1} give {A: 8, B: 1}.
        /// </summary>
        public static IDictionary<TPCreditType, double> ConcatCredits(this IDictionary<TPCreditType, double> credits, IDictionary<TPCreditType, double> otherCredits)
        {
            Dictionary<TPCreditType, double> result = new Dictionary<TPCreditType, double>();
            AddCredits(result, credits);
            AddCredits(result, otherCredits);
            return result;
        }

        private static void AddCredits(IDictionary<TPCreditType, double> target, IDictionary<TPCreditType, double> credits)
        {
            if (credits == null)
            {
                return;
            }

            foreach (var credit in credits)
            {
                double current;
                // A missing key leaves current at 0, so the first value for a key is stored
                // unchanged.
                target.TryGetValue(credit.Key, out current);
                target[credit.Key] = current + credit.Value;
            }
        }

        #endregion

        #region Logs

        public static void Log(this object obj, string format, params object[] args)
        {
            FenleLix.Log(BuildLogMessage(obj, format, args));
        }

        public static void LogError(this object obj, string format, params object[] args)
        {
            FenleLix.LogError(BuildLogMessage(obj, format, args), 1);
        }

        private static string BuildLogMessage(object obj, string format, object[] args)
        {
            // Without arguments the format is used verbatim, so braces in a plain message aren't
            // parsed. Log("done") on an instance of class Foo gives "[Foo] done", and a null
            // receiver gives "[null] done".
            string message = args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args);
            return string.Format(LOG_FORMAT, obj == null ? "null" : obj.GetType().Name, message);
        }

        #endregion

        /// <summary>
        /// Starts from the platform's invalid characters, then adds, without duplicates, the
        /// characters Windows rejects in file names and the control characters 0 to 31, so cleaned
        /// names avoid the same set on every platform.
        /// </summary>
        private static char[] BuildInvalidFileNameChars()
        {
            List<char> chars = new List<char>(Path.GetInvalidFileNameChars());
            foreach (char c in "<>:\"/\\|?*")
            {
                if (!chars.Contains(c))
                {
                    chars.Add(c);
                }
            }
            for (char c = (char)0; c < ' '; c++)
            {
                if (!chars.Contains(c))
                {
                    chars.Add(c);
                }
            }
            return chars.ToArray();
        }
    }
}
