/*
 * Works like the reinforcer edit page, but for token reinforcers and with the
 * "reinforcerTokenEdit" web UI. The reinforcer is chosen by the constructor's id.
 * "GetTokenReinforcer" sends it to the page as JSON, "Save" stores the record the page returns,
 * and "DeleteReinforcerConfirm" deletes it once the user accepts. After each change NewDataForSync
 * is set and the page pops.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

public class ReinforcerTokenEditPage : AttendContentPage
{
    /// <summary>
    /// This id is fixed when the page is built and is used by both the load and the delete. The
    /// save path uses the record the page sends back instead.
    /// </summary>
    Guid _reinforcerId { get; set; }
    public ReinforcerTokenEditPage(Guid reinforcerId) : base()
    {
        _reinforcerId = reinforcerId;
    }

    public override Task WebViewReady()
    {
        loadHtml("reinforcerTokenEdit");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetTokenReinforcer":
                await GetTokenReinforcer();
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
                await Navigation.PopAsync();
                break;
        }
    }

    async Task GetTokenReinforcer()
    {
        // Token reinforcers use the same repository lookup as ordinary reinforcers; only the web
        // UI template differs.
        var reinforcer = await App.Repo.ChildReinforcerGet(_reinforcerId);

        var dataJson = JsonUtil.SafeJson(JsonSerializer.Serialize(reinforcer));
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
        // Only an accepted alert deletes the reinforcer and leaves the page. If the user cancels,
        // the page and the data stay as they are.
        var confirm = await DisplayAlert(confrimAlert.title, confrimAlert.message, confrimAlert.accept, confrimAlert.cancel);
        if (confirm)
        {
            await App.Repo.ChildReinforcerDelete(_reinforcerId);

            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }
    }
}
