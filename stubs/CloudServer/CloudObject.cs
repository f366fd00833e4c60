// Stand-in for the game's cloud backend client library: a record (key/value fields) kept in a
// bucket on the server, and the file body of a record in a file bucket. Not the real library;
// requests go to CloudServer.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>The key/value fields a record or a user carries.</summary>
public abstract class CloudFieldSet
{
    private protected readonly Dictionary<string, object> m_fields = new Dictionary<string, object>();

    /// <summary>A field's value; null when there is no such field.</summary>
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
}

public class CloudObject : CloudFieldSet
{
    public CloudObject()
    {
    }

    public CloudObject(string bucketName, BucketScope scope)
    {
        BucketName = bucketName;
        Scope = scope;
    }

    /// <summary>Name of the bucket the record belongs to.</summary>
    public string BucketName { get; protected set; }

    public BucketScope Scope { get; protected set; }

    /// <summary>The server's id of the record; empty until it is saved.</summary>
    public string ObjectId { get; set; }

    /// <summary>The file body (records of a file bucket only; null otherwise).</summary>
    public CloudObjectBody Body { get; internal set; }

    /// <summary>Writes the record to its bucket on the server, then calls back with it.</summary>
    public void Save(Action<CloudObject, CloudRequestState> callback = null)
    {
        CloudServer.Request(d =>
        {
            JObject bucket = CloudServer.Bucket(d, BucketName, Scope);
            if (bucket == null)
            {
                return 401;
            }
            if (string.IsNullOrEmpty(ObjectId))
            {
                ObjectId = Guid.NewGuid().ToString("N");
                string owner = CloudServer.SessionUser(d);
                if (owner != null && !Has("_owner"))
                {
                    this["_owner"] = owner;
                }
            }
            JObject record = bucket[ObjectId] as JObject ?? new JObject();
            foreach (KeyValuePair<string, object> field in m_fields)
            {
                record[field.Key] = CloudServer.ToToken(field.Value);
            }
            bucket[ObjectId] = record;
            return 200;
        }, s => Done(callback, s));
    }

    internal void Done(Action<CloudObject, CloudRequestState> callback, CloudRequestState state)
    {
        if (callback != null)
        {
            callback(this, state);
        }
    }

    /// <summary>Removes the record from its bucket on the server, then calls back.</summary>
    public void Delete(Action<CloudObject, CloudRequestState> callback = null)
    {
        CloudServer.Request(d =>
        {
            JObject bucket = CloudServer.Bucket(d, BucketName, Scope);
            return bucket != null && bucket.Remove(ObjectId ?? string.Empty) ? 200 : 404;
        }, s => Done(callback, s));
    }
}

/// <summary>The file body of a record in a file bucket.</summary>
public class CloudObjectBody
{
    public CloudObjectBody(CloudObject owner)
    {
        Owner = owner;
    }

    public CloudObject Owner { get; private set; }

    /// <summary>Uploads an image as the record's body, then calls back with the record.</summary>
    public void UploadImgBody(byte[] data, Action<CloudObject, CloudRequestState> callback)
    {
        CloudServer.Request(d =>
        {
            if (string.IsNullOrEmpty(Owner.ObjectId) || data == null)
            {
                return 404;
            }
            d["Bodies"][Owner.ObjectId] = Convert.ToBase64String(data);
            return 200;
        }, s => Owner.Done(callback, s));
    }

    /// <summary>Makes the body readable by address (served on this machine) and calls back with that address.</summary>
    public void Publish(Action<string> callback)
    {
        string address = null;
        CloudServer.Request(d =>
        {
            if (d["Bodies"][Owner.ObjectId ?? string.Empty] == null)
            {
                return 404;
            }
            address = CloudServer.ServeBodies(d) + Owner.BucketName + "/" + Owner.ObjectId;
            return 200;
        }, s =>
        {
            if (s.ResponseSuccess && callback != null)
            {
                callback(address);
            }
        });
    }
}
