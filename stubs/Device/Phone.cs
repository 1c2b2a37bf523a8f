// The phone: starts the app as Android does (the application class, then the launcher activity),
// plays the system web view (page loads, scripts, the page's messages through the app's
// JavaScript interface), shows the app's pages, answers its alerts, and reads the console
// contract's commands.
using System.Text.Json;
using System.Text.Json.Nodes;
using AttendMobile;
using AttendMobile.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Media;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;

namespace Device;

public class Phone : Android.Webkit.WebView.IEngine
{
    // One UI thread for the process: MAUI keeps each thread's dispatcher once it has asked for it.
    static readonly UiLoop Loop = new();
    readonly UiLoop _ui = Loop;
    readonly DeviceMediaPicker _picker = new();
    readonly Action<string> _print;
    readonly List<string> _output = new();
    MainActivity _activity;
    Window _window;
    IMauiContext _context;
    Page _top;
    bool _declineNext;

    /// <summary>Answers the app's scripts in place of the page; null answers "null".</summary>
    public Func<string, string> ScriptAnswer;

    Phone(Action<string> print) { _print = print; }

    /// <summary>Everything printed so far, in order.</summary>
    public IReadOnlyList<string> Output { get { lock (_output) return _output.ToList(); } }

    public Page Top => _top;

    void Print(string line)
    {
        lock (_output) _output.Add(line);
        _print?.Invoke(line);
    }

    /// <summary>
    /// Installs the phone's parts and starts the app; returns once the app is idle. A push
    /// ("clickAction [title] [body]") starts it cold from that tapped notification.
    /// </summary>
    public static Phone Start(string dataFolder, Action<string> print, string build = "560", string push = null)
    {
        var phone = new Phone(print);
        Directory.CreateDirectory(dataFolder);
        DispatcherProvider.SetCurrent(phone._ui);
        Essentials.Install(typeof(Preferences), "SetDefault", new FilePreferences(Path.Combine(dataFolder, "preferences.json")));
        Essentials.Install(typeof(FileSystem), "SetCurrent", new DeviceFileSystem(dataFolder));
        Essentials.Install(typeof(Connectivity), "SetCurrent", new DeviceConnectivity());
        Essentials.Install(typeof(AppInfo), "SetCurrent", new DeviceAppInfo(build));
        Essentials.Install(typeof(DeviceInfo), "SetCurrent", new DeviceDeviceInfo());
        Essentials.Install(typeof(MediaPicker), "SetDefault", phone._picker);
        Essentials.Install(typeof(Launcher), "SetDefault", new DeviceLauncher(phone.Print));
        Android.Webkit.WebView.Engine = phone;
        DependencyService.Register<IFontNamedSizeService, NamedFontSizes>();
        phone._ui.OnError = ex => phone.Print("ERROR " + ex);
        phone._ui.AfterWork = phone.ShowTop;

        phone._ui.Invoke(() =>
        {
            var application = new MainApplication();
            application.OnCreate();
            phone._context = new MauiContext(IPlatformApplication.Current.Services);
            phone._activity = new MainActivity { Intent = push == null ? new Android.Content.Intent("android.intent.action.MAIN") : PushIntent(push) };
            phone._activity.PerformCreate(null);
            phone._window = Application.Current.Windows[0];
            phone.Attach(phone._window);
        });
        phone.WaitIdle();
        return phone;
    }

    public void WaitIdle() => _ui.WaitIdle(TimeSpan.FromSeconds(30));

    /// <summary>The app's process ends: none of its timers fires any more, and its work under way finishes.</summary>
    public static void End()
    {
        Loop.StopTimers();
        Loop.WaitIdle(TimeSpan.FromSeconds(30));
    }

    /// <summary>Gives the window or page a renderer, so that alerts and navigation reach the phone.</summary>
    void Attach(Element element)
    {
        if (element is Page or Window && element.Handler == null)
        {
            // These renderers make a plain object as the platform view and draw nothing, unlike
            // MAUI's Android handlers, which build native views.
            IElementHandler handler = element is Window ? new WindowRenderer() : element is NavigationPage ? new NavigationRenderer() : new PageRenderer();
            handler.SetMauiContext(element is Window ? new MauiContext(new AlertServices(_context.Services, this)) : _context);
            element.Handler = handler;
        }
    }

