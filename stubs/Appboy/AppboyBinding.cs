// Stand-in for the Appboy (Braze) Unity SDK's AppboyBinding (namespace Appboy): sends nothing; keeps the user,
// custom events, purchases, user attributes, requests and logged impressions/clicks in lists anyone can read.
using System.Collections.Generic;

namespace Appboy
{
    public static class AppboyBinding
    {
        public class CustomEvent
        {
            public string Name;
            public Dictionary<string, object> Properties;
        }

        public class Purchase
        {
            public string ProductId;
            public string CurrencyCode;
            public decimal Price;
            public int Quantity;
            public Dictionary<string, object> Properties;
        }

        public static string CurrentUserId;
        public static readonly List<CustomEvent> CustomEvents = new List<CustomEvent>();
        public static readonly List<Purchase> Purchases = new List<Purchase>();
        public static readonly Dictionary<string, object> CustomUserAttributes = new Dictionary<string, object>();
        public static readonly List<string> CardImpressions = new List<string>();
        public static readonly List<string> CardClicks = new List<string>();
        public static readonly List<string> InAppMessageImpressions = new List<string>();
        public static readonly List<string> InAppMessageClicks = new List<string>();
        public static int InAppMessageRequests;
        public static int FeedRefreshRequests;

        // Forgets what this process recorded (for tests: a new process).
        public static void Reset()
        {
            CurrentUserId = null;
            CustomEvents.Clear(); Purchases.Clear(); CustomUserAttributes.Clear();
            CardImpressions.Clear(); CardClicks.Clear(); InAppMessageImpressions.Clear(); InAppMessageClicks.Clear();
            InAppMessageRequests = FeedRefreshRequests = 0;
        }

        public static void ChangeUser(string userId)
        {
            if (CurrentUserId != userId)
                CustomUserAttributes.Clear();
            CurrentUserId = userId;
        }

        public static void LogCustomEvent(string eventName)
        {
            LogCustomEvent(eventName, null);
        }

        public static void LogCustomEvent(string eventName, Dictionary<string, object> properties)
        {
            // Any event name is recorded here, including null or blank ones; the Braze SDK drops a
            // custom event whose name is blank.
            CustomEvents.Add(new CustomEvent { Name = eventName, Properties = copy(properties) });
        }

        public static void LogPurchase(string productId, string currencyCode, decimal price, int quantity)
        {
            LogPurchase(productId, currencyCode, price, quantity, null);
        }

        public static void LogPurchase(string productId, string currencyCode, decimal price, int quantity, Dictionary<string, object> properties)
        {
            Purchases.Add(new Purchase { ProductId = productId, CurrencyCode = currencyCode, Price = price, Quantity = quantity, Properties = copy(properties) });
        }

        public static void SetCustomUserAttribute(string key, bool value) { CustomUserAttributes[key] = value; }
        public static void SetCustomUserAttribute(string key, int value) { CustomUserAttributes[key] = value; }
        public static void SetCustomUserAttribute(string key, float value) { CustomUserAttributes[key] = value; }
        public static void SetCustomUserAttribute(string key, string value) { CustomUserAttributes[key] = value; }

        // Nothing comes back: there is no server to answer the requests.
        public static void RequestInAppMessage() { InAppMessageRequests++; }
        public static void RequestFeedRefresh() { FeedRefreshRequests++; }

        static Dictionary<string, object> copy(Dictionary<string, object> properties)
        {
            return properties == null ? new Dictionary<string, object>() : new Dictionary<string, object>(properties);
        }
    }
}
