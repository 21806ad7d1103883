using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Install and revenue attribution through the AppsFlyer SDK: starts it with the app's keys and
/// reports the app launch, then each paid purchase as a purchase event.
/// </summary>
public class AppsFlyerController : Singleton<AppsFlyerController>
{
    public string m_devKey = "YOUR_APPSFLYER_DEV_KEY";
    public string m_appId = "YOUR_APP_ID";

    private void Awake()
    {
        AppsFlyer.setAppsFlyerKey(m_devKey);
        AppsFlyer.setAppID(m_appId);
        AppsFlyer.setIsDebug(Debug.isDebugBuild);
        AppsFlyer.trackAppLaunch();
    }

    /// <summary>
    /// price is the localized price paid, currency its ISO code.
    /// </summary>
    public void Purchase(string price, string type, string item, string currency)
    {
        AppsFlyer.setCurrencyCode(currency);
        Dictionary<string, string> values = new Dictionary<string, string>();
        values.Add("af_revenue", price);
        values.Add("af_content_type", type);
        values.Add("af_content_id", item);
        values.Add("af_currency", currency);
        AppsFlyer.trackRichEvent("af_purchase", values);
    }
}
