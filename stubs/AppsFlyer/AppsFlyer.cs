// Stand-in for the AppsFlyer Unity SDK's static AppsFlyer class (global namespace): sends nothing; keeps the
// keys, customer id, currency and tracked events with their values in lists anyone can read; in debug mode
// (setIsDebug) it logs the launches it tracks, as the SDK's debug log does.
using System;
using System.Collections.Generic;

public static class AppsFlyer
{
    public class TrackedEvent
    {
        public string Name;
        public Dictionary<string, string> Values;
    }

    public static string DevKey;
    public static string AppId;
    public static string CustomerUserId;
    public static string CurrencyCode;
    public static bool IsDebug;
    public static bool IsSandbox;
    public static int AppLaunches;
    public static readonly List<TrackedEvent> Events = new List<TrackedEvent>();
    static readonly string s_appsFlyerId = DateTime.UtcNow.Ticks.ToString() + "-" + Guid.NewGuid().ToString("N").Substring(0, 16);

    public static void init(string devKey) { DevKey = devKey; }
    public static void setAppsFlyerKey(string key) { DevKey = key; }
    public static void setAppID(string appId) { AppId = appId; }
    public static void setCustomerUserID(string id) { CustomerUserId = id; }
    public static void setCurrencyCode(string currencyCode) { CurrencyCode = currencyCode; }
    public static void setIsDebug(bool isDebug) { IsDebug = isDebug; }
    public static void setIsSandbox(bool isSandbox) { IsSandbox = isSandbox; }
    public static void trackAppLaunch() { AppLaunches++; if (IsDebug) UnityEngine.Debug.Log("AppsFlyer: app launch tracked (" + AppLaunches + ")"); }
    public static string getAppsFlyerId() { return s_appsFlyerId; }

    // Forgets what this process recorded (for tests: a new process).
    public static void Reset()
    {
        DevKey = AppId = CustomerUserId = CurrencyCode = null;
        IsDebug = IsSandbox = false;
        AppLaunches = 0;
        Events.Clear();
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Events.Add(new TrackedEvent
        {
            Name = eventName,
            Values = eventValues == null ? new Dictionary<string, string>() : new Dictionary<string, string>(eventValues)
        });
    }
}
