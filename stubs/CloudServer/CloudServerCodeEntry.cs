// Stand-in for the game's cloud backend client library: running a named function on the server
// (server code). Not the real library; the server side is filled in by issue 3.
using System;
using System.Collections.Generic;

public class CloudServerCodeEntry
{
    /// <summary>
    /// Runs the server function with the arguments (null for none) and calls back with its result
    /// fields; the function's answer is under "returnedValue".
    /// </summary>
    public void Execute(string functionName, Dictionary<string, object> args, Action<Dictionary<string, string>, CloudRequestState> callback)
    {
        throw new NotImplementedException("issue 3: Start");
    }
}
