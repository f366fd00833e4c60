using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Speech bubbles shown over a window's heads for a while. Keeps which bubbles show and
/// until when; Update stops them when their time is up. A bubble says, on its label "Content",
/// the line Localization.Get(Name), or the line of the pet set by SetPetId.
/// </summary>
public class DialogManager
{
    public enum DialogManagerState
    {
        Stop = 0,
        Showing = 1,
    }

    public string Name { get; private set; }

    List<Transform> m_dialogItems = new List<Transform>();
    string m_textKey;
    DialogManagerState m_state = DialogManagerState.Stop;
    float m_endTime;

    public DialogManager(string name)
    {
        Name = name;
        m_textKey = name;
    }

    /// <summary>The bubble objects, the heads they hang over, and the window they belong to.</summary>
    public void SetDialogTrans(List<Transform> dialogItems, List<Transform> anchors, UIWindow window)
    {
        m_dialogItems = dialogItems;
    }

    /// <summary>Pet whose lines the bubbles say.</summary>
    public void SetPetId(PetEnum petId)
    {
        m_textKey = "PetDialog" + (int)petId;
    }

    /// <summary>Shows the bubbles for the given seconds.</summary>
    public void ShowDialog(float seconds)
    {
        m_state = DialogManagerState.Showing;
        m_endTime = Timer.GetSysTimeSinceStartUp() + seconds;
        SetItemsActive(true);
        foreach (Transform item in m_dialogItems)
        {
            UILabel content = item != null ? UIToolkits.FindComponent<UILabel>(item, "Content") : null;
            if (content != null)
            {
                content.text = Localization.Get(m_textKey);
            }
        }
    }

    /// <summary>
    /// Places the bubbles of a column of heads: bubble i at (x, top - i * spacing + offsetY), e.g.
    /// one bubble per rank row spaced as the rows are, moved with the list's scroll.
    /// </summary>
    public void UpdateDialogPos(float x, float spacing, float top, float offsetY)
    {
        for (int i = 0; i < m_dialogItems.Count; i++)
        {
            if (m_dialogItems[i] != null)
            {
                m_dialogItems[i].localPosition = new Vector3(x, top - i * spacing + offsetY, 0f);
            }
        }
    }

    public void Update()
    {
        if (m_state == DialogManagerState.Showing && Timer.GetSysTimeSinceStartUp() >= m_endTime)
        {
            Clear(true);
        }
    }

    /// <summary>Stops and hides the bubbles; hide false leaves them on screen.</summary>
    public void Clear(bool hide)
    {
        m_state = DialogManagerState.Stop;
        if (hide)
        {
            SetItemsActive(false);
        }
    }

    public DialogManagerState GetState()
    {
        return m_state;
    }

    void SetItemsActive(bool active)
    {
        foreach (Transform item in m_dialogItems)
        {
            if (item != null)
            {
                item.gameObject.SetActive(active);
            }
        }
    }
}
