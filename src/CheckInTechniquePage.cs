/*
 * Records strategy, technique and behavior scores for one routine on one date. GetCheckInTechique
 * gathers the child's behaviors and strategies, the check-ins already saved for this routine and
 * date, and the parent's feature flags into one payload. Each scoring hook then saves its single
 * item to App.Repo at once. Save marks data for sync and pops, while closemodal pops without
 * marking.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

public class CheckInTechniquePage : AttendContentPage
{
	#region properties and fields

	DateTime _date;
    /// <summary>
    /// Together with _date, identifies the routine whose check-ins this page shows.
    /// </summary>
    Guid _routineId;

	#endregion

	public CheckInTechniquePage(DateTime date, Guid routineId) : base(false)
    {
		_date = date;
        _routineId = routineId;
    }

    public override Task WebViewReady()
    {
		loadHtml("checkInTechnique");
		mobileUiLoaded = AppState.MobileUiVersion;

        return Task.CompletedTask;
    }

    public override async Task MobileHook(string method, object data)
    {
		switch (method)
		{
			case "GetCheckInTechnique":
				await GetCheckInTechique();
				break;
			// Items are saved as they are scored, so leaving through closemodal keeps them even
			// though the sync flag is not set.
			case "CiStratScored":
                var checkInStrategy = DeserializeMhData<CheckInStrategy>(data);
                // Save to local DB
                await App.Repo.CheckInStrategySave(checkInStrategy);
                break;
            case "CiTechScored":
                var checkInTechnique = DeserializeMhData<CheckInTechnique>(data);
                // Save to local DB
                await App.Repo.CheckInTechniqueSave(checkInTechnique);
                break;
            case "CiTechBehScored":
                var checkInTechniqueBehavior = DeserializeMhData<CheckInTechniqueBehavior>(data);
                // Save to local DB
                await App.Repo.CheckInTechniqueBehaviorSave(checkInTechniqueBehavior);
                break;
            case "PickBehavior":
                // BehaviorPicked is handed to the picker as a callback, so the chosen behavior
                // comes back to this page directly rather than through MobileHook.
                await Navigation.PushAsync(new BehaviorPickerPage(BehaviorPicked));
                break;
            case "Save":
                // Set New Data Dirty
                App.Repo.NewDataForSync = true;

                await Navigation.PopAsync();
                break;
            case "closemodal":
                await Navigation.PopAsync();
                break;
        }
    }

    public void BehaviorPicked(Guid behaviorId)
    {
        // The Guid is formatted in its default hyphenated form inside single quotes.
        var jsFunction = $"tBehaviorAdded('{behaviorId}');";
        ExecJS(jsFunction);
    }

    private async Task GetCheckInTechique()
    {
        var childId = AppState.SelectedChildId;

        var checkInTechiqueData = new CheckInTechniqueData4
        {
            date = _date,
            routineId = _routineId,
            childBehaviors = await App.Repo.BehaviorsWithSelectedForChild(childId),
            strategiesWithSelected = await App.Repo.ChildStrategiesForChild(childId),
            checkInStrategies = await App.Repo.CheckInStrategiesGet(_routineId, _date),
            checkInTechniques = await App.Repo.CheckInTechniquesGet(_routineId, _date),
            checkInTechniqueBehaviors = await App.Repo.CheckInTechniqueBehaviorsGet(_routineId, _date),
            techniquesActive = await App.Repo.ParentFeaturesGet(),

        };

        var jsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(checkInTechiqueData));
        var jsFunction = "dataLoadedJson('" + jsonData + "');";
        ExecJS(jsFunction);

    }
}
