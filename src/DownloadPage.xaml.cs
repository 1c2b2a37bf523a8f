/*
 * Modal page that downloads and unpacks UI packages for the current branding and language, shows
 * progress and ignores the back button. The constructor wires a progress reporter and starts
 * DoDownload at once; the retry button runs it again after an offline or error state. DoDownload
 * fetches the default-branding package unless the page is branding-only. It then fetches the
 * selected branding's package when that differs from the default or AppState says one is needed,
 * and each later result replaces the earlier one. On success the page stores the UI version, pops
 * itself and passes the result to the completion callback.
 */
namespace AttendMobile;

public partial class DownloadPage : ContentPage
{
  /// <summary>
  /// One reporter is shared by every download this page starts.
  /// </summary>
  Progress<Downloader.DownloadBytesProgress> progressReporter;

  public bool _brandingOnly = false;
  Action<Downloader.DownloadRes> _CompletedCallback;
  private bool uiIsLoaded = false;

  public DownloadPage(Action<Downloader.DownloadRes> CompletedCallback, bool BrandingOnly = false)
	{
    _brandingOnly = BrandingOnly;
    InitializeComponent();
    if (AppState.Lang == "es") {
      DownloadLabel.Text = "Descargar recursos";
      DownloadBtn.Text = "Intentar otra vez";
    }
    _CompletedCallback = CompletedCallback;
    progressReporter = new Progress<Downloader.DownloadBytesProgress>();
    progressReporter.ProgressChanged += ProgressReporter_ProgressChanged;
    DoDownload();
	}

  //Disable backbutton
  protected override bool OnBackButtonPressed()
  {
    return true;
  }

  /// <summary>
  /// The update is posted to the main thread so the progress bar is changed only there, whichever
  /// thread reports progress.
  /// </summary>
  private void ProgressReporter_ProgressChanged(object sender, Downloader.DownloadBytesProgress e)
  {
    MainThread.BeginInvokeOnMainThread(() => {
      downlodProgressBar.Progress = e.PercentComplete;
    });
  }


  void OnDownloadClicked(System.Object sender, System.EventArgs e)
  {
    DoDownload();
  }

  async void DoDownload()
  {
    // When offline, the page shows the retry button and a localized alert, and downloads nothing.
    if (!AppState.IsOnline) {
      DownloadBtn.IsVisible = true;
      if (AppState.Lang == "es") {
        DisplayAlert("No en línea", "Asegúrese de tener acceso a Internet y vuelva a intentarlo.", "OK");
      } else {
        DisplayAlert("Not Online", "Please ensure you have internet access and try again.", "OK");
      }
      return;
    }
    try {
      //- always download base
      Downloader.DownloadRes downloadRes = new Downloader.DownloadRes();
      // If no download below runs, the default-constructed result is what DownloadCompleteAsync
      // receives.
      if (!_brandingOnly) {
        downloadRes = await StartAsyncDownload(Constants.DEFAULT_BRANDING);
      }
      //- if !useDefault, download this people
      if (AppState.Branding != Constants.DEFAULT_BRANDING) {
        downloadRes = await StartAsyncDownload(AppState.Branding);
      } else if (AppState.NeedsDownloadUi()) {
        //when selecting audience from branding settings page
        downloadRes = await StartAsyncDownload(AppState.Branding);
      }
      // A UI version already set here means completion must reload the main tabs.
      if (AppState.MobileUiVersion > 0) { uiIsLoaded = true; }

      DownloadCompleteAsync(downloadRes);
    }
    catch (Exception) {
      // Any exception from downloading, extracting or reading the version file ends up here and
      // leaves the retry button visible.
      DownloadBtn.IsVisible = true;
      if (AppState.Lang == "es") {
        DisplayAlert("Error", "No se puede acceder a nuestro servidor. Asegúrese de tener acceso a Internet y vuelva a intentarlo.", "OK");
      } else {
        DisplayAlert("Error", "Unable to reach our server.  Please ensure you have internet access and try again.", "OK");
      }
    }
  }

