using System.Collections.Generic;

/// <summary>
/// Queue of in-game notices (texts and mission completions) shown one at a time in
/// UIInGameNotice, each for its own duration; a text on the map shows on the map's board.
/// </summary>
public class InGameNoticeManager
{
    public const float DefaultDuration = 2f;

    enum NoticeKind
    {
        Text,
        Mission,
    }

    class Notice
    {
        public NoticeKind Kind;
        public string Text;
        public float Duration;
    }

    public static InGameNoticeManager Instance;

    Queue<Notice> m_queue = new Queue<Notice>();
    Notice m_current;
    float m_currentEndTime;

    public InGameNoticeManager()
    {
        Instance = this;
    }

    public void AddNotice(string text, float duration = DefaultDuration)
    {
        m_queue.Enqueue(new Notice { Kind = NoticeKind.Text, Text = text, Duration = duration });
    }

    /// <summary>Queues the "mission complete" notice.</summary>
    public void AddMission()
    {
        m_queue.Enqueue(new Notice { Kind = NoticeKind.Mission, Duration = DefaultDuration });
    }

    /// <summary>Hides the notice on screen when its time is up, then shows the next one.</summary>
    public void Update()
    {
        float now = Timer.GetSysTimeSinceStartUp();
        if (m_current != null)
        {
            if (now < m_currentEndTime)
            {
                return;
            }
            m_current = null;
            UIInGameNotice window = UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
            if (window != null)
            {
                window.HideWindow();
            }
        }
        if (m_queue.Count == 0)
        {
            return;
        }
        m_current = m_queue.Dequeue();
        m_currentEndTime = now + m_current.Duration;
        UIInGameNotice notice = UIWindowManager.Singleton.GetUIWindow<UIInGameNotice>();
        switch (m_current.Kind)
        {
            case NoticeKind.Mission:
                notice.PopMission();
                break;
            default:
                if (GlobalVars.CurAppFlow == TAppFlow.Map)
                {
                    notice.PopNoticeInMap(m_current.Text);
                }
                else
                {
                    notice.PopNotice(m_current.Text);
                }
                break;
        }
    }
}
