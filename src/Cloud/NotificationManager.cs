using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// Local notifications. Scheduled notifications are kept in DB ("LocalNotifications"); those whose
/// time has passed when the game starts count as received: the first of them is the push-back
/// type, and PopNotification shows them in the game. The game derives its own manager from this.
/// </summary>
public class NotificationManager
{
    public enum NotificationType
    {
        None = 0,
        ComeBack = 1,
    }

    public class NotificationItem
    {
        public NotificationType Type { get; set; }

        public string Message { get; set; }

        public DateTime FireTime { get; set; }
    }

    private const string DBKey = "LocalNotifications";

    /// <summary>Hours after leaving the game when the come-back reminder fires.</summary>
    private const double ComeBackHours = 24;

    public static NotificationManager Singleton { get; private set; }

    private List<NotificationItem> m_items;

    private NotificationType m_pushBackType;

    public NotificationManager()
    {
        Singleton = this;
        m_items = Load();
        NotificationItem received = m_items.Where(p => p.FireTime <= DateTime.Now).OrderBy(p => p.FireTime).FirstOrDefault();
        m_pushBackType = received != null ? received.Type : NotificationType.None;
    }

    /// <summary>The type of the notification that brought the player back, or None.</summary>
    public NotificationType GetPushType()
    {
        return m_pushBackType;
    }

    public void RemovePushBackFlag()
    {
        m_pushBackType = NotificationType.None;
    }

    /// <summary>Schedules the reminders for when the player leaves the game.</summary>
    public void PushNotification()
    {
        m_items.RemoveAll(p => p.FireTime > DateTime.Now);
        m_items.Add(new NotificationItem
        {
            Type = NotificationType.ComeBack,
            Message = Localization.Get("NotificationComeBack"),
            FireTime = DateTime.Now.AddHours(ComeBackHours),
        });
        Save();
    }

    /// <summary>Cancels the notifications that have not fired yet; received ones are kept to pop.</summary>
    public void RemoveAllLocalNotifications()
    {
        m_items.RemoveAll(p => p.FireTime > DateTime.Now);
        Save();
    }

    /// <summary>Shows the received notifications in the game and forgets them.</summary>
    public void PopNotification()
    {
        List<NotificationItem> received = m_items.Where(p => p.FireTime <= DateTime.Now).OrderBy(p => p.FireTime).ToList();
        m_items.RemoveAll(p => p.FireTime <= DateTime.Now);
        Save();
        foreach (NotificationItem item in received)
        {
            DoPopNotification(item);
        }
    }

    protected virtual void DoPopNotification(NotificationItem item)
    {
        if (InGameNoticeManager.Instance != null && !string.IsNullOrEmpty(item.Message))
        {
            InGameNoticeManager.Instance.AddNotice(item.Message);
        }
    }

    private static List<NotificationItem> Load()
    {
        string json = DB.GetString(DBKey);
        if (string.IsNullOrEmpty(json))
        {
            return new List<NotificationItem>();
        }
        return JsonConvert.DeserializeObject<List<NotificationItem>>(json) ?? new List<NotificationItem>();
    }

    private void Save()
    {
        DB.SetString(DBKey, JsonConvert.SerializeObject(m_items));
    }
}
