using System.Collections;
using UnityEngine;

/// <summary>
/// A player's head picture on the UISprite of its object. A local head ("Head3", or just "3") shows
/// that sprite; a web address is downloaded through CloudLoginManager, a file:// address is read
/// through WWW. While loading, the default head shows.
/// </summary>
public class SocialHeadTexture : MonoBehaviour
{
    public const string DefaultHead = "Head1";

    /// <summary>True once the object is destroyed; a download finishing later leaves it alone.</summary>
    public bool hasDestroyed;

    private string m_loadingUrl;

    /// <summary>Shows the head that head names: a local head name or a picture address.</summary>
    public void TryDisplayHead(string head)
    {
        m_loadingUrl = null;
        if (string.IsNullOrEmpty(head) || head == "0")
        {
            ShowLocalHead(DefaultHead);
            return;
        }
        if (head.StartsWith("http"))
        {
            if (CloudLoginManager.Instance == null)
            {
                ShowLocalHead(DefaultHead);
                return;
            }
            m_loadingUrl = head;
            CloudLoginManager.Instance.DownLoadHead(head, this);
            return;
        }
        if (head.Contains("://"))
        {
            m_loadingUrl = head;
            StartLoadingHead();
            StartCoroutine(LoadByWWW(head));
            return;
        }
        int number;
        ShowLocalHead(int.TryParse(head, out number) ? "Head" + number : head);
    }

    /// <summary>A download started: the default head shows until EndLoadingHead.</summary>
    public void StartLoadingHead()
    {
        ShowLocalHead(DefaultHead);
    }

    /// <summary>The download ended with img (null: it failed, the default head stays).</summary>
    public void EndLoadingHead(Texture2D img)
    {
        if (img == null)
        {
            ShowLocalHead(DefaultHead);
            return;
        }
        UISprite sprite = GetComponent<UISprite>();
        if (sprite != null)
        {
            sprite.spriteName = m_loadingUrl;
            sprite.enabled = true;
        }
    }

    /// <summary>Shows no picture.</summary>
    public void HideImg()
    {
        UISprite sprite = GetComponent<UISprite>();
        if (sprite != null)
        {
            sprite.enabled = false;
        }
    }

    void OnDestroy()
    {
        hasDestroyed = true;
    }

    private void ShowLocalHead(string headName)
    {
        UISprite sprite = GetComponent<UISprite>();
        if (sprite != null)
        {
            sprite.spriteName = headName;
            sprite.enabled = true;
        }
    }

    private IEnumerator LoadByWWW(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        if (hasDestroyed || m_loadingUrl != url)
        {
            yield break;
        }
        EndLoadingHead(string.IsNullOrEmpty(www.error) ? www.texture : null);
    }
}
