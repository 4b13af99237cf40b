// Stand-in for the SimpleJSON library: parses JSON text into a JSONNode tree that can be read by
// key or index and as text, number or boolean. A missing key or index reads as an empty node.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SimpleJSON
{
    public class JSONNode
    {
        readonly object value;

        JSONNode(object value)
        {
            this.value = value;
        }

        public static JSONNode Parse(string json)
        {
            return new JSONNode(MiniJSON.Json.Deserialize(json));
        }

        public JSONNode this[string key]
        {
            // A missing key gives a node with no value, and that node is not equal to null here.
            // In SimpleJSON a missing key gives a lazy node that compares equal to null.
            get { return new JSONNode(value is Dictionary<string, object> d && d.TryGetValue(key, out object v) ? v : null); }
        }

        public JSONNode this[int index]
        {
            get { return new JSONNode(value is List<object> l && index >= 0 && index < l.Count ? l[index] : null); }
        }

        public int Count
        {
            get { return value is Dictionary<string, object> d ? d.Count : value is List<object> l ? l.Count : 0; }
        }

        public bool IsNull
        {
            get { return value == null; }
        }

        public string Value
        {
            get { return value == null ? "" : Convert.ToString(value is bool b ? (b ? "true" : "false") : value, CultureInfo.InvariantCulture); }
        }

        public double AsDouble
        {
            get { return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0; }
        }

        public float AsFloat
        {
            get { return (float)AsDouble; }
        }

        public int AsInt
        {
            get { return (int)AsDouble; }
        }

        public bool AsBool
        {
            get { return value is bool b ? b : Value == "true"; }
        }

        public override string ToString()
        {
            return value is string ? Value : MiniJSON.Json.Serialize(value);
        }

        public static implicit operator string(JSONNode node)
        {
            return node?.Value;
        }
    }
}
