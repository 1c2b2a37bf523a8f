/*
 * Runs a follow-up flow for one child inside a web view. It asks the repository for the next child
 * due a follow-up, makes that child the selected child and loads the HTML view for its follow-up
 * rule. The web page calls back through MobileHook. Get handlers answer by serializing a
 * FollowUpData built from repository reads into a dataLoadedJson call. Save handlers write the
 * posted data and then call mcFuDone, which ends the flow or, through continueSetup, steps to the
 * next rule's view until none is left. Ending clears the child's follow-up, flags the main tabs to
 * reload and hands the earlier selected child back to the shell.
 */
using AttendMobile.Models;
using System.Text.Json;
using System.Threading.Tasks;
using static AttendMobile.AbConsole;

namespace AttendMobile;
public class FollowUpMcPage : AttendContentPage
{
    /// <summary>
    /// Selected child id from before the flow started. It is captured before setupFollowUpAsync
    /// replaces AppState.SelectedChildId, and it is passed back to the shell on exit.
    /// </summary>
    private int _currentChildId;
    /// <summary>
    /// Id of the child being followed up. continueSetup uses it to record a rule, and the exit path
    /// uses it to clear the follow-up.
    /// </summary>
    private int _childId;
    private Child _child;
    /// <summary>
    /// Follow-up rule currently on screen. It starts as the child's followUpRule, and continueSetup
    /// both saves it and uses it as the point to ask for the next rule.
    /// </summary>
    private int _followUpId;
    /// <summary>
    /// Picks the mode. When true, the one stored view is shown and the first done exits; when
    /// false, the flow walks the rule chain through continueSetup.
    /// </summary>
    private bool _childIsSetup;
    /// <summary>
    /// Set when BehaviorEditPage is pushed, so OnAppearing refreshes the web page on return.
    /// UpdateChildBehaviors clears it once the behavior has been sent.
    /// </summary>
    private bool updateBehaviors = false;
    /// <summary>
    /// Value given to loadHtml for the current rule. It is replaced each time continueSetup
    /// advances.
    /// </summary>
    private string _addChildFollowUpView = "";
    /// <summary>
    /// isAddBehavior and addingBehaviorId record which behavior went to BehaviorEditPage and
    /// whether it is new; UpdateChildBehaviors reads both back.
    /// </summary>
    private bool isAddBehavior = false;
    private Guid addingBehaviorId;
    /// <summary>
    /// Title view label; setupFollowUpAsync sets its text to the followed-up child's first name.
    /// </summary>
    private Label _titeLabel;

    public FollowUpMcPage() : base(false)
    {
        _titeLabel = new Label()
        {
            Text = "",
            BackgroundColor = Colors.White,
            FontAttributes = FontAttributes.Bold,
        };
        NavigationPage.SetTitleView(this, _titeLabel);
    }

