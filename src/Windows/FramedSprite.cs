using UnityEngine;

/// <summary>
/// A frame animation on the UISprite of its object: frames are named namePrefix + 1 .. frameCount
/// and advance frameRate times a second.
/// </summary>
public class FramedSprite : MonoBehaviour
{
    public float frameRate = 10f;
    public string namePrefix = string.Empty;
    public int frameCount = 1;

    private int m_frame;
    private float m_time;

    /// <summary>Back to the first frame.</summary>
    public void ResetToBeginningPos()
    {
        m_time = 0f;
        m_frame = 0;
        Draw();
    }

    void Update()
    {
        if (frameCount <= 1 || frameRate <= 0f)
        {
            return;
        }
        m_time += Time.deltaTime;
        float frameTime = 1f / frameRate;
        if (m_time < frameTime)
        {
            return;
        }
        int steps = (int)(m_time / frameTime);
        m_time -= steps * frameTime;
        m_frame = (m_frame + steps) % frameCount;
        Draw();
    }

    private void Draw()
    {
        UISprite sprite = GetComponent<UISprite>();
        if (sprite != null && !string.IsNullOrEmpty(namePrefix))
        {
            sprite.spriteName = namePrefix + (m_frame + 1);
        }
    }
}
