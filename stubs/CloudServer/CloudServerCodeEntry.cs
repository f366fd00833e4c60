// Stand-in for the game's cloud backend client library: running a named function on the server
// (server code). Not the real library; CloudServer runs the functions it knows.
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
        Dictionary<string, string> result = new Dictionary<string, string>();
        CloudServer.Request(d => CloudServer.RunCode(d, functionName, args ?? new Dictionary<string, object>(), result), s => callback(result, s));
    }
}
