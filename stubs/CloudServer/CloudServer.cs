// Stand-in for the game's cloud backend service and its client's request loop: the server side
// (users, buckets of records, file bodies, server code) kept in a JSON file under
// Application.persistentDataPath (cloudserver.json). Not the real service; nothing goes on the network.
// Each request runs on the next frame, on the main thread, then calls back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class CloudServer
{
    private static readonly Queue<Action> s_queue = new Queue<Action>();
    private static CloudServerRunner s_runner;

    /// <summary>The session token requests are sent with (the signed-in user's); empty when none.</summary>
    public static string Token { get; set; }

    public static string FilePath
    {
        get { return Path.Combine(Application.persistentDataPath, "cloudserver.json"); }
    }

    /// <summary>
    /// Queues a request: on the next frame work runs on the stored data and answers a status code
    /// (the data is written back on 2xx), then done gets the outcome.
    /// </summary>
    internal static void Request(Func<JObject, int> work, Action<CloudRequestState> done)
    {
        if (s_runner == null)
        {
            s_queue.Clear();
            GameObject go = new GameObject("CloudServer");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_runner = go.AddComponent<CloudServerRunner>();
        }
        s_queue.Enqueue(delegate
        {
            JObject data = Load();
            int code = work(data);
            if (code >= 200 && code < 300)
            {
                File.WriteAllText(FilePath, data.ToString());
            }
            if (done != null)
            {
                done(new CloudRequestState(HTTPRequestStates.Finished, code));
            }
        });
    }

    internal static void RunPending()
    {
        for (int count = s_queue.Count; count > 0 && s_queue.Count > 0; count--)
        {
            try
            {
                s_queue.Dequeue()();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    private static JObject Load()
    {
        JObject data = new JObject();
        if (File.Exists(FilePath))
        {
            using (JsonTextReader reader = new JsonTextReader(new StreamReader(FilePath)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                data = JObject.Load(reader);
            }
        }
        foreach (string part in new[] { "Users", "Buckets", "Bodies" })
        {
            if (data[part] == null)
            {
                data[part] = new JObject();
            }
        }
        return data;
    }

    /// <summary>The users by id: { Account, Password, Token, Fields }.</summary>
    internal static JObject Users(JObject data)
    {
        return (JObject)data["Users"];
    }

    /// <summary>Id of the user with that value (e.g. "Account", "Token"), or null.</summary>
    internal static string FindUser(JObject data, string key, string value)
    {
        JProperty user = Users(data).Properties().FirstOrDefault(p => !string.IsNullOrEmpty(value) && (string)p.Value[key] == value);
        return user != null ? user.Name : null;
    }

    /// <summary>Id of the user the session token belongs to, or null.</summary>
    internal static string SessionUser(JObject data)
    {
        return FindUser(data, "Token", Token);
    }

    /// <summary>A bucket's records by id; a user bucket is the session user's own (null without one).</summary>
    internal static JObject Bucket(JObject data, string name, BucketScope scope)
    {
        if (scope == BucketScope.User)
        {
            string user = SessionUser(data);
            if (user == null)
            {
                return null;
            }
            name += "@" + user;
        }
        JObject buckets = (JObject)data["Buckets"];
        if (buckets[name] == null)
        {
            buckets[name] = new JObject();
        }
        return (JObject)buckets[name];
    }

    internal static JToken ToToken(object value)
    {
        return value == null ? JValue.CreateNull() : JToken.FromObject(value);
    }

    /// <summary>Runs a server function for the session user; 404 for a function this server lacks.</summary>
    internal static int RunCode(JObject data, string name, Dictionary<string, object> args, Dictionary<string, string> result)
    {
        string user = SessionUser(data);
        if (user == null)
        {
            return 401;
        }
        if (name == "get_numberid")
        {
            // A short number per user, handed out in order and kept in the user's fields.
            JObject fields = (JObject)Users(data)[user]["Fields"];
            int number = fields["NumberId"] != null ? (int)fields["NumberId"] : 0;
            if (number == 0)
            {
                number = data["NextNumberId"] != null ? (int)data["NextNumberId"] : 1;
                data["NextNumberId"] = number + 1;
                fields["NumberId"] = number;
            }
            result["returnedValue"] = number.ToString();
            return 200;
        }
        if (name == "sync_friend_data")
        {
            // Copies the fields into every friend record that other users keep of this user.
            int count = 0;
            foreach (JProperty bucket in ((JObject)data["Buckets"]).Properties().Where(p => p.Name.StartsWith("GameFriends@")))
            {
                foreach (JObject record in ((JObject)bucket.Value).Properties().Select(p => p.Value).OfType<JObject>()
                    .Where(r => (string)r["FriendUserId"] == user))
                {
                    foreach (KeyValuePair<string, object> arg in args)
                    {
                        record[arg.Key] = ToToken(arg.Value);
                    }
                    count++;
                }
            }
            result["returnedValue"] = count.ToString();
            return 200;
        }
        return 404;
    }
}

/// <summary>Runs the queued requests once per frame.</summary>
internal class CloudServerRunner : MonoBehaviour
{
    private void Update()
    {
        CloudServer.RunPending();
    }
}
