// Stand-in for the video ad network's SDK (rewarded video ads): loads and shows nothing. No ad is ready unless a
// test's own call (VideoAdNetwork.MakeAdReady) makes one; showing a ready ad uses it up and answers at once with
// the outcome that call gave. Shown ads are kept in a list anyone can read.
using System;
using System.Collections.Generic;

namespace VideoAds
{
    public enum ShowResult { Finished, Skipped, Failed }

    public static class VideoAdNetwork
    {
        static readonly Dictionary<string, Queue<ShowResult>> s_ready = new Dictionary<string, Queue<ShowResult>>();

        public static string AppId;
        public static bool isInitialized { get; private set; }
        public static readonly List<string> Shown = new List<string>();

        public static void Initialize(string appId)
        {
            AppId = appId;
            isInitialized = true;
        }

        public static bool IsReady(string placementId)
        {
            Queue<ShowResult> ads;
            return isInitialized && placementId != null && s_ready.TryGetValue(placementId, out ads) && ads.Count > 0;
        }

        // A placement that has no ready ad answers Failed.
        public static void Show(string placementId, Action<ShowResult> resultCallback)
        {
            ShowResult result = ShowResult.Failed;
            if (IsReady(placementId))
            {
                result = s_ready[placementId].Dequeue();
                Shown.Add(placementId);
            }
            if (resultCallback != null)
                resultCallback(result);
        }

        // Makes one more ad of the placement ready; showing it ends with the given outcome.
        public static void MakeAdReady(string placementId, ShowResult outcome = ShowResult.Finished)
        {
            Queue<ShowResult> ads;
            if (!s_ready.TryGetValue(placementId, out ads))
                s_ready[placementId] = ads = new Queue<ShowResult>();
            ads.Enqueue(outcome);
        }

        public static void Reset()
        {
            s_ready.Clear();
            Shown.Clear();
            isInitialized = false;
            AppId = null;
        }
    }
}
