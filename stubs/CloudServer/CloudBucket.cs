// Stand-in for the game's cloud backend client library: buckets of records and queries over
// them. Not the real library; queries are answered by CloudServer.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class CloudBucket
{
    public CloudBucket(string name, BucketScope scope)
    {
        Name = name;
        Scope = scope;
    }

    public string Name { get; private set; }

    public BucketScope Scope { get; private set; }

    /// <summary>A new, unsaved record of this bucket.</summary>
    public virtual CloudObject CreateNewObj()
    {
        return new CloudObject(Name, Scope);
    }

    /// <summary>Finds the records that match the query, then calls back with them.</summary>
    public void Query(CloudQuery query, Action<List<CloudObject>, CloudRequestState> callback)
    {
        List<CloudObject> found = new List<CloudObject>();
        CloudServer.Request(d =>
        {
            JObject bucket = CloudServer.Bucket(d, Name, Scope);
            if (bucket == null)
            {
                return 401;
            }
            foreach (JProperty record in bucket.Properties())
            {
                CloudObject obj = new CloudObject(Name, Scope);
                obj.ObjectId = record.Name;
                foreach (JProperty field in ((JObject)record.Value).Properties())
                {
                    obj[field.Name] = field.Value;
                }
                if (query == null || query.Matches(obj))
                {
                    found.Add(obj);
                }
            }
            return 200;
        }, s => callback(found, s));
    }
}

/// <summary>A bucket whose records each carry a file body (e.g. head images).</summary>
public class CloudFileBucket : CloudBucket
{
    public CloudFileBucket(string name, BucketScope scope)
        : base(name, scope)
    {
    }

    /// <summary>A new, unsaved record of this bucket, with an empty body.</summary>
    public override CloudObject CreateNewObj()
    {
        CloudObject obj = base.CreateNewObj();
        obj.Body = new CloudObjectBody(obj);
        return obj;
    }
}

/// <summary>One condition on a record's field.</summary>
public class CloudClause
{
    private CloudClause(string key, object value)
    {
        Key = key;
        Value = value;
    }

    public string Key { get; private set; }

    public object Value { get; private set; }

    /// <summary>Matches records whose field key equals value.</summary>
    public static CloudClause Equals(string key, object value)
    {
        return new CloudClause(key, value);
    }

    /// <summary>True when the record's field satisfies this clause.</summary>
    public bool Matches(CloudObject obj)
    {
        if (!obj.Has(Key))
        {
            return false;
        }
        object field = obj[Key];
        if (field == null || Value == null)
        {
            return field == null && Value == null;
        }
        return string.Equals(Convert.ToString(field, System.Globalization.CultureInfo.InvariantCulture),
            Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture));
    }
}

public class CloudQuery
{
    public CloudQuery(CloudClause clause)
    {
        Clause = clause;
    }

    /// <summary>The condition records must meet; null matches every record.</summary>
    public CloudClause Clause { get; private set; }

    public bool Matches(CloudObject obj)
    {
        return Clause == null || Clause.Matches(obj);
    }
}
