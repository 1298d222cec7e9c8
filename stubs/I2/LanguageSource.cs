// Stand-in for I2 Localization's LanguageSource (I2.Loc): a component holding extra languages and terms, plus the term table behind every source.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    [Serializable]
    public class LanguageData
    {
        public string Name;
        public string Code;
    }

    [Serializable]
    public class TermData
    {
        public string Term;
        public string[] Languages = new string[0];
    }

    [AddComponentMenu("I2/Localization/Source")]
    public class LanguageSource : MonoBehaviour
    {
        public List<LanguageData> mLanguages = new List<LanguageData>();
        public List<TermData> mTerms = new List<TermData>();

        [NonSerialized] TermTable table;

        internal TermTable Table
        {
            get
            {
                if (table == null)
                {
                    table = new TermTable();
                    foreach (var language in mLanguages)
                    {
                        table.AddLanguage(language.Name, language.Code);
                    }
                    foreach (var term in mTerms)
                    {
                        table.AddTerm(term.Term, term.Languages);
                    }
                }
                return table;
            }
        }
    }

    internal sealed class TermTable
    {
        internal readonly List<string> Names = new List<string>();
        internal readonly List<string> Codes = new List<string>();
        readonly Dictionary<string, string[]> terms = new Dictionary<string, string[]>();

        internal void AddLanguage(string name, string code)
        {
            if (string.IsNullOrEmpty(name) || Names.Contains(name))
            {
                return;
            }
            Names.Add(name);
            Codes.Add(code ?? string.Empty);
        }

        internal void AddTerm(string term, string[] translations)
        {
            if (string.IsNullOrEmpty(term))
            {
                return;
            }
            terms[term] = translations ?? new string[0];
        }

        internal bool TryGet(string term, string language, out string translation)
        {
            translation = null;
            string[] cells;
            if (!terms.TryGetValue(term, out cells))
            {
                return false;
            }
            int index = Names.IndexOf(language);
            if (index >= 0 && index < cells.Length && !string.IsNullOrEmpty(cells[index]))
            {
                translation = cells[index];
                return true;
            }
            foreach (var cell in cells)
            {
                if (!string.IsNullOrEmpty(cell))
                {
                    translation = cell;
                    return true;
                }
            }
            return false;
        }

        internal static TermTable FromCsv(string text)
        {
            var result = new TermTable();
            var rows = ParseCsv(text);
            if (rows.Count == 0)
            {
                return result;
            }
            var header = rows[0];
            for (int i = 1; i < header.Count; i++)
            {
                string name = header[i].Trim();
                string code = string.Empty;
                int open = name.LastIndexOf('[');
                if (open > 0 && name.EndsWith("]"))
                {
                    code = name.Substring(open + 1, name.Length - open - 2).Trim();
                    name = name.Substring(0, open).Trim();
                }
                result.AddLanguage(name, code);
            }
            for (int r = 1; r < rows.Count; r++)
            {
                var row = rows[r];
                if (row.Count == 0 || string.IsNullOrEmpty(row[0]))
                {
                    continue;
                }
                var cells = new string[header.Count - 1];
                for (int i = 1; i < header.Count; i++)
                {
                    cells[i - 1] = i < row.Count ? row[i] : string.Empty;
                }
                result.AddTerm(row[0].Trim(), cells);
            }
            return result;
        }

        static List<List<string>> ParseCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            bool any = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"')
                        {
                            cell.Append('"');
                            i++;
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        cell.Append(c);
                    }
                    continue;
                }
                if (c == '"')
                {
                    quoted = true;
                    any = true;
                }
                else if (c == ',')
                {
                    row.Add(cell.ToString());
                    cell.Length = 0;
                    any = true;
                }
                else if (c == '\n' || c == '\r')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    if (any || cell.Length > 0)
                    {
                        row.Add(cell.ToString());
                        rows.Add(row);
                    }
                    row = new List<string>();
                    cell.Length = 0;
                    any = false;
                }
                else if (c != '\uFEFF')
                {
                    cell.Append(c);
                    any = true;
                }
            }
            if (any || cell.Length > 0)
            {
                row.Add(cell.ToString());
                rows.Add(row);
            }
            return rows;
        }
    }
}
