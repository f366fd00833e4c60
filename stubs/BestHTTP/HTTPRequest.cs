// Stand-in for the BestHTTP client library (BestHTTP.HTTPRequest, HTTPResponse, HTTPMethods,
// HTTPRequestStates). Not the real library: requests are handed on to System.Net.Http.HttpClient
// by HTTPManager; there is no cache and no cookie handling.
using System;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get
    }

    public enum HTTPRequestStates
    {
        Finished,
        TimedOut
    }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPRequest
    {
        public HTTPRequest(Uri uri, HTTPMethods methodType, bool isKeepAlive, bool disableCache, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            IsKeepAlive = isKeepAlive;
            Callback = callback;
            Timeout = TimeSpan.FromSeconds(60);
        }

        public Uri Uri { get; set; }

        public HTTPMethods MethodType { get; set; }

        public bool IsKeepAlive { get; set; }

        public OnRequestFinishedDelegate Callback { get; set; }

        /// <summary>The answer; null until it came, and when the request failed or timed out.</summary>
        public HTTPResponse Response { get; internal set; }

        /// <summary>Time allowed for the whole request.</summary>
        public TimeSpan Timeout { get; set; }
    }

    public class HTTPResponse
    {
        private Texture2D m_texture;

        public HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data ?? new byte[0];
        }

        public int StatusCode { get; private set; }

        public byte[] Data { get; private set; }

        /// <summary>True for status codes 200-299 and 304.</summary>
        public bool IsSuccess
        {
            get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; }
        }

        /// <summary>The body as a texture; null when the body is empty.</summary>
        public Texture2D DataAsTexture2D
        {
            get
            {
                if (m_texture == null && Data.Length > 0)
                {
                    Texture2D texture = new Texture2D(0, 0);
                    if (texture.LoadImage(Data))
                    {
                        m_texture = texture;
                    }
                }
                return m_texture;
            }
        }
    }
}
