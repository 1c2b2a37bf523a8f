/*
 * Base for pages whose UI is a hybrid web view that fills a single-cell grid. Pages reach native
 * code through two abstract calls. When the view reports it is initialized, the page calls
 * WebViewReady, and each message from the web page goes to MobileHook as a method name plus data.
 * Both calls run on the main thread through ShowFailure, which turns a thrown exception into an
 * alert. Subclasses load local HTML, course content or a URL, then answer page requests by
 * evaluating JavaScript and reading JSON back. Non-tab pages watch Shell navigation while visible,
 * so a pop or pop-to-root disposes the web view when the page disappears.
 */
using AttendMobile.Controls;
using AttendMobile.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AttendMobile
{

    public abstract class AttendContentPage : ContentPage
    {
        /// <summary>
        /// Set by the view's initialized event and cleared by ReCreatePage; read through
        /// WebViewInitalized.
        /// </summary>
        private bool _webViewInitalized = false;

        /// <summary>
        /// Replaced by ReCreatePage and set to null by DisposeWebView; every loader and script
        /// helper below dereferences it, so they need a live view.
        /// </summary>
        private GsHybridWebView webView;
        private Grid grid;
        /// <summary>
        /// Decides both whether the tab bar is shown and whether the page listens to Shell
        /// navigation.
        /// </summary>
        public bool isTabPage;
        /// <summary>
        /// Set by Current_Navigating when this page is popped; nothing in this class clears it, and
        /// OnDisappearing checks it.
        /// </summary>
        private bool _disposeOnDisapear = false;

        /// <summary>
        /// UI version the page last loaded; subclasses set it to AppState.MobileUiVersion after
        /// loading, and ReCreatePage resets it to 0.
        /// </summary>
        public int mobileUiLoaded;

        /// <summary>
        /// Called once per view initialization, so it runs again after ReCreatePage.
        /// </summary>
        public abstract Task WebViewReady();
        /// <summary>
        /// Receives the method name sent by the web page and its data, which is never null here: a
        /// missing value arrives as an empty string.
        /// </summary>
        public abstract Task MobileHook(string method, object data);

        public string pgName = "none";
        /// <summary>
        /// Set to the page name by loadHtml and to the course folder by loadContent.
        /// </summary>
        public string pgLoaded = "NONE";

        public AttendContentPage(bool isTabPage = false)
        {
            // The flag is stored before CreatePage and the tab bar call.
            this.isTabPage = isTabPage;
            CreatePage();
            Shell.SetTabBarIsVisible(this, isTabPage);
        }

        public bool WebViewInitalized { get { return _webViewInitalized; } }
        /// <summary>
        /// Swaps in a fresh web view. The handlers leave the old view first, so its events no
        /// longer reach this page; then the new view gets them and takes the grid's only cell. The
        /// new view's own initialized event later runs WebViewReady again. A view must still exist
        /// here, since the first lines dereference it.
        /// </summary>
        public void ReCreatePage()
        {
            // Resetting these makes the page act as if nothing was loaded until the new view
            // reports ready.
            mobileUiLoaded = 0;
            _webViewInitalized = false;
            AbConsole.Log("LOADING", "ReCreatePage()");
            webView.HybridWebViewInitialized -= WebView_HybridWebViewInitialized;
            webView.WebMessageReceived -= WebView_WebMessageReceived;
            grid.Children.Clear();
            webView = null;

            webView = new GsHybridWebView();

            webView.HybridWebViewInitialized += WebView_HybridWebViewInitialized;
            webView.WebMessageReceived += WebView_WebMessageReceived;
            grid.Add(webView);
        }

        private void CreatePage()
        {
            webView = new GsHybridWebView();

            webView.HybridWebViewInitialized += WebView_HybridWebViewInitialized;
            webView.WebMessageReceived += WebView_WebMessageReceived;
            // One row and one column, so the web view fills the whole page.
            grid = new Grid
            {
                RowDefinitions = { new RowDefinition () },
                ColumnDefinitions = { new ColumnDefinition () },
                BackgroundColor = Colors.White
            };
            grid.Add(webView);
            Content = grid;

        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Tab pages never subscribe, so Current_Navigating only runs for pushed pages.
            if (!isTabPage)
            {
                Shell.Current.Navigating += Current_Navigating;
            }
            GC.Collect();
        }


        protected override void OnDisappearing()
        {
            // This pairs with the subscription in OnAppearing, so each appearance adds one handler
            // and each disappearance removes it.
            if (!isTabPage) { Shell.Current.Navigating -= Current_Navigating; }
            base.OnDisappearing();
            // Disposal happens only after Current_Navigating has seen this page being popped.
            if (_disposeOnDisapear) { DisposeWebView(); }

        }

        /// <summary>
        /// Marks the page for web view disposal only on a pop or pop-to-root of this page. A plain
        /// push leaves the view alive so it can be returned to, and so does a pop in another tab (a
        /// page left on top of a tab gets no Disappearing when the tab changes, so it still listens).
        /// </summary>
        private void Current_Navigating(object? sender, ShellNavigatingEventArgs e)
        {
            if (Shell.Current.CurrentPage != this) { return; }
            switch (e.Source)
            {
                case ShellNavigationSource.Pop:
                    _disposeOnDisapear = true;
                    break;

                case ShellNavigationSource.PopToRoot:
                    _disposeOnDisapear = true;
                    break;
            }
        }
        public void DisposeWebView()
        {
            // The null check makes a second call do nothing.
            if (webView != null) { webView.DisposeWebView(); webView = null; }
        }
        private void WebView_HybridWebViewInitialized(object? sender, GsHybridWebViewInitializedEventArgs e)
        {
            _webViewInitalized = true;
            // WebViewReady runs only after the native view reports it is initialized, and it runs
            // on the main thread; a failure in it is shown.
            MainThread.BeginInvokeOnMainThread(() => ShowFailure(WebViewReady()));
        }

        private void WebView_WebMessageReceived(object? sender, WebMessageData webMessageData)
        {
            // Messages without a method name are dropped; null data is replaced with an empty
            // string below.
            if (webMessageData == null) { return; }
            if (webMessageData.Method == null) { return; }
            MainThread.BeginInvokeOnMainThread(()
                                           => ShowFailure(MobileHook(webMessageData.Method, webMessageData.Data ?? "")));
        }

        /// <summary>
        /// Declared async void so callers can post it without awaiting. Awaiting the task here
        /// catches an exception from WebViewReady or MobileHook and shows its message instead of
        /// losing it.
        /// </summary>
        private async void ShowFailure(Task task)
        {
            try { await task; }
            catch (Exception ex) { DisplayAlert("Error", ex.Message, "OK"); }
        }


        /// <summary>
        /// Returns true when it pushed a follow-up modal and false otherwise. The DoingFollowUp
        /// flag stops a second modal while one is in progress. Children needing follow-up are
        /// checked before a parent follow-up, and only the first match is opened.
        /// </summary>
        public async Task<bool> MainTabCheckChildFollowupNeeded()
        {
            if (AppState.DoingFollowUp == true)
            {
                return false;
            }
            var anyNeedFollowup = await App.Repo.AnyChildrenNeedFollowUp();
            if (anyNeedFollowup == true)
            {
                AppState.DoingFollowUp = true;
                // Clears the reload flags of all five tabs, so the main tabs do not reload behind
                // the follow-up modal.
                AppState.attendMainPagesNeedReload[AppState.TAB_LEARN] = false;
                AppState.attendMainPagesNeedReload[AppState.TAB_PLAN] = false;
                AppState.attendMainPagesNeedReload[AppState.TAB_ATTEND] = false;
                AppState.attendMainPagesNeedReload[AppState.TAB_TRACK] = false;
                AppState.attendMainPagesNeedReload[AppState.TAB_CONNECT] = false;
                await Navigation.PushModalAsync(new NavigationPage(new FollowUpMcPage()));
                return true;
            }

            //Maybe they have a followup waiting ?????
            var followup = await App.Repo.ParentFollowUpGetRequired();
            // When no child needs follow-up, a required parent follow-up is loaded by id and
            // opened with its view.
            if (followup != null)
            {
                AppState.DoingFollowUp = true;

                var fu = await App.Repo.FollowUpGet(followup.followUpId);

                await Navigation.PushModalAsync(new NavigationPage(new FollowUpPage(followup.followUpId, fu.followUpView)));
                return true;
            }

            return false;
        }
        /// <summary>
        /// Called by the main tab pages when they appear: the tab the user picks is remembered
        /// (not the one shown while the app starts), a tab flagged for
        /// reload gets its data again, the setup UI is shown once after a new branding, and a
        /// needed follow-up is opened.
        /// </summary>
        protected async Task MainTabAppearing(int tab)
        {
            if (AppState.IsAppInitalized) { AppState.LastSelectedTab = tab; }
            // tab must be a valid index into attendMainPagesNeedReload. The flag is cleared before
            // UpdateData, which does nothing unless a subclass overrides it.
            if (AppState.attendMainPagesNeedReload[tab])
            {
                AppState.attendMainPagesNeedReload[tab] = false;
                UpdateData();
            }
            // Showing the setup UI returns early, so no follow-up check runs on that appearance.
            if (AppState.ShowSetupUi)
            {
                await Navigation.PushAsync(new SetUiPage());
                return;
            }
            if (AppState.IsAppInitalized)
            {
                await MainTabCheckChildFollowupNeeded();
            }
        }

        /// <summary>
        /// Rebuilds the toolbar from scratch, so repeated calls do not duplicate items. The child
        /// picker appears only when there is more than one child, followed by messages, then
        /// profile.
        /// </summary>
        public void AddMenu()
        {
            ToolbarItems.Clear();

            if (AppState.ChildrenCount > 1)
            {
                var child = new ToolbarItem
                {
                    IconImageSource = ImageSource.FromFile("child.png")
                };
                child.Clicked += Child_Clicked;
                this.ToolbarItems.Add(child);

            }
            var messages = new ToolbarItem
            {
                IconImageSource = ImageSource.FromFile("message.png")
            };
            messages.Clicked += Messages_Clicked;
            this.ToolbarItems.Add(messages);

            var profile = new ToolbarItem
            {
                IconImageSource = ImageSource.FromFile("profile.png")
            };
            profile.Clicked += Profile_Clicked;
            this.ToolbarItems.Add(profile);

        }

        /// <summary>
        /// Empty hooks; subclasses override the ones they need.
        /// </summary>
        public virtual void Reload()
        {

        }
        public virtual void AppActivated()
        {

        }

        public virtual void UpdateData()
        {

        }
        public void ShowAlert(ConfrimAlert alert)
        {
            // The alert is not awaited, so this returns before the user dismisses it.
            DisplayAlert(alert.title, alert.message, alert.cancel);
        }
        private async void Messages_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MessagesPage());
        }
        private async void Profile_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ProfilePage());
        }
        private async void Child_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new PickChildPage());

        }

        public void loadUrl(string url)
        {
            // new Uri needs an absolute URI and throws on a relative or malformed string.
            webView.Source = new Uri(url);
        }
        public void loadDebugPage()
        {
            webView.Source = "debug.html";
        }

        public void loadRawPage(string page)
        {
            webView.Source = page;
        }
        /// <summary>
        /// Evaluates the given script and reads its result as JSON with case-insensitive property
        /// names. A null result, a parse failure or a script failure all give default(T), and
        /// failures are shown in an alert.
        /// </summary>
        public async Task<T> GetPageData<T>(string jsFn)
        {
            try
            {
                var json = await webView.EvaluateJavaScriptAsync(jsFn);
                if (json == null) { return default(T); }
                return JsonSerializer.Deserialize<T>(json,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "OK");
                return default(T);
            }
        }

        /// <summary>
        /// id is pasted into the call as script text, so it must already be a valid JavaScript
        /// argument, such as a number or a quoted string. The result is URL-unescaped before
        /// parsing, and numbers sent as strings are accepted, so "5" fills an int field with 5.
        /// </summary>
        public async Task<T> GetJsMobileData<T>(string id)
        {
            try
            {
                var json = await webView.EvaluateJavaScriptAsync("getJsMobileData(" + id + ");");
                if (json == null) { return default(T); }
                return JsonSerializer.Deserialize<T>(Uri.UnescapeDataString(json),
                    new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true,
                        NumberHandling = JsonNumberHandling.AllowReadingFromString
                    });

            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "OK");
                return default(T);
            }
        }

        public async Task<T> GetMobileData<T>(string jsFn)
        {
            try
            {
                // jsFn goes inside single quotes, so it must not itself contain one.
                var json = await webView.EvaluateJavaScriptAsync("getMobileData('" + jsFn + "');");
                if (json == null) { return default(T); }

                return JsonSerializer.Deserialize<T>(Uri.UnescapeDataString(json),
                    new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true,
                        NumberHandling = JsonNumberHandling.AllowReadingFromString,
                    });
            }
            catch (Exception ex)
            {
                DisplayAlert("Error", ex.Message, "OK");
                return default(T);
            }
        }
        /// <summary>
        /// Parses the data that MobileHook receives. Its ToString() text is read as JSON with
        /// case-insensitive names, numbers in strings allowed and DateTime values read with
        /// DateTime.Parse. Null data or bad JSON gives default(T) after an alert.
        /// </summary>
        public T DeserializeMhData<T>(object data)
        {
            try
            {
                var opt = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    NumberHandling = JsonNumberHandling.AllowReadingFromString
                };
                opt.Converters.Add(new DateTimeConverterUsingDateTimeParse());

                return JsonSerializer.Deserialize<T>(data.ToString(), opt);
            }
            catch (Exception ex)
            {
                DisplayAlert("Error In DeserializeMhData", ex.Message, "OK");
                return default(T);
            }
        }

        /// <summary>
        /// Posts the script to the main thread and returns at once; the returned task does not wait
        /// for the script, and the script's result is discarded.
        /// </summary>
        public async Task ExecJS(string jsFn)
        {
            MainThread.BeginInvokeOnMainThread(async () =>

               await webView.EvaluateJavaScriptAsync(jsFn)
            );
        }

        public async Task debugMessageAsync(string message)
        {
            // The message passes through JsonUtil.SafeJson before it is placed inside the
            // single-quoted argument to dm.
            var js = "dm('" + JsonUtil.SafeJson(message) + "');";
            await webView.EvaluateJavaScriptAsync(js);

        }

        public bool htmlExists(string page)
        {
            // Looks for the page name plus ".html" directly under AppState.UiFolder; for example,
            // "resources" checks UiFolder/resources.html.
            if (File.Exists(AppState.UiFolder + "/" + page + ".html")) { return true; }
            return false;
        }

        public void ClearCache()
        {
            webView.ClearCache();
        }

        /// <summary>
        /// Records the page in pgLoaded and loads it from the app data directory. For example, page
        /// "resources" with extraParams "a=1" loads "/{BaseUiFolder}/resources.html?a=1"; with the
        /// default empty string, no query is added.
        /// </summary>
        public void loadHtml(string page, string extraParams = "")
        {
            pgLoaded = page;
            if (extraParams != "")
            {
                extraParams = "?" + extraParams;
            }
            webView.LoadLocalFile("file://" + FileSystem.Current.AppDataDirectory,
                $"/{AppState.BaseUiFolder}/{page}.html{extraParams}");
        }

        public void loadContent(string courseFolder, int parentLessonId, string bookmarkPageId)
        {
            // pgLoaded holds the course folder here, not a page name.
            pgLoaded = courseFolder;
            var coursesFolder = AppState.CourseFolder;
            var lang = AppState.Lang;
            // Example: course "c1", Spanish, lesson 7 gives "c1/index.html?lg=es&cp=mm&v=4&uc=7",
            // relative to the course folder; a bookmarked page "abc" adds its route "#/lessons/abc".
            var file = $"{courseFolder}/index.html?lg={lang}&cp=mm&v=4&uc={parentLessonId}"
                + (string.IsNullOrEmpty(bookmarkPageId) ? "" : "#/lessons/" + bookmarkPageId);

            webView.LoadLocalFile("file://" + coursesFolder + "/",
                file);
        }
    }

}
