/*
 * Holds app-wide state in static fields and properties. Most persisted properties cache a value in
 * a private field and go to Maui Preferences only while that field still holds a start marker (0,
 * "", -1, Guid.Empty, MinValue). Their setters write both the field and the preference. The class
 * also picks the server URL, detects a fresh install or update by comparing the stored build with
 * the current one, and tracks the selected child, marking tab pages for reload. It can hold back a
 * notification until CheckForDelayedNotifcation shows it.
 */
using Android.Graphics.Pdf;
using AttendMobile.Models;
using System;
using System.Diagnostics.Metrics;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Firebase.CloudMessaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace AttendMobile
{
	public static class AppState
	{
		public static int ConfigId = 0;    // No primary thing in V5 yet
		/// <summary>
		/// These defaults stay in place until SetParentAppState copies the stored parent's values
		/// over them.
		/// </summary>
		public static bool IsPrimaryParent = true;
		public static int DemoMode = 0;
		public static bool EulaAccepted = false;
		public static bool PreviewMode = false;
		public static int ChildrenCount = 0;

		public static bool DownLoadContent = false;
		public static bool IsDownloadingContent = false;
		public static bool AllContentDownloaded = false;
		public static bool IsAppInitalized = false;
		public static AttendContentPage CurrentPage;
		public static MessageUserPage OpenMessageUserPage;
		public static readonly string BaseUiFolder = "ui";
		/// <summary>
		/// Both arrays are indexed by the TAB_ constants 0 to 4, which is why each has length 5.
		/// </summary>
		public static bool[] attendMainPagesNeedReload = new bool[5];
		public static bool DoingFollowUp = false;
		public static AttendContentPage[] attendContentPages = new AttendContentPage[5];
		public static bool ShowSetupUi = false;
		public static bool ReloadOnActivate = false;
		public static bool IsFreshInsatll = false;
		public static bool IsUpdate = false;
		public static bool IsV4Update = false;

		public static string ClickActionForNotifcation = "";   // If we have a click notifcations might need the app to init but the state isn't right and we could be stepping on something.
		public static string TitleForNotifcation = "";
		public static string BodyForNotifcation = "";

		public static string SelectedChildName = "NO CHILD";
		/// <summary>
		/// Each start value here is a marker: the matching property reloads from Preferences while
		/// its field still holds it.
		/// </summary>
		private static int _selectedChildId = 0;
		private static string _env = Constants.NONE_ENVIRONMANT;
		private static bool _deviceRegistered = false;
		private static int _buildVersion = 0;
		private static Guid _appDeviceId = Guid.Empty;
		private static DateTime _lastSynced = DateTime.MinValue;
		private static int _mobileUiVersion = 0;
		public static string _downloadedUi = "";
		private static int _lastSeletedTab = -1;
		private static int _userId = 0;
		private static string _authToken = "";
		private static string _userEmail = "";
		private static string _lang = "";
		private static string _branding = "";
		private static string _brandingColor = "";
		/// <summary>
		/// 99999 is above any real offset in minutes, so UtcOffset treats it as not yet computed.
		/// </summary>
		private static int _utcOffset = 99999;
		public static bool _isOnlineTest = false;


		public const int TAB_LEARN = 0;
		public const int TAB_PLAN = 1;
		public const int TAB_ATTEND = 2;
		public const int TAB_TRACK = 3;
		public const int TAB_CONNECT = 4;

		public static bool IsOnlineTest    //For local testing to go offline.  Only checks once since it's on resume.
        {
			get
			{
				// The first read flips the field and reports offline; every later read reports
				// online, unless the public field is reset to false.
				if (!_isOnlineTest)
				{
					_isOnlineTest = true;
					return false;
				}
                return true;
			}
		}

		public static bool IsOnline   // This is so slow
        {
            get
            {
				// Only full Internet access counts; constrained, local-only or no access all
				// return false.
				if (Microsoft.Maui.Networking.Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet) { 
					return true;
				} else
                {
					return false;
                }
            }
        }

		static object _notifLock = new object();
		public static void CheckForDelayedNotifcation()  // Coming from app on resume when proper conditions are met
        {
			// The action is copied and cleared under the lock, so two concurrent calls cannot both
			// show the same notification.
			lock (_notifLock)
			{
				if (ClickActionForNotifcation != "")
				{
					string actionData = ClickActionForNotifcation;
					ClickActionForNotifcation = "";
					AppShell app = (AppShell)Microsoft.Maui.Controls.Shell.Current;
					app.ShowNotifcation(false, TitleForNotifcation, BodyForNotifcation, actionData);
					TitleForNotifcation = "";
					BodyForNotifcation = "";

				}
			}
        }


		public static async Task<bool> FirebaseNotificationGranted()
		{
			// On platforms where messaging is unsupported this returns false without checking the
			// OS permission.
			if (CrossFirebaseCloudMessaging.IsSupported)
			{        // Potentially handle other limits / issus here.
				var status = await Microsoft.Maui.ApplicationModel.Permissions.CheckStatusAsync<NotificationPermission>();
				return status == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted;
			}

			return false;
		}

		public static async Task InitParentAppState()
		{
			Parent p = await App.Repo.ParentGet();
			// With no stored parent, the AppState defaults stay and the shell's children count is
			// not refreshed.
			if (p!=null) {
				SetParentAppState(p);
				AppShell shell = (AppShell)Microsoft.Maui.Controls.Shell.Current;
				shell.UpdateChildrenCountAsync();
			}
		}

		public static void SetParentAppState(Parent p)
		{
			IsPrimaryParent = p.isPrimary;
			ConfigId = p.configurationId;
			EulaAccepted = p.eulaAccepted;
			DemoMode = p.demoMode;
			PreviewMode = p.previewMode;
		}

		public static string LanguageOrDefault   // Used for connect
        {
			get
			{
				// Lang is null only if null was assigned to it; otherwise its getter already falls
				// back to the device language.
				if (Lang == null)
				{
					return DeviceLang();
				}
				return Lang;
			}
		}


		public static string DeviceLang()
		{
			// Only Spanish is recognised, so any other UI language, for example "fr", maps to
			// "en".
			if (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "es") 
				return "es";
			else
				return "en";
		}

		public static string CourseFolder
		{
			get
			{
				return System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, "courses");
			}
        }

		public static string UiFolder
		{
			get
			{
				return System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, BaseUiFolder);
			}
		}

		public static string GetLocalFilePath(string filename)
		{
			return System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, filename);
		}

		public static string GetServerUrl()
        {
			// SERVER_URL, when set, points the app at another backend, e.g. http://127.0.0.1:5080.
			string url = Environment.GetEnvironmentVariable("SERVER_URL");
			// A non-empty SERVER_URL overrides the env code entirely; an empty value counts as
			// unset.
			if (!string.IsNullOrEmpty(url)) return url;
			// "b" maps to the local server and "t" to the test server; every other code, including
			// "p", maps to production.
			switch (env)
			{
				case "b":
					url = "https://www.local-server.example";
					break;
				case "t":
					url = "https://www.test-server.example";
					break;
				default:
					url = "https://www.production-server.example";
					break;
			}
			return url;
		}


		public static void GetAppFreshOrUpdateStatus()
		{
			// Holds the build recorded on an earlier launch; "0" means none was ever recorded,
			// which marks a fresh install.
			string BuildString = Microsoft.Maui.Storage.Preferences.Default.Get("buildVersion", "0");
			IsFreshInsatll = BuildString == "0";
			// int.Parse throws if the stored text is not a whole number.
			int oldVersion = int.Parse(BuildString);
			// Reading BuildVersion also stores the current build, so this must run before anything
			// else reads it in a process; otherwise oldVersion already equals newVersion and the
			// update goes unnoticed.
			int newVersion = BuildVersion;

			// Example: stored 550 and current 560 set IsUpdate, and since 550 < 558 also
			// IsV4Update; a stored 0 sets neither.
			if (oldVersion > 0 && oldVersion != newVersion)
			{
				DeviceRegistered = false; // This forces re-registration even if a fresh install
				IsUpdate = true;
				if(oldVersion < 558)
                {
					IsV4Update = true;
                }
			}
		}

		public static async Task SetSelectedChildAndName(int ChildId)
		{
			// An unchanged id skips the lookup and the title and page refresh; the getter used
			// here may itself resolve the id first.
			if (SelectedChildId == ChildId)
			{
				return;
			}

			Child selectedChild = await App.Repo.ChildGet(ChildId);
			// If the child is not found, the previous selection stays as it was.
			if (selectedChild != null)
			{  // Should always exist
				SetSelectedChild(ChildId, selectedChild.firstName);
			}

		}

		public static void SetSelectedChild(int ChildId, string ChildFirstName)
		{
			// The setter also writes the id to Preferences, so the selection survives a restart.
			SelectedChildId = ChildId;
			SelectedChildName = ChildFirstName;
			AppShell shell = (AppShell)Microsoft.Maui.Controls.Shell.Current;
			shell.setTitle(ChildFirstName);

			// Shared across all pages, and need to reload them all if selected child changes
			attendMainPagesNeedReload[AppState.TAB_ATTEND] = true;
            attendMainPagesNeedReload[AppState.TAB_CONNECT] = true;
			// The null checks allow for pages that have not been created yet; those are caught by
			// the reload flags instead.
			attendContentPages[AppState.TAB_ATTEND]?.UpdateData();  // Update immediately instead of reloading
			attendContentPages[AppState.TAB_CONNECT]?.UpdateData();
		}

		public static int SelectedChildId
		{
			get { 
				// 0 means unknown: try Preferences, then fall back to the first child in the
				// repository.
				if( _selectedChildId == 0)
                {
					_selectedChildId = Microsoft.Maui.Storage.Preferences.Default.Get("selectedChildId", 0);
                    if (_selectedChildId == 0)
                    { // Might have cleared preferences
                        // Blocks the calling thread until the repository answers; with no children
                        // the id stays 0, so the next read tries again.
                        var child = Task.Run(()=>App.Repo.ChildGetFirst()).Result;
                        if (child != null)
                        {
                            _selectedChildId = child.id; // Default to first child
                        }
                    }

				}
				return _selectedChildId; 
			}
			set {
                _selectedChildId = value;
				Microsoft.Maui.Storage.Preferences.Default.Set("selectedChildId", _selectedChildId);
			}
		}

		public static string SetEnvGet(string setEnvStr)
        {
			// Any unrecognised command returns the default environment; for example "set dev"
			// gives "b", which GetServerUrl sends to the local server.
			string ret = Constants.DEFAULT_ENVIRONMENT;
			switch (setEnvStr)
			{
				case "set test": ret = "t"; break;
				case "set prod": ret = "p"; break;
				case "set dev": ret = "b"; break;
			}
			return ret;
		}
		public static string env
		{
			get {
				// The NONE marker means not loaded yet; the first read takes the stored code or
				// the default.
				if (_env == Constants.NONE_ENVIRONMANT)
				{
					_env = Microsoft.Maui.Storage.Preferences.Default.Get("buildEnvrionment", Constants.DEFAULT_ENVIRONMENT);
				}
				return _env; 
			}
			set {
				_env = value;
                Microsoft.Maui.Storage.Preferences.Default.Set("buildEnvrionment", _env);
			}
		}

		public static bool DeviceRegistered
		{
			get
			{
				// false doubles as the marker, so while unregistered every read queries
				// Preferences again; once true, it stays cached until set to false.
				if (!_deviceRegistered)
				{ //  Fix v4 would reload app on registering
					_deviceRegistered = Microsoft.Maui.Storage.Preferences.Default.Get("deviceRegistered", false);
				}
				return _deviceRegistered;
			}

			set
			{
				_deviceRegistered = value;
				Microsoft.Maui.Storage.Preferences.Default.Set("deviceRegistered", _deviceRegistered);
			}
		}

		public static int BuildVersion
		{
			get
			{
                // Int32.Parse throws if the platform build string is not an integer; the
                // preference written here is what GetAppFreshOrUpdateStatus compares against on
                // the next launch.
                if (_buildVersion == 0) {
					_buildVersion = Int32.Parse(Microsoft.Maui.ApplicationModel.AppInfo.BuildString);
					Microsoft.Maui.Storage.Preferences.Default.Set("buildVersion", Microsoft.Maui.ApplicationModel.AppInfo.BuildString );
                }
				return _buildVersion;
            }
		}

		public static Guid AppDeviceId
		{
			get
			{
				// When nothing is stored, the Get default is a new Guid that is then saved, so the
				// id is created once and reused on later launches.
				if (_appDeviceId == Guid.Empty)
				{
					_appDeviceId = Guid.Parse(Microsoft.Maui.Storage.Preferences.Default.Get("appDeviceId", Guid.NewGuid().ToString()));
					Microsoft.Maui.Storage.Preferences.Default.Set("appDeviceId", _appDeviceId.ToString());
				}
				return _appDeviceId;
			}
			set {
                _appDeviceId = value;
				Microsoft.Maui.Storage.Preferences.Default.Set("appDeviceId", _appDeviceId.ToString());
			}
		}

		public static DateTime LastSynced
		{
			get
			{
				if (_lastSynced == DateTime.MinValue)
				{
					// Stored in the round-trip format, which reads back whatever the culture; a value
					// an earlier version stored in the culture's own format is read with that culture.
					var stored = Microsoft.Maui.Storage.Preferences.Default.Get("lastSynced", "2001-01-01");
					// The default "2001-01-01" does not match the "o" format, so it goes through
					// DateTime.Parse and becomes 1 January 2001.
					_lastSynced = DateTime.TryParseExact(stored, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var roundTrip) ? roundTrip : DateTime.Parse(stored);
					// Rewriting in "o" form means the next load takes the exact-parse path.
					Microsoft.Maui.Storage.Preferences.Default.Set("lastSynced", _lastSynced.ToString("o", CultureInfo.InvariantCulture));
				}
				return _lastSynced;
			}
			set
			{
                // Years before 2000, including DateTime.MinValue, are clamped to 2001-01-01, so
                // the setter never stores the getter's reload marker.
                if (value.Year < 2000)
                {
					_lastSynced = DateTime.Parse("2001-01-01");
                } else
	                {
                    _lastSynced = value;
	                }
				Microsoft.Maui.Storage.Preferences.Default.Set("lastSynced", _lastSynced.ToString("o", CultureInfo.InvariantCulture));
			}
		}
		public static int MobileUiVersion
		{
			get
			{
				// 0 means not loaded; the value lives under the "v5mobileUiVersion" key.
				if (_mobileUiVersion == 0)
				{
					_mobileUiVersion = Microsoft.Maui.Storage.Preferences.Default.Get("v5mobileUiVersion", 0);
				}
				return _mobileUiVersion;
			}
			set
			{
				_mobileUiVersion = value;
				Microsoft.Maui.Storage.Preferences.Default.Set("v5mobileUiVersion", _mobileUiVersion);
			}
		}

		public static bool NeedsDownloadUi()
		{
			// The stored marker is branding and language joined by "_", for example "brand_es"; a
			// change in either one makes this true.
			return DownloadedUi != Branding + "_" + Lang;
		}

		public static string DownloadedUi
		{
			get
			{
				// An empty stored value leaves the field empty, so each read queries Preferences
				// again.
				if (_downloadedUi == "")
				{
					_downloadedUi = Microsoft.Maui.Storage.Preferences.Default.Get("downloadedUi", "");
				}
				return _downloadedUi;
			}
			set
			{
				_downloadedUi = value;
				Microsoft.Maui.Storage.Preferences.Default.Set("downloadedUi", _downloadedUi);
			}
		}

		public static int LastSelectedTab
		{
			get
			{
				if (_lastSeletedTab == -1)
				{
					// If nothing is stored, the attend tab (index 2) is the default.
					_lastSeletedTab = Microsoft.Maui.Storage.Preferences.Default.Get("lastSeletedTab", TAB_ATTEND);
				}
				return _lastSeletedTab;
			}
			set
			{
				_lastSeletedTab = value;
				Microsoft.Maui.Storage.Preferences.Default.Set("lastSeletedTab", _lastSeletedTab);
			}
		}
		public static int UserId
		{
			get
			{
				if (_userId == 0)
				{
					_userId = Microsoft.Maui.Storage.Preferences.Default.Get("userId", 0);
				}
				return _userId;
			}
			set
			{
				_userId = value;
				Microsoft.Maui.Storage.Preferences.Default.Set("userId", _userId);
			}
		}

		public static bool IsAuthenticated
		{
			get
			{
				// This reads the field rather than AuthToken, so a stored token counts only after
				// AuthToken has been read or assigned in this process.
				return _authToken != "";
			}

		}
		public static string AuthToken
		{
			get
			{
				if (_authToken == "")
				{
					_authToken = Microsoft.Maui.Storage.Preferences.Default.Get("authToken", "");
				}
				return _authToken;
			}
			set
			{
				_authToken = value;
				Microsoft.Maui.Storage.Preferences.Default.Set("authToken", _authToken);
			}
		}

		public static string UserEmail
		{
			get
			{
				if (_userEmail == "")
				{
					_userEmail = Microsoft.Maui.Storage.Preferences.Default.Get("userEmail", "");
				}
				return _userEmail;
			}
			set
			{
				_userEmail = value;
				Microsoft.Maui.Storage.Preferences.Default.Set("userEmail", _userEmail);
			}
		}
		public static string Lang
		{
			get
			{
				if (_lang == "")
				{
					_lang = Microsoft.Maui.Storage.Preferences.Default.Get("lang", DeviceLang());
				}
				return _lang;
			}
			set
			{
				if (_lang != value)  // Once appshell created the tabs set during construction won't apply, delay this till after, else toggling tabs off restores only two tabs
				{
					MainThread.BeginInvokeOnMainThread(() =>  // This calles create/init on all tabs that will re-create the content, updating langauge.
					{
						AppShell app = (AppShell)Microsoft.Maui.Controls.Shell.Current;
						app.SetTabLang(value);
					});
				}     // If language doesn't change no change needed.
				// The cache and the preference are updated right away; the tab refresh queued
				// above runs later on the main thread.
				_lang = value;
				Microsoft.Maui.Storage.Preferences.Default.Set("lang", _lang);
			}
		}
		public static string Branding
		{
			get
			{
				if (_branding == "")
				{
					// Falls back to the Constants defaults when nothing is stored; the same
					// pattern is used for BrandingColor below.
					_branding = Microsoft.Maui.Storage.Preferences.Default.Get("branding", Constants.DEFAULT_BRANDING);
				}
				return _branding;
			}
			set
			{
				_branding = value;
				Microsoft.Maui.Storage.Preferences.Default.Set("branding", _branding);
			}
		}
		public static string BrandingColor
		{
			get
			{
				if (_brandingColor == "")
				{
					_brandingColor = Microsoft.Maui.Storage.Preferences.Default.Get("brandingColor", Constants.DEFAULT_BRANDING_COLOR);
				}
				return _brandingColor;
			}
			set
			{
				_brandingColor = value;
				Microsoft.Maui.Storage.Preferences.Default.Set("brandingColor", _brandingColor);
			}
		}
		public static int UtcOffset    // We used to record this on login, but then on environment chnage the device could be logged in with pw
                                       // to a prior environment.  This moves time retrieval close to the sending of the data.
		{
			get
			{
				if (_utcOffset > 99999 - 1)
				{ // Might have restarted app in sim and needs refresh, will every work with daylight savings time.
					// Computed once per process and cached: an offset of -05:00 gives -300, and
					// +05:30 gives 330.
					TimeSpan tsOffset = DateTimeOffset.Now.Offset;
					_utcOffset = (int)tsOffset.TotalMinutes;  // We only accept whole hours so wont have time zones with partial minute conversions.
				}
				return _utcOffset;
			}
		}

	}

}
