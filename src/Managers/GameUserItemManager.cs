using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// The player's bag: item counts by kind, kept in DB under "UserItems". Time-limited items carry
/// their own end time and are removed by Update once it has passed.
/// </summary>
public class GameUserItemManager
{
    public static GameUserItemManager Instance;

    /// <summary>
    /// Where an entry of the bag came from. Time entries expire; the others last until used.
    /// </summary>
    public enum UserItemType
    {
        Purchased = 0,
        Time = 1,
        FreeBox = 2,
        PetItem = 3,
    }

    public class GameUserItem
    {
        public PurchasedItem Item;
        public UserItemType Type;
        public int Count;
        /// <summary>DateTime.MinValue for items without a time limit.</summary>
        public DateTime EndTime = DateTime.MinValue;

        public TimeSpan LeftTime
        {
            get
            {
                if (EndTime == DateTime.MinValue)
                {
                    return TimeSpan.Zero;
                }
                TimeSpan left = EndTime - DateTime.Now;
                return left > TimeSpan.Zero ? left : TimeSpan.Zero;
            }
        }

        public bool IsTimeOut
        {
            get { return Type == UserItemType.Time && EndTime != DateTime.MinValue && DateTime.Now >= EndTime; }
        }

        /// <summary>The item's entry in the item table.</summary>
        public GameItem ItemData
        {
            get { return CapsConfig.GameItems[(int)Item]; }
        }
    }

    const string DBKey = "UserItems";

    /// <summary>Bag entries, in the order they were added.</summary>
    List<GameUserItem> m_items = new List<GameUserItem>();

    /// <summary>Fired from Update with the time-limited entries that have just run out.</summary>
    public event Action<List<GameUserItem>> OnItemTimeOut;

    public GameUserItemManager()
    {
        Instance = this;
        Load();
    }

    /// <summary>
    /// Adds count items. A timeLimit above 0 makes them a time-limited entry lasting that many
    /// hours; otherwise they join the lasting (Purchased) entry of the item.
    /// </summary>
    public void AddItem(PurchasedItem item, int count, int timeLimit = 0)
    {
        if (count <= 0)
        {
            return;
        }
        if (timeLimit > 0)
        {
            m_items.Add(new GameUserItem
            {
                Item = item,
                Type = UserItemType.Time,
                Count = count,
                EndTime = DateTime.Now.AddHours(timeLimit),
            });
        }
        else
        {
            GameUserItem entry = m_items.FirstOrDefault(p => p.Item == item && p.Type == UserItemType.Purchased);
            if (entry == null)
            {
                entry = new GameUserItem { Item = item, Type = UserItemType.Purchased };
                m_items.Add(entry);
            }
            entry.Count += count;
        }
        Save();
    }

    /// <summary>One item given by a pet's skill: it lasts until the stage ends (RemovePetItems).</summary>
    public void AddPetItem(PurchasedItem item)
    {
        m_items.Add(new GameUserItem { Item = item, Type = UserItemType.PetItem, Count = 1 });
        Save();
    }

    /// <summary>Drops the pet items left when a stage ends.</summary>
    public void RemovePetItems()
    {
        if (m_items.RemoveAll(p => p.Type == UserItemType.PetItem) > 0)
        {
            Save();
        }
    }

    /// <summary>Total count of the item over all its live entries.</summary>
    public int GetItemCount(PurchasedItem item)
    {
        return m_items.Where(p => p.Item == item && p.Count > 0 && !p.IsTimeOut).Sum(p => p.Count);
    }

    public int GetItemCountByItemType(PurchasedItem item, UserItemType type)
    {
        return m_items.Where(p => p.Item == item && p.Type == type && p.Count > 0 && !p.IsTimeOut).Sum(p => p.Count);
    }

    /// <summary>
    /// The entry the next use of the item takes from: time-limited first (soonest end first),
    /// then free, pet and purchased ones. With none left, an empty Purchased entry.
    /// </summary>
    public GameUserItem GetItem(PurchasedItem item)
    {
        GameUserItem next = NextToUse(item);
        if (next != null)
        {
            return next;
        }
        return new GameUserItem { Item = item, Type = UserItemType.Purchased, Count = 0 };
    }

    /// <summary>The time-limited entry of the item that ends first, or null.</summary>
    public GameUserItem GetTimeItem(PurchasedItem item)
    {
        return m_items.Where(p => p.Item == item && p.Type == UserItemType.Time && p.Count > 0 && !p.IsTimeOut)
            .OrderBy(p => p.EndTime).FirstOrDefault();
    }

    /// <summary>Every live entry with a count, for the bag window.</summary>
    public List<GameUserItem> GetBagItems()
    {
        return m_items.Where(p => p.Count > 0 && !p.IsTimeOut).ToList();
    }

    /// <summary>Takes one of the item. False when the player has none.</summary>
    public bool UseItem(PurchasedItem item)
    {
        GameUserItem next = NextToUse(item);
        if (next == null)
        {
            return false;
        }
        next.Count--;
        if (next.Count <= 0)
        {
            m_items.Remove(next);
        }
        Save();
        return true;
    }

    /// <summary>Drops time-limited entries that have run out and reports them.</summary>
    public void Update()
    {
        List<GameUserItem> timeOut = m_items.Where(p => p.IsTimeOut).ToList();
        if (timeOut.Count == 0)
        {
            return;
        }
        foreach (GameUserItem entry in timeOut)
        {
            m_items.Remove(entry);
        }
        Save();
        if (OnItemTimeOut != null)
        {
            OnItemTimeOut(timeOut);
        }
    }

    GameUserItem NextToUse(PurchasedItem item)
    {
        return m_items.Where(p => p.Item == item && p.Count > 0 && !p.IsTimeOut)
            .OrderBy(p => UseOrder(p.Type))
            .ThenBy(p => p.EndTime)
            .FirstOrDefault();
    }

    static int UseOrder(UserItemType type)
    {
        switch (type)
        {
            case UserItemType.Time: return 0;
            case UserItemType.FreeBox: return 1;
            case UserItemType.PetItem: return 2;
            default: return 3;
        }
    }

    // Saved as "item,type,count,endTicks" entries joined by ';'.
    void Save()
    {
        StringBuilder sb = new StringBuilder();
        foreach (GameUserItem entry in m_items)
        {
            if (sb.Length > 0)
            {
                sb.Append(';');
            }
            sb.Append((int)entry.Item).Append(',').Append((int)entry.Type).Append(',')
                .Append(entry.Count).Append(',').Append(entry.EndTime.Ticks.ToString(CultureInfo.InvariantCulture));
        }
        DB.SetString(DBKey, sb.ToString());
    }

    void Load()
    {
        m_items.Clear();
        if (!DB.HasKey(DBKey))
        {
            return;
        }
        string text = DB.GetString(DBKey);
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        foreach (string part in text.Split(';'))
        {
            string[] fields = part.Split(',');
            if (fields.Length < 4)
            {
                continue;
            }
            int item, type, count;
            long ticks;
            if (!int.TryParse(fields[0], out item) || !int.TryParse(fields[1], out type)
                || !int.TryParse(fields[2], out count)
                || !long.TryParse(fields[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks))
            {
                Debug.LogWarning("GameUserItemManager: skipped bad saved entry " + part);
                continue;
            }
            m_items.Add(new GameUserItem
            {
                Item = (PurchasedItem)item,
                Type = (UserItemType)type,
                Count = count,
                EndTime = new DateTime(ticks),
            });
        }
    }
}
