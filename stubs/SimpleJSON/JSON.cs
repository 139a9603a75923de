// Replacement for SimpleJSON: JSON.Parse and the node tree (objects, arrays, values), parsed with System.Text.Json.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        // Null for empty or malformed text.
        public static JSONNode Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            try
            {
                using var doc = JsonDocument.Parse(text, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
                return From(doc.RootElement);
            }
            catch (JsonException) { return null; }
        }

        static JSONNode From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var o = new JSONObject();
                    foreach (var p in e.EnumerateObject()) o.Items[p.Name] = From(p.Value);
                    return o;
                case JsonValueKind.Array:
                    var a = new JSONArray();
                    foreach (var v in e.EnumerateArray()) a.Items.Add(From(v));
                    return a;
                case JsonValueKind.String: return new JSONValue(e.GetString(), true);
                case JsonValueKind.Null: return new JSONNull();
                default: return new JSONValue(e.GetRawText(), false); // number, true, false
            }
        }
    }

    // A missing key or index yields JSONMissing, which equals null, reads as "" (Value, ToString) and as null (string).
    public class JSONNode : IEnumerable
    {
        public virtual JSONNode this[string key] => JSONMissing.Instance;
        public virtual JSONNode this[int index] => JSONMissing.Instance;
        public virtual string Value => "";
        public virtual int Count => 0;
        public virtual IEnumerable<JSONNode> Children => Enumerable.Empty<JSONNode>();
        public IEnumerator GetEnumerator() => Children.GetEnumerator();

        public int AsInt
        {
            get
            {
                if (int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)) return i;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (int)d : 0;
            }
        }

        public JSONArray AsArray => this as JSONArray;

        internal bool IsAbsent => this is JSONMissing || this is JSONNull;

        public static implicit operator string(JSONNode n) => n is null || n.IsAbsent ? null : n.Value;

        // `node == null` holds for missing keys and JSON null; `node == "text"` compares a value's text.
        public static bool operator ==(JSONNode a, object b)
        {
            if (b is null) return a is null || a.IsAbsent;
            // A missing or JSON-null node also equals the empty string, and an array or object
            // equals no string; SimpleJSON's own operator matches a string by reference, so a node
            // never equals a string literal there.
            if (b is string s) return a is JSONValue v ? v.Value == s : s.Length == 0 && !(a is null) && a.IsAbsent;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b) => !(a == b);
        public override bool Equals(object obj) => this == obj;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => "";

        internal static string Quote(string s)
        {
            var sb = new StringBuilder(s.Length + 2).Append('"');
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                        break;
                }
            }
            return sb.Append('"').ToString();
        }
    }

    public class JSONArray : JSONNode
    {
        internal readonly List<JSONNode> Items = new List<JSONNode>();
        public override JSONNode this[int index] => index >= 0 && index < Items.Count ? Items[index] : JSONMissing.Instance;
        public override int Count => Items.Count;
        public override IEnumerable<JSONNode> Children => Items;
        public override string ToString() => "[" + string.Join(",", Items.Select(i => i.ToString())) + "]";
    }

    public class JSONObject : JSONNode
    {
        internal readonly Dictionary<string, JSONNode> Items = new Dictionary<string, JSONNode>();
        public override JSONNode this[string key] => key != null && Items.TryGetValue(key, out var n) ? n : JSONMissing.Instance;
        public override JSONNode this[int index] => index >= 0 && index < Items.Count ? Items.Values.ElementAt(index) : JSONMissing.Instance;
        public override int Count => Items.Count;
        public override IEnumerable<JSONNode> Children => Items.Values;
        public override string ToString() => "{" + string.Join(",", Items.Select(p => Quote(p.Key) + ":" + p.Value.ToString())) + "}";
    }

    // A string, number or boolean; numbers and booleans keep their JSON text.
    public class JSONValue : JSONNode
    {
        readonly string _value;
        readonly bool _isString;
        internal JSONValue(string value, bool isString) { _value = value; _isString = isString; }
        public override string Value => _value;
        public override string ToString() => _isString ? Quote(_value) : _value;
    }

    /// <summary>
    /// Value is inherited as "", so Value reads "" and AsInt gives 0, whereas SimpleJSON's JSONNull
    /// gives "null" as its Value.
    /// </summary>
    public class JSONNull : JSONNode
    {
        public override string ToString() => "null";
    }

    public class JSONMissing : JSONNode
    {
        internal static readonly JSONMissing Instance = new JSONMissing();
    }
}
