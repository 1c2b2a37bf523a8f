/*
 * Edits one child record chosen by id. The page pulls the child from the local repository as JSON.
 * Saving writes it back, refreshes the selected child's name when the edited child is the selected
 * one, flags data for sync and closes the page.
 */
using AttendMobile.Models;
using Microsoft.Maui.Controls;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace AttendMobile;

public class ChildEditPage : AttendContentPage
{
    int _childId {  get; set; } 
    public ChildEditPage(int ChildId) : base(false)
    {
        _childId = ChildId;
    }

    public override Task WebViewReady()
    {
        loadHtml("childEdit");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetChild":
                await GetChild();
                break;

            case "SaveChild":
                var child = DeserializeMhData<Child>(data);
                if (child != null)
                    await SaveChild(child);
                break;

            case "closemodal":
                await Navigation.PopAsync();
                break;
        }
    }

    private async Task GetChild()
    {
        var child = await App.Repo.ChildGet(_childId);


        // WriteAsString makes numeric fields reach the page as JSON strings; for example, an id of
        // 12 is written as "12".
        var options = new JsonSerializerOptions() { NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.WriteAsString };
        string str = JsonUtil.SafeJson(JsonSerializer.Serialize(child, options));
        string script = "setDataJson('" + str + "');";

        ExecJS(script);
    }

    private async Task SaveChild(Child child)
    {
        await App.Repo.ChildSave(child);

        // Keeps AppState's selected-child id and first name in step with the edit, but only when
        // the saved child is the selected one.
        if (AppState.SelectedChildId == child.id)
        {
            AppState.SetSelectedChild(child.id, child.firstName);
        }

        // Raises the sync flag after the repository save and before the page closes.
        App.Repo.NewDataForSync = true;
        await Navigation.PopAsync();
    }
}
