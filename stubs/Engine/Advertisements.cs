// Stand-in for Unity Ads (UnityEngine.Advertisements; the ad service is not here), written from this project's calls.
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
        public Action<ShowResult> resultCallback;
    }

    /// <summary>Every placement is ready; showing one tells Host.AdShown and reports Finished.</summary>
    public static class Advertisement
    {
        public static string gameId { get; set; } = "";
        public static bool testMode { get; set; }

        public static bool IsReady(string placementId)
        {
            return true;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Host.RaiseAdShown(placementId);
            if (showOptions != null && showOptions.resultCallback != null)
                showOptions.resultCallback(ShowResult.Finished);
        }
    }
}
