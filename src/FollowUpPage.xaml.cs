/*
 * Hosts one follow-up step in a web view and acts as the native side of its message bridge.
 * WebViewReady loads the named follow-up view with the follow-up id as a query, and the page
 * script then calls MobileHook with a method name and a payload. Get messages read the selected
 * child and related records from App.Repo, pack them into a FollowUpData and return them through
 * the script's dataLoadedJson function. Most Save messages write the payload through the
 * repository and then end the follow-up with followUpCompleted, which closes the modal. Adding and
 * editing a behavior go through a pushed BehaviorEditPage, and three fields carry state to
 * OnAppearing, which sends the resulting behavior back to the script.
 */
using AttendMobile.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace AttendMobile
{
    public class FollowUpPage : AttendContentPage
	{
        /// <summary>
        /// Identifies the follow-up: it goes into the query string given to the web view and is
        /// used when the follow-up is marked implemented on completion.
        /// </summary>
        private int _followUpId;
        /// <summary>
        /// Name of the HTML view to load; it is passed to loadHtml unchanged.
        /// </summary>
        private string _followUpView = "";

        /// <summary>
        /// AddBehavior and EditBehavior set this before pushing the editor, and OnAppearing reads
        /// it when this page shows again. UpdateChildBehaviors clears it only after it has sent a
        /// behavior to the script.
        /// </summary>
        private bool updateBehaviors;
        /// <summary>
        /// Chooses between the add and edit paths in UpdateChildBehaviors, and is passed to the
        /// script as the first argument of updateBehaviorMobile.
        /// </summary>
        private bool isAddBehavior;
        /// <summary>
        /// For an add, this is a fresh id handed to BehaviorEditPage so the new behavior can be
        /// found by that id afterwards. For an edit, it is the id parsed from the script's payload.
        /// </summary>
        private Guid addingBehaviorId;
        private Label _titeLabel;

        public FollowUpPage (int followUpId, string followUpView) : base(false)
		{
            this._followUpId = followUpId;
            this._followUpView = followUpView;

            // The label starts empty. OnAppearing fills it with the selected child's name each
            // time the page shows.
            _titeLabel = new Label()
            {
                Text = "",
                BackgroundColor = Colors.White,
                FontAttributes = FontAttributes.Bold,
            };
            NavigationPage.SetTitleView(this, _titeLabel);
        }

        /// <summary>
        /// Returning true swallows the hardware back button, so the page can be left only through
        /// the script's closemodal message or a completing save.
        /// </summary>
        protected override bool OnBackButtonPressed() {
            return true;
        }

        public override Task WebViewReady()
        {
            // This only starts the load; after it, the page script drives everything by calling
            // MobileHook.
            loadHtml(_followUpView, $"fuid={_followUpId}");
            // Records the UI version that was in effect when this view was loaded.
            mobileUiLoaded = AppState.MobileUiVersion;
            return Task.CompletedTask;
        }

        protected override async void OnAppearing()
        {
            // Refreshed on every appearance, including the return from BehaviorEditPage, so the
            // title follows the current AppState.
            _titeLabel.Text = AppState.SelectedChildName;
            base.OnAppearing();
            // True only after AddBehavior or EditBehavior. OnAppearing runs again when the pushed
            // editor is popped, and that is when the result is sent to the script.
            if (updateBehaviors)
            {
                await UpdateChildBehaviors();
            }
        }

        public async override Task MobileHook(string method, object data)
        {
            // Method names are matched exactly and case-sensitively. A name not listed here is
            // ignored, and the script gets no reply.
            switch (method)
            {
                case "InfoModal":
                    // The payload is turned into a string and handed to the modal page as it is.
                    await Navigation.PushModalAsync(new InfoModalPage(data.ToString()));
                    break;
                case "EntityDirty":
                    AbConsole.Log("FU", "EntityDirty Called?");
                    break;
                // Leaves the follow-up without marking it implemented, but still flags data for
                // sync and asks the Plan, Attend and Track tabs to reload, as followUpCompleted
                // does.
                case "closemodal":
                    App.Repo.NewDataForSync = true;
                    AppState.DoingFollowUp = false;
                    AppState.attendMainPagesNeedReload[AppState.TAB_PLAN] = true;
                    AppState.attendMainPagesNeedReload[AppState.TAB_ATTEND] = true;
                    AppState.attendMainPagesNeedReload[AppState.TAB_TRACK] = true;
                    await Navigation.PopModalAsync();
                    break;
                case "AddBehavior":
                    // The flags are set before PushAsync so that OnAppearing sees them when the
                    // editor is popped.
                    updateBehaviors = true;
                    isAddBehavior = true;
                    addingBehaviorId = System.Guid.NewGuid();
                    // data must hold the behavior category id as an integer string; int.Parse
                    // throws on anything else.
                    int behaviorCategoryId = int.Parse(data.ToString());
                    await Navigation.PushAsync(new BehaviorEditPage(addingBehaviorId, behaviorCategoryId, true));
                    break;
                case "EditBehavior":
                    updateBehaviors = true;
                    isAddBehavior = false;
                    // The payload must be a GUID string; Guid.Parse throws on anything else, and
                    // then no editor is pushed.
                    addingBehaviorId = System.Guid.Parse(data.ToString());
                    // Category id 0 and false tell the editor this is an edit of an existing
                    // behavior rather than a new one.
                    await Navigation.PushAsync(new BehaviorEditPage(addingBehaviorId, 0, false));
                    break;
                // None of the Get cases below reads the payload. Each answers by calling
                // dataLoadedJson with a FollowUpData that holds only the parts that handler fills;
                // the other fields keep their defaults.
                case "FuChBehAllGet":  // Get BAll stats for followup page.
                    await FuChBehAllGet();
                    break;
                case "FuChBehAllRouGet":  // Get BAll stats for followup page.
                    await FuChBehAllRouGet();
                    break;
                case "FuChRouGet":   // Get Routine stats for followup page.
                    await FuChRouGet();
                    break;
                case "FuChGet":  // Get child for followup page.
                    await FuChGet();
                    break;
                case "FuChBehSchGet":  // Get schedule for followup page.
                    await FuChBehSchGet();
                    break;
                case "FuChBehRouGet":   // Get BAllRou stats for followup page.
                    await FuChBehRouGet();
                    break;
                case "FuChBehRouNotGet":   // Get BAllRou stats and notifications for followup page.
                    await FuChBehRouNotGet();
                    break;
                case "FuReinforcerSetupGet":   // Get information needed for reinforcer setup.
                    await FuReinforcerSetupGet();
                    break;
                case "FuChBehStrGet":   // Get Behaviors, Strategies for followup page.
                    await FuChBehStrGet();
                    break;
                case "FuChNotTOGet":   // Get Notifications and Timeout stats for followup page.
                    await FuChNotTOGet();
                    break;
                case "FuChBehGet":   // Get behaviors for followup page.
                    await FuChBehGet();
                    break;
                case "FuChildReinforcersGet":   // Get ChildReinforcers for followup page.
                    await FuChildReinforcersGet();
                    break;
                // The Save cases pass the raw payload on, and each handler deserializes it itself.
                case "FuBehaviorSave":
                    await FuBehaviorSave(data);
                    break;
                case "FuBehaviorsNotificationsSave":
                    await FuBehaviorsNotificationsSave(data);
                    break;
                case "FuScheduleSave": // Schedule
                    await FuScheduleSave(data);
                    break;
                case "FuFctSave":
                    await FuFctSave(data);
                    break;
                case "FuDone":
                    // FuDone completes the follow-up with no payload and with nothing saved first.
                    await followUpCompleted();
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
            }
        }


        private async Task FuChBehAllGet()
        {
            // Behaviors come from BehaviorsWithSelectedForChild, the same list
            // UpdateChildBehaviors searches for an added or edited behavior.
            Child child = await App.Repo.ChildGetSelected();
            FollowUpData followUpData = new FollowUpData
            {
                child = child,
                childBehaviors = await App.Repo.BehaviorsWithSelectedForChild(child.id) // Get behavior
            };

            // The serialized JSON goes through JsonUtil.SafeJson before it is placed between
            // single quotes in the script call. Every Get handler here builds its reply this same
            // way.
            string json = JsonUtil.SafeJson(JsonSerializer.Serialize(followUpData));
            string funct = $"dataLoadedJson('{json}');";
            ExecJS(funct);
        }

        private async Task FuChBehAllRouGet()
        {
            Child child = await App.Repo.ChildGetSelected();
            List<CheckInRoutine> checkInRoutines = await App.Repo.CheckInRoutinesGet(child.id, DateTime.Today);
            // True when at least one check-in routine exists for today: zero routines gives false,
            // two gives true.
            bool isCheckInToday = checkInRoutines.Count > 0;

            // Routines come from RoutinesGetActive called with true, whereas FuChRouGet and
            // several others use RoutinesGetActiveRoutines.
            FollowUpData followUpData = new FollowUpData
            {
                child = child,
                hasCheckInToday = isCheckInToday,
                childBehaviors = await App.Repo.BehaviorsWithSelectedForChild(child.id), // Get behavior
                routines = await App.Repo.RoutinesGetActive(child.id, true) // Get Routine
            };

            string json = JsonUtil.SafeJson(JsonSerializer.Serialize(followUpData));
            string funct = $"dataLoadedJson('{json}');";
            ExecJS(funct);
        }
        private async Task FuChRouGet()
        {
            Child child = await App.Repo.ChildGetSelected();
            FollowUpData followUpData = new FollowUpData
            {
                child = child,
                routines = await App.Repo.RoutinesGetActiveRoutines(child.id) // Get Routine
            };

            string json = JsonUtil.SafeJson(JsonSerializer.Serialize(followUpData));
            string funct = $"dataLoadedJson('{json}');";
            ExecJS(funct);
        }
        private async Task FuChGet()
        {
            // Returns the child alone, the smallest reply the script can ask for.
            Child child = await App.Repo.ChildGetSelected();
            FollowUpData followUpData = new FollowUpData
            {
                child = child
            };

            string json = JsonUtil.SafeJson(JsonSerializer.Serialize(followUpData));
            string funct = $"dataLoadedJson('{json}');";
            ExecJS(funct);
        }
        private async Task FuChBehSchGet()
        {
            Child child = await App.Repo.ChildGetSelected();
            List<CheckInRoutine> checkInRoutines = await App.Repo.CheckInRoutinesGet(child.id, DateTime.Today);
            bool isCheckInToday = checkInRoutines.Count > 0;


            // Same shape as FuChBehAllRouGet, except that behaviors come from
            // BehaviorsSelectedForChild.
            FollowUpData followUpData = new FollowUpData
            {
                child = child,
                hasCheckInToday = isCheckInToday,
                childBehaviors = await App.Repo.BehaviorsSelectedForChild(child.id), // Get behavior
                routines = await App.Repo.RoutinesGetActive(child.id, true) // Get Routine
            };

            string json = JsonUtil.SafeJson(JsonSerializer.Serialize(followUpData));
            string funct = $"dataLoadedJson('{json}');";
            ExecJS(funct);
        }

        private async Task FuChBehRouGet()
        {
            Child child = await App.Repo.ChildGetSelected();
            FollowUpData followUpData = new FollowUpData
            {
                child = child,
                childBehaviors = await App.Repo.BehaviorsSelectedForChild(child.id), // Get behavior
                routines = await App.Repo.RoutinesGetActiveRoutines(child.id) // Get Routine
            };

            string json = JsonUtil.SafeJson(JsonSerializer.Serialize(followUpData));
            string funct = $"dataLoadedJson('{json}');";
            ExecJS(funct);
        }
        private async Task FuChBehRouNotGet()
        {
            Child child = await App.Repo.ChildGetSelected();
            // Returns the same data as FuChBehRouGet plus the child's notifications.
            FollowUpData followUpData = new FollowUpData
            {
                child = child,
                childBehaviors = await App.Repo.BehaviorsSelectedForChild(child.id), // Get behavior
                routines = await App.Repo.RoutinesGetActiveRoutines(child.id), // Get Routine
                notifications = await App.Repo.NotificationsGet(child.id)  // Get Notifications
            };

            string json = JsonUtil.SafeJson(JsonSerializer.Serialize(followUpData));
            string funct = $"dataLoadedJson('{json}');";
            ExecJS(funct);
        }

        private async Task FuReinforcerSetupGet()
        {
            Child child = await App.Repo.ChildGetSelected();
            // Adds the child's reinforcers from ChildReinforcersGet to the behaviors and routines.
            FollowUpData followUpData = new FollowUpData
            {
                child = child,
                childBehaviors = await App.Repo.BehaviorsSelectedForChild(child.id), // Get behavior
                routines = await App.Repo.RoutinesGetActiveRoutines(child.id), // Get Routine
                childReinforcers = await App.Repo.ChildReinforcersGet(child.id)  // Get ChildReinforcers
            };

            string json = JsonUtil.SafeJson(JsonSerializer.Serialize(followUpData));
            string funct = $"dataLoadedJson('{json}');";
            ExecJS(funct);
        }

        private async Task FuChBehStrGet() {
            // strategiesWithSelected is the list FuStrategySave later walks, reading each entry's
            // strategyId and isSelected.
            Child child = await App.Repo.ChildGetSelected();
            FollowUpData followUpData = new FollowUpData
            {
                child = child,
                childBehaviors = await App.Repo.BehaviorsSelectedForChild(child.id), // Get behavior
                strategiesWithSelected = await App.Repo.ChildStrategiesForChild(child.id)  // Get strategies
            };

            string json = JsonUtil.SafeJson(JsonSerializer.Serialize(followUpData));
            string funct = $"dataLoadedJson('{json}');";
            ExecJS(funct);
        }

        private async Task FuChNotTOGet()
        {
            Child child = await App.Repo.ChildGetSelected();
            // The time-out plan is not read from a record of its own. It is built from the child's
            // timeOutLocation and timeOutMinutes, the two values FuTimeOutSave writes back through
            // TimeOutSet.
            TimeOutPlan timeOutPlan = new TimeOutPlan
            {
                location = child.timeOutLocation,
                minutes = child.timeOutMinutes
            };
            FollowUpData followUpData = new FollowUpData
            {
                notifications = await App.Repo.NotificationsGet(child.id),  // Get Notifications
                child = child,
                timeOutPlan = timeOutPlan
            };

            string json = JsonUtil.SafeJson(JsonSerializer.Serialize(followUpData));
            string funct = $"dataLoadedJson('{json}');";
            ExecJS(funct);
        }

        // Behavior List Get
        private async Task FuChBehGet()
        {
            // Returns the child and the behaviors from BehaviorsSelectedForChild.
            Child child = await App.Repo.ChildGetSelected();
            FollowUpData followUpData = new FollowUpData
            {
                child = child,
                childBehaviors = await App.Repo.BehaviorsSelectedForChild(child.id)
            };

            string json = JsonUtil.SafeJson(JsonSerializer.Serialize(followUpData));
            string funct = $"dataLoadedJson('{json}');";
            ExecJS(funct);
        }

        private async Task FuChildReinforcersGet()
        {
            Child child = await App.Repo.ChildGetSelected();
            FollowUpData followUpData = new FollowUpData
            {
                child = child,
                childReinforcers = await App.Repo.ChildReinforcersGet(child.id)
            };

            string json = JsonUtil.SafeJson(JsonSerializer.Serialize(followUpData));
            string funct = $"dataLoadedJson('{json}');";
            ExecJS(funct);
        }

        /// <summary>
        /// Marks the follow-up implemented first, then flags sync and reloads of the Plan, Attend
        /// and Track tabs before closing the modal, so those pages pick up the saved changes.
        /// </summary>
        private async Task followUpCompleted()
        {
            // Awaited before any flag is set: if it throws, neither the sync flag nor the tab
            // reload flags change, and the modal stays open.
            await App.Repo.ImplementParentFollowUp(_followUpId);
            App.Repo.NewDataForSync = true;
            AppState.DoingFollowUp = false;
            AppState.attendMainPagesNeedReload[AppState.TAB_PLAN] = true;
            AppState.attendMainPagesNeedReload[AppState.TAB_ATTEND] = true;
            AppState.attendMainPagesNeedReload[AppState.TAB_TRACK] = true;
            await Navigation.PopModalAsync();
        }


        private async Task FuBehaviorSave(object data) {
            // The Save handlers all start this way. When DeserializeMhData returns null, nothing
            // is written and the modal stays open.
            FollowUpData followUpData = this.DeserializeMhData<FollowUpData>(data);
            if (followUpData != null)
            {
                // Each behavior's isSelected flag is written one at a time. A failure part way
                // through leaves the earlier writes in place and skips completion.
                foreach (var b in followUpData.childBehaviors)
                {
                    await App.Repo.ChildBehaviorSetSelected(b.id, b.isSelected);
                }
                await followUpCompleted();
            }
        }

        private async Task FuBehaviorsNotificationsSave(object data)
        {
            FollowUpData followUpData = this.DeserializeMhData<FollowUpData>(data);
            if (followUpData != null)
            {
                // Notifications are saved before the behavior flags, each with the ids it arrived
                // with.
                foreach (Notification n in followUpData.notifications)
                {
                    await App.Repo.NotificationSave(n);
                }

                foreach (var b in followUpData.childBehaviors)
                {
                    await App.Repo.ChildBehaviorSetSelected(b.id, b.isSelected);
                }
                await followUpCompleted();
            }
        }

        // For checkin and bedtime
        private async Task FuScheduleSave(object data)
        {
            // This is the only Save here that does not call followUpCompleted, so the page stays
            // open after the routine time is written.
            Routine r = this.DeserializeMhData<Routine>(data);
            if (r != null)
            {
                await App.Repo.FuRoutineTimeSave(r);
            }
        }

        // For setting reinforcer
        private async Task FuFctSave(object data)
        {
            // A new record is built from the payload's fct: it gets a fresh id, the child id from
            // AppState, and isDeleted cleared.
            FollowUpData followUpData = this.DeserializeMhData<FollowUpData>(data);
            if (followUpData != null)
            {
                Guid fctId = Guid.NewGuid();
                if (followUpData.fct != null)
                {
                    followUpData.fct.id = fctId;
                    followUpData.fct.childId = AppState.SelectedChildId;
                    followUpData.fct.isDeleted = false;

                    // The communication skill is stored for the child before the record itself is
                    // saved.
                    await App.Repo.CommunicationSkillSave(followUpData.fct.childId, followUpData.fct.communicationSkill);
                    await App.Repo.FctSave(followUpData.fct);

                    // Each notification's entityId is set to the new id, linking it to the record.
                    // The loop sits inside the null check, so without fct no notification is
                    // saved, yet the follow-up still completes.
                    foreach (Notification n in followUpData.notifications)
                    {
                        n.entityId = fctId;
                        await App.Repo.NotificationSave(n);
                    }
                }
                await followUpCompleted();
            }
        }

        private async Task FuNotifcationSave(object data)
        {
            FollowUpData followUpData = this.DeserializeMhData<FollowUpData>(data);
            if (followUpData != null)
            {
                foreach (Notification n in followUpData.notifications)
                {
                    await App.Repo.NotificationSave(n);
                }
                await followUpCompleted();
            }
        }

        private async Task FuReinforcersSave(object data)
        {
            FollowUpData followUpData = this.DeserializeMhData<FollowUpData>(data);
            if (followUpData != null)
            {
                // childId is overwritten from AppState on every reinforcer, whatever the script
                // sent.
                foreach (var c in followUpData.childReinforcers)
                {
                    c.childId = AppState.SelectedChildId;
                    await App.Repo.ChildReinforcerSave(c);
                }
                await followUpCompleted();
            }
        }

        // For setting reinforcer usage
        private async Task FuReinforcerSetupSave(object data)
        {
            FollowUpData followUpData = this.DeserializeMhData<FollowUpData>(data);
            if (followUpData != null)
            {
                // childReinforcerUsage must be present. The reinforcer name is saved under its
                // childReinforcerId before the usage itself is saved.
                foreach (Notification n in followUpData.notifications)
                {
                    await App.Repo.NotificationSave(n);
                }

                await App.Repo.ReinforcerNameSave(followUpData.childReinforcerUsage.childReinforcerId, followUpData.reinfocer);
                await App.Repo.ChildReinforcerUsageSave(followUpData.childReinforcerUsage);

                await followUpCompleted();
            }
        }

        private async Task FuStrategySave(object data) {
            FollowUpData followUpData = this.DeserializeMhData<FollowUpData>(data);
            if (followUpData != null)
            {
                // One ChildStrategy is built per entry, for the child in the payload's child
                // object rather than the one in AppState.
                foreach (var cs in followUpData.strategiesWithSelected)
                {
                    ChildStrategy cStrategy = new ChildStrategy
                    {
                        strategyId = cs.strategyId,
                        childId = followUpData.child.id,
                        isDeleted = false,
                        syncStatus = SyncStatus.New
                    };
                    // isSelected decides inside ChildStrategySet whether the link is set or
                    // cleared; SyncStatus.New is the value this page always sends.
                    await App.Repo.ChildStrategySet(cs.isSelected, cStrategy);
                }
                await followUpCompleted();
            }
        }


        private async Task FuTsSave(object data)
        {
            FollowUpData followUpData = this.DeserializeMhData<FollowUpData>(data);
            if (followUpData != null)
            {
                // One new id is shared by the record, by every step's tsId and by every
                // notification's entityId. For example, a record with three steps and two
                // notifications ends with all five rows pointing at it.
                Guid tsId = Guid.NewGuid();
                if (followUpData.ts != null)
                {
                    followUpData.ts.id = tsId;
                    followUpData.ts.childId = AppState.SelectedChildId;
                    followUpData.ts.isDeleted = false;
                    await App.Repo.TsSave(followUpData.ts);

                    foreach (TsStep s in followUpData.ts.steps)
                    {
                        // Each step gets a new id of its own, replacing any id the script sent.
                        s.id = Guid.NewGuid();
                        s.tsId = tsId;
                        s.syncStatus = SyncStatus.New;
                        await App.Repo.TsStepSave(s);
                    }

                    foreach (Notification n in followUpData.notifications)
                    {
                        n.entityId = tsId;
                        await App.Repo.NotificationSave(n);
                    }
                }
                await followUpCompleted();
            }
        }


        private async Task FuTimeOutSave(object data)
        {
            FollowUpData followUpData = this.DeserializeMhData<FollowUpData>(data);
            if (followUpData != null)
            {
                // The child id comes from AppState. Location and minutes come from timeOutPlan,
                // which must be present in the payload.
                int childId = AppState.SelectedChildId;
                await App.Repo.TimeOutSet(childId, followUpData.timeOutPlan.location, followUpData.timeOutPlan.minutes);

                foreach (Notification n in followUpData.notifications)
                {
                    await App.Repo.NotificationSave(n);
                }

                await followUpCompleted();
            }
        }

        private async Task FuTokenSave(object data) {
            FollowUpData followUpData = this.DeserializeMhData<FollowUpData>(data);
            if (followUpData != null)
            {
                int childId = AppState.SelectedChildId;
                // All writes are left to the repository call, which receives the whole payload
                // together with the child id.
                await App.Repo.FuTokenSave(childId, followUpData);
                await followUpCompleted();
            }
        }

        private async Task FuTcInvSuitSave(object data)
        {
            FollowUpData followUpData = this.DeserializeMhData<FollowUpData>(data);
            if (followUpData != null)
            {
                // Every call creates a new list with the fixed listId "greenballs" for the
                // payload's childId. A single item holding the reinfocer text is added to it.
                ChildList childList = new ChildList
                {
                    id = Guid.NewGuid(),
                    listId = "greenballs",
                    childId = followUpData.childId,
                    isDeleted = false
                };
                await App.Repo.ChildListSave(childList);
                // This is a fixed value and is not computed from existing items.
                int sortOrder = 9999;
                ChildListItem cli = new ChildListItem
                {
                    id = Guid.NewGuid(),
                    childListId = childList.id,
                    itemValue = followUpData.reinfocer,
                    sortOrder = sortOrder
                };
                await App.Repo.ChildListItemSave(cli);

                // Only the first notification is used, and it is saved with NotificationDTSave.
                // The list must hold at least one entry, because indexing an empty list throws
                // before completion.
                Notification n = followUpData.notifications[0];
                n.childId = followUpData.childId;
                await App.Repo.NotificationDTSave(n);
                await followUpCompleted();
            }
        }


        private async Task FuTcIncentiveEarnSave(object data)
        {
            FollowUpData followUpData = this.DeserializeMhData<FollowUpData>(data);
            if (followUpData != null)
            {
                // Reinforcers are saved as sent; unlike in FuReinforcersSave, their childId is not
                // overwritten.
                foreach (var c in followUpData.childReinforcers)
                {
                    await App.Repo.ChildReinforcerSave(c);
                }
                Guid earnId = Guid.NewGuid();
                // tcEarn must be present. It gets a fresh id, which the first notification then
                // takes as its entityId.
                TcEarn tcEarn = followUpData.tcEarn;
                tcEarn.id = earnId;
                tcEarn.childId = followUpData.childId;
                await App.Repo.TcEarnSave(tcEarn);

                Notification n = followUpData.notifications[0];
                n.childId = followUpData.childId;
                n.entityId = earnId;
                await App.Repo.NotificationDTSave(n);
                await followUpCompleted();
            }
        }

        private async Task FuTcBehContractSave(object data)
        {
            FollowUpData followUpData = this.DeserializeMhData<FollowUpData>(data);
            if (followUpData != null)
            {
                Guid bcId = Guid.NewGuid();
                // The contract and its steps object share one new id: steps.id gets the Guid
                // itself, and steps.listId gets its string form.
                TcBehaviorContract tcBehaviorContract = followUpData.tcBehaviorContract;
                tcBehaviorContract.childId = followUpData.childId;
                tcBehaviorContract.id = bcId;
                tcBehaviorContract.steps.id = bcId;
                tcBehaviorContract.steps.listId = bcId.ToString();
                await App.Repo.TcBehaviorContractSave(tcBehaviorContract);

                // As in the other Tc handlers, only the first notification is saved, tied to the
                // contract by its id.
                Notification n = followUpData.notifications[0];
                n.childId = followUpData.childId;
                n.entityId = bcId;
                await App.Repo.NotificationDTSave(n);
                await followUpCompleted();
            }
        }
        private async Task FuNotifcationDTSave(object data)
        {
            FollowUpData followUpData = this.DeserializeMhData<FollowUpData>(data);
            if (followUpData != null)
            {
                // Each notification's childId is set from the payload's childId, not from
                // AppState.
                int childId = followUpData.childId;
                foreach (Notification n in followUpData.notifications)
                {
                    n.childId = childId;
                    await App.Repo.NotificationDTSave(n);
                }
                await followUpCompleted();
            }
        }

        /// <summary>
        /// Looks up the behavior added or edited in BehaviorEditPage by addingBehaviorId and passes
        /// it to the script's updateBehaviorMobile.
        /// </summary>
        private async Task UpdateChildBehaviors()
        {
            int childid = AppState.SelectedChildId;
            ChildBehavior childBehavior = null;
            List<ChildBehavior> list = await App.Repo.BehaviorsWithSelectedForChild(childid);
            if (isAddBehavior)
            {
                // If the editor closed without saving a new behavior, the id is not in the list.
                // Returning early leaves updateBehaviors true, so the next appearance checks again
                // with the same id.
                childBehavior = list.FirstOrDefault(b => b.id == addingBehaviorId);
                if (childBehavior == null)
                {
                    return;
                }
            } else
            {
                // An edit expects the id to exist; First throws if it does not, and the flag then
                // stays set.
                childBehavior = list.First(b => b.id == addingBehaviorId);
            }

            string childBehaviorJson = JsonUtil.SafeJson(JsonSerializer.Serialize(childBehavior));
            // bool.ToString gives "True" or "False", and lowering it yields a JavaScript literal,
            // for example updateBehaviorMobile(true, '...').
            string funct = $"updateBehaviorMobile({isAddBehavior.ToString().ToLower()}, '{childBehaviorJson}');";
            ExecJS(funct);
            // Cleared only after the script call, so an add that found nothing is retried on the
            // next appearance.
            updateBehaviors = false;
        }

	}

}
