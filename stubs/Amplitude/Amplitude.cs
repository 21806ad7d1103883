// Stand-in for the Amplitude Unity SDK's Amplitude class (global namespace): sends nothing; keeps the API key,
// user, user properties, events with their properties and revenue in lists anyone can read.
using System.Collections.Generic;

/// <summary>
/// Keeps one shared recorder, made on the first read of Instance and dropped by Reset; logEvent
/// stores a copy of the properties (empty for null) with the user id set at that moment, and each
/// logRevenue overload ends in the five-argument one.
/// </summary>
public class Amplitude
{
    public class Event
    {
        public string Type;
        public Dictionary<string, object> Properties;
        public string UserId;
    }

    public class Revenue
    {
        public string ProductId;
        public int Quantity;
        public double Price;
        public string Receipt;
        public string ReceiptSignature;
    }

    static Amplitude s_instance;

    public static Amplitude Instance
    {
        get
        {
            if (s_instance == null)
                s_instance = new Amplitude();
            return s_instance;
        }
    }

    // Forgets what this process recorded (for tests: a new process).
    public static void Reset()
    {
        s_instance = null;
    }

    public string ApiKey { get; private set; }
    public string UserId { get; private set; }
    public bool TracksSessionEvents { get; private set; }
    public readonly Dictionary<string, object> UserProperties = new Dictionary<string, object>();
    public readonly List<Event> Events = new List<Event>();
    public readonly List<Revenue> Revenues = new List<Revenue>();

    public void init(string apiKey)
    {
        ApiKey = apiKey;
    }

    public void trackSessionEvents(bool enabled)
    {
        TracksSessionEvents = enabled;
    }

    public void setUserId(string userId)
    {
        UserId = userId;
    }

    public void setUserProperties(IDictionary<string, object> properties)
    {
        if (properties == null)
            return;
        foreach (KeyValuePair<string, object> kv in properties)
            UserProperties[kv.Key] = kv.Value;
    }

    public void logEvent(string eventType)
    {
        logEvent(eventType, null);
    }

    public void logEvent(string eventType, IDictionary<string, object> eventProperties)
    {
        Dictionary<string, object> props = eventProperties == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventProperties);
        Events.Add(new Event { Type = eventType, Properties = props, UserId = UserId });
    }

    public void logRevenue(double amount)
    {
        logRevenue(null, 1, amount, null, null);
    }

    public void logRevenue(string productId, int quantity, double price)
    {
        logRevenue(productId, quantity, price, null, null);
    }

    public void logRevenue(string productId, int quantity, double price, string receipt, string receiptSignature)
    {
        Revenues.Add(new Revenue { ProductId = productId, Quantity = quantity, Price = price, Receipt = receipt, ReceiptSignature = receiptSignature });
    }
}
