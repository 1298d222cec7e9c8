/*
 * Flags text that contains a blacklisted word, including spellings that swap in look-alike
 * characters. The constructor loads a JSON string array from a Resources text asset. Each word is
 * turned into a regex by replacing every mapped character with a class of alternatives. IsBadWord
 * then tests the input against each pattern, ignoring case, and stops at the first match.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace FendaDex
{
    public class TPBadWordsDetector
    {
		private List<string> _blackList;
		private List<string> _patterns;

		private const string BLACKLIST_FILENAME = "BadWordsList";

        /// <summary>
        /// Only lowercase letters and '@' are looked up; other characters pass through literally,
        /// and IgnoreCase still lets uppercase input match them.
        /// </summary>
        private Dictionary<char, string> _replace = new Dictionary<char, string>()
        {
                { '@', "[a@]" },
                { 'a', "[a@]" }, 
                { 'b', "[bi3]" },
                { 'c', "([c(k])" },
                { 'd', "[d]" },
                { 'e', "[e3]" },
                { 'f', "([fph])" },
                { 'g', "[g6]" },
                { 'h', "[h]" },
                { 'i', "[il!1]" },
                { 'j', "[j]" },
                { 'k', "([c(k])" },
                { 'l', "[l1!i]" },
                { 'm', "[m]" },
                { 'n', "[n]" },
                { 'o', "[o0]" },
                { 'p', "[p]" },
                { 'q', "[q9]" },
                { 'r', "[r]" },
                { 's', "[s$5]" },
                { 't', "[t7]" },
                { 'u', "[uv]" },
                { 'v', "[vuU]" },
                { 'w', "[wvv]" },
                { 'x', "[x]" },
                { 'y', "[y]" },
                { 'z', "[z2]" }
        };

        public TPBadWordsDetector()
        {
			// If the asset is missing, this returns null and reading its text below throws.
			TextAsset badWordsDefinition = (TextAsset)UnityEngine.Resources.Load(BLACKLIST_FILENAME, typeof(TextAsset));            
			string[] blackList = (string[])JsonFx.Json.JsonReader.Deserialize(badWordsDefinition.text, typeof(string[]));

			_blackList = new List<string>(blackList);

			GenerateRegexBlacklist();
        }

		/// <summary>
		/// Generate Regex_Pattern given a blackword.
		/// </summary>
		/// <param name="word">BlackWord</param>
		private void GenerateRegex(string word)
		{
			string replacement;
			string regex = string.Empty;
			char c;

			for (int x = 0; x < word.Length; x++)
			{
				c = word[x];
				if (_replace.TryGetValue(c, out replacement))
				{
					// Example: "cat" becomes "([c(k])[a@][t7]", which matches "k@7" and "CAT".
					regex += replacement;
				}
				else
				{
					// Unmapped characters, regex metacharacters included, are appended unescaped,
					// so they keep their regex meaning.
					regex += c;
				}
			}

			// Patterns are added in blacklist order, so _patterns[i] belongs to _blackList[i].
			_patterns.Add(regex);
		}

		/// <summary>
		/// GenerateRegexBlacklist
		/// </summary>
		private void GenerateRegexBlacklist()
		{
			_patterns = new List<string>();
			for (int i = 0; i < _blackList.Count; i++)
			{
				GenerateRegex(_blackList[i]);
			}
		}

		/// <summary>
        /// Check if a word is a Bad-word.
        /// </summary>
        /// <param name="word">word</param>
        /// <returns>True if Bad-word. False in other hand.</returns>
        public bool IsBadWord(string word)
        {
			// The loop bound relies on _patterns having one entry for each blacklist word.
			for (int i = 0; i < _blackList.Count; i++)
			{                
                // A new Regex is built for each pattern on every call. Match searches for a
                // substring, so a blacklisted word inside a longer word also counts.
                Regex myregex = new Regex(_patterns[i], RegexOptions.IgnoreCase);
                Match myMatch = myregex.Match(word);
                if (myMatch.Success)
                    return true;
            }
            // Also returns false when the blacklist is empty.
            return false;            
        }
    }
}
