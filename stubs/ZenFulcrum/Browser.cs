// Stand-in for the ZenFulcrum Embedded Browser plug-in (a renderer): no page is drawn or run. Setting Url
// loads on the next frame (ready, WhenReady callbacks, onLoad), scripts are recorded and answered by the host
// on the next frame, as the page would run them, and the host calls the registered functions as the page would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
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
        private readonly List<KeyValuePair<string, Promise<JSONNode>>> pendingScripts = new List<KeyValuePair<string, Promise<JSONNode>>>();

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
            List<KeyValuePair<string, Promise<JSONNode>>> scripts = new List<KeyValuePair<string, Promise<JSONNode>>>(pendingScripts);
            pendingScripts.Clear();
            foreach (KeyValuePair<string, Promise<JSONNode>> script in scripts)
            {
                // Each script is answered with a string node made from the AnswerScript text, and
                // nothing is parsed, so a number or object reply still arrives as a string; a real
                // browser would run the script and resolve with the value it returns.
                script.Value.Resolve(new JSONNode(AnswerScript(script.Key)));
            }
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
            Promise<JSONNode> promise = new Promise<JSONNode>();
            pendingScripts.Add(new KeyValuePair<string, Promise<JSONNode>>(script, promise));
            return promise;
        }

        public void RegisterFunction(string name, Action<JSONNode> callback)
        {
            functions[name] = callback;
        }

        // host side: used by the tests, not by src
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

    /// <summary>A promise the browser resolves when the page has run the script.</summary>
    public class Promise<T> : IPromise<T>
    {
        private T value;
        private bool resolved;
        private readonly List<Action<T>> callbacks = new List<Action<T>>();

        public IPromise<T> Then(Action<T> onResolved)
        {
            if (resolved) onResolved(value);
            else callbacks.Add(onResolved);
            return this;
        }

        internal void Resolve(T result)
        {
            value = result;
            resolved = true;
            foreach (Action<T> callback in callbacks) callback(result);
            callbacks.Clear();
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

        public static explicit operator string(JSONNode node)
        {
            if (node == null) return null;
            return node.Type == NodeType.String ? (string)node.value : node.AsJSON;
        }
    }
}
