// Stand-in for the game's cloud backend service and its client's request loop: the server side
// (users, buckets of records, file bodies, server code) kept in a JSON file under
// Application.persistentDataPath (cloudserver.json). Not the real service; requests go to no network,
// and only published file bodies are served over http on this machine (localhost).
// Each request runs on the next frame, on the main thread, then calls back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class CloudServer
{
    private static readonly Queue<Action> s_queue = new Queue<Action>();
    private static CloudServerRunner s_runner;
    private static readonly object s_fileLock = new object();
    private static readonly HashSet<int> s_bodyPorts = new HashSet<int>();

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
            if (data["BodyPort"] != null)
            {
                ServeBodies(data);
            }
            int code = work(data);
            if (code >= 200 && code < 300)
            {
                lock (s_fileLock)
                {
                    File.WriteAllText(FilePath, data.ToString());
                }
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

    /// <summary>
    /// Serves the published bodies over http on this machine, on the port that the data keeps
    /// (BodyPort, picked when the first body is published), so that their addresses answer in later
    /// runs too; a port taken already is another run of this server's. Answers the bodies' address.
    /// </summary>
    internal static string ServeBodies(JObject data)
    {
        if (data["BodyPort"] == null)
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            data["BodyPort"] = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
        }
        int port = (int)data["BodyPort"];
        if (s_bodyPorts.Add(port))
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            try
            {
                listener.Start();
                new Thread(() => AnswerBodies(listener)) { IsBackground = true }.Start();
            }
            catch (HttpListenerException e)
            {
                Debug.Log("[CloudServer] bodies served elsewhere: " + e.Message);
            }
        }
        return "http://localhost:" + port + "/cloud/";
    }

    /// <summary>Answers each request for /cloud/bucket/id with the stored body of record id.</summary>
    private static void AnswerBodies(HttpListener listener)
    {
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            JToken body;
            lock (s_fileLock)
            {
                body = Load()["Bodies"][context.Request.Url.Segments.Last()];
            }
            context.Response.StatusCode = body != null ? 200 : 404;
            if (body != null)
            {
                byte[] bytes = Convert.FromBase64String((string)body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }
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

    /// <summary>
    /// A bucket's records by id; a user bucket is the session user's own (null without one). A user's
    /// bucket is kept as name@userId, and is reached under that name as an application bucket.
    /// </summary>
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
        if (name == "add_friend")
        {
            // Makes the session user and args FriendUserId friends: the friend's record of the user
            // takes the other fields of args, the user's record of the friend the friend's progress.
            string friend = Str(args["FriendUserId"]);
            JObject them = Users(data)[friend] as JObject;
            if (them == null)
            {
                return 404;
            }
            JObject theirs = new JObject { { "FriendUserId", user }, { "_owner", friend } };
            foreach (KeyValuePair<string, object> arg in args.Where(a => a.Key != "FriendUserId"))
            {
                theirs[arg.Key] = ToToken(arg.Value);
            }
            JObject f = (JObject)them["Fields"];
            JObject mine = new JObject
            {
                { "FriendUserId", friend }, { "_owner", user }, { "DisplayName", f["DisplayName"] }, { "HeadUrl", f["HeadUrl"] },
                { "AvailabeStage", f["AvailabeStage"] }, { "FinishedStage", f["FinishedStageCount"] }, { "TotalStars", f["TotalStar"] },
                { "Stars", f["Stars"] }, { "Scores", f["Scores"] }, { "LastLoginTime", f["LoginTime"] },
            };
            string id = Guid.NewGuid().ToString("N");
            Bucket(data, "GameFriends@" + friend, BucketScope.Application)[id] = theirs;
            Bucket(data, "GameFriends", BucketScope.User)[id] = mine;
            result["returnedValue"] = new JObject { { "ObjectId", id }, { "Fields", mine } }.ToString(Formatting.None);
            return 200;
        }
        if (name == "get_users")
        {
            // The users whose fields equal the arguments ("UserId" matches the id or the account).
            JArray found = new JArray();
            foreach (JProperty p in Users(data).Properties())
            {
                JObject fields = (JObject)p.Value["Fields"];
                if (args.All(a => a.Key == "UserId" ? Str(a.Value) == p.Name || Str(a.Value) == (string)p.Value["Account"] : Str(fields[a.Key]) == Str(a.Value)))
                {
                    found.Add(new JObject { { "UserId", p.Name }, { "Account", p.Value["Account"] }, { "Fields", fields } });
                }
            }
            result["returnedValue"] = found.ToString(Formatting.None);
            return 200;
        }
        if (name == "challenge_rooms")
        {
            return ChallengeRooms(data, user, args, result);
        }
        return 404;
    }

    private static string Str(object value)
    {
        return value == null ? null : Convert.ToString(value is JValue ? ((JValue)value).Value : value, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The challenge rooms (bucket ChallengeRooms: RoomId, RoomName, Area1, State) of 1000 places, with
    /// their free places and best three on args Day. With "Join" the user goes into that open room
    /// (0: the first with a free place, or a new one in args Area1), leaving the day's result behind.
    /// </summary>
    private static int ChallengeRooms(JObject data, string user, Dictionary<string, object> args, Dictionary<string, string> result)
    {
        JObject rooms = Bucket(data, "ChallengeRooms", BucketScope.Application);
        JObject me = (JObject)Users(data)[user]["Fields"];
        Func<JToken, List<JObject>> members = r => Users(data).Properties().Select(p => (JObject)p.Value["Fields"])
            .Where(f => Str(f["ChallengeRoomId"]) == Str(r["RoomId"])).ToList();
        object join;
        if (args.TryGetValue("Join", out join))
        {
            int id = Convert.ToInt32(join);
            JToken room = rooms.PropertyValues().FirstOrDefault(r => Str(r["State"]) == "1" && (id == 0 ? members(r).Count < 1000 : Str(r["RoomId"]) == id.ToString()));
            if (room == null && id == 0)
            {
                room = new JObject { { "RoomId", rooms.Count + 1 }, { "RoomName", "Room " + (rooms.Count + 1) }, { "Area1", Str(args["Area1"]) }, { "State", 1 } };
                rooms[Guid.NewGuid().ToString("N")] = room;
            }
            if (room == null)
            {
                return 404;
            }
            if (Str(me["ChallengeRoomId"]) != Str(room["RoomId"]) && Str(me["ChallengeDay"]) == Str(args["Day"]))
            {
                me["ChallengeDay"] = string.Empty;
                me["ChallengeLevel"] = -1;
                me["ChallengeScore"] = 0;
            }
            me["ChallengeRoomId"] = room["RoomId"];
        }
        JArray list = new JArray();
        foreach (JToken r in rooms.PropertyValues())
        {
            JObject copy = (JObject)r.DeepClone();
            List<JObject> inRoom = members(r);
            copy["EmptyPosition"] = 1000 - inRoom.Count;
            List<JObject> top = inRoom.Where(f => Str(f["ChallengeDay"]) == Str(args["Day"])).OrderByDescending(f => (int?)f["ChallengeScore"] ?? 0).Take(3)
                .Select(f => new JObject { { "ChallengeName", f["DisplayName"] }, { "HeadUrl", f["HeadUrl"] }, { "ChallengeLevel", f["ChallengeLevel"] }, { "ChallengeScore", f["ChallengeScore"] } }).ToList();
            while (top.Count < 3)
            {
                top.Add(new JObject { { "ChallengeName", string.Empty } });
            }
            copy["Top3"] = new JArray(top);
            list.Add(copy);
        }
        result["returnedValue"] = new JObject { { "RoomId", me["ChallengeRoomId"] ?? new JValue(0) }, { "Rooms", list } }.ToString(Formatting.None);
        return 200;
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
