// Stand-in for Unity Ads (UnityEngine.Advertisements): the ad service is not rebuilt. Once initialised
// an ad is ready for every placement, and showing one draws nothing and tells its caller Finished at once.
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

        /// <summary>Every placement is ready once the service is initialised.</summary>
        public static bool IsReady(string placementId)
        {
            return isInitialized;
        }

        /// <summary>Shows nothing and reports Finished to the caller's callback (Failed before Initialize).</summary>
        public static void Show(string placementId, ShowOptions options)
        {
            if (options != null && options.resultCallback != null)
                options.resultCallback(isInitialized ? ShowResult.Finished : ShowResult.Failed);
        }
    }
}
