// Stand-in for the Umeng game analytics SDK (Umeng.GA). Not the real SDK: nothing is sent;
// events are logged.
using UnityEngine;

namespace Umeng
{
    public class GA
    {
        /// <summary>Where a bonus of virtual currency comes from (the names the game uses).</summary>
        public enum BonusSource
        {
            玩家赠送 = 1,
            奖励码 = 2,
            任务奖励 = 3,
            挑战奖励 = 4
        }

        public static void Bonus(double coin, BonusSource source)
        {
            Record("bonus " + coin + " from " + source);
        }

        public static void SetUserLevel(int level)
        {
            Record("user level " + level);
        }

        public static void Use(string item, int amount, double price)
        {
            Record("use " + item + " x" + amount + " price " + price);
        }

        private static void Record(string text)
        {
            Debug.Log("[Umeng] " + text);
        }
    }
}
