/*
 * Shows the parent's lesson bookmarks in a web view and opens a lesson when one is tapped. The
 * page script asks for data through MobileHook. GetBookmarks reads the bookmarks for the current
 * language from the repository and passes them back as JSON in a setBookmarks call. Once a
 * bookmark has been opened, every later return to this page reloads the list.
 */
using AttendMobile.Models;
using System.Threading.Tasks;
using System.Text.Json;
using static AttendMobile.JsonUtil;

namespace AttendMobile;

public partial class BookmarksPage : AttendContentPage
{
    /// <summary>
    /// Stays false until a bookmark is opened, so the first appearance leaves loading to the
    /// script's GetBookmarks request instead of fetching twice.
    /// </summary>
    bool viewdBookmark = false;

    public BookmarksPage() : base(false)
    {
    }
    #region MOBILE_HOOKS
    public override Task WebViewReady()
    {
        loadHtml("bookmarks");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();
        if (viewdBookmark)
        {
           await GetBookmarks();
        }
    }

    public async override Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetBookmarks":
                await GetBookmarks();
                break;
            case "BookmarkClicked":
                viewdBookmark = true;
                var contentPageNav = DeserializeMhData<ContentNavModel>(data);
                Navigation.PushAsync(new ViewCoursePage(contentPageNav.parentLessonId, contentPageNav.bookmarkId));
                break;
        }
    }
    #endregion

    #region MOBILE_CALLABLE
    private async Task GetBookmarks()
    {
        var bms = await App.Repo.ParentLessonBookmarksGet(AppState.Lang);
        string bmsJson = SafeJson(JsonSerializer.Serialize(bms));
        string js = $"setBookmarks('{bmsJson}');";

        ExecJS(js);
    }
    #endregion
}
