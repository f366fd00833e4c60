using UnityEngine;

/// <summary>
/// Draws a number on the UILabel of its object: SetNumberRapid shows it at once, SetNumber counts
/// from the shown number to the new one over the given seconds.
/// </summary>
public class NumberDrawer : MonoBehaviour
{
    private int m_shownNumber;
    private int m_startNumber;
    private int m_targetNumber;
    private float m_duration;
    private float m_elapsed;
    private bool m_counting;

    /// <summary>Shows number at once, stopping any count in progress.</summary>
    public void SetNumberRapid(int number)
    {
        m_counting = false;
        m_targetNumber = number;
        Draw(number);
    }

    /// <summary>Counts from the shown number to number over duration seconds.</summary>
    public void SetNumber(int number, float duration)
    {
        if (duration <= 0f || number == m_shownNumber)
        {
            SetNumberRapid(number);
            return;
        }
        m_startNumber = m_shownNumber;
        m_targetNumber = number;
        m_duration = duration;
        m_elapsed = 0f;
        m_counting = true;
    }

    void Update()
    {
        if (!m_counting)
        {
            return;
        }
        m_elapsed += Time.deltaTime;
        if (m_elapsed >= m_duration)
        {
            m_counting = false;
            Draw(m_targetNumber);
            return;
        }
        float t = m_elapsed / m_duration;
        Draw(m_startNumber + (int)((m_targetNumber - m_startNumber) * t));
    }

    private void Draw(int number)
    {
        m_shownNumber = number;
        UILabel label = GetComponent<UILabel>();
        if (label != null)
        {
            label.text = number.ToString();
        }
    }
}
