// Stand-in for NGUI (Tasharen Entertainment's UI kit): UIScrollView, a dragged list clipped by its UIPanel.
// Not the real NGUI: there is no dragging or layout here.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    private UIPanel mPanel;

    /// <summary>The panel on the same object (added when missing, as NGUI requires one).</summary>
    public UIPanel panel
    {
        get
        {
            if (mPanel == null)
            {
                mPanel = GetComponent<UIPanel>();
                if (mPanel == null)
                {
                    mPanel = gameObject.AddComponent<UIPanel>();
                }
            }
            return mPanel;
        }
    }

    /// <summary>Scrolls back to the start of the content: the panel's clip offset returns to zero.</summary>
    public void ResetPosition()
    {
        panel.clipOffset = new Vector2(0f, 0f);
    }
}
