using System.Text.Json;

namespace AttendMobile.Controls
{
    public class GsHybridWebViewInitializedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Web view for the app's local HTML pages. The page posts JSON messages ({ "method", "data" })
    /// through the handler's JavaScript interface; they arrive as WebMessageReceived.
    /// HybridWebViewInitialized is raised once the platform view is ready to load.
    /// </summary>
    public class GsHybridWebView : WebView
    {
        public event EventHandler<GsHybridWebViewInitializedEventArgs> HybridWebViewInitialized;
        public event EventHandler<WebMessageData> WebMessageReceived;

        /// <summary>
        /// Loads baseUrl + relativePathWithQuery, e.g. "file:///data/app" + "/ui/start.html?x=1".
        /// </summary>
        public void LoadLocalFile(string baseUrl, string relativePathWithQuery)
        {
            Source = baseUrl + relativePathWithQuery;
        }

        public void ClearCache()
        {
            Handler?.Invoke(nameof(ClearCache));
        }

        /// <summary>
        /// Releases the platform view; the control loads nothing more afterwards.
        /// </summary>
        public void DisposeWebView()
        {
            Handler?.DisconnectHandler();
        }

        internal void OnInitialized()
        {
            HybridWebViewInitialized?.Invoke(this, new GsHybridWebViewInitializedEventArgs());
        }

        internal void OnWebMessage(string json)
        {
            var message = JsonSerializer.Deserialize<WebMessageData>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            WebMessageReceived?.Invoke(this, message);
        }
    }
}
