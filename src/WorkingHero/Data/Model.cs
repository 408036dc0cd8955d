/*
 * A wrapper around a SimpleJSON node that the collection and entry classes derive from. A Model
 * either wraps a given node or keeps a resource path that Init later loads. Reads use dotted paths
 * in which numeric segments index arrays. Set creates missing intermediate objects and then
 * refreshes any LabelHelpers registered under that exact key. The string indexer tries a C#
 * property first and falls back to the JSON path. Update and Change are small subclasses.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SimpleJSON;
using System;

namespace WorkingHero.Data
{
    using WorkingHero.Helper;

    public class Model
    {
        /// <summary>
        /// Null until a node constructor or Init sets it. While it is null, Get, GetJSON and Set
        /// throw NullReferenceException.
        /// </summary>
        public SimpleJSON.JSONNode jsonNode;

        /// <summary>
        /// Read only by Init. The path keeps its ".json" extension, and Init strips it.
        /// </summary>
        public string json_path;

        /// <summary>
        /// Keys are full property paths exactly as passed to Set. RefreshLabel matches them by
        /// exact string, so labels registered under "b" are not refreshed by Set("a.b").
        /// </summary>
        public Dictionary<string, List<LabelHelper>> listenedLabels = new Dictionary<string, List<LabelHelper>>();

        public Model()
        {
            this.jsonNode = null;
        }

        public Model(JSONNode node)
        {
            this.jsonNode = node;
        }

        public Model(string json_path)
        {
            this.json_path = json_path;
        }

        /// <summary>
        /// Resources.Load takes a path under a Resources folder without the extension, so
        /// "Data/books.json" loads "Data/books". Any failure, such as a missing asset, a null path
        /// or malformed JSON, is only logged and leaves jsonNode as it was, so callers fail later
        /// when they read it.
        /// </summary>
        public void Init()
        {
            try
            {
                TextAsset txt = Resources.Load<TextAsset>(json_path.Replace(".json", string.Empty));
                this.jsonNode = JSON.Parse(txt.text);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }

        /// <summary>
        /// Walks a dotted path: "options.2.npc" goes to key options, then array index 2, then key
        /// npc. A segment that parses as an int is always used as an array index, so purely numeric
        /// object keys cannot be reached. Exceptions during the walk are swallowed, and
        /// string.Empty is returned as a node.
        /// </summary>
        public JSONNode GetJSON(string propertyKey)
        {
            // An empty key or an unloaded model throws, whereas a bad path only yields the
            // fallback.
            if (string.IsNullOrEmpty(propertyKey) || this.jsonNode == null)
            {
                throw new System.NullReferenceException();
            }

            string[] segments = propertyKey.Split(new[] { '.' });

            SimpleJSON.JSONNode selectedNode = this.jsonNode;
            try
            {
                foreach (string segment in segments)
                {
                    var arrayIndex = 0;
                    if (int.TryParse(segment, out arrayIndex))
                    {
                        selectedNode = selectedNode[arrayIndex];
                    }
                    else
                    {
                        selectedNode = selectedNode[segment];
                    }
                }

                return selectedNode;
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        public int Get(string propertyKey)
        {
            return Get<int>(propertyKey);
        }
        
        /// <summary>
        /// Uses the same path walk as GetJSON and then converts the node's string Value with
        /// Convert.ChangeType. Conversion failures give default(T): "abc" or "1.5" read as an int
        /// gives 0, and a bool needs the text "true" or "false" in any case, or it reads false.
        /// </summary>
        public T Get<T>(string propertyKey)
        {
            if (string.IsNullOrEmpty(propertyKey) || this.jsonNode == null)
            {
                throw new System.NullReferenceException();
            }

            string[] segments = propertyKey.Split(new[] { '.' });

            SimpleJSON.JSONNode selectedNode = this.jsonNode;
            try
            {
                foreach (string segment in segments)
                {
                    var arrayIndex = 0;
                    if (int.TryParse(segment, out arrayIndex))
                    {
                        selectedNode = selectedNode[arrayIndex];
                    }
                    else
                    {
                        selectedNode = selectedNode[segment];
                    }
                }

                return (T)Convert.ChangeType(selectedNode.Value, typeof(T));
            }
            catch (Exception)
            {
            }

            return default(T);
        }

        /// <summary>
        /// The int is stored as its string form, and Get&lt;int&gt; parses it back later.
        /// </summary>
        public void Set(string propertyKey, int value)
        {
            Set(propertyKey, value.ToString());
        }

        /// <summary>
        /// Walks every segment but the last, adding an empty object where a key is absent, then
        /// stores the value as a string node under the last segment. Unlike Get, it passes every
        /// segment to the string-key indexer, so numeric segments are not treated as array indexes.
        /// Example: Set("stats.hp", "5") on {} yields {"stats":{"hp":"5"}} and then refreshes
        /// labels registered under "stats.hp".
        /// </summary>
        public void Set(string propertyKey, string value)
        {
            if (string.IsNullOrEmpty(propertyKey) || this.jsonNode == null)
            {
                throw new System.NullReferenceException();
            }

            string[] segments = propertyKey.Split(new[] { '.' });

            var segmentsLeft = segments.Length;
            SimpleJSON.JSONNode selectedNode = this.jsonNode;
            foreach (string segment in segments)
            {
                // With one segment left, this is the last one.
                if (segmentsLeft == 1)
                {
                    selectedNode[segment] = new JSONData(value);
                    break;
                }
                else
                {
                    // An absent child compares equal to an empty string; an empty object is put in
                    // its place so the walk can go on.
                    if (selectedNode[segment] == string.Empty)
                    {
                        selectedNode.Add(segment, new JSONClass());
                    }

                    selectedNode = selectedNode[segment];
                    segmentsLeft--;
                }
            }

            RefreshLabel(propertyKey);
        }

        /// <summary>
        /// Refreshes only the labels registered under exactly this key; an unregistered key does
        /// nothing.
        /// </summary>
        public void RefreshLabel(string propertyKey)
        {
            if (this.listenedLabels.ContainsKey(propertyKey))
            {
                foreach (var labelHelper in this.listenedLabels[propertyKey])
                {
                    labelHelper.Refresh();
                }
            }
        }

        public List<T> GetCollection<T>()
        {
            return GetCollection<T>(null);
        }

        /// <summary>
        /// Wraps each child as a plain Model and casts it through Convert.ChangeType. Because Model
        /// is not IConvertible, that call returns the value only when T is exactly Model.
        /// </summary>
        public List<T> GetCollection<T>(string propertyKey, bool random = false)
        {
            var collection = new List<T>();
            // propertyKey is used as a single key here, not as a dotted path.
            var parentNode = string.IsNullOrEmpty(propertyKey) ? this.jsonNode : this.jsonNode[propertyKey];

            foreach (JSONNode node in parentNode.Children)
            {
                collection.Add((T)Convert.ChangeType(new Model(node), typeof(T)));
            }

            // Shuffles by ordering on keys drawn from a new System.Random on each call.
            if (random)
            {
                System.Random rnd = new System.Random();
                collection = collection.OrderBy(x => rnd.Next()).ToList();
            }

            return collection;
        }

        /// <summary>
        /// A public property of the runtime type wins over a JSON key of the same name, so Item's
        /// purchasedQty is reached by reflection. Otherwise the getter falls back to Get, which
        /// reads an int, so non-numeric JSON comes back as 0. The setter writes value.ToString()
        /// through Set.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                if (this.GetType().GetProperty(propertyName) != null)
                {
                    return this.GetType().GetProperty(propertyName).GetValue(this, null);
                }
                else
                {
                    return Get(propertyName);
                }
            }
            set
            {
                if (this.GetType().GetProperty(propertyName) != null)
                {
                    this.GetType().GetProperty(propertyName).SetValue(this, value, null);
                }
                else
                {
                    this.Set(propertyName, value.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Parses its variables and changes arrays once, in the constructor, into the lists below. The
    /// field initializers have already created those lists before the constructor body runs.
    /// </summary>
    public class Update : Model
    {
        public Update(JSONNode json)
            : base(json)
        {
            this.jsonNode = json;

            foreach (JSONNode node in jsonNode["variables"].Children)
            {
                variables.Add(new Variable(node));
            }

            foreach (JSONNode node in jsonNode["changes"].Children)
            {
                changes.Add(new Change(node));
            }
        }

        public List<Change> changes = new List<Change>();
        public List<Variable> variables = new List<Variable>();
    }

    public class Change : Model
    {
        public Change(JSONNode json)
            : base(json)
        {
            this.jsonNode = json;
        }

        public string type
        {
            get
            {
                return Get<string>("type");
            }
        }

        public string propertyKey
        {
            get
            {
                return Get<string>("propertyKey");
            }
        }

        /// <summary>
        /// Read as an int, so a fractional value reads as 0.
        /// </summary>
        public int value
        {
            get
            {
                return Get("value");
            }
        }
    }
}
