// Stand-in for I2 Localization's language source (I2.Loc.LanguageSourceData, TermData, LanguageData): a table of
// terms by language read from a CSV text (header `Key,<Language>,...`, a language may be written
// "Name [code]"; columns named Type or Desc are skipped).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace I2.Loc
{
    public class LanguageData
    {
        public string Name;
        public string Code;
    }

    public class TermData
    {
        public string Term;
        public string[] Languages;
    }

    public class LanguageSourceData
    {
        public List<LanguageData> mLanguages = new List<LanguageData>();
        public List<TermData> mTerms = new List<TermData>();
        readonly Dictionary<string, TermData> m_dictionary = new Dictionary<string, TermData>();

        public static LanguageSourceData FromCsv(string csv)
        {
            LanguageSourceData source = new LanguageSourceData();
            List<List<string>> rows = ParseCsv(csv);
            if (rows.Count == 0)
                return source;
            List<int> languageColumns = new List<int>();
            List<string> header = rows[0];
            for (int c = 1; c < header.Count; c++)
            {
                string cell = header[c].Trim();
                if (cell.Length == 0 || cell == "Type" || cell == "Desc")
                    continue;
                languageColumns.Add(c);
                source.mLanguages.Add(ParseLanguage(cell));
            }
            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                string key = row.Count > 0 ? row[0].Trim() : string.Empty;
                if (key.Length == 0)
                    continue;
                string[] translations = new string[languageColumns.Count];
                for (int l = 0; l < languageColumns.Count; l++)
                    translations[l] = languageColumns[l] < row.Count ? row[languageColumns[l]] : string.Empty;
                source.AddTerm(key, translations);
            }
            return source;
        }

        public TermData AddTerm(string term, string[] translations)
        {
            TermData data;
            if (!m_dictionary.TryGetValue(term, out data))
            {
                data = new TermData { Term = term };
                mTerms.Add(data);
                m_dictionary[term] = data;
            }
            data.Languages = translations;
            return data;
        }

        // "English [en]" -> English/en; "English" -> the culture's ISO code, else its first two letters.
        static LanguageData ParseLanguage(string cell)
        {
            int open = cell.IndexOf('[');
            int close = cell.IndexOf(']');
            if (open > 0 && close > open)
                return new LanguageData { Name = cell.Substring(0, open).Trim(), Code = cell.Substring(open + 1, close - open - 1).Trim() };
            string code = null;
            try
            {
                foreach (CultureInfo ci in CultureInfo.GetCultures(CultureTypes.NeutralCultures))
                {
                    if (string.Equals(ci.EnglishName, cell, StringComparison.OrdinalIgnoreCase))
                    {
                        code = ci.TwoLetterISOLanguageName;
                        break;
                    }
                }
            }
            catch (Exception) { }
            if (code == null)
                code = cell.Length >= 2 ? cell.Substring(0, 2).ToLowerInvariant() : cell.ToLowerInvariant();
            return new LanguageData { Name = cell, Code = code };
        }

        // RFC 4180 style: quoted cells may hold commas, line breaks and doubled quotes.
        public static List<List<string>> ParseCsv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            if (string.IsNullOrEmpty(text))
                return rows;
            List<string> row = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool quoted = false;
            int i = text[0] == '\uFEFF' ? 1 : 0;
            for (; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                        else quoted = false;
                    }
                    else
                        cell.Append(ch);
                }
                else if (ch == '"')
                    quoted = true;
                else if (ch == ',')
                {
                    row.Add(cell.ToString());
                    cell.Clear();
                }
                else if (ch == '\r' || ch == '\n')
                {
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                        i++;
                    row.Add(cell.ToString());
                    cell.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else
                    cell.Append(ch);
            }
            if (cell.Length > 0 || row.Count > 0)
            {
                row.Add(cell.ToString());
                rows.Add(row);
            }
            rows.RemoveAll(r => r.Count == 1 && r[0].Length == 0);
            return rows;
        }

        /// <summary>
        /// SkipDisabled is ignored, because these languages carry no enabled flag; in I2
        /// Localization it skips languages that are turned off in the source.
        /// </summary>
        public int GetLanguageIndex(string language, bool AllowDiscartingRegion = true, bool SkipDisabled = true)
        {
            if (string.IsNullOrEmpty(language))
                return -1;
            for (int i = 0; i < mLanguages.Count; i++)
                if (string.Equals(mLanguages[i].Name, language, StringComparison.OrdinalIgnoreCase))
                    return i;
            if (AllowDiscartingRegion)
            {
                // "English (Canada)" matches "English".
                string plain = language.Split('(')[0].Trim();
                for (int i = 0; i < mLanguages.Count; i++)
                    if (string.Equals(mLanguages[i].Name.Split('(')[0].Trim(), plain, StringComparison.OrdinalIgnoreCase))
                        return i;
            }
            return -1;
        }

        public int GetLanguageIndexFromCode(string code)
        {
            for (int i = 0; i < mLanguages.Count; i++)
                if (string.Equals(mLanguages[i].Code, code, StringComparison.OrdinalIgnoreCase))
                    return i;
            return -1;
        }

        public TermData GetTermData(string term, bool allowCategoryMistmatch = false)
        {
            if (string.IsNullOrEmpty(term))
                return null;
            TermData data;
            if (m_dictionary.TryGetValue(term, out data))
                return data;
            if (allowCategoryMistmatch)
            {
                // Matches on the part after the last '/', whatever the category.
                string name = term.Substring(term.LastIndexOf('/') + 1);
                foreach (TermData t in mTerms)
                    if (t.Term.Substring(t.Term.LastIndexOf('/') + 1) == name)
                        return t;
            }
            return null;
        }

        public bool ContainsTerm(string term)
        {
            return GetTermData(term) != null;
        }

        // The term's text in the language; an empty cell falls back to the first language that has one.
        public bool TryGetTranslation(string term, out string translation, string language)
        {
            translation = null;
            TermData data = GetTermData(term);
            if (data == null)
                return false;
            int index = GetLanguageIndex(language);
            if (index >= 0 && index < data.Languages.Length && !string.IsNullOrEmpty(data.Languages[index]))
            {
                translation = data.Languages[index];
                return true;
            }
            // This fallback always runs here; I2 Localization chooses by its missing-translation
            // setting, which can also leave the text empty.
            foreach (string t in data.Languages)
            {
                if (!string.IsNullOrEmpty(t))
                {
                    translation = t;
                    return true;
                }
            }
            return false;
        }

        public List<string> GetTermsList(string Category = null)
        {
            List<string> list = new List<string>();
            foreach (TermData t in mTerms)
                if (Category == null || t.Term.StartsWith(Category + "/", StringComparison.Ordinal))
                    list.Add(t.Term);
            return list;
        }
    }
}