    /// <summary>
    /// Returning true marks the back press as handled, so it does nothing. The page is left only
    /// through the exit in clearChildFuAndSetOrignalChildSelectedAndExit.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        return true;
    }

    /// <summary>
    /// Loads the child due a follow-up and makes it the selected child. Only an already set-up
    /// child gets its view value fetched here; otherwise the view comes from continueSetup.
    /// </summary>
    async Task setupFollowUpAsync()
    {
        // This has to run before SelectedChildId is overwritten below, or the original selection
        // is lost.
        _currentChildId = AppState.SelectedChildId;

        _child = await App.Repo.GetNextFollowUpChild();
        _childId = _child.id;
        _followUpId = _child.followUpRule;
        _childIsSetup = _child.isSetup;

        // FollowUpGet is called only for a set-up child, because the other path gets its view from
        // AddChildFollowUpsForParentGetNext instead.
        if (_childIsSetup)
        {
            var followUp = await App.Repo.FollowUpGet(_followUpId);
            _addChildFollowUpView = followUp.addChildFollowUpView;
        }
        // The Get handlers use ChildGetSelected, and several save handlers read
        // AppState.SelectedChildId, so this line points them at the followed-up child.
        AppState.SelectedChildId = _childId;
        ((AppShell)Shell.Current).setTitle(_child.firstName);
        _titeLabel.Text = _child.firstName;
    }

    /// <summary>
    /// Setup runs first because both branches depend on _childIsSetup and _followUpId.
    /// </summary>
    public override async Task WebViewReady()
    {
        await setupFollowUpAsync();
        // A child that is not set up starts the chain. continueSetup records the current rule,
        // then loads the next rule's view, or exits when there is none.
        if (!_childIsSetup)
            await continueSetup();
        else
        {
            loadHtml(_addChildFollowUpView, "");
            // Stores AppState.MobileUiVersion in mobileUiLoaded after the load, the same way
            // continueSetup does.
            mobileUiLoaded = AppState.MobileUiVersion;
        }
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();
        // OnAppearing also fires on return from the BehaviorEditPage pushed by AddBehavior or
        // EditBehavior. The flag limits the refresh to that case.
        if (updateBehaviors)
            await UpdateChildBehaviors();
    }

    //MobileHook messageFromWebview
    public async override Task MobileHook(string method, object data)
    {
        // Dispatches on the method name sent from the web view; a name not listed does nothing.
        // Names ending in Get reply through dataLoadedJson, and the Save names receive the raw
        // payload object.
        switch (method)
        {
            case "getFollowUpMcData":
                DisplayAlert("TODO", "REMOVE THIS MOBILE HOOK", "OK");
                break;
            case "InfoModal":
                await Navigation.PushModalAsync(new InfoModalPage(data.ToString()));
                break;
            case "EntityDirty":
                 // Only writes a log line; no data changes.
                 Log("FU", $"EntityDirty Called?");
                break;
            case "FuChBehAllGet":
                await FuChBehAllGet();
                break;
            case "FuChBehAllRouGet":
                await FuChBehAllRouGet();
                break;
            case "FuChRouGet":
                await FuChRouGet();
                break;
            case "FuChGet":
                await FuChGet();
                break;
            case "FuChBehSchGet":
                await FuChBehSchGet();
                break;
            case "FuChBehRouGet":
                await FuChBehRouGet();
                break;
            case "FuChBehRouNotGet":
                await FuChBehRouNotGet();
                break;
            case "FuReinforcerSetupGet":
                await FuReinforcerSetupGet();
                break;
            case "FuChBehStrGet":
                await FuChBehStrGet();
                break;
            case "FuChNotTOGet":
                await FuChNotTOGet();
                break;
            case "FuChBehGet":
                await FuChBehGet();
                break;
            case "FuChildReinforcersGet":
                await FuChildReinforcersGet();
                break;
            case "FuBehaviorSave":
                await FuBehaviorSave(data);
                break;
            case "FuBehaviorsNotificationsSave":
                await FuBehaviorsNotificationsSave(data);
                break;
            case "FuScheduleSave":
                await FuScheduleSave(data);
                break;
            case "FuFctSave":
                await FuFctSave(data);
                break;
            case "FuDone":
                await mcFuDone();
                break;
            case "FuNotifcationSave":
                await FuNotifcationSave(data);
                break;
            case "FuReinforcersSave":
                await FuReinforcersSave(data);
                break;
            case "FuReinforcerSetupSave":
                await FuReinforcerSetupSave(data);
                break;
            case "FuStrategySave":
                await FuStrategySave(data);
                break;
            case "FuTsSave":
                await FuTsSave(data);
                break;
            case "FuTimeOutSave":
                await FuTimeOutSave(data);
                break;
            case "FuTokenSave":
                await FuTokenSave(data);
                break;
            case "FuTcInvSuitSave":
                await FuTcInvSuitSave(data);
                break;
            case "FuTcIncentiveEarnSave":
                await FuTcIncentiveEarnSave(data);
                break;
            case "FuTcBehContractSave":
                await FuTcBehContractSave(data);
                break;
            case "FuNotifcationDTSave":
                await FuNotifcationDTSave(data);
                break;
            case "AddBehavior":
                // The flags are set before the push, so OnAppearing on return knows to refresh and
                // whether the id belongs to a new behavior.
                updateBehaviors = true;
                isAddBehavior = true;
                addingBehaviorId = Guid.NewGuid();
                // For an add, data carries the category id as integer text, and int.Parse throws
                // on anything else. A fresh Guid becomes the new behavior's id.
                int categoryId = int.Parse(data.ToString());
                await Navigation.PushAsync(new BehaviorEditPage(addingBehaviorId, categoryId, true));
                break;
            case "EditBehavior":
                updateBehaviors = true;
                isAddBehavior = false;
                // For an edit, data is the existing behavior's Guid, and category 0 is passed
                // instead.
                addingBehaviorId = Guid.Parse(data.ToString());
                await Navigation.PushAsync(new BehaviorEditPage(addingBehaviorId, 0, false));
                break;
        }
    }

    /// <summary>
    /// Sends the child with all behaviors and their selected state. Like every Get handler, it
    /// fills only some FollowUpData properties and serializes the whole object.
    /// </summary>
    async Task FuChBehAllGet()
    {
        var child = await App.Repo.ChildGetSelected();
        var data = new FollowUpData
        {
            child = child,
            childBehaviors = await App.Repo.BehaviorsWithSelectedForChild(child.id),
        };
        var JsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(data));
        // The JSON sits between single quotes inside a JavaScript call, which is why it passes
        // through JsonUtil.SafeJson first.
        string js = "dataLoadedJson('" + JsonData + "');";
        ExecJS(js);
    }

    /// <summary>
    /// Adds active routines and a hasCheckInToday flag to the behavior list.
    /// </summary>
    async Task FuChBehAllRouGet()
    {
        var child = await App.Repo.ChildGetSelected();
        var checkInRoutines = await App.Repo.CheckInRoutinesGet(child.id, DateTime.Today);
        // True when at least one check-in routine exists for today; a count of 0 gives false.
        var isCheckInToday = checkInRoutines.Count > 0;
        var data = new FollowUpData
        {
            child = child,
            childBehaviors = await App.Repo.BehaviorsWithSelectedForChild(child.id),
            routines = await App.Repo.RoutinesGetActive(child.id, true),
            hasCheckInToday = isCheckInToday
        };
        var JsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(data));
        string js = "dataLoadedJson('" + JsonData + "');";
        ExecJS(js);
    }
    /// <summary>
    /// Child plus the routines from RoutinesGetActiveRoutines. This is a different repository call
    /// from the RoutinesGetActive(child.id, true) used by the check-in handlers.
    /// </summary>
    async Task FuChRouGet()
    {
        var child = await App.Repo.ChildGetSelected();
        var data = new FollowUpData
        {
            child = child,
            routines = await App.Repo.RoutinesGetActiveRoutines(child.id),
        };
        var JsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(data));
        string js = "dataLoadedJson('" + JsonData + "');";
        ExecJS(js);
    }

    /// <summary>
    /// Replies with only the selected child.
    /// </summary>
    async Task FuChGet()
    {
        var child = await App.Repo.ChildGetSelected();
        var data = new FollowUpData
        {
            child = child,
        };
        var JsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(data));
        string js = "dataLoadedJson('" + JsonData + "');";
        ExecJS(js);
    }

    /// <summary>
    /// Same as FuChBehAllRouGet, except behaviors come from BehaviorsSelectedForChild rather than
    /// BehaviorsWithSelectedForChild.
    /// </summary>
    async Task FuChBehSchGet()
    {
        var child = await App.Repo.ChildGetSelected();
        var checkInRoutines = await App.Repo.CheckInRoutinesGet(child.id, DateTime.Today);
        var isCheckInToday = checkInRoutines.Count > 0;
        var data = new FollowUpData
        {
            child = child,

            childBehaviors = await App.Repo.BehaviorsSelectedForChild(child.id),
            routines = await App.Repo.RoutinesGetActive(child.id, true),
            hasCheckInToday = isCheckInToday
        };
        var JsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(data));
        string js = "dataLoadedJson('" + JsonData + "');";
        ExecJS(js);
    }

    /// <summary>
    /// Child, behaviors from BehaviorsSelectedForChild, and the routines from
    /// RoutinesGetActiveRoutines.
    /// </summary>
    async Task FuChBehRouGet()
    {
        var child = await App.Repo.ChildGetSelected();
        var data = new FollowUpData
        {
            child = child,
            childBehaviors = await App.Repo.BehaviorsSelectedForChild(child.id),
            routines = await App.Repo.RoutinesGetActiveRoutines(child.id),
        };
        var JsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(data));
        string js = "dataLoadedJson('" + JsonData + "');";
        ExecJS(js);
    }

    /// <summary>
    /// Same as FuChBehRouGet with the child's notifications added.
    /// </summary>
    async Task FuChBehRouNotGet()
    {
        var child = await App.Repo.ChildGetSelected();
        var data = new FollowUpData
        {
            child = child,
            childBehaviors = await App.Repo.BehaviorsSelectedForChild(child.id),
            routines = await App.Repo.RoutinesGetActiveRoutines(child.id),
            notifications = await App.Repo.NotificationsGet(child.id),
        };
        var JsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(data));
        string js = "dataLoadedJson('" + JsonData + "');";
        ExecJS(js);
    }

    /// <summary>
    /// Same as FuChBehRouGet with the child's reinforcers added.
    /// </summary>
    async Task FuReinforcerSetupGet()
    {
        var child = await App.Repo.ChildGetSelected();
        var data = new FollowUpData
        {
            child = child,
            childBehaviors = await App.Repo.BehaviorsSelectedForChild(child.id),
            routines = await App.Repo.RoutinesGetActiveRoutines(child.id),
            childReinforcers = await App.Repo.ChildReinforcersGet(child.id),
        };
        var JsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(data));
        string js = "dataLoadedJson('" + JsonData + "');";
        ExecJS(js);
    }

    /// <summary>
    /// Child, behaviors from BehaviorsSelectedForChild, and the strategies from
    /// ChildStrategiesForChild.
    /// </summary>
    async Task FuChBehStrGet()
    {
        var child = await App.Repo.ChildGetSelected();
        var data = new FollowUpData
        {
            child = child,
            childBehaviors = await App.Repo.BehaviorsSelectedForChild(child.id),
            strategiesWithSelected = await App.Repo.ChildStrategiesForChild(child.id),
        };
        var JsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(data));
        string js = "dataLoadedJson('" + JsonData + "');";
        ExecJS(js);
    }

    /// <summary>
    /// Sends notifications and a time-out plan.
    /// </summary>
    async Task FuChNotTOGet()
    {
        var child = await App.Repo.ChildGetSelected();
        // The plan is built from the child's own timeOutLocation and timeOutMinutes, the same pair
        // FuTimeOutSave writes through TimeOutSet.
        var timeOutPlan = new TimeOutPlan()
        {
            location = child.timeOutLocation,
            minutes = child.timeOutMinutes
        };
        var data = new FollowUpData
        {
            child = child,
            notifications = await App.Repo.NotificationsGet(child.id),
            timeOutPlan = timeOutPlan
        };
        var JsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(data));
        string js = "dataLoadedJson('" + JsonData + "');";
        ExecJS(js);
    }

    /// <summary>
    /// Child plus behaviors from BehaviorsSelectedForChild.
    /// </summary>
    async Task FuChBehGet()
    {
        var child = await App.Repo.ChildGetSelected();
        var data = new FollowUpData
        {
            child = child,
            childBehaviors = await App.Repo.BehaviorsSelectedForChild(child.id),
        };
        var JsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(data));
        string js = "dataLoadedJson('" + JsonData + "');";
        ExecJS(js);
    }

    /// <summary>
    /// Child plus the child's reinforcers.
    /// </summary>
    async Task FuChildReinforcersGet()
    {
        var child = await App.Repo.ChildGetSelected();
        var data = new FollowUpData
        {
            child = child,
            childReinforcers = await App.Repo.ChildReinforcersGet(child.id)
        };
        var JsonData = JsonUtil.SafeJson(JsonSerializer.Serialize(data));
        string js = "dataLoadedJson('" + JsonData + "');";
        ExecJS(js);
    }

    /// <summary>
    /// The common last step of the save handlers that reach it. A set-up child exits after one
    /// view; otherwise the flow advances to the next rule.
    /// </summary>
    async Task mcFuDone()
    {
        if (_childIsSetup)
            await clearChildFuAndSetOrignalChildSelectedAndExit();
        else
            await continueSetup();
    }

    async Task clearChildFuAndSetOrignalChildSelectedAndExit()
    {
        // The follow-up is cleared and NewDataForSync is set before the page is popped.
        await App.Repo.ParentChildFollowUpClear(_childId);
        App.Repo.NewDataForSync = true;
        AppState.DoingFollowUp = false;

        // Flags the Plan, Attend and Track tabs to reload, since the follow-up may have changed
        // data they show.
        AppState.attendMainPagesNeedReload[AppState.TAB_PLAN] = true;
        AppState.attendMainPagesNeedReload[AppState.TAB_ATTEND] = true;
        AppState.attendMainPagesNeedReload[AppState.TAB_TRACK] = true;
        // Pops the top modal page, then passes _currentChildId, the selection from before the
        // flow, to the shell.
        await Navigation.PopModalAsync();
        ((AppShell)Shell.Current).ReturnFromFollowUpMc(_currentChildId);
    }

    /// <summary>
    /// Saves the current rule on the child, then asks for the rule after it. Example: with rule 3
    /// shown, if the repository returns rule 5, then 3 is recorded, _followUpId becomes 5 and rule
    /// 5's view loads; a null result ends the flow.
    /// </summary>
    async Task continueSetup()
    {
        await App.Repo.ParentChildSetFollowUpRule(_childId, _followUpId);
        var next = await App.Repo.AddChildFollowUpsForParentGetNext(_followUpId);
        if (next == null)
            await clearChildFuAndSetOrignalChildSelectedAndExit();
        else
        {
            _followUpId = next.id;
            _addChildFollowUpView = next.addChildFollowUpView;
            loadHtml(_addChildFollowUpView, "");
            mobileUiLoaded = AppState.MobileUiVersion;
        }
    }

    /// <summary>
    /// Same pattern in each save handler: when DeserializeMhData returns null, nothing is saved and
    /// mcFuDone is not called, so the current view stays.
    /// </summary>
    async Task FuBehaviorSave(object data)
    {
        var followUpData = DeserializeMhData<FollowUpData>(data);
        if (followUpData != null)
        {
            foreach (var cb in followUpData.childBehaviors)
            {
                await App.Repo.ChildBehaviorSetSelected(cb.id, cb.isSelected);
            }
            await mcFuDone();
        }
    }

    /// <summary>
    /// Saves the notifications first, then each behavior's selected flag, then moves on.
    /// </summary>
    async Task FuBehaviorsNotificationsSave(object data)
    {
        var followUpData = DeserializeMhData<FollowUpData>(data);
        if (followUpData != null)
        {
            foreach (var n in followUpData.notifications)
            {
                await App.Repo.NotificationSave(n);
            }
            foreach (var cb in followUpData.childBehaviors)
            {
                await App.Repo.ChildBehaviorSetSelected(cb.id, cb.isSelected);
            }
            await mcFuDone();
        }
    }

    /// <summary>
    /// Unlike the other save handlers, this one does not call mcFuDone. Saving a routine time
    /// leaves the current view on screen.
    /// </summary>
    async Task FuScheduleSave(object data)
    {
        var _routine = DeserializeMhData<Routine>(data);
        if (_routine != null)
        {
            await App.Repo.FuRoutineTimeSave(_routine);
        }
    }

    /// <summary>
    /// Builds an FCT record with a fresh id and the selected child. The communication skill is
    /// saved before the record.
    /// </summary>
    async Task FuFctSave(object data)
    {
        var d = DeserializeMhData<FollowUpData>(data);
        if (d != null)
        {
            var fctId = Guid.NewGuid();
            // When fct is null, nothing is saved, but mcFuDone still runs below.
            if (d.fct != null)
            {
                d.fct.id = fctId;
                d.fct.childId = AppState.SelectedChildId;
                d.fct.isDeleted = false;
                await App.Repo.CommunicationSkillSave(d.fct.childId, d.fct.communicationSkill);

                await App.Repo.FctSave(d.fct);

                foreach (var n in d.notifications)
                {
                    // Sets each notification's entityId to the new FCT id.
                    n.entityId = fctId;
                    await App.Repo.NotificationSave(n);
                }
            }
            await mcFuDone();
        }
    }

    /// <summary>
    /// Saves every posted notification as sent, then moves on.
    /// </summary>
    async Task FuNotifcationSave(object data)
    {
        var d = DeserializeMhData<FollowUpData>(data);
        if (d != null)
        {
            foreach (var n in d.notifications)
            {
                await App.Repo.NotificationSave(n);
            }
            await mcFuDone();
        }
    }

    async Task FuReinforcersSave(object data)
    {
        var d = DeserializeMhData<FollowUpData>(data);
        if (d != null)
        {
            foreach (var cr in d.childReinforcers)
            {
                // Each reinforcer is stamped with the selected child before it is saved.
                cr.childId = AppState.SelectedChildId;
                await App.Repo.ChildReinforcerSave(cr);
            }
            await mcFuDone();
        }
    }

    /// <summary>
    /// Saves notifications first. The reinforcer name is stored under the usage's childReinforcerId
    /// before the usage record itself.
    /// </summary>
    async Task FuReinforcerSetupSave(object data)
    {
        var d = DeserializeMhData<FollowUpData>(data);
        if (d != null)
        {
            foreach (var n in d.notifications)
            {
                await App.Repo.NotificationSave(n);
            }
            await App.Repo.ReinforcerNameSave(d.childReinforcerUsage.childReinforcerId, d.reinfocer);
            await App.Repo.ChildReinforcerUsageSave(d.childReinforcerUsage);
            await mcFuDone();
        }
    }

    async Task FuStrategySave(object data)
    {
        var d = DeserializeMhData<FollowUpData>(data);
        if (d != null)
        {
            // Every listed strategy, selected or not, becomes a new ChildStrategy marked
            // SyncStatus.New, using the child id from the payload. ChildStrategySet receives its
            // isSelected flag.
            foreach (var css in d.strategiesWithSelected)
            {
                var childStrategy = new ChildStrategy
                {
                    strategyId = css.strategyId,
                    childId = d.child.id,
                    isDeleted = false,
                    syncStatus = SyncStatus.New,
                };
                await App.Repo.ChildStrategySet(css.isSelected, childStrategy);
            }
            await mcFuDone();
        }
    }

    /// <summary>
    /// One fresh id is shared by the TS record, each step's tsId and each notification's entityId;
    /// every step also gets its own new id and SyncStatus.New.
    /// </summary>
    async Task FuTsSave(object data)
    {
        var d = DeserializeMhData<FollowUpData>(data);
        if (d != null)
        {
            var tsId = Guid.NewGuid();
            if (d.ts != null)
            {
                d.ts.id = tsId;
                d.ts.childId = AppState.SelectedChildId;
                d.ts.isDeleted = false;
                await App.Repo.TsSave(d.ts);

                foreach (var tss in d.ts.steps)
                {
                    tss.id = Guid.NewGuid();
                    tss.tsId = tsId;
                    tss.syncStatus = SyncStatus.New;
                    await App.Repo.TsStepSave(tss);
                }
                foreach (var tsn in d.notifications)
                {
                    tsn.entityId = tsId;
                    await App.Repo.NotificationSave(tsn);
                }
            }
            await mcFuDone();
        }
    }

    /// <summary>
    /// Writes the posted time-out location and minutes for the selected child, then saves the
    /// notifications.
    /// </summary>
    async Task FuTimeOutSave(object data)
    {
        var d = DeserializeMhData<FollowUpData>(data);
        if (d != null)
        {
            var childId = AppState.SelectedChildId;
            await App.Repo.TimeOutSet(childId, d.timeOutPlan.location, d.timeOutPlan.minutes);
            foreach (var n in d.notifications)
            {
                await App.Repo.NotificationSave(n);
            }
            await mcFuDone();
        }
    }

    async Task FuTokenSave(object data)
    {
        var d = DeserializeMhData<FollowUpData>(data);
        if (d != null)
        {
            var childId = AppState.SelectedChildId;
            // The whole payload goes to the repository, which decides what to store.
            await App.Repo.FuTokenSave(childId, d);
            await mcFuDone();
        }
    }

    /// <summary>
    /// From here on, the handlers take the child id from the payload's childId, not from AppState.
    /// This one creates a "greenballs" child list with one item holding the reinfocer value and
    /// sortOrder 9999.
    /// </summary>
    async Task FuTcInvSuitSave(object data)
    {
        var d = DeserializeMhData<FollowUpData>(data);
        if (d != null)
        {
            var childList = new ChildList
            {
                id = Guid.NewGuid(),
                listId = "greenballs",
                childId = d.childId,
                isDeleted = false,
            };
            await App.Repo.ChildListSave(childList);
            var sortOrder = 9999;
            var childListItem = new ChildListItem
            {
                id = Guid.NewGuid(),
                childListId = childList.id,
                itemValue = d.reinfocer,
                sortOrder = sortOrder
            };
            await App.Repo.ChildListItemSave(childListItem);

            // Expects at least one notification. Only the first is saved, through
            // NotificationDTSave.
            var n = d.notifications[0];
            n.childId = d.childId;
            await App.Repo.NotificationDTSave(n);

            await mcFuDone();
        }
    }

    async Task FuTcIncentiveEarnSave(object data)
    {
        var d = DeserializeMhData<FollowUpData>(data);
        if (d != null)
        {
            // Reinforcers are saved as sent, without the childId stamp that FuReinforcersSave
            // applies.
            foreach (var cr in d.childReinforcers)
            {
                await App.Repo.ChildReinforcerSave(cr);
            }
            // The new earn record's id also becomes the notification's entityId, which ties them
            // together.
            var earnId = Guid.NewGuid();
            var tcEarn = d.tcEarn;
            tcEarn.id = earnId;
            tcEarn.childId = d.childId;
            await App.Repo.TcEarnSave(tcEarn);

            var notification = d.notifications[0];
            notification.childId = d.childId;
            notification.entityId = earnId;
            await App.Repo.NotificationDTSave(notification);

            await mcFuDone();
        }
    }

    async Task FuTcBehContractSave (object data)
    {
        var d = DeserializeMhData<FollowUpData>(data);
        if (d != null)
        {
            // One Guid serves as the contract id, the steps id, the steps listId (as a string) and
            // the notification's entityId.
            var bcId = Guid.NewGuid();
            var tcBC = d.tcBehaviorContract;
            tcBC.childId = d.childId;
            tcBC.id = bcId;
            tcBC.steps.id = bcId;
            tcBC.steps.listId = bcId.ToString();
            await App.Repo.TcBehaviorContractSave(tcBC);

            var notification = d.notifications[0];
            notification.childId = d.childId;
            notification.entityId = bcId;
            await App.Repo.NotificationDTSave(notification);

            await mcFuDone();
        }
    }

    /// <summary>
    /// Stamps each notification with the payload's childId and saves it through NotificationDTSave.
    /// </summary>
    async Task FuNotifcationDTSave(object data)
    {
        var d = DeserializeMhData<FollowUpData>(data);
        if (d != null)
        {
            var childId = d.childId;
            foreach (var n in d.notifications)
            {
                n.childId = childId;
                await App.Repo.NotificationDTSave(n);
            }
            await mcFuDone();
        }
    }

    /// <summary>
    /// Sends the behavior that was added or edited on BehaviorEditPage back to the web page. The
    /// fields are copied into locals first.
    /// </summary>
    async Task UpdateChildBehaviors()
    {
        var childId = AppState.SelectedChildId;
        var behaviorId = addingBehaviorId;
        var isAddBehavior = this.isAddBehavior;
        ChildBehavior newChildBehavior = null;
        var childBehaviors = await App.Repo.BehaviorsWithSelectedForChild(childId);
        if (isAddBehavior)
        {
            // A new behavior may not exist if the edit page did not save it. In that case the
            // method returns with updateBehaviors still true, so the next OnAppearing tries again.
            newChildBehavior = childBehaviors.FirstOrDefault(b => b.id == behaviorId);
            if (newChildBehavior == null)
                return;
        }
        else
        {
            // An edited behavior is expected to exist; First throws if it does not.
            newChildBehavior = childBehaviors.First(b => b.id == behaviorId);
        }
        var childBehaviorJson = JsonUtil.SafeJson(JsonSerializer.Serialize(newChildBehavior));
        // bool.ToString gives "True" or "False", and ToLower turns that into a JavaScript literal,
        // giving for example updateBehaviorMobile(true, '{...}').
        var js = $"updateBehaviorMobile({isAddBehavior.ToString().ToLower()}, '{childBehaviorJson}');";
        ExecJS(js);
        // The flag is cleared only after the script has been sent.
        updateBehaviors = false;
    }
}
