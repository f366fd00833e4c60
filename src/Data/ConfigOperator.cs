using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Reads a key/value config file, Resources/Config/&lt;name&gt;.txt, one "key=value" per line.
/// Blank lines and lines starting with "#" or "//" are skipped; spaces around key and value are
/// trimmed; a repeated key keeps its last value. ReadTable reads the table files.
/// </summary>
public class ConfigOperator
{
    private readonly string m_name;
    private readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

    public ConfigOperator(string name)
    {
        m_name = name;
    }

    /// <summary>
    /// Loads (or reloads) the file. A missing file leaves the config empty.
    /// </summary>
    public void Read()
    {
        m_values.Clear();
        string text = ResourceManager.Singleton.LoadTextFile(m_name);
        using (StringReader reader = new StringReader(text))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("//"))
                {
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                string key = line.Substring(0, eq).Trim();
                string value = line.Substring(eq + 1).Trim();
                m_values[key] = value;
            }
        }
    }

    /// <summary>
    /// The value of key, or string.Empty when the key is absent.
    /// </summary>
    public string GetStringValue(string key)
    {
        string value;
        if (m_values.TryGetValue(key, out value))
        {
            return value;
        }
        return string.Empty;
    }

    /// <summary>
    /// The value of key as an int, or 0 when the key is absent or empty. A value that is not a
    /// whole number throws FormatException.
    /// </summary>
    public int GetIntValue(string key)
    {
        string value = GetStringValue(key);
        if (value.Length == 0)
        {
            return 0;
        }
        return Convert.ToInt32(value);
    }

    /// <summary>
    /// Reads a table file, Resources/Config/&lt;name&gt;.txt: the first line names the columns,
    /// each further line is a row; cells are separated by '|' and trimmed. Blank lines and lines
    /// starting with "#" or "//" are skipped. Each row maps column name to cell ("" when the row
    /// is short). A missing file gives no rows.
    /// </summary>
    public static List<Dictionary<string, string>> ReadTable(string name)
    {
        List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
        string[] columns = null;
        using (StringReader reader = new StringReader(ResourceManager.Singleton.LoadTextFile(name)))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("//"))
                {
                    continue;
                }
                string[] cells = line.Split('|');
                if (columns == null)
                {
                    columns = cells.Select(p => p.Trim()).ToArray();
                    continue;
                }
                Dictionary<string, string> row = new Dictionary<string, string>();
                for (int i = 0; i < columns.Length; i++)
                {
                    row[columns[i]] = i < cells.Length ? cells[i].Trim() : string.Empty;
                }
                rows.Add(row);
            }
        }
        return rows;
    }
}
