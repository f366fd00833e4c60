using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Speech bubbles shown over a window's heads for a while. Keeps which bubbles show and
/// until when; Update stops them when their time is up.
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
    DialogManagerState m_state = DialogManagerState.Stop;
    float m_endTime;

    public DialogManager(string name)
    {
        Name = name;
    }

    /// <summary>The bubble objects, the heads they hang over, and the window they belong to.</summary>
    public void SetDialogTrans(List<Transform> dialogItems, List<Transform> anchors, UIWindow window)
    {
        m_dialogItems = dialogItems;
    }

    /// <summary>Pet whose lines the bubbles say.</summary>
    public void SetPetId(PetEnum petId)
    {
    }

    /// <summary>Shows the bubbles for the given seconds.</summary>
    public void ShowDialog(float seconds)
    {
        m_state = DialogManagerState.Showing;
        m_endTime = Timer.GetSysTimeSinceStartUp() + seconds;
        SetItemsActive(true);
    }

    /// <summary>Offsets of the bubbles from their heads.</summary>
    public void UpdateDialogPos(float x, float y, float z, float w)
    {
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
