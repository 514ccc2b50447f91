// Stand-in for the ads service: shows no ad and answers Finished; a test may set another answer.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        /// <summary>The answer of the next ads; set by tests only.</summary>
        internal static ShowResult Answer = ShowResult.Finished;

        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Ad " + placementId + ": " + Answer);
            options?.resultCallback?.Invoke(Answer);
        }
    }
}
