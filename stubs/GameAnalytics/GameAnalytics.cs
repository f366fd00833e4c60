// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK). Not the real SDK: nothing is sent;
// events are kept in memory and logged.
using System.Collections.Generic;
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
        public static string CustomId { get; private set; }

        public static void SetCustomId(string customId)
        {
            CustomId = customId;
            Debug.Log("[GA] custom id " + customId);
        }
    }
}

namespace GameAnalyticsSDK.Wrapper
{
    public class GA_Wrapper
    {
        private static readonly List<string> s_events = new List<string>();

        /// <summary>Every event recorded so far, as text.</summary>
        public static List<string> Events
        {
            get { return s_events; }
        }

        public static void AddDesignEvent(string eventId)
        {
            Record("design " + eventId);
        }

        public static void AddDesignEvent(string eventId, float eventValue)
        {
            Record("design " + eventId + " = " + eventValue);
        }

        public static void AddResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Record("resource " + flowType + " " + currency + " " + amount + " " + itemType + " " + itemId);
        }

        private static void Record(string text)
        {
            s_events.Add(text);
            Debug.Log("[GA] " + text);
        }
    }
}
