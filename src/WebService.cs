/*
 * Wraps the app's calls to the server's mobile API and drives two-way data sync between the local
 * repository and the server. Every request goes through WebApiRequestWCt. It builds the URL from
 * the server address read once at construction, can add a bearer token from AppState, and turns
 * timeouts and non-success codes into exceptions with a plain message. Most public methods share
 * one shape: serialize a model to JSON, send it, deserialize the reply case-insensitively, and
 * otherwise throw "Server error"; a few also store returned messages in App.Repo. SyncData is the
 * central path: it gathers pending rows from App.Repo, posts them, then applies the reply,
 * branching on device, license, language, core-data and UI-version flags. Two one-shot dispatcher
 * timers debounce sync and notification checks, and the _isSyncing flag plus a five-second
 * throttle stop syncs from overlapping.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using AttendMobile.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;

namespace AttendMobile;


public class WebService
{
	/// <summary>
	/// Created on first use by the HttpClient property and then reused for every request from this
	/// instance, so headers set on it carry over between calls.
	/// </summary>
	private HttpClient _httpClient;
	private HttpClient HttpClient
	{
		get {
			if (_httpClient == null)
			{
				_httpClient = new HttpClient();
				_httpClient.Timeout = TimeSpan.FromSeconds(25); // Only wait 25 seconds
			}
			return _httpClient;
		}
	}

	/// <summary>
	/// Start of the five-second throttle window in SyncData. The far-past initial value lets the
	/// first sync through. It is updated when a sync begins, not when it ends, so a failed attempt
	/// also holds off the next one.
	/// </summary>
	private DateTime _localLastSync = DateTime.Parse("2020-01-01");

	/// <summary>
	/// Set when the server reports the device was reset. Nothing in this class clears it, so for
	/// the life of this instance every later sync that brings new server data also refetches core
	/// data.
	/// </summary>
	private bool forceCoreGet = false;


    private readonly string _baseAddress;
	private readonly string _url;
    /// <summary>
    /// True from the moment SyncData passes its guards until it finishes. Each exit path inside
    /// SyncData's try and catch resets it, so a later call can run.
    /// </summary>
    private bool _isSyncing;

	public WebService()
	{
		// The server address is read only here; because the fields are readonly, a later change in
		// AppState does not reach an existing instance.
		_baseAddress = AppState.GetServerUrl();
        // Each action name is appended to this prefix, so the action Sync5 goes to the server
        // address followed by /api/ApiMobile/Sync5.
        _url = _baseAddress + "/api/ApiMobile/";
		_isSyncing = false;
    }

	public string ApiUrl {
		get { return _url; }
	}

    public string ServerUrl
    {
        get { return _baseAddress; }
    }

	public string BaseAddress()
	{
		return _baseAddress;
	}

    public void ReoladMainTabs()
    {
        // Page reloads touch UI, so they are queued on the main thread. The loop covers slots 0
        // through 4, and the null-conditional call skips slots that hold no page.
        MainThread.BeginInvokeOnMainThread(() => {
            for (int i=0; i<5; i++)
            {
                AppState.attendContentPages[i]?.Reload();
            }
        });
    }

	public void ShowWsErrorInUi(string message)
	{
        // Hard cast: it throws if the current shell is not an AppShell, and the next call fails if
        // there is no current shell.
        var shell = (AppShell)Shell.Current;
        shell.ShowWsError(message);
    }

    /// <summary>
    /// Pending one-shot timer for the delayed-notification check; non-null means a check is already
    /// scheduled.
    /// </summary>
    IDispatcherTimer? timerNotif = null;

    public void DoNotifcationTimer()
    {
        // Calls made while a check is pending are ignored. A burst of calls therefore yields one
        // check, five seconds after the first call of the burst.
        if (timerNotif != null) return;

        // The timer comes from the application's dispatcher, so its Tick handler runs on that
        // dispatcher's thread.
        timerNotif = Application.Current.Dispatcher.CreateTimer();
        timerNotif.Interval = TimeSpan.FromSeconds(5);
        timerNotif.Tick += TimerNotif_Tick;
        timerNotif.Start();
    }

    private void TimerNotif_Tick(object? sender, EventArgs e)
    {
        // Stopping and clearing before the check turns the repeating dispatcher timer into a
        // one-shot, and lets the next DoNotifcationTimer call schedule a fresh one.
        timerNotif?.Stop();
        timerNotif = null;
        AppState.CheckForDelayedNotifcation();
    }

    /// <summary>
    /// Same one-shot debounce as the notification timer, but with a four-second delay and ending in
    /// a forced sync.
    /// </summary>
    IDispatcherTimer? timer = null;
    public void DoSyncTimer()
    {
        if (timer != null) return;

        timer = Application.Current.Dispatcher.CreateTimer();
        timer.Interval = TimeSpan.FromSeconds(4);
        timer.Tick += SyncTimer_Tick;
        timer.Start();
    }

    private void SyncTimer_Tick(object? sender, EventArgs e)
    {
        timer?.Stop();
        timer = null;
        // Not awaited. The forced flag only skips the NewDataForSync check; the token, busy,
        // online and five-second guards in SyncData still apply.
        SyncData(true);
    }

    public async Task<WsResponse> SetFcmToken(string firebaseToken)
    {
        ShowWsErrorInUi("DO NOT USE THIS");
        string action = $"SetFcmToken/{AppState.AppDeviceId}/{firebaseToken}";
        // Sent with auth. If no token is held, WebApiRequestWCt returns a synthetic 401 without
        // contacting the server, and that ends in the failure result below; other failures throw
        // instead.
        var response = await WebApiRequestWCt(HttpMethod.Get, action);

        if (response.IsSuccessStatusCode)
        {
            WsResponse? result = JsonSerializer.Deserialize<WsResponse>(await response.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            // Deserialize returns null when the body is the JSON literal null, and that case also
            // falls through to the fixed failure response.
            if (null != result) return result;
        }
        return new WsResponse { success = false, errorMessage = "Not Successful" };

    }


    public async Task<SendVisualScheduleResponse> SendVisualSchedule()
    {
        // The body identifies the user, their email and the child currently selected in AppState.
        var jsonContent = JsonContent.Create(new SendVisualSchedule { userId = AppState.UserId, email = AppState.UserEmail, childId = AppState.SelectedChildId });

        SendVisualScheduleResponse response = null;

        // Sent without the bearer token. WebApiRequestWCt already throws on any non-success
        // status, so here and in the similar methods below the "Server error" branch runs only for
        // its synthetic 401. That reply happens only when auth is requested and no token is held.
        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "SendVisualScheduleAsync", jsonContent, false);

        if (httpResponse.IsSuccessStatusCode)
        {
            response = JsonSerializer.Deserialize<SendVisualScheduleResponse>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        // Can be null if the server replied with the JSON literal null.
        return response;
    }

    public async Task<WebApiResponse> EmailSupport(MessageCreate2 message)
    {
        var jsonContent = JsonContent.Create(message);


        WebApiResponse response = null;

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "EmailSupport", jsonContent, false);

        if (httpResponse.IsSuccessStatusCode)
        {
            response = JsonSerializer.Deserialize<WebApiResponse>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        return response;
    }

    public async Task<WebApiResponse> SendDeleteAccountRequest(DeleteAccountRequest message)
    {
        var jsonContent = JsonContent.Create(message);
        WebApiResponse response = null;

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "DeleteAccountRequest", jsonContent, false);

        if (httpResponse.IsSuccessStatusCode)
        {
            response = JsonSerializer.Deserialize<WebApiResponse>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        return response;
    }


    public async Task<SendMessageCallbackRes> SendUserMessage(MessageCreate2 message)
    {
        var jsonContent = JsonContent.Create(message);

        SendMessageCallbackRes sendMessageCallbackRes = null;

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "SendUserMessage", jsonContent, false);

        if (httpResponse.IsSuccessStatusCode)
        {
            // The server echoes the stored message back; that copy is what gets cached locally.
            UserMessage? userMessage = JsonSerializer.Deserialize<UserMessage>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            if (userMessage != null)
            {
                // Marked SYNC_GOOD before insert so the local copy carries the already-synced
                // status rather than a pending one.
                userMessage.syncStatus = Constants.SYNC_GOOD;
                App.Repo.UserMessageInsert(userMessage);
            }
            // sent is true whenever the request succeeded, even if the body held no message and
            // userMessage is null.
            sendMessageCallbackRes = new SendMessageCallbackRes { sent = true, userMessage = userMessage };
        }
        else
        {
            throw new Exception("Server error");
        }
        return sendMessageCallbackRes;
    }

    public async Task ClearSyncOnServer()
    {
        // Asks the server to clear this device's sync state. The reply is ignored, but request
        // failures still throw from WebApiRequestWCt; SyncData calls this after a device reset.
        string action = $"ClearSync/{AppState.AppDeviceId}";
        await WebApiRequestWCt(HttpMethod.Get, action);
	}

    public async Task<WebApiResponse> TestSqlError(int userId)
    {
        // The bare integer is the whole JSON body, not a field of an object.
        var jsonContent = JsonContent.Create(userId);
        WebApiResponse response = null;


        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "TEST_SqlError", jsonContent);

        if (httpResponse.IsSuccessStatusCode)
        {
            response = JsonSerializer.Deserialize<WebApiResponse>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        return response;
    }

    public async Task<CodeInfoResponse> GetCodeInfo(string code)
    {
        // The code is sent as a JSON string literal rather than wrapped in an object;
        // SendPasswordReset and ValidateEmail send the email the same way.
        var jsonContent = JsonContent.Create(code);

        CodeInfoResponse response = null;

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "GetCodeInfo", jsonContent, false);

        if (httpResponse.IsSuccessStatusCode)
        {
            response = JsonSerializer.Deserialize<CodeInfoResponse>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        return response;
    }

    public async Task<WebApiResponse> SetUserLanguage(string lang)
    {
        var postData = new SetUserLanguage { userId = AppState.UserId, language = lang };
        var jsonContent = JsonContent.Create(postData);

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "SetUserLanguage", jsonContent);

        if (httpResponse.IsSuccessStatusCode)
        {
            // The local language changes only after the server accepts it; the reply body is not
            // read.
            AppState.Lang = lang;
            return new WebApiResponse { success = true };
        }
        else
        {
            throw new Exception("Server error");
        }
    }


    public async Task<ValidatePasswordResponse> SendPasswordReset(string email)
    {
        var jsonContent = JsonContent.Create(email);

        ValidatePasswordResponse response = null;

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "SendPasswordResetAsync", jsonContent, false);

        if (httpResponse.IsSuccessStatusCode)
        {
            response = JsonSerializer.Deserialize<ValidatePasswordResponse>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        return response;
    }

    public async Task<ValidatePasswordResponse> ValidateEmail(string email)
    {
        var jsonContent = JsonContent.Create(email);

        ValidatePasswordResponse response = null;

        // Unlike the other password-flow calls, this one uses the bearer token. With no token
        // held, it gets the synthetic 401 and throws "Server error".
        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "ValidateEmail", jsonContent);

        if (httpResponse.IsSuccessStatusCode)
        {
            response = JsonSerializer.Deserialize<ValidatePasswordResponse>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        return response;
    }

    public async Task<ValidatePasswordResponse> ValidatePasswordForLang(string password)
    {
        // The password is checked against the rules for the language currently held in AppState.
        var jsonContent = JsonContent.Create(new ValidatePassword { password = password, lang = AppState.Lang });

        ValidatePasswordResponse response = null;

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "ValidatePasswordForLang", jsonContent, false);

        if (httpResponse.IsSuccessStatusCode)
        {
            response = JsonSerializer.Deserialize<ValidatePasswordResponse>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        return response;
    }


    public async Task<ValidatePasswordResponse> SetPassword(PasswordSet passwordSet)
    {
        var jsonContent = JsonContent.Create(passwordSet);

        ValidatePasswordResponse response = null;

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "SetPassword", jsonContent, false);

        if (httpResponse.IsSuccessStatusCode)
        {
            response = JsonSerializer.Deserialize<ValidatePasswordResponse>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        return response;
    }


    public async Task<CaregiverInviteResponse> CaregiverInviteSend(CaregiverInviteData caregiverInvite)
    {
        var jsonContent = JsonContent.Create(caregiverInvite);

        CaregiverInviteResponse response = null;

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "CaregiverInviteSend", jsonContent);

        if (httpResponse.IsSuccessStatusCode)
        {
            response = JsonSerializer.Deserialize<CaregiverInviteResponse>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        return response;
    }

    public async Task<WebApiResponse> ParticipantInviteReSend(int caregiverInviteId)
    {
        // The invite id alone forms the JSON body, and DeleteCaregiverInvite sends its id the same
        // way.
        var jsonContent = JsonContent.Create(caregiverInviteId);

        WebApiResponse response = null;

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "ParticipantInviteReSend", jsonContent);

        if (httpResponse.IsSuccessStatusCode)
        {
            response = JsonSerializer.Deserialize<WebApiResponse>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        return response;
    }

    public async Task<WebApiResponse> DeleteCaregiverInvite(int caregiverInviteId)
    {
        var jsonContent = JsonContent.Create(caregiverInviteId);

        WebApiResponse response = null;

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "DeleteCaregiverInvite", jsonContent);

        if (httpResponse.IsSuccessStatusCode)
        {
            response = JsonSerializer.Deserialize<WebApiResponse>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        return response;
    }

    public async Task<WebApiResponse> DeleteCaregiver(Caregiver caregiver)
    {
        var jsonContent = JsonContent.Create(caregiver);

        WebApiResponse response = null;

        // The whole Caregiver object is posted to the DeleteCaregiver2 action.
        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "DeleteCaregiver2", jsonContent);

        if (httpResponse.IsSuccessStatusCode)
        {
            response = JsonSerializer.Deserialize<WebApiResponse>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        return response;
    }

    public async Task<WebApiResponse> SaveCaregiver(CaregiverData caregiverData)
    {
        var jsonContent = JsonContent.Create(caregiverData);

        WebApiResponse response = null;

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "SaveCaregiver", jsonContent);


        if (httpResponse.IsSuccessStatusCode)
        {
            response = JsonSerializer.Deserialize<WebApiResponse>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        return response;
    }

    public async Task<ValidatePasswordResponse> ProfileSave(Profile profile)
    {
        var jsonContent = JsonContent.Create(profile);

        ValidatePasswordResponse response = null;

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "ProfileSave", jsonContent);

        if (httpResponse.IsSuccessStatusCode)
        {
            // The profile save reply uses the same response type as the password calls.
            response = JsonSerializer.Deserialize<ValidatePasswordResponse>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        return response;
    }

    public async Task<UserMessage> UserMessagesMarkViewed(int userId, int forUserId)
    {
        UserMessage result = null;

        // A GET with both ids in the path and no body; the reply is one UserMessage and is not
        // cached locally.
        var httpResponse = await WebApiRequestWCt(HttpMethod.Get, $"UserMessagesMarkViewed/{userId}/{forUserId}", null, false);

        if (httpResponse.IsSuccessStatusCode)
        {
            result = JsonSerializer.Deserialize<UserMessage>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        return result;
    }

    public async Task<UserMessage?> UserMessageGet(int userId, Guid messageId)
    {
        UserMessage? result = null;

        // The Guid goes into the path in its default hyphenated text form.
        var httpResponse = await WebApiRequestWCt(HttpMethod.Get, $"UserMessageGet/{userId}/{messageId}", null, false);

        if (httpResponse.IsSuccessStatusCode)
        {
            result = JsonSerializer.Deserialize<UserMessage>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            if (result != null)
            {
                // Cached locally with SYNC_GOOD status, in the same way as messages returned by
                // SendUserMessage.
                result.syncStatus = Constants.SYNC_GOOD;
                App.Repo.UserMessageInsert(result);
            }
        }
        else
        {
            throw new Exception("Server error");
        }
        return result;
    }

    public async Task<List<UserMessage>> UserMessagesGetUnread(int forUserId)
    {
        // userId comes from AppState and forUserId from the caller; the body names both.
        var postData = new MessagesSinceRequest { userId = AppState.UserId, forUserId = forUserId };
        var jsonContent = JsonContent.Create(postData);

        List<UserMessage>? result = null;

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "UserMessagesGetUnread", jsonContent);

        if (httpResponse.IsSuccessStatusCode)
        {
            result = JsonSerializer.Deserialize<List<UserMessage>>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            if (result != null)
            {
                // Each message is stamped and stored in turn, and every insert is awaited before
                // the next one starts.
                foreach (var msg in result)
                {
                    msg.syncStatus = Constants.SYNC_GOOD;
                    await App.Repo.UserMessageInsert(msg);
                }
            }
        }
        else
        {
            throw new Exception("Server error");
        }
        // Null if the body was the JSON literal null; an empty list stays empty and stores
        // nothing.
        return result;
    }



	public async Task<bool> CheckForDataOnServer()
	{
		// When offline it returns false without a request. Request failures are not caught here
		// and reach the caller as exceptions.
		if (!AppState.IsOnline) return false;

		var postData = new SyncDataOnServer{appDeviceId = AppState.AppDeviceId, utcOffset = AppState.UtcOffset,};
		var jsonContent = JsonContent.Create(postData);

		SyncDataOnServerResponse? sdr = null;

		var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "SyncCheckDataOnServer",jsonContent);

		if (httpResponse.IsSuccessStatusCode)
		{
			var rxData = await httpResponse.Content.ReadAsStringAsync();
			sdr = JsonSerializer.Deserialize<SyncDataOnServerResponse>(rxData, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
		}
		// A null reply counts as no data available.
		return sdr != null && sdr.dataAvailable;
		}


    public async Task SyncData(bool ForceSync = false)
    {
        AbConsole.Log("SYNC", $"SyncData( {ForceSync} ) Called");

        // The guards run in this order and each one returns silently: no token, a sync already
        // running, offline, nothing new locally unless forced, or less than five seconds since the
        // last start. For example, a start at second 0 followed by a call at second 3 gives 3,
        // under 5, so that call returns.
        if(AppState.AuthToken == "") return;
        if (_isSyncing) return;
        if (!AppState.IsOnline) return;
        if (!ForceSync && !App.Repo.NewDataForSync) return;
        if ((DateTime.Now - _localLastSync).TotalSeconds < 5) return;

        // Both are set before the first await, so a second call that arrives during the upload
        // sees _isSyncing and returns.
        _localLastSync = DateTime.Now;
        _isSyncing = true;

        try
        {
            // Gathers every pending row type from the repository into one upload, one awaited
            // query after another. LastSyncedDateTime tells the server the sync time the device
            // recorded from its last accepted reply.
            var data = new SyncData5
            {
                newDataFromDevice = App.Repo.NewDataForSync,
                parentId = AppState.UserId,
                language = AppState.Lang,
                utcOffset = AppState.UtcOffset,
                configId = AppState.ConfigId,
                appDeviceId = AppState.AppDeviceId,
                appBuild = AppState.BuildVersion,
                LastSyncedDateTime = AppState.LastSynced,
                parent = await App.Repo.ParentToSyncGet(),
                children = await App.Repo.ChildrenToSyncGet(),
                childBehaviors = await App.Repo.ChildBehaviorsToSyncGet(),
                childReinforcers = await App.Repo.ChildReinforcersToSyncGet(),
                childReinforcerUsages = await App.Repo.ChildReinforcerUsagesToSyncGet(),
                childStrategies = await App.Repo.ChildStrategiesToSyncGet(),
                incidents = await App.Repo.IncidentsToSyncGet(),
                incidentMedias = await App.Repo.IncidentMediasToSyncGet(),
                checkIns = await App.Repo.CheckInsToSyncGet(),
                checkInRoutines = await App.Repo.CheckInRoutinesToSyncGet(),
                checkInStrategies = await App.Repo.CheckInStrategiesToSyncGet(),
                checkInTechniques = await App.Repo.CheckInTechniquesToSyncGet(),
                checkInTechniqueBehaviors = await App.Repo.CheckInTechniqueBehaviorsToSyncGet(),
                childTokenLedgers = await App.Repo.ChildTokenLedgersToSyncGet(),
                routines = await App.Repo.RoutinesToSyncGet(),
                activities = await App.Repo.ActivitiesToSyncGet(),
                parentLessons = await App.Repo.ParentLessonsToSyncGet(),
                parentLessonBookmarks = await App.Repo.ParentLessonBookmarkToSyncGet(),
                parentLessonStates = await App.Repo.ParentLessonStatesToSyncGet(),
                parentLessonQuizResults = await App.Repo.ParentLessonQuizResultsToSyncGet(),
                parentLessonQuizQuestions = await App.Repo.ParentLessonQuizQuestionsToSyncGet(),
                parentFeatures = await App.Repo.ParentFeaturesToSyncGet(),
                parentFollowUps = await App.Repo.ParentFollowUpsToSyncGet(),
                notifications = await App.Repo.NotificationsToSyncGet(),
                userMessages = await App.Repo.UserMessagesToSyncGet(),
                parentClinicians = await App.Repo.ParentCliniciansToSyncGet(),
				userMedias = await App.Repo.UserMediasToSyncGet(),
				fcts = await App.Repo.FctsToSyncGet(),
				fctSessions = await App.Repo.FctSessionsToSyncGet(),
				fctSessionDetails = await App.Repo.FctSessionDetailsToSyncGet(),

				tss = await App.Repo.TssToSyncGet(),
				tsSteps = await App.Repo.TsStepsToSyncGet(),
				tsSessions = await App.Repo.TsSessionsToSyncGet(),
				tsSessionSteps = await App.Repo.TsSessionStepsToSyncGet(),
				childLists = await App.Repo.ChildListsToSyncGet(),
				childListItems = await App.Repo.ChildListItemsToSyncGet(),
				tcBehaviorContracts = await App.Repo.TcBehaviorContractsToSyncGet(),
				tcBehaviorContractSessions = await App.Repo.TcBehaviorContractSessionsToSyncGet(),
				tcCaregiverCheckIns = await App.Repo.TcCaregiverCheckInsToSyncGet(),
				tcEarns = await App.Repo.TcEarnsToSyncGet(),
				tcPowerStruggles = await App.Repo.TcPowerStrugglesToSyncGet(),
				tcYouthCheckIns = await App.Repo.TcYouthCheckInsToSyncGet(),


			};

            var jsonContent = JsonContent.Create(data);

            AbConsole.Log("SYNC", "Calling Sync5");
            // Sent with auth. A timeout or non-success status throws, and the catch at the end of
            // this method handles it.
            var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "Sync5", jsonContent);


            if (httpResponse.IsSuccessStatusCode)
            {
                var rxData = await httpResponse.Content.ReadAsStringAsync();
                var res = JsonSerializer.Deserialize<SyncDataResponse5>(rxData, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                if (res == null)
                {
                    _isSyncing = false;
                    // Not awaited; SendDebugLogToServer catches its own errors, so logging cannot
                    // break this path.
                    App.WebService.SendDebugLogToServer("Invalid Sync Response from server");
                    ShowWsErrorInUi("Invalid Sync Response from server");
                    return;
                }

                if (res.isError)
                {
                    _isSyncing = false;
                    App.WebService.SendDebugLogToServer(res.errorMessage);
                    ShowWsErrorInUi(res.errorMessage);
                    return;
                }

                // These four status checks run in this order, and each one stops the sync before
                // LastSynced is updated and before NewDataForSync is cleared. Local pending data
                // is therefore kept for a later attempt.
                if (!res.systemSettings.deviceActive)
                {
                    _isSyncing = false;
                    await ((AppShell)Shell.Current).HandleDeviceNotActive();
                    return;
                }
                if (res.systemSettings.newMobileAppNeeded)
                {
                    _isSyncing = false;
                    await ((AppShell)Shell.Current).HandleNewAppNeeded();
                    return;
                }
                if (!res.serverData.participantActive)
                {
                    _isSyncing = false;
                    await ((AppShell)Shell.Current).HandleDeviceNotActive();
                    return;
                }
                if (res.serverData.licenseExpired)
                {
                    _isSyncing = false;
                    await ((AppShell)Shell.Current).HandleLicenseExpired();
                    return;
                }

                // Reached only when the server accepted the upload. It records the server's sync
                // time, clears the local pending flag and lets the repository mark the sent rows
                // complete.
                AppState.LastSynced = res.LastSyncedDateTime;
                App.Repo.NewDataForSync = false;
                await App.Repo.SyncSendComplete();


                // This upload has already been sent, so rows marked here go out with a later sync.
                if (res.systemSettings.resendAllData)
                {
                    await App.Repo.MarkAllDataForResend();
                }

                if (res.newDataFromServer)
                {
                    // On reset, the reload flags for all five main tabs are cleared, the local
                    // repository is wiped and the server's sync state for this device is cleared.
                    // forceCoreGet then makes the core-data fetch below run, now and on later
                    // syncs.
                    if (res.systemSettings.deviceIsReset)
                    {
                        forceCoreGet = true;
                        AppState.attendMainPagesNeedReload[AppState.TAB_LEARN] = false;
                        AppState.attendMainPagesNeedReload[AppState.TAB_PLAN] = false;
                        AppState.attendMainPagesNeedReload[AppState.TAB_ATTEND] = false;
                        AppState.attendMainPagesNeedReload[AppState.TAB_TRACK] = false;
                        AppState.attendMainPagesNeedReload[AppState.TAB_CONNECT] = false;

                        await App.Repo.ResetRepo();

                        await ClearSyncOnServer();
                    }

                    // A language change refetches core data in the new language and zeroes
                    // MobileUiVersion, so the next sync reporting any positive UI version
                    // downloads the UI again. It returns at once, so this reply's serverData is
                    // not applied and DownloadContent is skipped.
                    if (res.serverData.language != AppState.Lang)
                    {
                        AppState.Lang = res.serverData.language;
                        await getCoreDataAsync(AppState.UserId, AppState.Lang);
                        AppState.MobileUiVersion = 0;
                        _isSyncing = false;
                        return;
                    }
                    // A newCore flag from the server or a set forceCoreGet triggers the core-data
                    // download; with both false, existing core data is kept.
                    if (res.systemSettings.newCore || forceCoreGet)
                    {
                        await getCoreDataAsync(AppState.UserId, AppState.Lang);
                    }
                    // For example, a server version of 7 against a local 6 starts a UI download,
                    // while 7 against 7 does not.
                    if (res.systemSettings.mobileUiVersion > AppState.MobileUiVersion)
                    {
                        var shell = (AppShell)Shell.Current;
                        shell.DownloadUpdatedUi();
                    }

                    // Applies the server's rows to the repository; the main tabs are refreshed
                    // only when that call reports true.
                    if (await App.Repo.SyncServerData(res.serverData))
                    {
                        int userMessageCount = res.serverData.userMessages.Count;
                        var shell = (AppShell)Shell.Current;

                        shell.UpdateMainTabsData();
                    }
                }
            }
            else
            {
                // Reached only for the synthetic 401 from WebApiRequestWCt, since every other
                // failure throws.
                AbConsole.Log("SYNC", "Not VALID SYNC");
            }
            _isSyncing = false;

            // Runs after any completed reply, including one with no new server data, when a
            // content download is flagged or the sync was forced.
            if (AppState.DownLoadContent || ForceSync)
            {
                var shell = (AppShell)Shell.Current;
                shell.DownloadContent();
            }

        }
        catch (Exception ex)
        {
            // Any exception, including the wrapped timeout message, ends the sync quietly: the
            // flag is reset and the message goes to the server log, not to the UI.
            _isSyncing = false;
            App.WebService.SendDebugLogToServer("SYNC EXCEPTION: " + ex.Message);
        }
    }

    /// <summary>
    /// Downloads core data for a parent in one language and hands it to the repository. It is
    /// called only from SyncData, whose catch receives any failure from here.
    /// </summary>
    private async Task getCoreDataAsync(int parentId, string language)
    {
        string action = $"CoreDataGet4/{parentId}/{language}";

        // A POST with the parameters in the path, no body and no bearer token.
        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, action, null, false);

        if (httpResponse.IsSuccessStatusCode)
        {
            // coreData can be null for a JSON null body and is passed on to the repository as it
            // is.
            var coreData = JsonSerializer.Deserialize<CoreDataResponse4>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            await App.Repo.SetCoreData(coreData);
        }
    }

    public async Task SendDemoNotifcation(int id, string fcmToken)
    {
        var jsonContent = JsonContent.Create(new SendDemoNotifcation { id = id, fcmToken = fcmToken });

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "SendDemoNotifcation", jsonContent);

        if (!httpResponse.IsSuccessStatusCode)
        {
            throw new Exception("Server error");
        }
    }

    public async Task<List<NotificationSchedule>> NotifctionForDemoGet()
    {
        // The bare user id from AppState is the whole JSON body.
        var jsonContent = JsonContent.Create(AppState.UserId);

        List<NotificationSchedule>? response = null;

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "GetNotifctionForDemo", jsonContent);

        if (httpResponse.IsSuccessStatusCode)
        {
            response = JsonSerializer.Deserialize<List<NotificationSchedule>>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new Exception("Server error");
        }
        return response;
    }

    public async Task SendDebugLogToServer(string message)
    {
        // Every exception is swallowed, so this logger, which SyncData calls from its error paths
        // without awaiting, never throws back at its caller.
        try
        {

            var scriptError = new ScriptError
            {
                userId = AppState.UserId,
                appDeviceId = AppState.AppDeviceId,
                errorMessage = message,
                appBuild = AppState.BuildVersion,
                mobileUiVersion = AppState.MobileUiVersion
            };

            var jsonContent = JsonContent.Create(scriptError);

            await WebApiRequestWCt(HttpMethod.Post, "SendDebugLogToServer", jsonContent, false);
        }
        catch { 
        }
    }

    public async Task<AuthResults> Authenticate(string username, string password)
    {
        // Sent without a bearer token; the device id, platform name and app build travel with the
        // credentials.
        var jsonContent = JsonContent.Create(new AuthUserRequest { UserName = username, Password = password ,
            AppDeviceId = AppState.AppDeviceId, platform = DeviceInfo.Platform.ToString(), appBuild = AppState.BuildVersion });

        AuthResults? response = null;

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "AuthenticateUser5", jsonContent,false);
        
        if (httpResponse.IsSuccessStatusCode)
        {
           response = JsonSerializer.Deserialize<AuthResults>(await httpResponse.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }
        else
        {
            throw new  Exception("Server error");
        }
        return response;

    }

    public async Task<RegisterWithCodeResponse> RegisterWithCodeAndActivate(RegisterWithCodeActivate registerWithCode)
    {
        var jsonContent = JsonContent.Create(registerWithCode);

        RegisterWithCodeResponse? response = null;

        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "RegisterWithCodeAndActivate", jsonContent, false);

        if (httpResponse.IsSuccessStatusCode)
        {
			// The whole reply body is read as a bare integer id; a non-numeric body makes
			// int.Parse throw FormatException, which reaches the caller.
			int id = int.Parse(await httpResponse.Content.ReadAsStringAsync());


			response = new RegisterWithCodeResponse { registerValid = true, registerId = id };
        }
        else
        {
            throw new Exception("Server error");
        }
        return response;

    }

    

    public async Task<WebApiResponse> RegisterDevice(string firebaseToken)
    {
        // With no user there is nothing to register, so it returns a failure result without
        // sending a request.
        if (AppState.UserId == 0) return new WebApiResponse { success = false, errorMessage = "User Id is 0" };

        string[] versionSplit = AppInfo.VersionString.Split('.');
        string appVersion = $"{versionSplit[0]}.{versionSplit[1]}.{versionSplit[2]}";

      
        var registerData = new RegisterDevice5
        {
            AppDeviceId = AppState.AppDeviceId,
            Device = DeviceInfo.Model,
            Manufacturer = DeviceInfo.Manufacturer,
            DeviceName = DeviceInfo.Name,
            Version = DeviceInfo.VersionString,
            Platform = DeviceInfo.Platform.ToString(),
            Idiom = DeviceInfo.Idiom.ToString(),
            DeviceType = DeviceInfo.DeviceType.ToString(),
            AppVersion = appVersion,
            AppBuild = AppState.BuildVersion,
            UserId = AppState.UserId,
            FcmToken = firebaseToken
        };


        AbConsole.Log("REGISTER", "Registering Device");

        var jsonContent = JsonContent.Create(registerData);
        var httpResponse = await WebApiRequestWCt(HttpMethod.Post, "RegisterDevice5", jsonContent, false);

        if (httpResponse.IsSuccessStatusCode)
        {
            // The registered flag is set only after the server accepts the registration.
            AppState.DeviceRegistered = true;
            return new WebApiResponse { success = true };

        }
        else
        {
            var responseText = await httpResponse.Content.ReadAsStringAsync();
            throw new Exception($"Error {responseText}");
        }
    }

  
    /// <summary>
    /// Single send path for every call in this class. It returns the response for a 2xx status or
    /// the synthetic 401, and otherwise throws a plain Exception: a fixed "did not respond" text
    /// for cancellation or timeout, and the original message for anything else.
    /// </summary>
    private async Task<HttpResponseMessage> WebApiRequestWCt(HttpMethod httpMethod, string action, HttpContent content = null, bool useAuth = true)
    {
        try
        {
            // A fresh token source for each call cancels after Constants.CTS_SHORT seconds. The
            // shared client's 25-second Timeout also applies, so whichever limit is shorter ends
            // the request.
            using (CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(Constants.CTS_SHORT)))
            {
                // With auth requested but no token, it returns a synthetic 401 without contacting
                // the server and without throwing. Callers that check IsSuccessStatusCode treat
                // that as failure.
                if (useAuth && AppState.AuthToken == "") return new HttpResponseMessage(HttpStatusCode.Unauthorized);

                string endPointUrl = _url + action;
                if (useAuth)
                {
                    AuthenticationHeaderValue authentication = new AuthenticationHeaderValue("Bearer", AppState.AuthToken);
                    // The header is set on the shared client, not on this request, so it stays on
                    // later requests, including those sent with useAuth false, until the next
                    // authenticated call replaces it.
                    HttpClient.DefaultRequestHeaders.Authorization = authentication;
                }

                HttpRequestMessage req = new HttpRequestMessage(httpMethod, endPointUrl);
                if (content != null)
                {
                    req.Content = content;
                }

                var response = await HttpClient.SendAsync(req, cts.Token);
                // Any non-2xx status throws HttpRequestException here, and the general catch
                // rewraps it. Callers therefore only ever receive a 2xx response or the synthetic
                // 401.
                response.EnsureSuccessStatusCode();
                return response;
            }
        }
        catch (OperationCanceledException) // <- this is just a TaskCanceledException
        {
            throw new Exception("Server did not respond.  Please try again in a few minutes.");
        }
        catch (Exception ex)
        {
            // Rewraps with only the message text, so callers get a plain Exception without the
            // original type or inner exception.
            throw new Exception(ex.Message);
        }
    }

}
