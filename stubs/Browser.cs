// Stand-in for Silverlight's browser bridge (System.Windows.Browser): script objects of the page that a host loads.
using System;
using System.Collections.Generic;
using System.Windows.Threading;

namespace System.Windows.Browser
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ScriptableTypeAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public sealed class ScriptableMemberAttribute : Attribute
    {
    }

    /// <summary>A script object: properties, and functions that are properties holding a Func</summary>
    public class ScriptObject
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public object GetProperty(string name)
        {
            object value;
            _properties.TryGetValue(name, out value);
            return value;
        }

        public void SetProperty(string name, object value)
        {
            _properties[name] = value;
        }

        /// <summary>Calls a function of the object; one that it does not have throws, as a script error does</summary>
        public object Invoke(string name, params object[] args)
        {
            Func<object[], object> function = GetProperty(name) as Func<object[], object>;
            if (function == null)
                throw new InvalidOperationException("Failed to Invoke: " + name + ".");
            return function(args);
        }
    }

    public class HtmlWindow : ScriptObject
    {
    }

    public class HtmlDocument : ScriptObject
    {
        public HtmlDocument(Uri documentUri)
        {
            DocumentUri = documentUri;
        }

        public Uri DocumentUri { get; private set; }

        public bool IsReady { get; set; }
    }

    public static class HtmlPage
    {
        public static HtmlWindow Window { get; private set; }

        public static HtmlDocument Document { get; private set; }

        /// <summary>The objects registered for the page's scripts, by script key</summary>
        public static Dictionary<string, object> ScriptableObjects { get; private set; }

        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            ScriptableObjects[scriptKey] = instance;
        }

        /// <summary>The host's part: a new page, with a UI thread of its own</summary>
        public static void Load(HtmlWindow window, HtmlDocument document)
        {
            Window = window;
            Document = document;
            ScriptableObjects = new Dictionary<string, object>();
            Dispatcher.Current = new Dispatcher();
        }
    }
}
