// Stand-in for the ZenFulcrum Embedded Browser plug-in (a renderer): no page is drawn or run. Setting Url
// loads on the next frame (ready, WhenReady callbacks, onLoad), scripts are recorded and answered by the host,
// and the host calls the registered functions as the page would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class Browser : MonoBehaviour
    {
        private string url;
        private bool ready, loading = true;
        private readonly List<string> history = new List<string>();
        private readonly List<Action> whenReady = new List<Action>();
        private readonly Dictionary<string, Action<JSONNode>> functions = new Dictionary<string, Action<JSONNode>>();

        public event Action<JSONNode> onLoad;

        public string Url
        {
            get { return url; }
            set { history.Add(value); Load(value); }
        }

        public bool IsReady { get { return ready; } }

        private void Load(string value)
        {
            url = value;
            ready = false;
            loading = true;
        }

        private void Update()
        {
            if (!loading) return;
            loading = false;
            ready = true;
            while (ready && whenReady.Count > 0)
            {
                Action callback = whenReady[0];
                whenReady.RemoveAt(0);
                callback();
            }
            if (url != null && onLoad != null)
            {
                JSONNode page = new JSONNode(JSONNode.NodeType.Object);
                page["url"] = url;
                onLoad(page);
            }
        }

        public void WhenReady(Action callback)
        {
            if (ready) callback();
            else whenReady.Add(callback);
        }

        public void GoBack()
        {
            if (history.Count < 2) return;
            history.RemoveAt(history.Count - 1);
            Load(history[history.Count - 1]);
        }

        public IPromise<JSONNode> EvalJS(string script, string scriptURL = "scripted command")
        {
            Scripts.Add(script);
            return new Promise<JSONNode>(new JSONNode(AnswerScript(script)));
        }

        public void RegisterFunction(string name, Action<JSONNode> callback)
        {
            functions[name] = callback;
        }

        // host side: used by the start and tests, not by src
        public List<string> Scripts = new List<string>();
        public Func<string, string> AnswerScript = script => "";

        public void CallFunction(string name, params JSONNode[] args)
        {
            JSONNode array = new JSONNode(JSONNode.NodeType.Array);
            foreach (JSONNode arg in args) array.items.Add(arg);
            functions[name](array);
        }
    }

    public interface IPromise<T>
    {
        IPromise<T> Then(Action<T> onResolved);
        void Done();
    }

    /// <summary>An already resolved promise.</summary>
    public class Promise<T> : IPromise<T>
    {
        private readonly T value;

        public Promise(T value) { this.value = value; }

        public IPromise<T> Then(Action<T> onResolved)
        {
            onResolved(value);
            return this;
        }

        public void Done() { }
    }

    public class JSONNode
    {
        public enum NodeType { Null, Array, Object, String, Number, Bool, Invalid }

        private readonly object value;
        internal readonly List<JSONNode> items = new List<JSONNode>();
        private readonly Dictionary<string, JSONNode> properties = new Dictionary<string, JSONNode>();

        public NodeType Type { get; private set; }

        public JSONNode(NodeType type = NodeType.Null) { Type = type; }
        public JSONNode(string value) { Type = value == null ? NodeType.Null : NodeType.String; this.value = value; }
        public JSONNode(double value) { Type = NodeType.Number; this.value = value; }
        public JSONNode(bool value) { Type = NodeType.Bool; this.value = value; }

        /// <summary>string, double, bool or null; the child list for an Array, the property map for an Object.</summary>
        public object Value
        {
            get { return Type == NodeType.Array ? items : Type == NodeType.Object ? (object)properties : value; }
        }

        public JSONNode this[int index]
        {
            get { return index >= 0 && index < items.Count ? items[index] : new JSONNode(NodeType.Invalid); }
            set { if (index == items.Count) items.Add(value); else items[index] = value; }
        }

        public JSONNode this[string key]
        {
            get { JSONNode node; return properties.TryGetValue(key, out node) ? node : new JSONNode(NodeType.Invalid); }
            set { properties[key] = value; }
        }

        public string AsJSON
        {
            get
            {
                switch (Type)
                {
                    case NodeType.String: return JsonConvert.ToString((string)value);
                    case NodeType.Number: return ((double)value).ToString("R", CultureInfo.InvariantCulture);
                    case NodeType.Bool: return (bool)value ? "true" : "false";
                    case NodeType.Array: return "[" + string.Join(",", items.Select(i => i.AsJSON)) + "]";
                    case NodeType.Object:
                        return "{" + string.Join(",", properties.Select(p => JsonConvert.ToString(p.Key) + ":" + p.Value.AsJSON)) + "}";
                    default: return "null";
                }
            }
        }

        public static implicit operator JSONNode(string value) { return new JSONNode(value); }
        public static implicit operator JSONNode(double value) { return new JSONNode(value); }
        public static implicit operator JSONNode(bool value) { return new JSONNode(value); }

        public static explicit operator string(JSONNode node)
        {
            if (node == null) return null;
            return node.Type == NodeType.String ? (string)node.value : node.AsJSON;
        }

        // host side: used by the start and tests, not by src
        public static JSONNode Parse(string json)
        {
            try
            {
                JsonTextReader reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
                return FromToken(JToken.ReadFrom(reader));
            }
            catch (JsonException)
            {
                return new JSONNode(NodeType.Invalid);
            }
        }

        private static JSONNode FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JSONNode obj = new JSONNode(NodeType.Object);
                    foreach (JProperty p in ((JObject)token).Properties()) obj[p.Name] = FromToken(p.Value);
                    return obj;
                case JTokenType.Array:
                    JSONNode array = new JSONNode(NodeType.Array);
                    foreach (JToken t in token) array.items.Add(FromToken(t));
                    return array;
                case JTokenType.Integer:
                case JTokenType.Float: return new JSONNode((double)token);
                case JTokenType.String: return new JSONNode((string)token);
                case JTokenType.Boolean: return new JSONNode((bool)token);
                default: return new JSONNode(NodeType.Null);
            }
        }
    }
}
