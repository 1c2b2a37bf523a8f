/*
 * Plays a downloaded lesson in the web view and stores what the lesson reports: its viewing state,
 * progress, bookmarks and quiz answers. WebViewReady loads the lesson record and leaves if the
 * content is missing. Otherwise it fills the in-memory bookmark set and loads the lesson at the
 * requested page. The toolbar bookmark icon mirrors whether the current page is in that set. State
 * and progress reports flag the Learn tab for reload, and the write handlers set NewDataForSync
 * for the next sync.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.Json;
using System.Threading.Tasks;
using AttendMobile.Models;
using Microsoft.Maui.Controls;

namespace AttendMobile
{
    public class ViewCoursePage : AttendContentPage
    {
        /// <summary>
        /// Page ids bookmarked in this lesson for the current language, kept in step with each
        /// toggle so the icon can be chosen without a repository call.
        /// </summary>
        private StringCollection _ourBookmarks;
        /// <summary>
        /// Page to open the lesson at; empty by default.
        /// </summary>
        private string _bookmarkPageId = "";
        /// <summary>
        /// Last page id reported through a bookmark-type lesson state.
        /// </summary>
        private string _currentPageId = "";
        int _parentLessonId;
        ToolbarItem bookmark;
        /// <summary>
        /// Loaded in WebViewReady; LessonProgressSet reads its followUpId.
        /// </summary>
        ParentLessonUI? parentLessonUi;

        public ViewCoursePage(int parentLessonId, string bookmarkPageId = "") : base(false)
        {
            pgName = "Lesson";
            _parentLessonId = parentLessonId;
            _bookmarkPageId = bookmarkPageId;
            _ourBookmarks = new StringCollection();
            AddLessionMenu();
        }

        public void AddLessionMenu()
        {
            bookmark = new ToolbarItem { IconImageSource = ImageSource.FromFile("bookmarks.png") };
            bookmark.Clicked += Bookmark_Clicked;
            ToolbarItems.Add(bookmark);
        }

        /// <summary>
        /// The toolbar button does no bookmarking itself; it only runs myBookmark() in the page.
        /// </summary>
        async void Bookmark_Clicked(object? sender, EventArgs e)
        {
            ExecJS("myBookmark();");
        }

        public async override Task WebViewReady()
        {
            parentLessonUi = await App.Repo.ParentLessonUIGet(_parentLessonId);

            // content not downloaded
            if (!AppState.AllContentDownloaded &&
                !System.IO.File.Exists(AppState.CourseFolder + "/" + parentLessonUi.folder + "/index.html"))
            {
                // Reached only when the all-content flag is off and this lesson's index.html is
                // absent. The alert language follows AppState.Lang, and the page closes without
                // loading content.
                if (AppState.Lang == "es")
                    await DisplayAlert("Curso no descargado", "El curso se está descargando. Espere un minuto y vuelva a intentarlo.", "OK");
                else
                    await DisplayAlert("Course Not Downloaded", "The course is being downloaded.  Please wait a minute and try again.", "OK");
                await Navigation.PopAsync();
                return;
            }

            // Bookmarks are fetched per lesson and language, and only their page ids are kept.
            var ourBookmarks = (await App.Repo.PearentLessonBookmarksGet(_parentLessonId, AppState.Lang)).Select(l => l.pageId).ToList();
            _ourBookmarks.AddRange(ourBookmarks.ToArray());
            loadContent(parentLessonUi.folder, parentLessonUi.parentLessonId, _bookmarkPageId);
            mobileUiLoaded = AppState.MobileUiVersion;
        }

        /// <summary>
        /// Loads the empty page whenever this page disappears, which in MAUI also happens when
        /// another page is pushed over it.
        /// </summary>
        protected override void OnDisappearing()
        {
            loadHtml("empty");
            base.OnDisappearing();
        }

        public async override Task MobileHook(string method, Object data)
        {
            // Every request is logged with its name and payload before dispatch.
            AbConsole.Log("CONTENT", $"mobileHook: {method} : {data}");

            switch (method)
            {
                case "CourseExit":
                    await Navigation.PopAsync();
                    break;

                case "ShowMessage":
                    AbConsole.Log("CONENT", $"MESSAGE: {data}");
                    break;

                case "GetContentStates":
                    await GetParentLessonStates();
                    break;

                case "LessonStateSet":
                    var parentLessonState = DeserializeMhData<ParentLessonState?>(data);
                    if (parentLessonState == null)
                        break;

                    // A bookmark-type state carries the current route, and stripping the prefix
                    // gives the page id: "#/lessons/p3" becomes "p3". That id selects
                    // bookmarks_x.png when it is in the set and bookmarks.png otherwise.
                    if (parentLessonState.stateType == "bookmark")
                    {
                        AbConsole.Log("BOOKMARK", $"Set Bookmark here : " + parentLessonState.state);
                        string curPage = parentLessonState.state.Replace("#/lessons/", "");
                        _currentPageId = curPage;
                        AbConsole.Log("CURRENTPG", $"Setting Curent Pg: " + _currentPageId);

                        if (_ourBookmarks.Contains(curPage))
                        {
                            bookmark.IconImageSource = ImageSource.FromFile("bookmarks_x.png");
                        }
                        else
                        {
                            bookmark.IconImageSource = ImageSource.FromFile("bookmarks.png");
                        }

                    }

                    // Any lesson state change flags the Learn tab for a reload.
                    AppState.attendMainPagesNeedReload[AppState.TAB_LEARN] = true;

                    await ParentLessonStateSet(parentLessonState);
                    break;

                case "LessonProgressSet":
                    var contentProgress = DeserializeMhData<LessonProgress>(data);
                    if (contentProgress != null)
                        await LessonProgressSet(contentProgress);

                    // The Learn tab is flagged even when the progress payload is null.
                    AppState.attendMainPagesNeedReload[AppState.TAB_LEARN] = true;
                    break;

                case "LessonSetBookmark":
                    var lessonBookmark = DeserializeMhData<ParentLessonBookmark>(data);
                    if (lessonBookmark == null)
                        break;
                    // A page already in the set is removed and sent with isAdd false; otherwise it
                    // is added with isAdd true. The icon is switched to match before the
                    // repository call.
                    if (_ourBookmarks.Contains(lessonBookmark.pageId))
                    {
                        lessonBookmark.isAdd = false;
                        _ourBookmarks.Remove(lessonBookmark.pageId);
                        this.bookmark.IconImageSource = ImageSource.FromFile("bookmarks.png");
                    }
                    else
                    {
                        lessonBookmark.isAdd = true;
                        _ourBookmarks.Add(lessonBookmark.pageId);
                        this.bookmark.IconImageSource = ImageSource.FromFile("bookmarks_x.png");
                    }

                    await ParentLessonSetBookmark(lessonBookmark);
                    break;

                case "QuizResultsSet":
                    var quizResult = DeserializeMhData<ParentLessonQuizResult>(data);
                    if (quizResult == null)
                        break;
                    await QuizResultsSet(quizResult);
                    break;

                case "QuizQuestionSet":
                    var quizQuestion = DeserializeMhData<ParentLessonQuizQuestion>(data);
                    if (quizQuestion == null)
                        break;
                    await QuizQuestionSet(quizQuestion);
                    break;

                case "setbookmarkbtn":
                    // These two request names only raise an error alert.
                    DisplayAlert("Error", "setbookmarkbtn should not be called", "OK");
                    break;

                case "userbookmarkpageidsget":
                    DisplayAlert("Error", "UserBookmarkPageIdsGet should not be called", "OK");
                    break;
            }
        }

        private async Task QuizResultsSet(ParentLessonQuizResult quizResult)
        {
            await App.Repo.QuizResultsSet(quizResult);
            App.Repo.NewDataForSync = true;
        }

        private async Task QuizQuestionSet(ParentLessonQuizQuestion quizQuestion)
        {
            await App.Repo.QuizQuestionSet(quizQuestion);
            App.Repo.NewDataForSync = true;
        }

        private async Task ParentLessonSetBookmark(ParentLessonBookmark bookmark)
        {
            // Bookmarks with a null pageId are not stored and do not set the sync flag.
            if (bookmark.pageId != null)
            {
                await App.Repo.ParentLessonBookmarkSet(bookmark);
                App.Repo.NewDataForSync = true;
            }
        }

        /// <summary>
        /// Progress only rises. With stored progress 40, a report of 30 or 40 returns at once. A
        /// report of 100 stores 100 and, if the lesson isn't complete yet, marks it complete at the
        /// current time.
        /// </summary>
        private async Task LessonProgressSet(LessonProgress contentProgress)
        {
            var existingContent = await App.Repo.ParentLessonGet(contentProgress.parentLessonId);

            // don't reduce progress
            if (existingContent.progress >= contentProgress.progress)
                return;

            existingContent.progress = contentProgress.progress;
            // A lesson not marked started gets the current time as its start date.
            if (!existingContent.started)
                existingContent.startedDate = DateTime.Now;

            if (contentProgress.progress == 100 && !existingContent.complete)
            {
                existingContent.complete = true;
                existingContent.completedDate = DateTime.Now;

                // Only the primary parent triggers the lesson's follow-up, and only when
                // followUpId is positive; this relies on WebViewReady having loaded
                // parentLessonUi.
                if (AppState.IsPrimaryParent && parentLessonUi!.followUpId > 0)
                {
                    await App.Repo.ParentFollowUpSetRequired(parentLessonUi.followUpId);
                }

                // On completion, this lesson's displayOrder goes to ParentLessonActivateNext
                // before the record itself is saved.
                await App.Repo.ParentLessonActivateNext(existingContent.displayOrder);
            }

            await App.Repo.ParentLessonSave(existingContent);
            App.Repo.NewDataForSync = true;


        }

        private async Task ParentLessonStateSet(ParentLessonState parentLessonState)
        {
            await App.Repo.ParentLessonStateSet(parentLessonState);
            App.Repo.NewDataForSync = true;
        }

        private async Task GetParentLessonStates()
        {
            LessonStates states = new LessonStates();

            var contentStates = await App.Repo.ParentLessonStatesGet(_parentLessonId, AppState.Lang);
            // With no stored states, all three fields keep the defaults of LessonStates.
            if (contentStates.Count > 0)
            {
                // Each state type is looked up with SingleOrDefault, which throws if a type
                // appears twice; a missing type yields an empty string.
                states.lastViewedPage = contentStates.SingleOrDefault(t => t.stateType == "bookmark")?.state ?? "";
                // Double quotes in the suspend data are swapped for '~' before the whole object is
                // serialized into the single-quoted script argument.
                states.state = contentStates.SingleOrDefault(t => t.stateType == "suspend_data")?.state.Replace('"', '~') ?? "";
                states.cumulativeTime = contentStates.SingleOrDefault(t => t.stateType == "cumulative_time")?.state ?? "";
            }

            var statesJson = JsonSerializer.Serialize(states);
            var js = $"mobleContentStateCallback('{statesJson}');";
            ExecJS(js);
        }
    }
}
