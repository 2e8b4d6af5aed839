// Stand-in for Unity Ads (UnityEngine.Advertisements): the ad service is not rebuilt, so it shows
// nothing. Initialize succeeds, no placement is ever ready, and Show tells its caller Failed.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        /// <summary>Called with the outcome of Show.</summary>
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isSupported
        {
            get { return true; }
        }

        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode)
        {
            isInitialized = true;
        }

        /// <summary>No ads are served, so no placement is ever ready.</summary>
        public static bool IsReady(string placementId)
        {
            return false;
        }

        /// <summary>Shows nothing and reports Failed to the caller's callback.</summary>
        public static void Show(string placementId, ShowOptions options)
        {
            if (options != null && options.resultCallback != null)
                options.resultCallback(ShowResult.Failed);
        }
    }
}
