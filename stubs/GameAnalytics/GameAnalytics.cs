// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): analytics is not rebuilt, so the events the game
// reports are written to the log ("GameAnalytics <kind>: ..."), one line an event, and sent nowhere.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GA_Resource
    {
        public enum GAResourceFlowType
        {
            GAResourceFlowTypeSource = 1,
            GAResourceFlowTypeSink = 2
        }
    }

    public static class GA_Progression
    {
        public enum GAProgressionStatus
        {
            GAProgressionStatusStart = 1,
            GAProgressionStatusComplete = 2
        }
    }

    public static class GA_Error
    {
        public enum GAErrorSeverity
        {
            GAErrorSeverityCritical = 5
        }
    }

    public static class GameAnalytics
    {
        public static void NewDesignEvent(string eventName)
        {
            Write("design", eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Write("design", eventName + " = " + eventValue);
        }

        public static void NewResourceEvent(GA_Resource.GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Write("resource", flowType + " " + amount + " " + currency + " " + itemType + ":" + itemId);
        }

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
            Write("business", amount + " " + currency + " " + itemType + ":" + itemId + " (" + cartType + ")");
        }

        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03)
        {
            Write("progression", progressionStatus + " " + progression01 + ":" + progression02 + ":" + progression03);
        }

        public static void NewErrorEvent(GA_Error.GAErrorSeverity severity, string message)
        {
            Write("error", severity + " " + message);
        }

        /// <summary>
        /// Every event is logged as given, with no field checked, whereas the GameAnalytics SDK
        /// validates event parameters and drops an invalid event with a warning instead of sending
        /// it.
        /// </summary>
        static void Write(string kind, string text)
        {
            Debug.Log("GameAnalytics " + kind + ": " + text);
        }
    }
}
