// Stand-in for the game's cloud backend client library: a user account on the server (account,
// password, fields stored with the user). Not the real library; the fields live in memory, and
// the server round trips are filled in by issue 3.
using System;
using System.Collections.Generic;

public class CloudUser
{
    private readonly Dictionary<string, object> m_fields = new Dictionary<string, object>();

    public CloudUser()
    {
        UserId = string.Empty;
        ServerTime = DateTime.Now;
    }

    public string Account { get; set; }

    public string Passward { get; set; }

    /// <summary>The server's id of the user; empty until signed in.</summary>
    public string UserId { get; protected set; }

    /// <summary>The server's clock, as read at the last sign-in.</summary>
    public DateTime ServerTime { get; protected set; }

    /// <summary>The short number the server hands out per user (field "NumberId"); 0 until given.</summary>
    public int NumberId
    {
        get
        {
            object value = this["NumberId"];
            return value == null ? 0 : Convert.ToInt32(value.ToString());
        }
        set
        {
            this["NumberId"] = value;
        }
    }

    /// <summary>A field stored with the user; null when there is no such field.</summary>
    public object this[string key]
    {
        get
        {
            object value;
            return m_fields.TryGetValue(key, out value) ? value : null;
        }
        set
        {
            m_fields[key] = value;
        }
    }

    public bool Has(string key)
    {
        return m_fields.ContainsKey(key);
    }

    public ICollection<string> Keys
    {
        get { return m_fields.Keys; }
    }

    /// <summary>Signs in with Account and Passward, then calls back with the user read from the server.</summary>
    public void Login(Action<CloudUser, CloudRequestState> callback)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Signs in with a token from an earlier sign-in.</summary>
    public void LoginWithToken(string token, Action<CloudUser, CloudRequestState> callback)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Creates the account on the server; calls back with the server's status code (409: exists).</summary>
    public void Register(Action<int, CloudRequestState> callback)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Writes the fields to the server, then calls back with the user.</summary>
    public void Update(Action<CloudUser, CloudRequestState> callback)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Writes the fields to the server.</summary>
    public void Save(Action onSuccess, Action onError)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Removes the fields stored with the user on the server.</summary>
    public void Clear(Action onSuccess, Action onError)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Removes the user from the server.</summary>
    public void Delete(Action onSuccess = null)
    {
        throw new NotImplementedException("issue 3: Start");
    }
}
