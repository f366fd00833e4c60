// Stand-in for the game's cloud backend client library: a user account on the server (account,
// password, fields stored with the user). Not the real library; requests go to CloudServer.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class CloudUser : CloudFieldSet
{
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

    /// <summary>Signs in with Account and Passward, then calls back with the user read from the server.</summary>
    public void Login(Action<CloudUser, CloudRequestState> callback)
    {
        CloudServer.Request(d => SignIn(d, CloudServer.FindUser(d, "Account", Account), Passward), s => callback(this, s));
    }

    /// <summary>Signs in with a token from an earlier sign-in.</summary>
    public void LoginWithToken(string token, Action<CloudUser, CloudRequestState> callback)
    {
        CloudServer.Request(d => SignIn(d, CloudServer.FindUser(d, "Token", token), null), s => callback(this, s));
    }

    /// <summary>Creates the account on the server; calls back with the server's status code (409: exists).</summary>
    public void Register(Action<int, CloudRequestState> callback)
    {
        CloudServer.Request(d =>
        {
            if (string.IsNullOrEmpty(Account) || CloudServer.FindUser(d, "Account", Account) != null)
            {
                return 409;
            }
            JObject user = new JObject();
            user["Password"] = Passward;
            user["Token"] = Guid.NewGuid().ToString("N");
            user["Fields"] = new JObject();
            CloudServer.Users(d)[Guid.NewGuid().ToString("N")] = user;
            Write(user);
            return 201;
        }, s => callback(s.ResponseCode, s));
    }

    /// <summary>Writes the account and fields to the server (409: the account is another user's), then calls back.</summary>
    public void Update(Action<CloudUser, CloudRequestState> callback)
    {
        CloudServer.Request(d =>
        {
            JObject user = CloudServer.Users(d)[UserId ?? string.Empty] as JObject;
            string owner = CloudServer.FindUser(d, "Account", Account);
            return user == null ? 404 : owner != null && owner != UserId ? 409 : Write(user);
        }, s =>
        {
            if (callback != null)
            {
                callback(this, s);
            }
        });
    }

    /// <summary>Writes the fields to the server.</summary>
    public void Save(Action onSuccess, Action onError)
    {
        Update((u, s) => Done(s, onSuccess, onError));
    }

    /// <summary>Removes the fields stored with the user on the server.</summary>
    public void Clear(Action onSuccess, Action onError)
    {
        CloudServer.Request(d =>
        {
            JObject user = CloudServer.Users(d)[UserId ?? string.Empty] as JObject;
            if (user == null)
            {
                return 404;
            }
            user["Fields"] = new JObject();
            m_fields.Clear();
            return 200;
        }, s => Done(s, onSuccess, onError));
    }

    /// <summary>Removes the user from the server.</summary>
    public void Delete(Action onSuccess = null)
    {
        CloudServer.Request(d => CloudServer.Users(d).Remove(UserId ?? string.Empty) ? 200 : 404, s => Done(s, onSuccess, null));
    }

    private int SignIn(JObject data, string id, string password)
    {
        JObject user = id != null ? (JObject)CloudServer.Users(data)[id] : null;
        if (user == null || (password != null && (string)user["Password"] != password))
        {
            return user == null ? 404 : 401;
        }
        UserId = id;
        Account = (string)user["Account"];
        ServerTime = DateTime.Now;
        CloudServer.Token = (string)user["Token"];
        m_fields.Clear();
        foreach (JProperty field in ((JObject)user["Fields"]).Properties())
        {
            m_fields[field.Name] = field.Value;
        }
        return 200;
    }

    private int Write(JObject user)
    {
        user["Account"] = Account;
        JObject fields = (JObject)user["Fields"];
        foreach (KeyValuePair<string, object> field in m_fields)
        {
            fields[field.Key] = CloudServer.ToToken(field.Value);
        }
        return 200;
    }

    private static void Done(CloudRequestState state, Action onSuccess, Action onError)
    {
        Action next = state.ResponseSuccess ? onSuccess : onError;
        if (next != null)
        {
            next();
        }
    }
}
