// Stands in for Android's system web view (Android.Webkit) and the Java string it hands back.
// What a page does is played by whoever sets WebView.Engine (the device stand-in); with no engine
// set, loads and scripts go nowhere and scripts answer null.
using System.Reflection;

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    /// <summary>Marks a method of an object added with AddJavascriptInterface as callable by the page.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class JavascriptInterfaceAttribute : Attribute { }

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool DomStorageEnabled { get; set; }
    }

    public class WebView
    {
        /// <summary>Plays the pages: told of each load, answers each script.</summary>
        public interface IEngine
        {
            void Created(WebView view);
            void Loaded(WebView view, string url);
            string Evaluate(WebView view, string script);
            void Destroyed(WebView view);
        }

        public static IEngine Engine;

        readonly Dictionary<string, Java.Lang.Object> _interfaces = new();

        public WebView(Android.Content.Context context)
        {
            Engine?.Created(this);
        }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public bool IsDestroyed { get; private set; }

        public void LoadUrl(string url)
        {
            Url = url;
            Engine?.Loaded(this, url);
        }

        /// <summary>The result is the script's value as JSON, "null" when it has none.</summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            var result = Engine?.Evaluate(this, script) ?? "null";
            resultCallback?.OnReceiveValue(new Java.Lang.String(result));
        }

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
            _interfaces[interfaceName] = obj;
        }

        /// <summary>What the page's script does when it calls interfaceName.method(args).</summary>
        public object CallJavascriptInterface(string interfaceName, string method, params object[] args)
        {
            var obj = _interfaces[interfaceName];
            var mi = obj.GetType().GetMethods().First(m => m.Name.Equals(method, StringComparison.OrdinalIgnoreCase)
                && m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null);
            return mi.Invoke(obj, args);
        }

        public void ClearCache(bool includeDiskFiles) { }

        public void Destroy()
        {
            IsDestroyed = true;
            Engine?.Destroyed(this);
        }
    }
}

namespace Java.Lang
{
    public class String : Object
    {
        readonly string _value;
        public String(string value) { _value = value; }
        public override string ToString() => _value;
    }
}

namespace Java.Interop
{
    /// <summary>Names the Java method a .NET method is exported as.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
