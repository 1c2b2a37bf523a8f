/*
 * Creates, edits or deletes one Ts record. GetTS builds a blank record for a new id, or loads the
 * stored one with its current session count, and sends it together with the selected child. Saving
 * writes the record and then each of its steps; deleting asks for confirmation first. Both paths
 * flag new sync data and close the page.
 */
using AttendMobile.Downloader;
using AttendMobile.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Licensing;
using Syncfusion.Maui.PdfViewer;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace AttendMobile;

public class TsEditPage : AttendContentPage
{
    private Guid _tsId { get; set; }
    private bool _isNew { get; set; }

    public TsEditPage(bool isNew, Guid tsId) : base(false)
    {
        _tsId = tsId;
        _isNew = isNew;
    }

    public override Task WebViewReady()
    {
        loadHtml("tsEdit");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetTS":
                await GetTS();
                break;

            case "SaveTS":
                var ts = DeserializeMhData<Ts>(data);
                if (ts != null)
                {
                    await SaveTs(ts);
                }

                break;

            case "DeleteTSConfirm":
                var confrimAlert= DeserializeMhData<ConfrimAlert>(data);
                if (confrimAlert != null)
                {
                    await DeleteTSConfirm(confrimAlert);
                }

                break;
        }
    }

    private async Task GetTS()
    {
        Ts ts;
        // A new record starts with the id given to the constructor, the selected child, an empty
        // name and a session count of zero.
        if (_isNew)
        {
            ts = new Ts
            {
                id = _tsId,
                childId = AppState.SelectedChildId,
                sessionCount = 0,
                reverseChaining = false,
                isDeleted = false,
                tsName = ""

            };
        }
        else
        {
            ts = await App.Repo.TsGet(_tsId);
            // The stored sessionCount is replaced with a count read from the repository before the
            // record is sent.
            ts.sessionCount = await App.Repo.TsSessionCountGet(_tsId);
        }

        var tsData = new TsEditData
        {
            ts = ts,
            isNew = _isNew,
            child = await App.Repo.ChildGetSelected()
        };

        string str = JsonUtil.SafeJson(JsonSerializer.Serialize(tsData, new JsonSerializerOptions()));
        string script = "tsLoadedJson('" + str + "');";
        ExecJS(script);
    }

    private async Task SaveTs(Ts ts)
    {
        await App.Repo.TsSave(ts);
        // Steps are saved one at a time after the record itself, and each is tied to ts.id.
        foreach (TsStep step in ts.steps)
        {
            // Each save gives every step a new id, so step ids coming from the page are never
            // reused.
            step.id = Guid.NewGuid();   // always new
            step.tsId = ts.id;
            step.syncStatus = SyncStatus.New;
            await App.Repo.TsStepSave(step);
        }

        App.Repo.NewDataForSync = true;
        await Navigation.PopAsync();
    }

    private async Task DeleteTSConfirm(ConfrimAlert confrimAlert)
    {
        var yes = await DisplayAlert(confrimAlert.title, confrimAlert.message, confrimAlert.accept, confrimAlert.cancel);
        // Nothing is deleted, and the page stays open, unless the user picks the accept button.
        if (yes)
        {
            await App.Repo.TsDelete(_tsId);
            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }
    }

}
