// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK): analytics is not rebuilt, so the events
// the game reports are accepted and kept nowhere.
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
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
        }

        public static void NewResourceEvent(GA_Resource.GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
        }

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
        }

        public static void NewProgressionEvent(GA_Progression.GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03)
        {
        }

        public static void NewErrorEvent(GA_Error.GAErrorSeverity severity, string message)
        {
        }
    }
}
