// Stand-in for the I2 Localization plugin: term lookup in the game's translation CSV (Resources/I2Languages).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public static string CurrentLanguageCode { get; set; } = "en";

        private static List<string> s_Languages;
        private static Dictionary<string, List<string>> s_Terms;

        /// <summary>
        /// The term in the current language; the first language's text if the current language
        /// has no column or an empty cell; null for a missing term. fixForRTL matters only for
        /// right-to-left languages, which the translation file does not hold.
        /// </summary>
        public static string GetTranslation(string term, bool fixForRTL = true)
        {
            if(s_Terms == null) _Load();
            List<string> row;
            if(term == null || !s_Terms.TryGetValue(term, out row)) return null;
            int col = s_Languages.IndexOf(CurrentLanguageCode);
            string text = col >= 0 && col + 1 < row.Count ? row[col + 1] : null;
            return string.IsNullOrEmpty(text) && row.Count > 1 ? row[1] : text ?? "";
        }

        /// <summary>Header "Key,&lt;language code&gt;,...", then one row per term.</summary>
        private static void _Load()
        {
            s_Languages = new List<string>();
            s_Terms = new Dictionary<string, List<string>>();
            TextAsset asset = Resources.Load<TextAsset>("I2Languages");
            if(asset == null)
            {
                Debug.LogWarning("[I2] Resources/I2Languages not found");
                return;
            }
            List<List<string>> rows = _ParseCsv(asset.text);
            if(rows.Count == 0) return;
            for(int i = 1; i < rows[0].Count; i++) s_Languages.Add(rows[0][i].Trim());
            for(int r = 1; r < rows.Count; r++)
                if(rows[r].Count > 0 && rows[r][0].Length > 0) s_Terms[rows[r][0]] = rows[r];
        }

        /// <summary>Simple CSV: fields in double quotes may hold commas, line breaks and "" for a quote.</summary>
        private static List<List<string>> _ParseCsv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for(int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if(quoted)
                {
                    if(c != '"') field.Append(c);
                    else if(i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else if(c == '"') quoted = true;
                else if(c == ',') { row.Add(field.ToString()); field.Clear(); }
                else if(c == '\n' || c == '\r')
                {
                    if(c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString()); field.Clear();
                    if(row.Count > 1 || row[0].Length > 0) rows.Add(row);
                    row = new List<string>();
                }
                else field.Append(c);
            }
            row.Add(field.ToString());
            if(row.Count > 1 || row[0].Length > 0) rows.Add(row);
            return rows;
        }
    }
}
