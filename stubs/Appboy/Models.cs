// Stand-in for the Appboy (Braze) Unity SDK's models (Appboy.Models Feed/ApplePushNotification,
// Appboy.Models.Cards Card/ClassicCard, Appboy.Models.InAppMessage IInAppMessage/InAppMessageFactory): built from
// the JSON text the SDK would hand over; logging an impression or click is recorded in AppboyBinding.
using System.Collections.Generic;
using System.Text;
using Appboy.Models.Cards;
using Appboy.Utilities;

namespace Appboy.Models
{
    // Feed JSON: {"cards":[card, ...]} or a bare array of cards.
    public class Feed
    {
        public List<Card> Cards = new List<Card>();

        public Feed(string message)
        {
            JSONNode root = JSON.Parse(message);
            JSONNode cards = root is JSONArray ? root : root["cards"];
            if (cards == null)
                return;
            foreach (JSONNode node in cards)
                if (node is JSONClass)
                    Cards.Add(Card.FromJson((JSONClass)node));
        }

        public override string ToString()
        {
            return "Feed: " + Cards.Count + " cards";
        }
    }

    // Push JSON: {"aps":{"alert":..., "badge":..., "sound":...}, other keys are extras}.
    public class ApplePushNotification
    {
        public string Alert;
        public int Badge;
        public string Sound;
        public Dictionary<string, string> Extra = new Dictionary<string, string>();

        public ApplePushNotification(JSONClass json)
        {
            JSONClass aps = json["aps"] as JSONClass;
            if (aps != null)
            {
                JSONNode alert = aps["alert"];
                Alert = alert is JSONClass ? alert["body"]?.Value : alert?.Value;
                Badge = aps["badge"] != null ? aps["badge"].AsInt : 0;
                Sound = aps["sound"]?.Value;
            }
            foreach (string key in json.Keys)
                if (key != "aps")
                    Extra[key] = json[key] is JSONData ? json[key].Value : json[key]?.ToString();
        }

        public override string ToString()
        {
            return "ApplePushNotification: alert=" + Alert + " badge=" + Badge + " sound=" + Sound + " extras=" + Extra.Count;
        }
    }
}

namespace Appboy.Models.Cards
{
    // Card JSON: {"type":"ClassicCard", "id", "created", "expires_at", "viewed", "clicked", "extras":{...},
    // "title", "description", "url", "image", "domain"} (times in Unix seconds).
    public class Card
    {
        public string ID;
        public string Type;
        public long Created;
        public long ExpiresAt;
        public bool Viewed;
        public bool Clicked;
        public Dictionary<string, string> Extras = new Dictionary<string, string>();

        internal static Card FromJson(JSONClass json)
        {
            Card card = json["type"] != null && json["type"].Value == "ClassicCard" ? new ClassicCard(json) : new Card();
            card.read(json);
            return card;
        }

        void read(JSONClass json)
        {
            ID = json["id"]?.Value;
            Type = json["type"]?.Value;
            Created = json["created"] != null ? json["created"].AsLong : 0;
            ExpiresAt = json["expires_at"] != null ? json["expires_at"].AsLong : 0;
            Viewed = json["viewed"] != null && json["viewed"].AsBool;
            Clicked = json["clicked"] != null && json["clicked"].AsBool;
            JSONClass extras = json["extras"] as JSONClass;
            if (extras != null)
                foreach (string key in extras.Keys)
                    Extras[key] = extras[key]?.Value;
        }

        public void LogImpression()
        {
            Viewed = true;
            AppboyBinding.CardImpressions.Add(ID);
        }

        public void LogClick()
        {
            Clicked = true;
            AppboyBinding.CardClicks.Add(ID);
        }

        public override string ToString()
        {
            return Type + " " + ID + " created=" + Created + " expires=" + ExpiresAt;
        }
    }

    public class ClassicCard : Card
    {
        public string Title;
        public string Description;
        public string Url;
        public string Image;
        public string Domain;

        internal ClassicCard(JSONClass json)
        {
            Title = json["title"]?.Value;
            Description = json["description"]?.Value;
            Url = json["url"]?.Value;
            Image = json["image"]?.Value;
            Domain = json["domain"]?.Value;
        }

        public override string ToString()
        {
            return base.ToString() + " title=" + Title;
        }
    }
}

namespace Appboy.Models.InAppMessage
{
    public interface IInAppMessage
    {
        string Message { get; }
        Dictionary<string, string> Extras { get; }
        int Duration { get; }
        void LogImpression();
        void LogClicked();
    }

    // In-app message JSON: {"message":..., "extras":{...}, "duration": ms}.
    public class InAppMessageBase : IInAppMessage
    {
        public string Message { get; set; }
        public Dictionary<string, string> Extras { get; } = new Dictionary<string, string>();
        public int Duration { get; set; }

        public InAppMessageBase(JSONClass json)
        {
            Message = json["message"]?.Value;
            Duration = json["duration"] != null ? json["duration"].AsInt : 0;
            JSONClass extras = json["extras"] as JSONClass;
            if (extras != null)
                foreach (string key in extras.Keys)
                    Extras[key] = extras[key]?.Value;
        }

        public void LogImpression() { AppboyBinding.InAppMessageImpressions.Add(Message); }
        public void LogClicked() { AppboyBinding.InAppMessageClicks.Add(Message); }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("InAppMessage: ").Append(Message);
            foreach (var kv in Extras)
                sb.Append(' ').Append(kv.Key).Append('=').Append(kv.Value);
            return sb.ToString();
        }
    }

    public static class InAppMessageFactory
    {
        // Null when the text is not a JSON object.
        public static IInAppMessage BuildInAppMessage(string json)
        {
            JSONClass obj;
            try { obj = JSON.Parse(json) as JSONClass; }
            catch (Newtonsoft.Json.JsonException) { obj = null; }
            if (obj == null)
            {
                UnityEngine.Debug.LogError("Appboy: in-app message is not a JSON object: " + json);
                return null;
            }
            // Every object becomes an InAppMessageBase here, whatever its "type"; the SDK's
            // factory reads that field to build a slideup, modal, full or HTML message.
            return new InAppMessageBase(obj);
        }
    }
}
