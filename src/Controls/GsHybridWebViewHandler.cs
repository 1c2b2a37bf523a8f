/*
 * Builds the Android web view behind GsHybridWebView and connects it to the control. The property
 * mapper turns a Source change into LoadUrl. The command mapper turns EvaluateJavaScriptAsync
 * requests into EvaluateJavascript calls, whose callback completes the request, and turns the
 * control's ClearCache into a cache clear. Page script reaches the control through JsBridge.
 */
using Android.Webkit;
using Java.Interop;
using Microsoft.Maui.Handlers;

namespace AttendMobile.Controls
{
    /// <summary>
    /// Hosts GsHybridWebView in the system web view. Scripts run through EvaluateJavascript, and
    /// the page posts its messages with jsBridge.postMessage(json).
    /// </summary>
    public class GsHybridWebViewHandler : ViewHandler<GsHybridWebView, Android.Webkit.WebView>
    {
        /// <summary>
        /// Page script sees the bridge object under this name as window.jsBridge.
        /// </summary>
        public const string JsInterfaceName = "jsBridge";

        public static IPropertyMapper<GsHybridWebView, GsHybridWebViewHandler> Mapper =
            new PropertyMapper<GsHybridWebView, GsHybridWebViewHandler>(ViewMapper)
            {
                [nameof(Microsoft.Maui.Controls.WebView.Source)] = MapSource,
            };

        public static CommandMapper<GsHybridWebView, GsHybridWebViewHandler> CommandMapper =
            new(ViewCommandMapper)
            {
                [nameof(IWebView.EvaluateJavaScriptAsync)] = MapEvaluateJavaScriptAsync,
                [nameof(GsHybridWebView.ClearCache)] = MapClearCache,
            };

        public GsHybridWebViewHandler() : base(Mapper, CommandMapper)
        {
        }

        protected override Android.Webkit.WebView CreatePlatformView()
        {
            var webView = new Android.Webkit.WebView(Android.App.Application.Context);
            // Scripts must be enabled for both EvaluateJavascript and the bridge. File access lets
            // the view load the file URLs that LoadLocalFile builds.
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.AllowFileAccess = true;
            webView.Settings.DomStorageEnabled = true;
            // Only bridge members marked [JavascriptInterface] can be called from the page.
            webView.AddJavascriptInterface(new JsBridge(this), JsInterfaceName);
            return webView;
        }

        protected override void ConnectHandler(Android.Webkit.WebView platformView)
        {
            base.ConnectHandler(platformView);
            // The event is raised after the base connect, so PlatformView is set when listeners
            // start loading.
            VirtualView.OnInitialized();
        }

        protected override void DisconnectHandler(Android.Webkit.WebView platformView)
        {
            platformView.Destroy();
            base.DisconnectHandler(platformView);
        }

        static void MapSource(GsHybridWebViewHandler handler, GsHybridWebView view)
        {
            // Only a URL source with non-empty text loads. HTML sources, empty URLs and a change
            // made before the platform view exists are ignored.
            if (view.Source is UrlWebViewSource source && !string.IsNullOrEmpty(source.Url))
            {
                handler.PlatformView?.LoadUrl(source.Url);
            }
        }

        static void MapEvaluateJavaScriptAsync(GsHybridWebViewHandler handler, GsHybridWebView view, object arg)
        {
            var request = (EvaluateJavaScriptAsyncRequest)arg;
            if (handler.PlatformView == null)
            {
                // Completing with null keeps a caller awaiting the script from waiting forever.
                request.SetResult(null);
                return;
            }
            handler.PlatformView.EvaluateJavascript(request.Script, new ResultCallback(request));
        }

        static void MapClearCache(GsHybridWebViewHandler handler, GsHybridWebView view, object arg)
        {
            // Passing true also removes cached disk files.
            handler.PlatformView?.ClearCache(true);
        }

        class ResultCallback : Java.Lang.Object, IValueCallback
        {
            readonly EvaluateJavaScriptAsyncRequest _request;
            public ResultCallback(EvaluateJavaScriptAsyncRequest request) { _request = request; }
            /// <summary>
            /// The web view delivers the script's result as JSON text, so a string result arrives
            /// in quotes; a null value gives null.
            /// </summary>
            public void OnReceiveValue(Java.Lang.Object value) => _request.SetResult(value?.ToString());
        }

        class JsBridge : Java.Lang.Object
        {
            readonly GsHybridWebViewHandler _handler;
            public JsBridge(GsHybridWebViewHandler handler) { _handler = handler; }

            [JavascriptInterface]
            [Export("postMessage")]
            public void PostMessage(string json)
            {
                // Android runs this on a web view background thread, so WebMessageReceived is
                // raised there. With no virtual view attached, the message is dropped.
                _handler.VirtualView?.OnWebMessage(json);
            }
        }
    }
}
