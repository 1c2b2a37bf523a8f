/*
 * Edits one stored reinforcer, chosen by the id given to the constructor, through the
 * "reinforcerEdit" web UI. The page asks for the record with "GetReinforcer" and receives it as
 * JSON through dataLoadedJson. "Save" writes back the record the page returns, and
 * "DeleteReinforcerConfirm" deletes the record once the user accepts a native alert. Every change
 * sets NewDataForSync and pops the page.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

public class ReinforcerEditPage : AttendContentPage
{
    /// <summary>
    /// This id is used for loading and deleting. Save stores whatever record the page sends and
    /// does not check it against this id.
    /// </summary>
    Guid _reinforcerId { get; set; }
    public ReinforcerEditPage(Guid reinforcerId) : base()
    {
        _reinforcerId = reinforcerId;
    }

    public override Task WebViewReady()
    {
        loadHtml("reinforcerEdit");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetReinforcer":
                await GetReinforcer();
                break;
            case "Save":
                var childReinforcer = this.DeserializeMhData<ChildReinforcer>(data);
                if (childReinforcer == null)
                    break;
                await Save(childReinforcer);
                break;
            case "DeleteReinforcerConfirm":
                var confrimAlert = this.DeserializeMhData<ConfrimAlert>(data);
                if (confrimAlert == null)
                    break;
                await DeleteReinforcerConfirm(confrimAlert);
                break;
            case "closemodal":
                // Despite the name, this pops the navigation stack, because the page was pushed
                // with PushAsync and not as a modal.
                await Navigation.PopAsync();
                break;
        }
    }

    async Task GetReinforcer()
    {

        var reinforcer = await App.Repo.ChildReinforcerGet(_reinforcerId);

        var dataJson = JsonUtil.SafeJson(JsonSerializer.Serialize(reinforcer));
        // The serialized record is placed inside a single-quoted JavaScript string, which is why
        // it goes through SafeJson.
        string js = "dataLoadedJson('" + dataJson + "');";
        ExecJS(js);

    }

    async Task Save(ChildReinforcer childReinforcer)
    {
        await App.Repo.ChildReinforcerSave(childReinforcer);

        App.Repo.NewDataForSync = true;
        await Navigation.PopAsync();
    }

    async Task DeleteReinforcerConfirm(ConfrimAlert confrimAlert)
    {
        // The alert's title, message and button labels all come from the web page. If the user
        // cancels, nothing is deleted and the page stays open.
        var confirm = await DisplayAlert(confrimAlert.title, confrimAlert.message, confrimAlert.accept, confrimAlert.cancel);
        if (confirm)
        {
            await App.Repo.ChildReinforcerDelete(_reinforcerId);

            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }
    }
}