    Page TopPage()
    {
        var root = _window?.Page;
        if (root == null) return null;
        Page page = root.Navigation.ModalStack.LastOrDefault() ?? root;
        while (true)
        {
            switch (page)
            {
                case Shell shell when shell.CurrentPage != null: page = shell.CurrentPage; continue;
                case NavigationPage nav when nav.CurrentPage != null && nav.CurrentPage != page: page = nav.CurrentPage; continue;
            }
            return page;
        }
    }

    /// <summary>After the app's work: the page on top is shown, and each web view on it gets its handler.</summary>
    void ShowTop()
    {
        // As the shell's renderer does, the selected tab's page is made when the tab shows.
        if (_window?.Page is Shell shell && shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
            content.GetOrCreateContent();
        var top = TopPage();
        if (top == null) return;
        for (Element e = top; e != null && e is not Application; e = e.Parent) Attach(e);
        foreach (var modal in _window.Page.Navigation.ModalStack) Attach(modal);
        if (top != _top)
        {
            _top = top;
            Print("PAGE " + top.GetType().Name);
        }
        foreach (var webView in ((IElementController)top).LogicalChildren.SelectMany(Descendants).OfType<GsHybridWebView>())
        {
            if (webView.Handler == null) webView.ToHandler(_context);
        }
    }

    static IEnumerable<Element> Descendants(Element e) =>
        new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Descendants));

    GsHybridWebView TopWebView() => _ui.Invoke(() => _top == null ? null :
        ((IElementController)_top).LogicalChildren.SelectMany(Descendants).OfType<GsHybridWebView>().FirstOrDefault(w => w.Handler != null));

    /// <summary>Reads one console line and acts on it; returns false for :quit.</summary>
    public bool Command(string line)
    {
        line = line.Trim();
        if (line.Length == 0) return true;
        var space = line.IndexOf(' ');
        var head = space < 0 ? line : line[..space];
        var rest = space < 0 ? "" : line[(space + 1)..].Trim();
        switch (head)
        {
            case ":quit": return false;
            case ":tab": _ui.Invoke(() => { var shell = Shell.Current; shell.CurrentItem.CurrentItem = shell.CurrentItem.Items[int.Parse(rest)]; }); break;
            case ":toolbar": _ui.Invoke(() => Toolbar(rest)); break;
            case ":back": _ui.Invoke(Back); break;
            case ":push": Push(rest); break;
            case ":pick": _picker.NextPick = rest; break;
            case ":decline": _declineNext = true; break;
            case ":resume": _ui.Invoke(() => { IWindow w = _window; if (_window.IsActivated) w.Deactivated(); w.Stopped(); w.Resumed(); w.Activated(); }); break;
            default: Post(head, rest); break;
        }
        WaitIdle();
        return true;
    }

    void Toolbar(string name)
    {
        var item = _top.ToolbarItems.FirstOrDefault(t => (t.IconImageSource as FileImageSource)?.File == name + ".png");
        if (item == null) { Print("ERROR no toolbar item " + name); return; }
        ((IMenuItemController)item).Activate();
    }

    void Back()
    {
        var root = _window.Page;
        if (root.Navigation.ModalStack.Count > 0)
        {
            var modal = root.Navigation.ModalStack[^1];
            if (modal is NavigationPage nav && nav.Navigation.NavigationStack.Count > 1) nav.PopAsync();
            else if (!modal.SendBackButtonPressed()) root.Navigation.PopModalAsync();
        }
        else if (!_top.SendBackButtonPressed() && Shell.Current.Navigation.NavigationStack.Count > 1)
        {
            Shell.Current.GoToAsync("..");
        }
    }

    /// <summary>A tapped notification reaches the running app as a new intent of the activity.</summary>
    void Push(string rest)
    {
        var intent = PushIntent(rest);
        _ui.Invoke(() => _activity.PerformNewIntent(intent));
    }

    static Android.Content.Intent PushIntent(string rest)
    {
        var parts = rest.Split(' ', 3);
        return new Android.Content.Intent()
            .PutExtra("clickAction", parts[0])
            .PutExtra(Plugin.Firebase.CloudMessaging.FirebaseCloudMessagingImplementation.ExtraTitle, parts.Length > 1 ? parts[1] : "")
            .PutExtra(Plugin.Firebase.CloudMessaging.FirebaseCloudMessagingImplementation.ExtraBody, parts.Length > 2 ? parts[2] : "");
    }

    /// <summary>What the page's script does to send a message: jsBridge.postMessage(json).</summary>
    public void Post(string method, string data)
    {
        JsonNode node;
        try { node = JsonNode.Parse(data); } catch (JsonException) { node = JsonValue.Create(data); }
        if (data == "") node = JsonValue.Create("");
        var json = new JsonObject { ["method"] = method, ["data"] = node }.ToJsonString();
        var view = TopWebView();
        if (view == null) { Print("ERROR no web view on " + _top?.GetType().Name); return; }
        ((Android.Webkit.WebView)view.Handler.PlatformView).CallJavascriptInterface(GsHybridWebViewHandler.JsInterfaceName, "postMessage", json);
    }

    /// <summary>
    /// Answers at once, where Android would wait on a dialog. The answer is true unless :decline
    /// was given or there is no accept button. Only a prompt with an accept button uses up the
    /// decline.
    /// </summary>
    internal Task<bool> Alert(string title, string message, string accept, string cancel)
    {
        Print($"ALERT {title} | {message} | {string.Join(", ", new[] { accept, cancel }.Where(b => b != null))}");
        var answer = !_declineNext && accept != null;
        if (accept != null) _declineNext = false;
        return Task.FromResult(answer);
    }

    void Android.Webkit.WebView.IEngine.Created(Android.Webkit.WebView view) { }

    void Android.Webkit.WebView.IEngine.Loaded(Android.Webkit.WebView view, string url) => Print("LOAD " + url);

    string Android.Webkit.WebView.IEngine.Evaluate(Android.Webkit.WebView view, string script)
    {
        Print("JS " + script);
        return ScriptAnswer?.Invoke(script) ?? "null";
    }

    void Android.Webkit.WebView.IEngine.Destroyed(Android.Webkit.WebView view) { }

    /// <summary>Android's sizes for the named font sizes.</summary>
    class NamedFontSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16,
            _ => 14,
        };
    }

    class WindowRenderer : ElementHandler<IWindow, object>
    {
        public WindowRenderer() : base(new PropertyMapper<IWindow, WindowRenderer>()) { }
        protected override object CreatePlatformElement() => new object();
    }

    class PageRenderer : ViewHandler<IView, object>
    {
        public PageRenderer() : base(new PropertyMapper<IView, PageRenderer>()) { }
        protected override object CreatePlatformView() => new object();
    }

    /// <summary>A navigation page's renderer: it does each navigation it is asked for at once.</summary>
    class NavigationRenderer : ViewHandler<IStackNavigationView, object>
    {
        /// <summary>
        /// Each navigation request is marked finished at once with the requested stack, unlike
        /// MAUI's Android navigation handler, which first swaps the native pages.
        /// </summary>
        public NavigationRenderer() : base(new PropertyMapper<IStackNavigationView, NavigationRenderer>(ViewMapper),
            new CommandMapper<IStackNavigationView, NavigationRenderer>(ViewCommandMapper)
            {
                [nameof(IStackNavigation.RequestNavigation)] = (h, view, request) => view.NavigationFinished(((NavigationRequest)request).NavigationStack),
            }) { }
        protected override object CreatePlatformView() => new object();
    }

    /// <summary>The app's services, with the phone answering alerts.</summary>
    class AlertServices : IServiceProvider, Microsoft.Extensions.DependencyInjection.IKeyedServiceProvider
    {
        readonly IServiceProvider _inner;
        readonly Phone _phone;
        public AlertServices(IServiceProvider inner, Phone phone) { _inner = inner; _phone = phone; }

        Func<Page, AlertArguments, Task<bool>> AlertFunc => (page, a) => _phone.Alert(a.Title, a.Message, a.Accept, a.Cancel);

        public object GetService(Type serviceType) =>
            serviceType == typeof(Func<Page, AlertArguments, Task<bool>>) ? AlertFunc : _inner.GetService(serviceType);

        public object GetKeyedService(Type serviceType, object serviceKey) =>
            serviceType == typeof(Func<Page, AlertArguments, Task<bool>>) ? AlertFunc
                : (_inner as Microsoft.Extensions.DependencyInjection.IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException("No service " + serviceType);
    }
}
