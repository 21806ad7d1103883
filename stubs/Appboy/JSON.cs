// Stand-in for the Appboy SDK's bundled JSON classes (Appboy.Utilities JSON, JSONNode, JSONClass, JSONArray,
// JSONData): a small JSON tree; parsing is handed to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Appboy.Utilities
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            JToken token;
            using (JsonTextReader reader = new JsonTextReader(new System.IO.StringReader(aJSON ?? string.Empty)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
                token = JToken.ReadFrom(reader);
            return JSONNode.FromToken(token);
        }
    }

    public abstract class JSONNode : IEnumerable<JSONNode>
    {
        public virtual JSONNode this[int aIndex] { get { return null; } set { } }
        public virtual JSONNode this[string aKey] { get { return null; } set { } }
        public virtual string Value { get { return string.Empty; } set { } }
        public virtual int Count { get { return 0; } }
        public virtual IEnumerable<JSONNode> Childs { get { yield break; } }

        public virtual void Add(string aKey, JSONNode aItem) { }
        public void Add(JSONNode aItem) { Add(null, aItem); }

        public int AsInt
        {
            // Text that is not a whole number, such as "2.7", falls back here to the double cut
            // down to an int (2); SimpleJSON's AsInt gives 0 for it.
            get { int v; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : (int)AsDouble; }
        }
        public long AsLong
        {
            get { long v; return long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : (long)AsDouble; }
        }
        public double AsDouble
        {
            get { double v; return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0; }
        }
        public float AsFloat { get { return (float)AsDouble; } }
        public bool AsBool
        {
            // Here the text "0" is false; SimpleJSON's AsBool gives true for any non-empty text
            // other than true or false.
            get { bool v; return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value) && Value != "0"; }
        }
        public JSONArray AsArray { get { return this as JSONArray; } }
        public JSONClass AsObject { get { return this as JSONClass; } }

        public IEnumerator<JSONNode> GetEnumerator() { return Childs.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            write(sb);
            return sb.ToString();
        }

        internal abstract void write(StringBuilder sb);

        internal static JSONNode FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JSONClass obj = new JSONClass();
                    foreach (JProperty p in ((JObject)token).Properties())
                        obj.Add(p.Name, FromToken(p.Value));
                    return obj;
                case JTokenType.Array:
                    JSONArray arr = new JSONArray();
                    foreach (JToken t in (JArray)token)
                        arr.Add(FromToken(t));
                    return arr;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return new JSONData(null);
                case JTokenType.String:
                    return new JSONData((string)token);
                case JTokenType.Boolean:
                    return new JSONData((bool)token ? "true" : "false") { m_literal = true };
                default:
                    return new JSONData(Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture)) { m_literal = true };
            }
        }
    }

    public class JSONClass : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> m_items = new List<KeyValuePair<string, JSONNode>>();

        int indexOf(string key)
        {
            for (int i = 0; i < m_items.Count; i++)
                if (m_items[i].Key == key)
                    return i;
            return -1;
        }

        public override JSONNode this[string aKey]
        {
            // A missing key gives plain null here, so callers can use ?. and is checks on it;
            // SimpleJSON's JSONClass instead returns a placeholder node that equals null only
            // through its overloaded == operator.
            get { int i = indexOf(aKey); return i >= 0 ? m_items[i].Value : null; }
            set { Add(aKey, value); }
        }

        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < m_items.Count ? m_items[aIndex].Value : null; }
            set { if (aIndex >= 0 && aIndex < m_items.Count) m_items[aIndex] = new KeyValuePair<string, JSONNode>(m_items[aIndex].Key, value); }
        }

        public override int Count { get { return m_items.Count; } }

        public IEnumerable<string> Keys
        {
            get { foreach (var kv in m_items) yield return kv.Key; }
        }

        public bool ContainsKey(string aKey) { return indexOf(aKey) >= 0; }

        public override IEnumerable<JSONNode> Childs
        {
            get { foreach (var kv in m_items) yield return kv.Value; }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            if (aKey == null)
                aKey = Guid.NewGuid().ToString();
            int i = indexOf(aKey);
            if (i >= 0)
                m_items[i] = new KeyValuePair<string, JSONNode>(aKey, aItem);
            else
                m_items.Add(new KeyValuePair<string, JSONNode>(aKey, aItem));
        }

        public JSONNode Remove(string aKey)
        {
            int i = indexOf(aKey);
            if (i < 0)
                return null;
            JSONNode node = m_items[i].Value;
            m_items.RemoveAt(i);
            return node;
        }

        internal override void write(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < m_items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append(JsonConvert.ToString(m_items[i].Key)).Append(':');
                if (m_items[i].Value == null) sb.Append("null"); else m_items[i].Value.write(sb);
            }
            sb.Append('}');
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> m_list = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            // An index out of range gives null here; SimpleJSON returns its placeholder node,
            // which equals null only through ==.
            get { return aIndex >= 0 && aIndex < m_list.Count ? m_list[aIndex] : null; }
            set { if (aIndex >= 0 && aIndex < m_list.Count) m_list[aIndex] = value; else m_list.Add(value); }
        }

        public override int Count { get { return m_list.Count; } }
        public override IEnumerable<JSONNode> Childs { get { return m_list; } }
        public override void Add(string aKey, JSONNode aItem) { m_list.Add(aItem); }

        internal override void write(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < m_list.Count; i++)
            {
                if (i > 0) sb.Append(',');
                if (m_list[i] == null) sb.Append("null"); else m_list[i].write(sb);
            }
            sb.Append(']');
        }
    }

    // A string, number, bool or null; numbers and bools are written without quotes.
    public class JSONData : JSONNode
    {
        string m_data;
        internal bool m_literal;

        public JSONData(string aData) { m_data = aData; }
        public JSONData(int aData) { m_data = aData.ToString(CultureInfo.InvariantCulture); m_literal = true; }
        public JSONData(double aData) { m_data = aData.ToString("R", CultureInfo.InvariantCulture); m_literal = true; }
        public JSONData(bool aData) { m_data = aData ? "true" : "false"; m_literal = true; }

        public override string Value
        {
            get { return m_data ?? string.Empty; }
            set { m_data = value; m_literal = false; }
        }

        internal override void write(StringBuilder sb)
        {
            if (m_data == null) sb.Append("null");
            else if (m_literal) sb.Append(m_data);
            else sb.Append(JsonConvert.ToString(m_data));
        }
    }
}
