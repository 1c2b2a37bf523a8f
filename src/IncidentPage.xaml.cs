/*
 * Edits one behavior incident in a web view. A new incident is built in memory; an existing one is
 * read from the repository with its media. GetIncident sends the incident, the selected child and
 * that child's behaviors and strategies to the script. The picker and media pages report back
 * through the BehaviorPicked and MediaAdded callbacks. SaveIncident removes stored media missing
 * from the edited list, saves the listed media and the incident, flags new data for sync and
 * closes the page. Deletes ask for confirmation first, using texts from the script.
 */
using AttendMobile.Models;
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using static AttendMobile.JsonUtil;

namespace AttendMobile;

public partial class IncidentPage : AttendContentPage
{
    private Models.Incident _incident;
    private Guid _incidentId { get; set; }
    /// <summary>
    /// Set by the caller. When true, GetIncident builds a blank incident under _incidentId instead
    /// of reading one, and the flag also goes to the script and to IncidentSave.
    /// </summary>
    private bool _isNew { get; set; }

    public IncidentPage(Guid incidentId, bool isNew) : base(false)
    {
        _incidentId = incidentId;
        _isNew = isNew;
    }

    #region MOBILE_HOOKS
    public override Task WebViewReady()
    {
        loadHtml("incident");
        mobileUiLoaded = AppState.MobileUiVersion;
        return Task.CompletedTask;
    }

    public async override Task MobileHook(string method, object data)
    {
        switch (method)
        {
            case "GetIncident":
                await GetIncident();
                break;
            case "PickBehavior":
                await Navigation.PushAsync(new BehaviorPickerPage(BehaviorPicked));
                break;
            case "SaveIncident":
                var i = DeserializeMhData<Models.Incident>(data);
                if (i == null) return;
                await SaveIncident(i);
                break;
            case "DeleteIncident":
                var deleteConfrimAlert = DeserializeMhData<Models.ConfrimAlert>(data);
                if (deleteConfrimAlert == null) return;
                await DeleteIncidentConfrim(deleteConfrimAlert);
                break;
            case "AddImage":
                await Navigation.PushAsync(new AddMediaPage(1, MediaAdded));
                break;
            case "AddVideo":
                await Navigation.PushAsync(new AddMediaPage(2, MediaAdded));
                break;
            case "ViewMedia":
                await Navigation.PushAsync(new ViewMediaPage(data.ToString()));
                break;
            case "DeleteMedia":
                var mediaConfrim = DeserializeMhData<Models.ConfrimAlert>(data);
                if (mediaConfrim != null)
                {
                    await DeleteMediaConfrim(mediaConfrim);
                }
                break;
        }
    }
    #endregion

    #region MOBILE_CALLABLE
    /// <summary>
    /// Callback handed to BehaviorPickerPage. It forwards the chosen behavior id to the script's
    /// otherBehaviorPicked as a quoted string.
    /// </summary>
    public void BehaviorPicked(Guid behaviorId)
    {
        var js = $"otherBehaviorPicked('{behaviorId}');";
        ExecJS(js);
    }

    /// <summary>
    /// Callback handed to AddMediaPage for both images and videos. The media type from FileUtils is
    /// written without quotes and the file name with quotes.
    /// </summary>
    public void MediaAdded(string fileName)
    {
        var mediaType = FileUtils.MediaTypeForFile(fileName);
        var js = $"mediaAdded({mediaType}, '{fileName}');";
        ExecJS(js);
    }

    private async Task GetIncident()
    {
        if (_isNew)
        {
            // A new incident starts with a fresh childBehaviorId, the current local time, a
            // 5-minute duration, lookup ids of 1, empty texts, no media and a New sync status.
            _incident = new Models.Incident()
            {
                id = _incidentId,
                childBehaviorId = System.Guid.NewGuid(),
                startDateTime = DateTime.Now,
                durationInMinutes = 5,
                settingId = 1,
                involved = "",
                antecedent = "",
                functionId = 1,
                incidentActivityId = 1,
                intensityId = 1,
                consequence = "",
                strategies = "",
                isDeleted = false,
                medias = [],
                syncStatus = SyncStatus.New
            };
        }
        else
        {
            _incident = await App.Repo.IncidentGet(_incidentId);
            _incident.medias = await App.Repo.IncidentMediaGetForIncident(_incidentId);
        }

        // Applies to new and loaded incidents alike. ToUniversalTime returns a value whose Kind is
        // already Utc unchanged, and treats an Unspecified one as local.
        _incident.startDateTime = _incident.startDateTime.ToUniversalTime();
        var child = await App.Repo.ChildGetSelected();
        var iac = new IncidentAndChild()
        {
            incident = _incident,
            child = child,
            behaviorsWithSelected = await App.Repo.BehaviorsWithSelectedForChild(child.id),
            strategiesWithSelected = await App.Repo.ChildStrategiesForChild(child.id)
        };

        var qjson = SafeJson(JsonSerializer.Serialize(iac));

        // _isNew is lowercased to true or false so the script receives a JavaScript boolean
        // literal.
        var js = $"mobleIncidentsCallback({_isNew.ToString().ToLower()}, '{qjson}');";

        ExecJS(js);
    }

    private async Task SaveIncident(Models.Incident incident)
    {
        if (!_isNew)
        {
            var existingMedias = (await App.Repo.IncidentMediaGetForIncident(_incidentId)).Select(m => m.fileName);
            var newMedias = incident.medias.Select(m => m.fileName);

            // A stored file name missing from the edited list has its file deleted from
            // AppState.UiFolder, if present, and its record removed. Example: stored a.jpg and
            // b.mp4, edited list a.jpg only, so b.mp4 goes.
            foreach (var em in existingMedias)
            {
                if (!newMedias.Contains(em))
                {
                    var filePath = Path.Combine(AppState.UiFolder, em);
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    await App.Repo.IncidentMediaDelete(em);
                }
            }
        }

        // Every listed media item, kept or added, is saved with the incident's id and isDeleted
        // cleared before the incident itself is saved.
        foreach (var m in incident.medias)
        {
            m.incidentId = incident.id;
            m.isDeleted = false;
            await App.Repo.IncidentMediaSave(m);
        }

        await App.Repo.IncidentSave(incident, _isNew);
        App.Repo.NewDataForSync = true;
        await Navigation.PopAsync();
    }

    private async Task DeleteIncidentConfrim(ConfrimAlert confrimAlert)
    {
        bool answer = await DisplayAlert(confrimAlert.title, confrimAlert.message, confrimAlert.accept, confrimAlert.cancel);
        if (answer)
        {
            await App.Repo.IncidentDelete(_incidentId);
            App.Repo.NewDataForSync = true;
            await Navigation.PopAsync();
        }
    }

    /// <summary>
    /// Confirmation only removes the item in the script. The stored record and file are removed by
    /// SaveIncident, and only if that name is missing from the saved list.
    /// </summary>
    private async Task DeleteMediaConfrim(ConfrimAlert confrimAlert)
    {
        var id = confrimAlert.idString;
        bool answer = await DisplayAlert(confrimAlert.title, confrimAlert.message, confrimAlert.accept, confrimAlert.cancel);
        if (answer)
        {
            var js = $"mediaDeleted('{id}');";
            ExecJS(js);
        }
    }
    #endregion
}
