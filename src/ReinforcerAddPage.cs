/*
 * Shows the "reinforcerAdd" web UI. On "Save" it takes the reinforcer the page built, assigns it
 * to the currently selected child, stores it, marks the repository for sync and returns to the
 * previous page. "InfoModal" opens an info page modally, using the text the web page sends.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

public class ReinforcerAddPage : AttendContentPage
{
    public ReinforcerAddPage() : base()
    {
    }

    public override Task WebViewReady()
    {
        loadHtml("reinforcerAdd");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "Save":
                var childReinforcer = this.DeserializeMhData<ChildReinforcer>(data);
                if (childReinforcer == null)
                    break;
                await Save(childReinforcer);
                break;
            case "InfoModal":
                await Navigation.PushModalAsync(new InfoModalPage(data.ToString()!));
                break;
        }
    }

    async Task Save(ChildReinforcer childReinforcer)
    {
        // Any childId sent by the page is replaced, so the new reinforcer always belongs to the
        // child currently selected in AppState.
        childReinforcer.childId = AppState.SelectedChildId;
        await App.Repo.ChildReinforcerSave(childReinforcer);

        App.Repo.NewDataForSync = true;
        await Navigation.PopAsync();
    }
}
