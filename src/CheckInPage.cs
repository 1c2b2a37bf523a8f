/*
 * Runs one day's check-in for the selected child in a web view. The GetCheckIn hook first loads
 * the parent's name, then decides the full-check-in and reward mode and sends routines, existing
 * check-ins and reward status to the UI in one payload. Scoring hooks save single activity or
 * routine scores with that name and flag data for sync, and other hooks push related pages. When
 * token mode was chosen, leaving the page recalculates the day's tokens.
 */
using AttendMobile.Models;
using System.Text.Json;

namespace AttendMobile;

public class CheckInPage : AttendContentPage
{

	#region properties and fields

	/// <summary>
	/// Set only inside GetCheckIn; read in OnDisappearing to decide whether tokens are
	/// recalculated.
	/// </summary>
	bool _useToken = false;
	DateTime _date;
	/// <summary>
	/// Stays empty until the GetCheckIn hook has run, so scores saved before it carry an empty
	/// name.
	/// </summary>
	string _userName = "";

	#endregion

	public CheckInPage(DateTime date) : base(false)
    {
		_date = date;
    }

    public override Task WebViewReady()
    {
		loadHtml("checkIn");
		mobileUiLoaded = AppState.MobileUiVersion;

        return Task.CompletedTask;
    }

	/// <summary>
	/// Being async void, the token recalculation finishes after OnDisappearing has already returned
	/// to its caller.
	/// </summary>
	protected override async void OnDisappearing()
	{
		base.OnDisappearing();
		if (_useToken)
		{
			await App.Repo.CheckInTokenCalculate(AppState.SelectedChildId, _date);
		}
	}

	public override async Task MobileHook(string method, object data)
    {
		switch (method)
		{
			case "GetCheckIn":
				var parent = await App.Repo.ParentGet();
				_userName = parent.firstName + " " + parent.lastName;
				await GetCheckIn();
				break;
            case "Schedule":
                await Navigation.PushAsync(new SchedulePage());
                break;
            case "Notifications":
                await Navigation.PushAsync(new NotificationsPage());
                break;
            case "GetRewards":
				await Navigation.PushAsync(new CheckInRewardsViewPage(_date));
				break;
			case "GetRewardStatus":
				var rewardStatus = await App.Repo.RewardStatusForDate(AppState.SelectedChildId, _date);
				// Both values are interpolated as bare JavaScript arguments, not quoted strings.
				var jsFunction = $"setRewardStatus({rewardStatus.reinforcers}, {rewardStatus.got});";
				ExecJS(jsFunction);
				break;
			case "CheckInTechnique":
				var checkInTechniqueHelper = DeserializeMhData<CheckInTechniqueHelper>(data);
				await Navigation.PushAsync(new CheckInTechniquePage(_date, checkInTechniqueHelper.routineId));
				break;
			case "CiScored":
				var checkInHelper = DeserializeMhData<CheckInHelper>(data);

                // Set New Data Dirty
                App.Repo.NewDataForSync = true;

				var checkIn = new CheckIn
				{
					childId = AppState.SelectedChildId,
					date = _date,
					activityId = checkInHelper.activityId,
					value = checkInHelper.value,
                    routineId = checkInHelper.routineId
                };
                await App.Repo.CheckInSave(checkIn, _userName, checkInHelper.rewardType);
				break;
			case "CiRoutineScored":
                var checkInRoutineHelper = DeserializeMhData<CheckInHelper>(data);

                // Set New Data Dirty
                App.Repo.NewDataForSync = true;

                var checkInRoutine = new CheckInRoutine
                {
                    childId = AppState.SelectedChildId,
                    date = _date,
                    routineId = checkInRoutineHelper.routineId,
                    value = checkInRoutineHelper.value
                };
                await App.Repo.CheckInLightRoutineSave(checkInRoutine, _userName);
                break;
			case "IncidentNew":
				await Navigation.PushAsync(new IncidentPage(Guid.NewGuid(), true));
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

	private async Task GetCheckIn()
	{
		var childId = AppState.SelectedChildId;
		var todaysCIR = await App.Repo.CheckInRoutinesGet(childId, _date);

		var isFullCheckIn = false;
		// A day that already has routine check-ins keeps the full-check-in mode stored on the
		// first of them; only a day with none falls back to the current FullCheckInEnabled
		// setting.
		if (todaysCIR.Count > 0)
		{
			isFullCheckIn = todaysCIR[0].isFullCheckIn;
		}
		else
		{
			isFullCheckIn = await App.Repo.FullCheckInEnabled();
		}

		RewardStatus? rewardStatus = null;
		// rewardType ends as 0 when full check-in or reinforcers are off, 1 for reinforcers with a
		// reward status, and 2 for token mode, where rewardStatus stays null.
		var rewardType = 0;
		if (isFullCheckIn)
		{
			if (await App.Repo.SetupReinforcersInEnabled())
			{
                // So Full Check In is enabled and use Reinforcers are enabled, next
                // We check to see if full reinforcers or tokens are enabled
                // If tokens are enabled then we return null, and no past days are checked. 
                // This is Full token mode.
				rewardType = 1;
				_useToken = await App.Repo.UseTokenGet(childId);
				if (_useToken)
				{
					rewardType = 2;
				}
				else
				{
					rewardStatus = await App.Repo.RewardStatusForDate(childId, _date);
				}
			}
		}

		var checkInData = new CheckInData
		{
			childId = childId,
			rewardType = rewardType,
			today = _date.Date.ToString("yyyy-MM-dd"),
			routines = await App.Repo.RoutinesGetForDate(childId, _date, false),
			todaysCheckInRoutines = todaysCIR,
			todaysCheckIns = await App.Repo.CheckInTimesGet(childId, _date),
			fullCheckIn = isFullCheckIn,
			rewardStatus = rewardStatus,
			childCheckIn = await App.Repo.ChildCheckInGet(childId, _date)
		};

		var jsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(checkInData));
		var jsFunction = "dataLoadedJson('" + jsonData + "');";

		ExecJS(jsFunction);

		// New Data on Agenda, so flag it to update
		AppState.attendMainPagesNeedReload[AppState.TAB_ATTEND] = true; // AGENDA
    }
}