  async void DownloadCompleteAsync(Downloader.DownloadRes res)
  {
    // On failure the page stays open with an alert. Otherwise the version is stored, the pop is
    // started without being awaited, and the callback then runs with the result.
    MainThread.BeginInvokeOnMainThread(async () => 
    {
      if (!res.success) {
        await DisplayAlert("Alert", "Download Faild", "OK");
        return;
      }
      AppState.MobileUiVersion = res.mobileUiVer;
      if (uiIsLoaded) { App.WebService.ReoladMainTabs(); }
            
      Navigation.PopModalAsync();
      _CompletedCallback.Invoke(res);
    }); 
    
  }

  private async Task<Downloader.DownloadRes> StartAsyncDownload(string branding)
  {
    string lang = AppState.Lang;
    Downloader.DownloadRes res = await DownloadMobileContent(AppState.BaseUiFolder, branding, lang);
    // The value joins branding and language, so "b1" and "es" give "b1_es". It is set whether or
    // not the download succeeded.
    AppState.DownloadedUi = branding + "_" + lang;
    return res;
  }

  //Downloads the specified content zip and extracts to mobileContent folder
  private async Task<Downloader.DownloadRes> DownloadMobileContent(string targetFolder, string branding, string lang)
  {
    // For example, branding "b1" and language "en" give ui_b1_en.zip.
    string zipFileName = $"ui_{branding}_{lang}.zip";
    //Override FileExists because files should be deleted on app start
    string cachedirectory = Path.Combine(FileSystem.Current.AppDataDirectory, "AssZip");
    if (!Directory.Exists(cachedirectory)) { Directory.CreateDirectory(cachedirectory); }
    string fullFilePath = Path.Combine(cachedirectory, zipFileName);
    if (File.Exists(fullFilePath)) { File.Delete(fullFilePath); }
    

    //use the download helper to download files.
    Downloader.DownloadRes res = await Downloader.DownloadHelper.Download(App.WebService.BaseAddress() + "/mzip/" + zipFileName, fullFilePath, progressReporter);
    if (res.success) {
      // Extraction and the reads of the version and tint color happen only when the helper reports
      // success.
      Downloader.ExtractRes eres = this.ExtractZip(zipFileName, targetFolder);
      res.mobileUiVer = eres.mobileUiVer;
      res.brandingTintColor = eres.brandingTintColor;
      AppState.MobileUiVersion = res.mobileUiVer;
    }
    return (res);
  }




  private Downloader.ExtractRes ExtractZip(string zipFileName, string targetFolder)
  {
    string cachedirectory = Path.Combine(FileSystem.Current.AppDataDirectory, "AssZip");
    string localZipPath = Path.Combine(cachedirectory, zipFileName);              
    string localExtractPath = Path.Combine(FileSystem.Current.AppDataDirectory, targetFolder);
    // UI packages extract under AppDataDirectory/targetFolder, overwriting existing files. Both
    // ver.txt and colorDroid.txt are then read from that folder, so the package must contain them.
    System.IO.Compression.ZipFile.ExtractToDirectory(localZipPath, localExtractPath, true);
    File.Delete(localZipPath);
    int v = this.getMobileUiVersionFromVerFile(Path.Combine(localExtractPath, "ver.txt"));
    string brandingTintColor = this.getBrandingTintColorFromFile(Path.Combine(localExtractPath, "colorDroid.txt"));
    Downloader.ExtractRes res = new Downloader.ExtractRes();
    res.mobileUiVer = v;
    res.brandingTintColor = brandingTintColor;
    return (res);
  }

  int getMobileUiVersionFromVerFile(string file)
  {
    // The whole file text is parsed as an integer; surrounding whitespace is allowed, so "12\n"
    // gives 12. Non-numeric text throws, and the exception reaches DoDownload's catch.
    return Convert.ToInt32(File.ReadAllText(file));
  }

  string getBrandingTintColorFromFile(string file)
  {
    // The raw text is returned as is, including any trailing newline.
    return File.ReadAllText(file);
  }

}
