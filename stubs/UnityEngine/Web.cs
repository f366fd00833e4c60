// Stand-in for the Unity engine (UnityEngine): WWW, SceneManager and the Android Java bridge. There is no
// network, no scene build and no Java VM here. Not the real engine.
using System;
using System.IO;

namespace UnityEngine
{
    // file:// URLs are read from disk at once; http(s) URLs are fetched as the BestHTTP stand-in fetches
    // them, and a coroutine that yields the WWW waits until the answer came; any other URL completes
    // with an error.
    public class WWW : AsyncOperation
    {
        private readonly string m_Url;
        private byte[] m_Bytes;
        private string m_Error;

        public WWW(string url)
        {
            m_Url = url;
            if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = Uri.UnescapeDataString(url.Substring("file://".Length));
                try
                {
                    m_Bytes = File.ReadAllBytes(path);
                }
                catch (Exception e)
                {
                    m_Error = e.Message;
                }
            }
            else if (url != null && url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                m_DoneFrame = int.MaxValue;
                BestHTTP.HTTPManager.SendRequest(new BestHTTP.HTTPRequest(new Uri(url), BestHTTP.HTTPMethods.Get, false, true, (request, response) =>
                {
                    if (response != null && response.IsSuccess)
                    {
                        m_Bytes = response.Data;
                    }
                    else
                    {
                        m_Error = response == null ? "no answer" : "HTTP " + response.StatusCode;
                    }
                    m_DoneFrame = 0;
                }));
            }
            else
            {
                m_Error = "unsupported address";
            }
        }

        public string error
        {
            get { return m_Error; }
        }

        public byte[] bytes
        {
            get { return m_Bytes ?? new byte[0]; }
        }

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(m_Bytes);
                return t;
            }
        }
    }

    public class AndroidJavaClass
    {
        private readonly string m_ClassName;

        public AndroidJavaClass(string className)
        {
            m_ClassName = className;
        }

        // No Java VM: calls are logged.
        public void CallStatic(string methodName)
        {
            Debug.Log("AndroidJava stand-in: " + m_ClassName + "." + methodName + " (no Java VM)");
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // No scenes are built: the operation completes after one frame.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Debug.Log("SceneManager.LoadSceneAsync: " + sceneName);
            var op = new AsyncOperation();
            op.m_DoneFrame = Time.frameCount + 1;
            return op;
        }
    }
}

namespace UnityStandardAssets.ImageEffects
{
    // Image effect stand-in: keeps its settings, draws nothing.
    public class Blur : UnityEngine.MonoBehaviour
    {
        public int iterations = 3;
        public float blurSpread = 0.6f;
    }
}
