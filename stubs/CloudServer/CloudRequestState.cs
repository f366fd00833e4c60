// Stand-in for the game's cloud backend client library: the outcome of one request to the
// server. Not the real library.
using BestHTTP;

public class CloudRequestState
{
    public CloudRequestState(HTTPRequestStates state, int responseCode)
    {
        State = state;
        ResponseCode = responseCode;
    }

    /// <summary>How the request ended (Finished or TimedOut).</summary>
    public HTTPRequestStates State { get; private set; }

    /// <summary>The server's status code (e.g. 200, 404, 409); 0 when no answer came.</summary>
    public int ResponseCode { get; private set; }

    /// <summary>True when the request finished with a 2xx answer.</summary>
    public bool ResponseSuccess
    {
        get { return State == HTTPRequestStates.Finished && ResponseCode >= 200 && ResponseCode < 300; }
    }
}

/// <summary>Who a bucket belongs to: the whole application, or one user.</summary>
public enum BucketScope
{
    Application,
    User
}
