// Stand-in for the analytics service: prints the event.
namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName) { Debug.Log("Analytics event: " + customEventName); }
    }
}
