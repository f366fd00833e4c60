// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK). Not the real SDK: nothing is sent;
// events are logged.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType
    {
        Source = 1,
        Sink = 2
    }

    public static class GameAnalytics
    {
        public static void SetCustomId(string customId)
        {
            Debug.Log("[GA] custom id " + customId);
        }
    }
}

namespace GameAnalyticsSDK.Wrapper
{
    public class GA_Wrapper
    {
        public static void AddDesignEvent(string eventId)
        {
            Record("design " + eventId);
        }

        public static void AddDesignEvent(string eventId, float eventValue)
        {
            Record("design " + eventId + " = " + eventValue);
        }

        /// <summary>
        /// Any currency or item type is logged here; the real SDK rejects ones not declared in its
        /// settings.
        /// </summary>
        public static void AddResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Record("resource " + flowType + " " + currency + " " + amount + " " + itemType + " " + itemId);
        }

        private static void Record(string text)
        {
            Debug.Log("[GA] " + text);
        }
    }
}
