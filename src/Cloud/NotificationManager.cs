using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Local notifications, scheduled with the device (LocalNotifications). Those the device delivered
/// while the game was closed count as received when the game starts: the first of them is the
/// push-back type, and PopNotification shows them in the game. The game derives its own manager
/// from this.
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
        public string Message { get; set; }
    }

    /// <summary>Hours after leaving the game when the come-back reminder fires.</summary>
    private const double ComeBackHours = 24;

    public static NotificationManager Singleton { get; private set; }

    private NotificationType m_pushBackType;

    public NotificationManager()
    {
        Singleton = this;
        LocalNotification received = LocalNotifications.Delivered().FirstOrDefault();
        m_pushBackType = received != null ? (NotificationType)received.Type : NotificationType.None;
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
        LocalNotifications.CancelPending();
        LocalNotifications.Schedule((int)NotificationType.ComeBack, Localization.Get("NotificationComeBack"), DateTime.Now.AddHours(ComeBackHours));
    }

    /// <summary>Cancels the notifications that have not fired yet; received ones are kept to pop.</summary>
    public void RemoveAllLocalNotifications()
    {
        LocalNotifications.CancelPending();
    }

    /// <summary>Shows the received notifications in the game and forgets them.</summary>
    public void PopNotification()
    {
        List<LocalNotification> received = LocalNotifications.Delivered();
        LocalNotifications.ClearDelivered();
        foreach (LocalNotification item in received)
        {
            DoPopNotification(new NotificationItem { Message = item.Message });
        }
    }

    protected virtual void DoPopNotification(NotificationItem item)
    {
        if (InGameNoticeManager.Instance != null && !string.IsNullOrEmpty(item.Message))
        {
            InGameNoticeManager.Instance.AddNotice(item.Message);
        }
    }
}
