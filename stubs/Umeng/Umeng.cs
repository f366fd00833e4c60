// Stand-in for the Umeng game analytics SDK (Umeng.GA). Not the real SDK: nothing is sent;
// events are kept in memory and logged.
using System.Collections.Generic;
using UnityEngine;

namespace Umeng
{
    /// <summary>Umeng's base analytics class; only imported, nothing of it is called.</summary>
    public class Analytics
    {
    }

    public class GA : Analytics
    {
        /// <summary>Where a bonus of virtual currency comes from (the names the game uses).</summary>
        public enum BonusSource
        {
            玩家赠送 = 1,
            奖励码 = 2,
            任务奖励 = 3,
            挑战奖励 = 4
        }

        private static readonly List<string> s_events = new List<string>();

        public static List<string> Events
        {
            get { return s_events; }
        }

        public static int UserLevel { get; private set; }

        public static void Bonus(double coin, BonusSource source)
        {
            Record("bonus " + coin + " from " + source);
        }

        public static void SetUserLevel(int level)
        {
            UserLevel = level;
            Record("user level " + level);
        }

        public static void Use(string item, int amount, double price)
        {
            Record("use " + item + " x" + amount + " price " + price);
        }

        private static void Record(string text)
        {
            s_events.Add(text);
            Debug.Log("[Umeng] " + text);
        }
    }
}
