// Stand-in for the SimpleJSON library (not available here), written from this project's calls:
// JSON.Parse; JSONNode with its kinds JSONClass (an object that keeps key order), JSONArray and
// JSONData (a value); lookups by key and by index, Value, Children, Count, Add, Remove, a ToString
// that Parse reads back, and string conversions and comparisons.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            int at = 0;
            JSONNode node = Read(text, ref at);
            Skip(text, ref at);
            if (at < text.Length)
            {
                throw new FormatException("JSON: unexpected text at " + at);
            }
            return node;
        }

        private static JSONNode Read(string s, ref int at)
        {
            Skip(s, ref at);
            if (at >= s.Length)
            {
                throw new FormatException("JSON: unexpected end");
            }
            char c = s[at];
            if (c == '{' || c == '[')
            {
                JSONNode node = c == '{' ? new JSONClass() : (JSONNode)new JSONArray();
                char close = c == '{' ? '}' : ']';
                at++;
                Skip(s, ref at);
                if (at < s.Length && s[at] == close)
                {
                    at++;
                    return node;
                }
                while (true)
                {
                    string key = null;
                    if (close == '}')
                    {
                        Skip(s, ref at);
                        key = ReadString(s, ref at);
                        Skip(s, ref at);
                        Expect(s, ref at, ':');
                    }
                    node.Add(key, Read(s, ref at));
                    Skip(s, ref at);
                    if (at < s.Length && s[at] == ',')
                    {
                        at++;
                        continue;
                    }
                    Expect(s, ref at, close);
                    return node;
                }
            }
            if (c == '"')
            {
                return new JSONData(ReadString(s, ref at));
            }
            // A bare word: a number, true, false or null, kept as the text it was written with.
            int start = at;
            while (at < s.Length && ",:[]{}\"".IndexOf(s[at]) < 0 && !char.IsWhiteSpace(s[at]))
            {
                at++;
            }
            string word = s.Substring(start, at - start);
            double number;
            if (word == "null")
            {
                return new JSONData(string.Empty, true);
            }
            if (word == "true" || word == "false" || double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return new JSONData(word, true);
            }
            throw new FormatException("JSON: unexpected '" + word + "' at " + start);
        }

        private static string ReadString(string s, ref int at)
        {
            Expect(s, ref at, '"');
            var sb = new StringBuilder();
            while (true)
            {
                if (at >= s.Length)
                {
                    throw new FormatException("JSON: unterminated string");
                }
                char c = s[at++];
                if (c == '"')
                {
                    return sb.ToString();
                }
                if (c != '\\' || at >= s.Length)
                {
                    sb.Append(c);
                    continue;
                }
                char e = s[at++];
                if (e == 'u')
                {
                    sb.Append((char)int.Parse(s.Substring(at, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                    at += 4;
                    continue;
                }
                int k = "bfnrt".IndexOf(e);
                sb.Append(k >= 0 ? "\b\f\n\r\t"[k] : e);
            }
        }

        private static void Skip(string s, ref int at)
        {
            while (at < s.Length && (char.IsWhiteSpace(s[at]) || s[at] == '\uFEFF'))
            {
                at++;
            }
        }

        private static void Expect(string s, ref int at, char c)
        {
            if (at >= s.Length || s[at] != c)
            {
                throw new FormatException("JSON: expected '" + c + "' at " + at);
            }
            at++;
        }
    }

    /// <summary>
    /// One node: an object, an array, a value, or a missing child (what a lookup gives for a child
    /// that is not there). A missing child never throws, reads as "", equals "" and null, and once
    /// something is written into it becomes an object (or an array) attached to its parent. A value
    /// takes no items: what is written into it is dropped.
    /// </summary>
    public class JSONNode
    {
        internal enum Kind { Missing, Value, Object, Array }

        private Kind kind;
        private string text;                 // a value's text
        private bool bare;                   // a number, true, false or null: written without quotes
        private List<string> keys;           // an object's key of each item (null for array items)
        private List<JSONNode> items;
        private JSONNode parent;             // a missing child: where it attaches once written into
        private string parentKey;

        internal JSONNode(Kind kind, string text = null, bool bare = false)
        {
            this.kind = kind;
            this.text = text;
            this.bare = bare;
            if (kind == Kind.Object || kind == Kind.Array)
            {
                keys = new List<string>();
                items = new List<JSONNode>();
            }
        }

        public JSONNode this[string key]
        {
            get
            {
                int i = kind == Kind.Object ? keys.IndexOf(key) : -1;
                return i >= 0 ? items[i] : Missing(key);
            }
            set { Put(key, value); }
        }

        /// <summary>
        /// By position, in key order on an object.
        /// </summary>
        public JSONNode this[int index]
        {
            get { return items != null && index >= 0 && index < items.Count ? items[index] : Missing(null); }
        }

        /// <summary>
        /// A value's text (numbers and booleans as written: "1.5", "true"); "" for anything else.
        /// </summary>
        public string Value
        {
            get { return kind == Kind.Value ? text : string.Empty; }
        }

        public int Count
        {
            get { return items == null ? 0 : items.Count; }
        }

        /// <summary>
        /// A copy of the items, so a caller may remove while it walks them.
        /// </summary>
        public IEnumerable<JSONNode> Children
        {
            get { return items == null ? new JSONNode[0] : items.ToArray(); }
        }

        public void Add(JSONNode item)
        {
            Put(null, item);
        }

        public void Add(string key, JSONNode item)
        {
            Put(key, item);
        }

        public void Remove(JSONNode item)
        {
            int i = items == null ? -1 : items.IndexOf(item);
            if (i >= 0)
            {
                keys.RemoveAt(i);
                items.RemoveAt(i);
            }
        }

        private JSONNode Missing(string key)
        {
            var node = new JSONNode(Kind.Missing);
            node.parent = this;
            node.parentKey = key;
            return node;
        }

        /// <summary>
        /// Sets the item of that key (appends when the key is null or new).
        /// </summary>
        private void Put(string key, JSONNode item)
        {
            if (kind == Kind.Value)
            {
                return;
            }
            if (kind == Kind.Missing)
            {
                kind = key == null ? Kind.Array : Kind.Object;
                text = null;
                keys = new List<string>();
                items = new List<JSONNode>();
            }
            else if (key != null)
            {
                kind = Kind.Object;
            }
            int i = key == null ? -1 : keys.IndexOf(key);
            if (i >= 0)
            {
                items[i] = item;
            }
            else
            {
                keys.Add(key);
                items.Add(item);
            }
            if ((object)parent != null)
            {
                JSONNode to = parent;
                parent = null;
                to.Put(parentKey, this);
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        private void Write(StringBuilder sb)
        {
            if (kind == Kind.Value)
            {
                if (bare)
                {
                    sb.Append(text.Length == 0 ? "null" : text);
                }
                else
                {
                    Quote(sb, text);
                }
            }
            else if (kind != Kind.Missing)
            {
                sb.Append(kind == Kind.Object ? '{' : '[');
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    if (kind == Kind.Object)
                    {
                        Quote(sb, keys[i] ?? i.ToString(CultureInfo.InvariantCulture));
                        sb.Append(':');
                    }
                    items[i].Write(sb);
                }
                sb.Append(kind == Kind.Object ? '}' : ']');
            }
        }

        private static void Quote(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                int k = "\"\\\b\f\n\r\t".IndexOf(c);
                if (k >= 0)
                {
                    sb.Append('\\').Append("\"\\bfnrt"[k]);
                }
                else if (c < ' ')
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb.Append(c);
                }
            }
            sb.Append('"');
        }

        public static implicit operator JSONNode(string s)
        {
            return s == null ? null : new JSONData(s);
        }

        public static implicit operator string(JSONNode node)
        {
            return (object)node == null ? null : node.Value;
        }

        /// <summary>
        /// A missing child equals null and ""; a value equals its text; an object or an array
        /// equals no string.
        /// </summary>
        public static bool operator ==(JSONNode a, string b)
        {
            if ((object)a == null)
            {
                return b == null;
            }
            if (a.kind == Kind.Missing)
            {
                return string.IsNullOrEmpty(b);
            }
            return a.kind == Kind.Value && a.text == b;
        }

        public static bool operator !=(JSONNode a, string b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class JSONClass : JSONNode
    {
        public JSONClass() : base(Kind.Object)
        {
        }
    }

    public class JSONArray : JSONNode
    {
        public JSONArray() : base(Kind.Array)
        {
        }
    }

    public class JSONData : JSONNode
    {
        public JSONData(string value) : base(Kind.Value, value ?? string.Empty)
        {
        }

        internal JSONData(string text, bool bare) : base(Kind.Value, text, bare)
        {
        }
    }
}
