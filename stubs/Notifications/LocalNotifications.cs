// Stand-in for the device's local notifications (what the phone's notification service keeps for the
// app). Not a real notification service: nothing appears on a screen. Scheduled notifications are kept
// in notifications.json under Application.persistentDataPath, as the device keeps them while the game
// is closed; one whose time has come counts as delivered until the app clears it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class LocalNotification
{
    public int Type;
    public string Message;
    public DateTime FireTime;
}

public static class LocalNotifications
{
    private static string FilePath
    {
        get { return Path.Combine(Application.persistentDataPath, "notifications.json"); }
    }

    public static void Schedule(int type, string message, DateTime fireTime)
    {
        List<LocalNotification> all = Load();
        all.Add(new LocalNotification { Type = type, Message = message, FireTime = fireTime });
        Save(all);
        Debug.Log("[Notifications] scheduled at " + fireTime + ": " + message);
    }

    /// <summary>Cancels the notifications that have not been delivered yet.</summary>
    public static void CancelPending()
    {
        Save(Load().Where(p => p.FireTime <= DateTime.Now).ToList());
    }

    /// <summary>The delivered notifications, oldest first.</summary>
    public static List<LocalNotification> Delivered()
    {
        return Load().Where(p => p.FireTime <= DateTime.Now).OrderBy(p => p.FireTime).ToList();
    }

    public static void ClearDelivered()
    {
        Save(Load().Where(p => p.FireTime > DateTime.Now).ToList());
    }

    private static List<LocalNotification> Load()
    {
        if (!File.Exists(FilePath))
        {
            return new List<LocalNotification>();
        }
        return JsonConvert.DeserializeObject<List<LocalNotification>>(File.ReadAllText(FilePath)) ?? new List<LocalNotification>();
    }

    private static void Save(List<LocalNotification> all)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
    }
}
