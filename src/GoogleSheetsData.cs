using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// The design sheets. Each sheet is a local cache shipped in the resources as "sheets/&lt;name&gt;"
/// (comma separated text, first line the column names); there is no download source, so a sheet
/// is read from there on first use and kept until reload or destroy.
/// </summary>
public class GoogleSheetsData : Singleton<GoogleSheetsData>
{
    public const string c_sheetsPath = "sheets/";

    public class Sheet
    {
        public readonly string m_name;
        public readonly string[] m_header;
        public readonly List<string[]> m_rows;

        public Sheet(string name, string[] header, List<string[]> rows)
        {
            m_name = name;
            m_header = header;
            m_rows = rows;
        }

        public int rowCount
        {
            get { return m_rows.Count; }
        }

        /// <summary>
        /// The index of a column by its name (case-insensitive); -1 when the sheet has none.
        /// </summary>
        public int getColumn(string columnName)
        {
            for (int i = 0; i < m_header.Length; i++)
            {
                if (string.Equals(m_header[i], columnName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The trimmed cell text; empty for a cell the row does not reach.
        /// </summary>
        public string get(int row, int column)
        {
            if (row < 0 || row >= m_rows.Count || column < 0)
            {
                return string.Empty;
            }
            string[] cells = m_rows[row];
            return column < cells.Length ? cells[column] : string.Empty;
        }

        public string get(int row, string columnName)
        {
            return get(row, getColumn(columnName));
        }

        public int getInt(int row, string columnName, int defaultValue = 0)
        {
            float f;
            return parseFloat(get(row, columnName), out f) ? Mathf.RoundToInt(f) : defaultValue;
        }

        public float getFloat(int row, string columnName, float defaultValue = 0f)
        {
            float f;
            return parseFloat(get(row, columnName), out f) ? f : defaultValue;
        }
    }

    Dictionary<string, Sheet> m_sheets = new Dictionary<string, Sheet>();

    /// <summary>
    /// The named sheet, read from the cache on first use (or again when reload is set); null
    /// when the resources have no such sheet.
    /// </summary>
    public Sheet getSheet(string sheetName, bool reload = false)
    {
        Sheet sheet;
        if (!reload && m_sheets.TryGetValue(sheetName, out sheet))
        {
            return sheet;
        }
        TextAsset asset = Resources.Load<TextAsset>(c_sheetsPath + sheetName);
        if (asset == null)
        {
            Debug.LogWarning("GoogleSheetsData: no cached sheet " + c_sheetsPath + sheetName);
            sheet = null;
        }
        else
        {
            sheet = parse(sheetName, asset.text);
        }
        m_sheets[sheetName] = sheet;
        return sheet;
    }

    public void clearCache()
    {
        m_sheets.Clear();
    }

    /// <summary>
    /// Numbers in the sheets are written with a dot, whatever the device's culture.
    /// </summary>
    public static bool parseFloat(string text, out float value)
    {
        return float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Comma separated lines; a cell in double quotes may hold commas and doubled quotes. Blank
    /// lines and lines starting with '#' are skipped.
    /// </summary>
    static Sheet parse(string sheetName, string text)
    {
        string[] header = null;
        List<string[]> rows = new List<string[]>();
        foreach (string rawLine in text.Split('\n'))
        {
            string line = rawLine.TrimEnd('\r');
            if (line.Trim().Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            string[] cells = splitLine(line);
            if (header == null)
            {
                header = cells;
            }
            else
            {
                rows.Add(cells);
            }
        }
        return new Sheet(sheetName, header ?? new string[0], rows);
    }

    static string[] splitLine(string line)
    {
        List<string> cells = new List<string>();
        StringBuilder cell = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (quoted)
            {
                if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                {
                    cell.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    quoted = false;
                }
                else
                {
                    cell.Append(c);
                }
            }
            else if (c == '"')
            {
                quoted = true;
            }
            else if (c == ',')
            {
                cells.Add(cell.ToString().Trim());
                cell.Length = 0;
            }
            else
            {
                cell.Append(c);
            }
        }
        cells.Add(cell.ToString().Trim());
        return cells.ToArray();
    }
}
