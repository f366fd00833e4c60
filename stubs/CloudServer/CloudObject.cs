// Stand-in for the game's cloud backend client library: a record (key/value fields) kept in a
// bucket on the server, and the file body of a record in a file bucket. Not the real library;
// the fields live in memory, and the server round trips are filled in by issue 3.
using System;
using System.Collections.Generic;

public class CloudObject
{
    private readonly Dictionary<string, object> m_fields = new Dictionary<string, object>();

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

    /// <summary>A field's value; null when the record has no such field.</summary>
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

    /// <summary>Writes the record to its bucket on the server, then calls back with it.</summary>
    public void Save(Action<CloudObject, CloudRequestState> callback = null)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Removes the record from its bucket on the server, then calls back.</summary>
    public void Delete(Action<CloudObject, CloudRequestState> callback = null)
    {
        throw new NotImplementedException("issue 3: Start");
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

    /// <summary>The uploaded bytes; null before an upload.</summary>
    public byte[] Data { get; private set; }

    /// <summary>Uploads an image as the record's body, then calls back with the record.</summary>
    public void UploadImgBody(byte[] data, Action<CloudObject, CloudRequestState> callback)
    {
        throw new NotImplementedException("issue 3: Start");
    }

    /// <summary>Makes the body readable by address and calls back with that address.</summary>
    public void Publish(Action<string> callback)
    {
        throw new NotImplementedException("issue 3: Start");
    }
}
