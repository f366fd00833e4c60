/*
 * Keeps key/value flags from the server in memory and stores the raw string in DB under
 * "ServerExtend". The first instance loads the stored string and becomes Instance. LoadServerFlag
 * saves a new string and rebuilds the map, and the getters read only the map.
 */
using System;
using System.Collections.Generic;

public class ServerFlag
{
    public static ServerFlag Instance;
    Dictionary<string, string> m_serverExtend = new Dictionary<string, string>();
    public ServerFlag()
    {
        // Later instances neither load nor replace Instance, so their map stays empty.
        if (Instance == null)
        {
            LoadServerExtend();
            Instance = this;
        }
        else
        {
        }
        
    }
    void LoadServerExtend()
    {
        m_serverExtend.Clear();
        string dataStr = DB.GetString("ServerExtend");
        string[] strs = dataStr.Split(',');
        if (string.IsNullOrEmpty(dataStr) == false)
        {
            // Entries are separated by '|' and a key from its value by ','; "a,1|b,2" gives a→"1"
            // and b→"2", and for "c,3,4" only "3" is kept.
            string[] args = dataStr.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var entry in args)
            {
                // An entry with no comma, or with a key already added, throws here and is skipped,
                // so the first value for a key wins.
                try
                {
                    string[] kv = entry.Split(',');
                    m_serverExtend.Add(kv[0], kv[1]);
                }
                catch
                {

                }
            }
        }
    }
    public void LoadServerFlag(string serverdata)
    {
        DB.SetString("ServerExtend", serverdata);
        LoadServerExtend();
    }

    public int GetIntFlag(string key)
    {
        if(m_serverExtend.ContainsKey(key))
        {
            // A value that is not a whole number makes Convert.ToInt32 throw; a missing key gives
            // 0.
            return Convert.ToInt32(m_serverExtend[key]);
        }
        return 0;
    }

    public bool ContainsKey(string key)
    {
        return m_serverExtend.ContainsKey(key);
    }

    public string GetStringFlag(string key)
    {
        if (m_serverExtend.ContainsKey(key))
        {
            return m_serverExtend[key];
        }
        return String.Empty;
    }
}
