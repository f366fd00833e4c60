// Stand-in for the BestHTTP client library (BestHTTP.HTTPManager, HTTPUpdateDelegator). Not the
// real library: SendRequest hands the request to System.Net.Http.HttpClient on a worker thread;
// the finished request is queued and its callback runs on the game's main thread, from
// HTTPUpdateDelegator.Update().
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public static class HTTPManager
    {
        private static readonly HttpClient s_client = CreateClient();
        private static readonly ConcurrentQueue<HTTPRequest> s_finished = new ConcurrentQueue<HTTPRequest>();

        public static bool KeepAliveDefaultValue { get; set; }

        private static HttpClient CreateClient()
        {
            HttpClient client = new HttpClient();
            // Each request sets its own time limit.
            client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
            return client;
        }

        public static HTTPRequest SendRequest(HTTPRequest request)
        {
            HTTPUpdateDelegator.CheckInstance();
            Task.Run(() => Run(request));
            return request;
        }

        private static async Task Run(HTTPRequest request)
        {
            using (CancellationTokenSource timeout = new CancellationTokenSource(request.Timeout))
            {
                try
                {
                    using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(request.MethodType.ToString().ToUpperInvariant()), request.Uri))
                    {
                        message.Headers.ConnectionClose = !request.IsKeepAlive;
                        using (HttpResponseMessage answer = await s_client.SendAsync(message, timeout.Token).ConfigureAwait(false))
                        {
                            byte[] data = await answer.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                            request.Response = new HTTPResponse((int)answer.StatusCode, data);
                        }
                    }
                }
                catch (Exception)
                {
                    // Timed out or failed: the callback gets no response.
                }
            }
            s_finished.Enqueue(request);
        }

        /// <summary>Runs the callbacks of the requests that have finished; main thread only.</summary>
        internal static void OnUpdate()
        {
            HTTPRequest request;
            while (s_finished.TryDequeue(out request))
            {
                if (request.Callback == null)
                {
                    continue;
                }
                try
                {
                    request.Callback(request, request.Response);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }

    /// <summary>The scene object whose Update hands finished requests back to the game.</summary>
    public class HTTPUpdateDelegator : MonoBehaviour
    {
        private static HTTPUpdateDelegator s_instance;

        /// <summary>Creates the delegator's GameObject unless it is in the scene already.</summary>
        public static void CheckInstance()
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject("HTTP Update Delegator");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_instance = go.AddComponent<HTTPUpdateDelegator>();
            }
        }

        private void Update()
        {
            HTTPManager.OnUpdate();
        }
    }
}
