/*
 * Runs the learn tab's web page. Each load or reload shows the learn HTML, and the page's messages
 * come in through MobileHook. A data request gathers the parent's courses and lesson status from
 * the repository into one object and sends it back as JSON to the page's setLearnData. Lesson,
 * bookmark and resource clicks push the matching page.
 */
using System.Text.Json;

namespace AttendMobile;

/// <summary>
/// Learn tab: the parent's courses and lessons with their status, bookmarks and resources.
/// </summary>
public class LearnPage : AttendContentPage
{
	public LearnPage() : base(isTabPage: true)
	{
		AppState.attendContentPages[AppState.TAB_LEARN] = this;
	}

	public override Task WebViewReady()
	{
		// The menu is added on the first load only; later loads keep it.
		if (mobileUiLoaded == 0 && ToolbarItems.Count == 0) { AddMenu(); }
		loadHtml("learn");
		mobileUiLoaded = AppState.MobileUiVersion;
		return Task.CompletedTask;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();
		await MainTabAppearing(AppState.TAB_LEARN);
	}

	public override void Reload() { WebViewReady(); }

	public override void UpdateData() { GetLearnData(); }

	public override async Task MobileHook(string method, object data)
	{
		switch (method)
		{
			case "GetLearnData":
				await GetLearnData();
				break;
			case "LessonClicked":
				// The page sends the lesson id as data; text that is not a whole number makes
				// int.Parse throw.
				await Navigation.PushAsync(new ViewCoursePage(int.Parse(data.ToString())));
				break;
			case "Bookmarks":
				await Navigation.PushAsync(new BookmarksPage());
				break;
			case "Resources":
				await Navigation.PushAsync(new ResourcesPage());
				break;
		}
	}

	private async Task GetLearnData()
	{
		var learnData = new
		{
			courses = await App.Repo.ParentCoursesAndLessonsGet(),
			status = await App.Repo.ParentLessonStatusGet()
		};
		var json = JsonUtil.SafeJson(JsonSerializer.Serialize(learnData));
		ExecJS($"setLearnData('{json}');");
	}
}
