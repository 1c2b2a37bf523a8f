/*
 * Edits one Ts session: either a new one for a given tsId, or an existing one loaded by
 * tsSessionId. "GetTsSession" builds a TsSessionData holding the session, its Ts, the prompts
 * setting and the steps, and sends it to the page. "SaveTS" replaces that data with the page's
 * copy, saves the session and each step, sets NewDataForSync and pops. "DeleteSession" asks for
 * confirmation using text supplied by the page before deleting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AttendMobile.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace AttendMobile;

public class TsSessionPage : AttendContentPage
{
    private Guid? _tsId;
    private Guid? _tsSessionId;
    private TsSessionData _tsSessionData;
    private bool _isNew { get; set; }

    /// <summary>
    /// For a new session tsId must be non-null, and for an existing one tsSessionId must be
    /// non-null. Otherwise the .Value reads in GetTsSession throw an InvalidOperationException.
    /// </summary>
    public TsSessionPage(Guid? tsId, Guid? tsSessionId, bool isNew) :
        base(false)
    {
        _tsId = tsId;
        _tsSessionId = tsSessionId;
        _isNew = isNew;
    }
    public override Task WebViewReady()
    {
        loadHtml("tsSession");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetTsSession":
                await GetTsSession();
                break;
            case "SaveTS":
                // The page's copy replaces whatever GetTsSession built, including its steps list.
                _tsSessionData = DeserializeMhData<TsSessionData>(data);
                await SaveTsSession();
                break;
            case "DeleteSession":
                var confirm = DeserializeMhData<ConfrimAlert>(data);
                if (confirm != null)
                {
                    await DeleteSessionConfrim(confirm);
                }
                break;
        }
    }

    private async Task GetTsSession()
    {
        TsSession tsSession;

        if (_isNew)
        {
            // A fresh id is generated on each GetTsSession call for a new session, so calling it
            // twice yields two different ids.
            _tsSessionId = Guid.NewGuid();
            tsSession = new TsSession()
            {
                id = _tsSessionId.Value,
                tsId = _tsId.Value,
                createdByUserId = AppState.UserId,
                sessionDateTime = DateTime.Now,
                completedIndependently = 0,
                inProgress = 0,
                notIntroduced = 0,
                situation = 1,
                syncStatus = SyncStatus.New
            };
        }
        else
        {
            tsSession = await App.Repo.TsSessionGet(_tsSessionId.Value);
            // An existing session supplies its own tsId, which overrides the one given to the
            // constructor.
            _tsId = tsSession.tsId;
        }

        _tsSessionData = new TsSessionData()
        {
            promptsEnabled = await App.Repo.TsPromptsEnabled(),
            ts = await App.Repo.TsGet(tsSession.tsId),
            tsSession = tsSession
        };
        // Overwrites sessionCount on the loaded Ts with the repository's count of its sessions.
        _tsSessionData.ts.sessionCount = await App.Repo.TsSessionCountGet(tsSession.tsId);

        if (_isNew)
        {
            _tsSessionData.steps = new List<TsSessionStep>();
        }
        else
        {
            _tsSessionData.steps = await App.Repo.TsSessionStepsGet(_tsSessionId.Value);
        }

        var json = JsonUtil.SafeJson(System.Text.Json.JsonSerializer.Serialize(_tsSessionData));
        // isNew is lowercased to "true" or "false" so that it reads as a JavaScript boolean. The
        // SafeJson-escaped JSON goes inside single quotes.
        var build = $"tsSessionDataSetJson({_isNew.ToString().ToLower()}, '{json}');";
        ExecJS(build);
    }

    private async Task SaveTsSession()
    {
        //Save the Session
        await App.Repo.TsSessionSave(_tsSessionData.tsSession);
        //Save the Steps
        foreach (var step in _tsSessionData.steps)
        {
            await App.Repo.TsSessionStepSave(step);
        }

        // The sync flag is set only after the session and all steps have been saved.
        App.Repo.NewDataForSync = true;
        await Navigation.PopAsync();
    }

    private async Task DeleteSessionConfrim(ConfrimAlert confrimAlert) {
        // DisplayAlert returns true only when the accept button is tapped.
        bool okToDelete = await DisplayAlert(confrimAlert.title, confrimAlert.message, confrimAlert.accept, confrimAlert.cancel );
        if( okToDelete ) {
            await App.Repo.TsSessionDelete(_tsSessionId.Value);
            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }
    }
}
