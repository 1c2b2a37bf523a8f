/*
 * Lists the user's resources in the web view and opens the one picked. GetResources sends the
 * repository list through dataLoadedJson. A link opens its URL in a ResourceViewPage, and media
 * opens a server URL built from the file name. OpenResource downloads the file into the cache
 * directory, reusing an earlier copy, and shows it in ResourceViewPdfPage. Download progress and
 * failure are reported to the web page through showOverlay, hideOverlay and
 * faildToDownloadResource.
 */
using AttendMobile;
using AttendMobile.Models;
using System.Text.Json;
using static AttendMobile.AppState;

namespace AttendMobile
{
    public class ResourcesPage : AttendContentPage
    {
        /// <summary>
        /// base() leaves isTabPage false.
        /// </summary>
        public ResourcesPage() : base() { }

        public override Task WebViewReady()
        {
            loadHtml("resources");
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        public override async Task MobileHook(string method, object data)
        {
            switch (method)
            {
                case "Cancel":
                    await Navigation.PopAsync();
                    break;
                case "GetResources":
                    await GetResources();
                    break;
                case "OpenResource":
                    var id = Guid.Parse(data.ToString());
                    // OpenResourse is async void and not awaited, so MobileHook returns before the
                    // download ends, and its errors do not reach ShowFailure.
                    OpenResourse(id);
                    break;
                case "ViewResourceLink":
                    await ViewResourceLink(Guid.Parse(data.ToString()));
                    break;
                case "ViewResourceMedia":
                    await ViewResourceMedia(Guid.Parse(data.ToString()));
                    break;
            }
        }

        private async Task ViewResourceLink(Guid resourceId)
        {
            var r = await App.Repo.UserResourceGet(resourceId);
            var url = r.url;
            // The push is not awaited, so this method finishes before navigation completes.
            Navigation.PushAsync(new ResourceViewPage(r.url));

        }
        private async Task ViewResourceMedia(Guid resourceId)
        {
            var r = await App.Repo.UserResourceGet(resourceId);
            // For example, base address B and file name "f.pdf" give
            // "B/Media2/ViewResourceMobile/f.pdf".
            var url = App.WebService.BaseAddress()
                + "/Media2/ViewResourceMobile/" + r.fileName;
            Navigation.PushAsync(new ResourceViewPage(url));

        }
        private async Task GetResources()
        {
            var resources = await App.Repo.ResourcesGet();
            UserResourceData rd = new();
            rd.resources = resources;

            var rJson = JsonUtil.SafeJson(JsonSerializer.Serialize(rd));
            string js = "dataLoadedJson('" + rJson + "');";
            ExecJS(js);
        }

        public async void OpenResourse(Guid resourceId)
        {
            var r = await App.Repo.UserResourceGet(resourceId);

            DownloadAndOpenFile(r);
        }

        public async void DownloadAndOpenFile(UserResource userResource)
        {

            var fullFilename = await DownloadResourceFileAsync(userResource.fileName, userResource.url);
            // A null path means the download failed and the web page was already told, so nothing
            // is pushed.
            if (fullFilename != null)
            {
                Navigation.PushAsync(new ResourceViewPdfPage(fullFilename));
            }
        }
        /// <summary>
        /// The file is cached under the server's file name, so two resources uploaded under the same
        /// original name each get their own cached file.
        /// </summary>
        private async Task<string> DownloadResourceFileAsync(string fileName, string url)
        {
            var cacheFolder = FileSystem.CacheDirectory;
            string filePath = Path.Combine(cacheFolder, fileName);

            // A cached copy is returned at once, with no overlay and no network call.
            if (File.Exists(filePath)) { return filePath; }

            // The overlay text is Spanish when AppState.Lang is "es" and English otherwise.
            if (AppState.Lang == "es") { ExecJS("showOverlay('Descargando archivo');"); }
            else { ExecJS("showOverlay('Downloading File');"); }


            using var httpClient = new HttpClient();
            try
            {
                var bytes = await httpClient.GetByteArrayAsync(url);
                // The file is written before the overlay is hidden, so a write failure also lands
                // in the catch and is reported as a failed download.
                File.WriteAllBytes(filePath, bytes);
                ExecJS("hideOverlay();");
                return filePath;
            }
            catch (Exception ex)
            {
                ExecJS("faildToDownloadResource();");
                return null;
            }
        }


    }
}
