// Stand-in for SimpleJSON (old API: JSONNode, JSONClass, JSONArray, JSONData, JSONLazyCreator), parsing handed on to Newtonsoft.Json; values are kept as strings like the original.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace SimpleJSON
{
    /// <summary>
    /// Of SimpleJSON's JSONNode, this stub keeps parsing and the single-line ToString. The
    /// library's indented ToString(prefix) and its binary and Base64 save and load members are
    /// absent.
    /// </summary>
    public class JSONNode
    {
        public virtual void Add(string aKey, JSONNode aItem)
        {
        }

        public virtual void Add(JSONNode aItem)
        {
            Add("", aItem);
        }

        public virtual JSONNode this[int aIndex]
        {
            get { return null; }
            set { }
        }

        public virtual JSONNode this[string aKey]
        {
            get { return null; }
            set { }
        }

        public virtual string Value
        {
            get { return ""; }
            set { }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual JSONNode Remove(string aKey)
        {
            return null;
        }

        public virtual JSONNode Remove(int aIndex)
        {
            return null;
        }

        public virtual JSONNode Remove(JSONNode aNode)
        {
            return aNode;
        }

        public virtual IEnumerable<JSONNode> Childs
        {
            get { yield break; }
        }

        public override string ToString()
        {
            return "JSONNode";
        }

        public virtual int AsInt
        {
            get
            {
                int v;
                // AsInt, AsFloat and AsDouble here parse and format with the invariant culture.
                // SimpleJSON's old API calls TryParse and ToString with the current culture, so on
                // a culture with a decimal comma the two differ.
                return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
            }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        public virtual float AsFloat
        {
            get
            {
                float v;
                return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f;
            }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        public virtual double AsDouble
        {
            get
            {
                double v;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0;
            }
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        public virtual bool AsBool
        {
            get
            {
                bool v;
                if (bool.TryParse(Value, out v))
                {
                    return v;
                }
                return !string.IsNullOrEmpty(Value);
            }
            set { Value = value ? "true" : "false"; }
        }

        public virtual JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        public virtual JSONClass AsObject
        {
            get { return this as JSONClass; }
        }

        public static implicit operator JSONNode(string s)
        {
            return new JSONData(s);
        }

        public static implicit operator string(JSONNode d)
        {
            return d == null ? null : d.Value;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null && a is JSONLazyCreator)
            {
                return true;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal static string Escape(string aText)
        {
            var result = new StringBuilder();
            foreach (char c in aText ?? "")
            {
                switch (c)
                {
                    case '\\': result.Append("\\\\"); break;
                    case '"': result.Append("\\\""); break;
                    case '\n': result.Append("\\n"); break;
                    case '\r': result.Append("\\r"); break;
                    case '\t': result.Append("\\t"); break;
                    case '\b': result.Append("\\b"); break;
                    case '\f': result.Append("\\f"); break;
                    default: result.Append(c); break;
                }
            }
            return result.ToString();
        }

        // Like the original: text that is not an object or an array gives null; broken JSON throws.
        public static JSONNode Parse(string aJSON)
        {
            var trimmed = aJSON.TrimStart();
            if (trimmed.Length == 0 || (trimmed[0] != '{' && trimmed[0] != '['))
            {
                if (aJSON.Count(ch => ch == '"') % 2 != 0)
                {
                    throw new Exception("JSON Parse: Quotation marks seems to be messed up.");
                }
                return null;
            }
            try
            {
                using (var reader = new JsonTextReader(new StringReader(aJSON)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Decimal;
                    reader.Read();
                    var node = ReadNode(reader);
                    while (reader.Read())
                    {
                        if (reader.TokenType != JsonToken.Comment)
                        {
                            throw new Exception("JSON Parse: Additional text after the closing bracket.");
                        }
                    }
                    return node;
                }
            }
            catch (JsonException ex)
            {
                throw new Exception("JSON Parse: " + ex.Message, ex);
            }
        }

        static JSONNode ReadNode(JsonTextReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    var obj = new JSONClass();
                    while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                    {
                        if (reader.TokenType == JsonToken.Comment)
                        {
                            continue;
                        }
                        var key = (string)reader.Value;
                        reader.Read();
                        obj.Add(key, ReadNode(reader));
                    }
                    return obj;
                case JsonToken.StartArray:
                    var array = new JSONArray();
                    while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                    {
                        if (reader.TokenType == JsonToken.Comment)
                        {
                            continue;
                        }
                        array.Add(ReadNode(reader));
                    }
                    return array;
                case JsonToken.String:
                    return new JSONData((string)reader.Value);
                case JsonToken.Integer:
                case JsonToken.Float:
                    // Numbers are stored as Json.NET reads them, not as written: with decimal
                    // float handling an exponent such as 1e3 becomes "1000", while SimpleJSON
                    // keeps the unquoted token text as it appears.
                    return new JSONData(Convert.ToString(reader.Value, CultureInfo.InvariantCulture));
                case JsonToken.Boolean:
                    return new JSONData((bool)reader.Value ? "true" : "false");
                case JsonToken.Null:
                    return new JSONData("null");
                default:
                    throw new Exception("JSON Parse: unexpected " + reader.TokenType);
            }
        }
    }

    public class JSONArray : JSONNode, IEnumerable
    {
        readonly List<JSONNode> m_List = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= m_List.Count)
                {
                    return new JSONLazyCreator(this);
                }
                return m_List[aIndex];
            }
            set
            {
                if (aIndex < 0 || aIndex >= m_List.Count)
                {
                    m_List.Add(value);
                }
                else
                {
                    m_List[aIndex] = value;
                }
            }
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this); }
            set { m_List.Add(value); }
        }

        public override int Count
        {
            get { return m_List.Count; }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            m_List.Add(aItem);
        }

        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_List.Count)
            {
                return null;
            }
            var tmp = m_List[aIndex];
            m_List.RemoveAt(aIndex);
            return tmp;
        }

        public override JSONNode Remove(JSONNode aNode)
        {
            m_List.Remove(aNode);
            return aNode;
        }

        public override IEnumerable<JSONNode> Childs
        {
            // Childs here and GetEnumerator below return a snapshot copy, so changing the array
            // while looping does not throw. SimpleJSON yields straight from its list, where such a
            // change throws InvalidOperationException.
            get { return m_List.ToList(); }
        }

        public IEnumerator GetEnumerator()
        {
            return m_List.ToList().GetEnumerator();
        }

        public override string ToString()
        {
            var result = new StringBuilder("[ ");
            for (int i = 0; i < m_List.Count; i++)
            {
                if (i > 0)
                {
                    result.Append(", ");
                }
                result.Append(m_List[i].ToString());
            }
            result.Append(" ]");
            return result.ToString();
        }
    }

    public class JSONClass : JSONNode, IEnumerable
    {
        readonly Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();
        readonly List<string> m_Order = new List<string>();

        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode node;
                if (m_Dict.TryGetValue(aKey, out node))
                {
                    return node;
                }
                return new JSONLazyCreator(this, aKey);
            }
            set { Add(aKey, value); }
        }

        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= m_Order.Count)
                {
                    return null;
                }
                return m_Dict[m_Order[aIndex]];
            }
            set
            {
                if (aIndex < 0 || aIndex >= m_Order.Count)
                {
                    return;
                }
                m_Dict[m_Order[aIndex]] = value;
            }
        }

        public override int Count
        {
            get { return m_Dict.Count; }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            if (string.IsNullOrEmpty(aKey))
            {
                aKey = Guid.NewGuid().ToString();
            }
            if (!m_Dict.ContainsKey(aKey))
            {
                m_Order.Add(aKey);
            }
            m_Dict[aKey] = aItem;
        }

        public override JSONNode Remove(string aKey)
        {
            JSONNode tmp;
            if (!m_Dict.TryGetValue(aKey, out tmp))
            {
                return null;
            }
            m_Dict.Remove(aKey);
            m_Order.Remove(aKey);
            return tmp;
        }

        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_Order.Count)
            {
                return null;
            }
            return Remove(m_Order[aIndex]);
        }

        public override JSONNode Remove(JSONNode aNode)
        {
            var key = m_Order.FirstOrDefault(k => ReferenceEquals(m_Dict[k], aNode));
            if (key == null)
            {
                return null;
            }
            return Remove(key);
        }

        public IEnumerable<string> GetKeys()
        {
            return m_Order.ToList();
        }

        public override IEnumerable<JSONNode> Childs
        {
            get { return m_Order.Select(k => m_Dict[k]).ToList(); }
        }

        public IEnumerator GetEnumerator()
        {
            return m_Order.Select(k => new KeyValuePair<string, JSONNode>(k, m_Dict[k])).ToList().GetEnumerator();
        }

        public override string ToString()
        {
            var result = new StringBuilder("{");
            for (int i = 0; i < m_Order.Count; i++)
            {
                if (i > 0)
                {
                    result.Append(", ");
                }
                result.Append("\"").Append(Escape(m_Order[i])).Append("\":").Append(m_Dict[m_Order[i]].ToString());
            }
            result.Append("}");
            return result.ToString();
        }
    }

    public class JSONData : JSONNode
    {
        string m_Data;

        public JSONData(string aData)
        {
            m_Data = aData;
        }

        public JSONData(float aData)
        {
            AsFloat = aData;
        }

        public JSONData(double aData)
        {
            AsDouble = aData;
        }

        public JSONData(bool aData)
        {
            AsBool = aData;
        }

        public JSONData(int aData)
        {
            AsInt = aData;
        }

        public override string Value
        {
            get { return m_Data; }
            set { m_Data = value; }
        }

        public override string ToString()
        {
            return "\"" + Escape(m_Data) + "\"";
        }
    }

    internal class JSONLazyCreator : JSONNode
    {
        JSONNode m_Node;
        readonly string m_Key;

        public JSONLazyCreator(JSONNode aNode)
        {
            m_Node = aNode;
            m_Key = null;
        }

        public JSONLazyCreator(JSONNode aNode, string aKey)
        {
            m_Node = aNode;
            m_Key = aKey;
        }

        void Set(JSONNode aVal)
        {
            // This early return is stub-only. SimpleJSON's Set has no null check, so a second
            // write through the same lazy creator throws NullReferenceException there, while here
            // it is silently dropped.
            if (m_Node == null)
            {
                return;
            }
            if (m_Key == null)
            {
                m_Node.Add(aVal);
            }
            else
            {
                m_Node.Add(m_Key, aVal);
            }
            m_Node = null;
        }

        public override JSONNode this[int aIndex]
        {
            get { return new JSONLazyCreator(this); }
            set
            {
                var tmp = new JSONArray();
                tmp.Add(value);
                Set(tmp);
            }
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this, aKey); }
            set
            {
                var tmp = new JSONClass();
                tmp.Add(aKey, value);
                Set(tmp);
            }
        }

        public override void Add(JSONNode aItem)
        {
            var tmp = new JSONArray();
            tmp.Add(aItem);
            Set(tmp);
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            var tmp = new JSONClass();
            tmp.Add(aKey, aItem);
            Set(tmp);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return true;
            }
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return "";
        }

        public override int AsInt
        {
            get
            {
                Set(new JSONData(0));
                return 0;
            }
            set { Set(new JSONData(value)); }
        }

        public override float AsFloat
        {
            get
            {
                Set(new JSONData(0.0f));
                return 0.0f;
            }
            set { Set(new JSONData(value)); }
        }

        public override double AsDouble
        {
            get
            {
                Set(new JSONData(0.0));
                return 0.0;
            }
            set { Set(new JSONData(value)); }
        }

        public override bool AsBool
        {
            get
            {
                Set(new JSONData(false));
                return false;
            }
            set { Set(new JSONData(value)); }
        }

        public override JSONArray AsArray
        {
            get
            {
                var tmp = new JSONArray();
                Set(tmp);
                return tmp;
            }
        }

        public override JSONClass AsObject
        {
            get
            {
                var tmp = new JSONClass();
                Set(tmp);
                return tmp;
            }
        }
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}
