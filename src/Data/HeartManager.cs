using System;
using System.Globalization;

/// <summary>
/// Hearts (lives): one is used to start a stage; below MaxHeartCount one comes back every heart
/// interval. Count and regeneration time are kept in DB ("HeartCount", "HeartTime").
/// </summary>
public static class HeartManager
{
    public const int DefaultMaxHeartCount = 5;

    private static int s_heartCount = DefaultMaxHeartCount;
    private static DateTime s_heartTime = DateTime.UtcNow;

    /// <summary>Hearts refill up to this count (5, or 6 after VIP).</summary>
    public static int MaxHeartCount = DefaultMaxHeartCount;

    /// <summary>Current hearts, after adding those regenerated since the last read.</summary>
    public static int HeartCount
    {
        get
        {
            Regenerate();
            return s_heartCount;
        }
    }

    /// <summary>
    /// UTC time the current regeneration period started: the next heart comes back one interval
    /// after it.
    /// </summary>
    public static DateTime GetHeartTime
    {
        get
        {
            Regenerate();
            return s_heartTime;
        }
    }

    /// <summary>
    /// Seconds between two hearts: the configured interval, 60 s shorter per level of the rabbit
    /// pet (as the heart window shows it).
    /// </summary>
    private static int HeartInterval
    {
        get
        {
            int seconds = CapsConfig.Instance != null ? CapsConfig.Instance.GetHeartInterval : 1800;
            if (PetManager.Singleton != null)
            {
                PetObj rabbit = PetManager.Singleton.GetPetObj(PetEnum.Pet_Rabbit);
                if (rabbit != null)
                {
                    seconds -= rabbit.level * 60;
                }
            }
            return Math.Max(1, seconds);
        }
    }

    /// <summary>Reads the saved hearts; a first run starts full.</summary>
    public static void ReadHeart()
    {
        if (DB.HasKey("HeartCount"))
        {
            s_heartCount = DB.GetInt("HeartCount");
            s_heartTime = new DateTime(DB.GetLong("HeartTime", DateTime.UtcNow.Ticks), DateTimeKind.Utc);
        }
        else
        {
            s_heartCount = MaxHeartCount;
            s_heartTime = DateTime.UtcNow;
            Save();
        }
        Regenerate();
    }

    /// <summary>Adds hearts (items, rewards); the count may go above MaxHeartCount.</summary>
    public static void AddHeart(int count)
    {
        Regenerate();
        s_heartCount += count;
        Save();
    }

    /// <summary>Uses one heart to start a stage; leaving a full count starts the regeneration clock.</summary>
    public static void UseHeart()
    {
        Regenerate();
        if (s_heartCount <= 0)
        {
            return;
        }
        if (s_heartCount >= MaxHeartCount)
        {
            s_heartTime = DateTime.UtcNow;
        }
        s_heartCount--;
        Save();
    }

    private static void Regenerate()
    {
        DateTime now = DateTime.UtcNow;
        if (s_heartCount >= MaxHeartCount)
        {
            s_heartTime = now;
            return;
        }
        if (now < s_heartTime)
        {
            // The clock went back: restart the period from now.
            s_heartTime = now;
            Save();
            return;
        }
        long interval = HeartInterval;
        long periods = (long)(now - s_heartTime).TotalSeconds / interval;
        if (periods <= 0)
        {
            return;
        }
        long missing = MaxHeartCount - s_heartCount;
        if (periods >= missing)
        {
            s_heartCount = MaxHeartCount;
            s_heartTime = now;
        }
        else
        {
            s_heartCount += (int)periods;
            s_heartTime = s_heartTime.AddSeconds(periods * interval);
        }
        Save();
    }

    private static void Save()
    {
        DB.SetInt("HeartCount", s_heartCount);
        DB.SetString("HeartTime", s_heartTime.Ticks.ToString(CultureInfo.InvariantCulture));
    }
}
