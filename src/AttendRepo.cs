/*
 * Reads and writes the app's local SQLite database through one SQLiteAsyncConnection held by
 * AttendRepo. Screens and reports call its query methods, many of which take a child id or read
 * AppState.SelectedChildId, and its save methods, which set each changed row's sync status to
 * ready-to-send. Sync runs in three steps: the *ToSyncGet methods move ready rows to sending and
 * return them, SyncSendComplete moves sending rows to done after a send, and SyncServerData stores
 * server rows as done and raises AppState page-reload flags. On a fresh database InitRepo(true)
 * must run first so the tables exist, and ResetRepo deletes the file and rebuilds it.
 */
using SQLite;

namespace AttendMobile
{
    /// <summary>
    /// Owns the connection and all the SQL. Besides the database file, it reads a few AppState
    /// values (selected child, language, config id, primary-parent flag) and writes others
    /// (last-sync marker, selected child, download flag, page-reload flags).
    /// </summary>
    public class AttendRepo
    {
        /// <summary>
        /// Sync status values stored on each syncable row. Local saves set DL_READYTOSEND. A
        /// *ToSyncGet call moves those rows to DL_SENDING and returns every row at DL_SENDING, and
        /// SyncSendComplete moves DL_SENDING to DL_DONE. A row saved again while a send is under
        /// way drops back to DL_READYTOSEND, so SyncSendComplete skips it and the next sync sends
        /// it again.
        /// </summary>
        private const int DL_DONE = 0;
        private const int DL_READYTOSEND = 1;
        private const int DL_SENDING = 2;

        /// <summary>
        /// Values written to ChildTokenLedger.type. CheckInTokenCalculate finds the day's earn row
        /// with the literal type=1, so that literal must stay equal to TOKEN_TYPE_EARN.
        /// </summary>
        private const int TOKEN_TYPE_EARN = 1;
        private const int TOKEN_TYPE_ADJUST = 2;
        private const int TOKEN_TYPE_REWARD_CASHIN = 4;

        /// <summary>
        /// Kept so ResetRepo can delete the file and reopen a connection at the same path.
        /// </summary>
        private readonly string _dbPath;
        /// <summary>
        /// Not readonly because ResetRepo replaces it. Every method reads this field when it is
        /// called, so calls made after a reset use the new database.
        /// </summary>
        private SQLiteAsyncConnection conn;
        public bool NewDataForSync = false;


        public AttendRepo(string dbPath)
        {
            _dbPath = dbPath;            
            // The second argument makes the connection store DateTime values as .NET ticks
            // (100-nanosecond units counted from year 1). The report SQL below depends on this
            // when it turns stored ticks into dates.
            conn = new SQLiteAsyncConnection(_dbPath, true);
        }        

        /// <summary>
        /// Wipes the local database. It releases the file, deletes it, clears two AppState values
        /// that point into the old data, then opens a new empty file and recreates all tables. Rows
        /// read before the reset belong to the discarded database.
        /// </summary>
        public async Task ResetRepo()
        {
            // Resetting the library's connection pool, then forcing a collection and waiting for
            // pending finalizers, releases handles on the database file so the delete below can go
            // through. Without it the open connection can keep the file in use.
            SQLiteAsyncConnection.ResetPool();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            AbConsole.Log("RESET", "CLOSED CONN");

            if(File.Exists(_dbPath))
            {
                File.Delete(_dbPath);
                AbConsole.Log("RESET", "Deleted DB File");
            }

            // This second check only logs. A file that could not be removed is reopened as it is
            // by the new connection below.
            if (File.Exists(_dbPath))
            {
                AbConsole.Error("RESET", "THE FILES STILL EXISTS");
            }

            // The last-sync marker is rewound to a fixed early date and the selected child is
            // cleared, since both refer to data that no longer exists locally.
            AppState.LastSynced = DateTime.Parse("2001-01-01");
            AppState.SelectedChildId = 0;

            // Opening the connection creates a new empty database file at the same path.
            // InitRepo(true) then creates every table before app state is initialised.
            conn = new SQLiteAsyncConnection(_dbPath, true);
            await InitRepo(true);
        }


        /// <summary>
        /// Prepares the repository for use. With createTables true it first creates any missing
        /// tables, then it always initialises the parent app state, in that order.
        /// </summary>
        public async Task InitRepo(bool createTables)
        {
            if(createTables)
                await CreateTables();

            await AppState.InitParentAppState();

        }

        /// <summary>
        /// Creates the table of each model. CreateTableAsync keeps an existing table's rows and
        /// adds any columns the model gained, so this can run on every start. The calls are not in
        /// a transaction, so a failure partway leaves the earlier tables created and the later ones
        /// missing.
        /// </summary>
        private async Task CreateTables()
        {
            await conn.CreateTableAsync<Models.DebugLog>();


            await conn.CreateTableAsync<Models.Incident>();
            await conn.CreateTableAsync<Models.IncidentMedia>();
            await conn.CreateTableAsync<Models.ChildCheckIn>();
            await conn.CreateTableAsync<Models.CheckIn>();
            await conn.CreateTableAsync<Models.CheckInRoutine>();
            await conn.CreateTableAsync<Models.CheckInStrategy>();
            await conn.CreateTableAsync<Models.CheckInTechnique>();
            await conn.CreateTableAsync<Models.CheckInTechniqueBehavior>();
            await conn.CreateTableAsync<Models.ChildTokenLedger>();
            await conn.CreateTableAsync<Models.Routine>();
            await conn.CreateTableAsync<Models.Activity>();
            await conn.CreateTableAsync<Models.Parent>();
            await conn.CreateTableAsync<Models.Child>();
            await conn.CreateTableAsync<Models.ChildBehavior>();
            await conn.CreateTableAsync<Models.ChildStrategy>();
            await conn.CreateTableAsync<Models.ChildReinforcer>();
            await conn.CreateTableAsync<Models.ChildReinforcerUsage>();
            await conn.CreateTableAsync<Models.Course>();
            await conn.CreateTableAsync<Models.Lesson>();
            await conn.CreateTableAsync<Models.FollowUp>();
            await conn.CreateTableAsync<Models.FollowUpAction>();
            await conn.CreateTableAsync<Models.ParentLesson>();
            await conn.CreateTableAsync<Models.ParentLessonState>();
            await conn.CreateTableAsync<Models.ParentLessonBookmark>();
            await conn.CreateTableAsync<Models.ParentLessonQuizResult>();
            await conn.CreateTableAsync<Models.ParentLessonQuizQuestion>();
            await conn.CreateTableAsync<Models.ParentFollowUp>();
            await conn.CreateTableAsync<Models.ParentFeature>();
            await conn.CreateTableAsync<Models.UserMedia>();
            await conn.CreateTableAsync<Models.Notification>();
            await conn.CreateTableAsync<Models.UserMessage>();
            await conn.CreateTableAsync<Models.UserMessageMedia>();
            await conn.CreateTableAsync<Models.ParentClinician>();
            await conn.CreateTableAsync<Models.Caregiver>();
            await conn.CreateTableAsync<Models.CaregiverChild>();
            await conn.CreateTableAsync<Models.CaregiverInvite>();
            await conn.CreateTableAsync<Models.CaregiverInviteChild>();
            await conn.CreateTableAsync<Models.Fct>();
            await conn.CreateTableAsync<Models.FctSession>();
            await conn.CreateTableAsync<Models.FctSessionDetail>();
            await conn.CreateTableAsync<Models.Ts>();
            await conn.CreateTableAsync<Models.TsStep>();
            await conn.CreateTableAsync<Models.TsSession>();
            await conn.CreateTableAsync<Models.TsSessionStep>();
            await conn.CreateTableAsync<Models.UserResource>();
            await conn.CreateTableAsync<Models.ChildList>();
            await conn.CreateTableAsync<Models.ChildListItem>();
            await conn.CreateTableAsync<Models.TcBehaviorContract>();
            await conn.CreateTableAsync<Models.TcBehaviorContractSession>();
            await conn.CreateTableAsync<Models.TcCaregiverCheckIn>();
            await conn.CreateTableAsync<Models.TcEarn>();
            await conn.CreateTableAsync<Models.TcPowerStruggle>();
            await conn.CreateTableAsync<Models.TcYouthCheckIn>();
        }

        /// <summary>
        /// Returns up to 100 messages the user sent or received, for paging backwards through a
        /// conversation. A negative beforeDisplayOrder asks for the newest page; otherwise only
        /// messages with a lower displayOrder qualify. Example: with displayOrders 1 to 250, a call
        /// with -1 returns 151..250, and passing 151 next returns 51..150.
        /// </summary>
        public async Task<List<Models.UserMessage>> MessagesForUserBeforeDisplayOrder(int userId, int beforeDisplayOrder)
        {
            List<Models.UserMessage> userMessages;
            
            if(beforeDisplayOrder < 0)
            {
                userMessages = await conn.QueryAsync<Models.UserMessage>($"select * from UserMessage where (fromUserId = {userId} or toUserId = {userId}) and isDeleted = 0 order by displayOrder desc limit 100");
            }
            else
            {                
                userMessages = await conn.QueryAsync<Models.UserMessage>($"select * from UserMessage where (fromUserId = {userId} or toUserId = {userId}) and isDeleted = 0 and displayOrder < {beforeDisplayOrder} order by displayOrder desc limit 100");
            }

            // The query sorts newest first so the limit takes the latest 100. Reversing returns
            // them oldest first, so 151..250 comes back in ascending order.
            userMessages.Reverse();

            foreach (var item in userMessages)
            {
                // Media are loaded with one extra query per message, so up to 100 queries per
                // page.
                item.userMessageMedias = await conn.QueryAsync<Models.UserMessageMedia>("select * from UserMessageMedia where messageId=?", item.id);
            }

            return userMessages;

        }

        /// <summary>
        /// Marks every message sent by forUserId as viewed and ready to send, whatever its current
        /// isViewed or isDeleted value. Messages addressed to that user are left unchanged.
        /// </summary>
        public async Task MessagesForUserMarkViewed(int forUserId)
        {
            await conn.ExecuteAsync($"update UserMessage set isViewed = 1, syncStatus={DL_READYTOSEND} where fromUserId = {forUserId}");
        }

        /// <summary>
        /// Builds the header for a conversation. The primary parent may be talking to a clinician
        /// or a caregiver, so forUserId is tried as a ParentClinician key first and then as a
        /// Caregiver key. Any other user talks only to the primary parent, whose name is read from
        /// the first Parent row.
        /// </summary>
        public async Task<Models.MessageUser> MessageUserGet(int forUserId)
        {
            var user = new Models.MessageUser();

            if(AppState.IsPrimaryParent)
            {                
                var pc = await conn.FindAsync<Models.ParentClinician>(forUserId);

                if(pc == null)
                {
                    var c = await conn.FindAsync<Models.Caregiver>(forUserId);
                    if(c == null)
                    {
                        // Neither table has the id, so a placeholder name is shown and sending is
                        // blocked.
                        user.name = "NOT FOUND";
                        user.canSendMessage = false;
                    }
                    else
                    {
                        user.name = c.firstName + " " + c.lastName;
                        user.canSendMessage = c.isActive;
                    }
                }
                else
                {
                    user.name = pc.firstName + " " + pc.lastName;
                    user.canSendMessage = pc.hasPermission;
                }
            }
            else
            {
                // With no Parent row, p is null and the next line throws.
                var p = await conn.Table<Models.Parent>().FirstOrDefaultAsync();

                user.name = p.primaryParentName;
                user.canSendMessage = true;

            }

            return user;
        }

        #region Core Data

        /// <summary>
        /// Replaces the course, lesson, follow-up and follow-up action tables with the server's
        /// lists; each table is emptied and then refilled row by row. Nothing runs in a
        /// transaction, so an exception leaves later tables empty or half filled. A null list
        /// throws after its table has already been emptied.
        /// </summary>
        public async Task SetCoreData(Models.CoreDataResponse4 coreData)
        {
            await conn.DeleteAllAsync<Models.Course>();
            foreach (var c in coreData.courses)
                await conn.InsertAsync(c);

            await conn.DeleteAllAsync<Models.Lesson>();
            foreach (var l in coreData.lessons)
                await conn.InsertAsync(l);

            // Set once courses and lessons are stored. An exception in the follow-up steps below
            // leaves it set.
            AppState.DownLoadContent = true;

            await conn.DeleteAllAsync<Models.FollowUp>();
            foreach (var fu in coreData.followUps)
                await conn.InsertAsync(fu);

            await conn.DeleteAllAsync<Models.FollowUpAction>();
            foreach (var fua in coreData.followUpActions)
                await conn.InsertAsync(fua);            
        }

        #endregion Core Data

        #region Child Data Reports

        /// <summary>
        /// Lists each behavior that has at least one non-deleted incident for
        /// AppState.SelectedChildId, once per behavior, sorted by behavior name. Behaviors with no
        /// incidents are absent.
        /// </summary>
        public async Task<List<Models.CDBehavior>> CDBehaviorsGet()
        {
            string sql = $@"
SELECT
 DISTINCT 
 b.Id behaviorId,
 b.behavior
FROM
	Incident i
	join ChildBehavior b on b.Id = i.childBehaviorId
WHERE
	i.isDeleted = 0
    and i.childId = {AppState.SelectedChildId}
order by
	behavior 
";
            return await conn.QueryAsync<Models.CDBehavior>(sql);
        }

        /// <summary>
        /// Returns one row per non-deleted incident of the selected child, oldest first, with its
        /// start split into a date string, hour and weekday. startDateTime holds ticks. Integer
        /// division by 10,000,000 gives whole seconds since year 1, and subtracting 62135596800
        /// (the seconds from year 1 to the Unix epoch) gives Unix seconds. So a tick count of
        /// 62135596800 × 10,000,000 maps to Unix time 0.
        /// </summary>
        public async Task<List<Models.CDIncident>> CDIncidentsGet()
        {
            string sql = $@"
select 

	i.childBehaviorId behaviorId,
	date(i.startDateTime/10000000 - 62135596800, 'unixepoch') dateString,
	strftime('%H',datetime(i.startDateTime/10000000 - 62135596800, 'unixepoch')) hour,
	strftime('%w',datetime(i.startDateTime/10000000 - 62135596800, 'unixepoch')) weekday
FROM
	Incident i
where
	i.isDeleted = 0
    and i.childId = {AppState.SelectedChildId}
order by
    i.StartDateTime
";
            // The ticks hold the DateTime exactly as it was saved and no time zone modifier is
            // given. The hour ('%H', 00 to 23) and weekday ('%w', 0 = Sunday to 6 = Saturday) are
            // therefore those of the stored clock time.
            return await conn.QueryAsync<Models.CDIncident>(sql);
        }

        /// <summary>
        /// Returns the behavior's text, or null when no ChildBehavior has that id. The Guid is
        /// written into the SQL in its default text form, so it matches only ids stored in that
        /// same form.
        /// </summary>
        public async Task<string> BehaviorNameGet(Guid behaviorId)
        {
            return await conn.ExecuteScalarAsync<string>($"select behavior from ChildBehavior where id='{behaviorId}';");
        }

        /// <summary>
        /// Per-incident detail for one behavior, oldest first, using the same tick-to-date
        /// conversion as CDIncidentsGet. It filters by behavior id only, not by child, and returns
        /// Strategies as stored.
        /// </summary>
        public async Task<List<Models.CDIncidentBehavior>> CDIncidentBehaviorGet(Guid behaviorId)
        {
            string  sql = $@"
select
	SettingId,
	FunctionId, 
	IncidentActivityId activityId,
	IntensityId,
	Involved,
	Strategies,
    date(startDateTime/10000000 - 62135596800, 'unixepoch') dateString,
	strftime('%H',datetime(startDateTime/10000000 - 62135596800, 'unixepoch')) hour,
	strftime('%w',datetime(startDateTime/10000000 - 62135596800, 'unixepoch')) weekday
from 
	Incident
where
	ChildBehaviorId = '{behaviorId}'
    and IsDeleted = 0
order by
    StartDateTime
";
            return await conn.QueryAsync<Models.CDIncidentBehavior>(sql);
        }

        /// <summary>
        /// Routines of the selected child in display order. Deactivated routines are included
        /// because only isDeleted is checked.
        /// </summary>
        public async Task<List<Models.CDRoutine>> CDRoutinesGet()
        {
            string sql = $@"
                select
	                routineId,
	                name
                from
	                Routine
                where
	                isDeleted = 0
                    and childId = {AppState.SelectedChildId}
                order by
	                displayOrder
";
            return await conn.QueryAsync<Models.CDRoutine>(sql);
        }


        /// <summary>
        /// Counts the selected child's CheckIn rows with a positive value across all dates. Rows
        /// saved with value 0 are not counted.
        /// </summary>
        public async Task<int> CDCheckInActivityCount()
        {
            var sql = $"select count(*) from CheckIn where childId={AppState.SelectedChildId} and [value] > 0";
            return await conn.ExecuteScalarAsync<int>(sql);
        }

        /// <summary>
        /// For each activity of one routine, counts the positive check-ins with value 1, 3 and 5.
        /// Example: values 1, 5, 5 give value1Count 1, value3Count 0, value5Count 2. The inner join
        /// drops activities with no check-ins. DisplayOrder is in the GROUP BY so the ORDER BY can
        /// use it.
        /// </summary>
        public async Task<List<Models.CDCheckInActivity>> CDCheckInActivitiesGet(Guid routineId)
        {
            string sql = $@"

                    select
	                    a.[Name] activityName,
	                    sum(case when ci.[Value]=1 then 1 else 0 end) value1Count,
	                    sum(case when ci.[Value]=3 then 1 else 0 end) value3Count,
	                    sum(case when ci.[Value]=5 then 1 else 0 end) value5Count
                    from
	                    CheckIn ci
	                    join Activity a on a.Id = ci.ActivityId
                    where
	                    ci.RoutineId = '{routineId}'
                        and ci.[Value] > 0
                    group by
	                    a.[Name], a.DisplayOrder
                    order by
	                    a.DisplayOrder

";
            return await conn.QueryAsync<Models.CDCheckInActivity>(sql);
        }

        /// <summary>
        /// One row per non-deleted Fct of the selected child, with its count of non-deleted
        /// sessions. The session join is inner, so an Fct with no live sessions does not appear at
        /// all rather than showing 0.
        /// </summary>
        public async Task<List<Models.FctReport>> FctReportGet()
        {
            string sql = $@"

select
	                    fct.Id fctId,
	                    fct.TargetedBehavior,
	                    fct.CommunicationStrategy,
	                    count (fcts.Id) as numSessions
                    from
	                    Fct fct
	                    join FctSession fcts on fcts.FctId = fct.Id and fcts.IsDeleted = 0
                    where
	                    fct.ChildId = {AppState.SelectedChildId}
                        and fct.IsDeleted = 0
                    group by
	                    fct.Id,
	                    fct.TargetedBehavior,
	                    fct.CommunicationStrategy
                    order by
	                    fct.TargetedBehavior

";
            return await conn.QueryAsync<Models.FctReport>(sql);
        }

        /// <summary>
        /// Same shape as FctReportGet for Ts rows. A Ts with no non-deleted sessions is left out by
        /// the inner join.
        /// </summary>
        public async Task<List<Models.TsReport>> TsReportGet()
        {
            string sql = $@"

select
	                    ts.Id tsId,
	                    TsName,
	                    count (tss.Id) as numSessions
                    from
	                    Ts ts
	                    join TsSession tss on tss.TsId = ts.Id and tss.IsDeleted = 0
                    where
	                    ts.ChildId = {AppState.SelectedChildId}
                        and ts.IsDeleted = 0
                    group by
	                    ts.Id, ts.TsName
                    order by
	                    ts.TsName

";
            return await conn.QueryAsync<Models.TsReport>(sql);
        }


        /// <summary>
        /// Session outcomes for one Ts in date order. The tick conversion matches CDIncidentsGet,
        /// and the count columns are returned as stored.
        /// </summary>
        public async Task<List<Models.CDTsSessions>> CD_TsSessionsGet(Guid tsId)
        {
            string sql = $@"
                   select
                        date(sessionDateTime/10000000 - 62135596800, 'unixepoch') dateString,
	                     CompletedIndependently,
	                    InProgress,
	                    NotIntroduced
                    from
	                    TsSession ts
                    where
	                    ts.TsId = '{tsId}'
                        and ts.IsDeleted = 0
                    order by
	                    ts.SessionDateTime
                        ";
            return await conn.QueryAsync<Models.CDTsSessions>(sql);
        }

        /// <summary>
        /// Totals step results across all non-deleted sessions of one Ts. For each step number it
        /// counts the values 'i', 'inp' and 'ni' into the three columns. Example: step 2 recorded
        /// as 'i', 'i', 'ni' in three sessions gives 2, 0, 1. Any other value is counted in none of
        /// them.
        /// </summary>
        public async Task<List<Models.CDTsSessionsSteps>> CD_TsSessionsStepsGet(Guid tsId)
        {
            string sql = $@"
                  select
	                    tss.Number as stepNumber,
	                    sum (case when tss.Value = 'i' then 1 else 0 end)  completedIndependently,
	                    sum (case when tss.Value = 'inp' then 1 else 0 end) inProgress,
	                    sum (case when tss.Value = 'ni' then 1 else 0 end)  notIntroduced
                    from
	                    TsSession ts
	                    join TsSessionStep tss on tss.TsSessionId = ts.Id
                    where
	                    ts.TsId = '{tsId}'
                        and ts.IsDeleted = 0
                    group by
	                    tss.Number
                    order by
	                    tss.Number
                        ";
            return await conn.QueryAsync<Models.CDTsSessionsSteps>(sql);
        }

        /// <summary>
        /// Returns every non-empty Prompts value from the steps of non-deleted sessions, one row
        /// per step, in no set order. NULL prompts are excluded too, because NULL &lt;&gt; '' is
        /// not true in SQL.
        /// </summary>
        public async Task<List<Models.CDTsPrompt>> CD_TsPromptsGet(Guid tsId)
        {
            string sql = $@"
                  select
	                    tss.Prompts
                      from
	                    TsSession ts
	                    join TsSessionStep tss on tss.TsSessionId = ts.Id
                    where
	                    ts.TsId = '{tsId}'
                        and ts.IsDeleted = 0
	                    and tss.Prompts <> ''
                        ";
            return await conn.QueryAsync<Models.CDTsPrompt>(sql);
        }

        /// <summary>
        /// Outcome counts for each non-deleted session of one Fct, oldest first, with dates
        /// converted from ticks.
        /// </summary>
        public async Task<List<Models.CDFctSessions>> CD_FctSessionsGet(Guid fctId)
        {
            string sql = $@"
                   select
                        date(sessionDateTime/10000000 - 62135596800, 'unixepoch') dateString,
	                    SuccessfulIndependent,
	                    SuccessfulPrompts,
	                    Unsuccessful
                    from
	                    FctSession
                    where
	                    FctId = '{fctId}'
                        and IsDeleted = 0
                    order by
	                    SessionDateTime
                        ";
            return await conn.QueryAsync<Models.CDFctSessions>(sql);
        }


        #endregion Child Data Reports

        #region Rewards
        /// <summary>
        /// The current balance is the tokenBalance of the newest non-deleted ledger row by date.
        /// With no such row the scalar call returns 0. Rows with exactly the same date have no
        /// tie-break, so SQLite decides which one is returned.
        /// </summary>
        private async Task<int> getTokenBalance(int childId)
        {
            string sql = @"
select
    tokenBalance
from
    ChildTokenLedger
where
    childId = ?
    and isDeleted = 0
order by
    date desc
limit 
    1";
            return await conn.ExecuteScalarAsync<int>(sql, childId);

        }

        /// <summary>
        /// Gathers the child's token settings. The reminder flag is the isActive of the first
        /// Notification row of type 10 for any child, or false when none exists. The useToken and
        /// feature checks run one after another inside the initializer.
        /// </summary>
        public async Task<Models.RewardsSettingsData> RewardsSettingsGet(int childId)
        {
            int tokenBalance = await getTokenBalance(childId);
            bool rewardRemindersOn = await conn.ExecuteScalarAsync<bool>("select isActive from Notification where type=10");

            return new Models.RewardsSettingsData
            {
                childId = childId,
                useToken = await UseTokenGet(childId),
                tokenEconomyEnabled = await TokenEconomyEnabled(),
                tokenBalance = tokenBalance,
                rewardRemindersOn = rewardRemindersOn
            };

        }

        /// <summary>
        /// Appends a manual adjustment whose balance is the current balance plus value; balance 12
        /// with value -3 stores tokenBalance 9. The date is the current time, not midnight, so it
        /// sorts after the day's earn row, which is stored at midnight. Rows dated after it are not
        /// recomputed here.
        /// </summary>
        public async Task ChildTokenLedgerAddAdjustment(int childId, int value, string note)
        {
            int currentBalance = await getTokenBalance(childId);

            var tl = new Models.ChildTokenLedger()
            {
                id = Guid.NewGuid(),
                childId = childId,
                type = TOKEN_TYPE_ADJUST,
                date = DateTime.Now,
                value = value,
                tokenBalance = currentBalance + value,
                note = note,
                isDeleted = false,
                syncStatus = DL_READYTOSEND
            };
            await conn.InsertAsync(tl);

        }

        /// <summary>
        /// Recomputes one day's earned tokens and then rebuilds all balances from that day on. Each
        /// CheckIn of the child on that day with value 5 is worth one token, and the day has a
        /// single earn ledger row holding that count. Example: activities rated 5, 5 and 3 give
        /// value 2.
        /// </summary>
        public async Task CheckInTokenCalculate(int childId, DateTime date)
        {
            // GetAsync throws when no Child has this id.
            var child = await conn.GetAsync<Models.Child>(childId);

            // Nothing is recorded while the child has no token start date, or for days before that
            // start day.
            if (child.tokenStartDate == null) return;
            if (child.tokenStartDate.Value > date.Date) return;

            var sql = @"
select
    count (*)
from
    CheckIn
where
    childId = ?
    and date = ?
    and value = 5
";
            // Matches CheckIn rows by exact date, so it finds only rows whose stored date is
            // midnight of that day, which is what date.Date passes.
            int earnedValue = await conn.ExecuteScalarAsync<int>(sql, childId, date.Date);

            // The day's existing earn row, if any; type=1 is TOKEN_TYPE_EARN. Keeping one earn row
            // per day means re-rating an activity updates the count instead of adding to it.
            var tl = (await conn.QueryAsync<Models.ChildTokenLedger>("select * from ChildTokenLedger where childId=? and type=1 and date=? and isDeleted=0", childId, date.Date)).FirstOrDefault();

            // The note's language follows AppState.Lang when the row is first created. The update
            // branch below keeps the existing note.
            string note = AppState.Lang=="en" ? "Check In" : "Ingresar";

            if (tl == null)
            {
                // The balance given here is overwritten by ChildTokenLedgerUpdateBalance at the
                // end of this method, which walks every row from this day forward.
                tl = new Models.ChildTokenLedger()
                {
                    id = Guid.NewGuid(),
                    childId = childId,
                    date = date.Date,
                    type = TOKEN_TYPE_EARN,
                    value = earnedValue,
                    note = note,
                    tokenBalance = -99999,
                    isDeleted = false,
                    syncStatus = DL_READYTOSEND
                };
                await conn.InsertAsync(tl);

            }
            else
            {
                tl.value = earnedValue;
                tl.syncStatus = DL_READYTOSEND;
                await conn.UpdateAsync(tl);
            }

            // Runs after the insert or update so the new count is part of the running sum.
            await ChildTokenLedgerUpdateBalance(childId, date);

        }

        /// <summary>
        /// Lists each active, non-deleted reinforcer usage of the child, with whether it was earned
        /// on that day. got is 1 when the activity's check-in value plus, for usage type 2, the
        /// routine's check-in value equals 5. Example: an activity rated 5 with no routine row
        /// gives 5, so got is 1; an activity rated 3 gives 0. The joins exclude check-ins of 0, and
        /// ifnull turns missing ones into 0.
        /// </summary>
        public async Task<List<Models.Reward>> RewardsForDate(int childId, DateTime date)
        {
            var sql = @"

select 
		Reinforcer, 
		cru.usageType, 
		cru.ReminderText,
		case when ifnull(ci.Value, 0)  + ifnull(cir.Value, 0) = 5 then 1 else 0 end got,
		cru.ActivityId,
		cru.RoutineId,
        ci.value  civalue,
        cir.value cirvalue

		, 
		a.Name as Activity,
		r.Name as Routine
	from
		ChildReinforcer cr 
		join ChildReinforcerUsage cru on cru.ChildReinforcerId = cr.Id
		left join CheckIn ci on ci.ActivityId = cru.ActivityId and ci.Date = ? and ci.value > 0
		left join CheckInRoutine cir on cir.RoutineId = cru.RoutineId and cru.UsageType = 2 and cir.Date = ? and cir.value > 0
		-- if we want the routine and activity
		left join Activity a on a.id = cru.ActivityId
		left join Routine r on r.routineId = cru.RoutineId
	where
		cr.ChildId = ?
		and cr.IsActive = 1
        and cr.isDeleted = 0
		and cru.IsActive = 1
        and cru.isDeleted = 0
    order by
        r.displayOrder,
        cr.reinforcer

";

            // The date is passed twice for the two joins and then the child id, in the order of
            // the ? marks.
            return (await conn.QueryAsync<Models.Reward>(sql, date.Date, date.Date, childId)).ToList();

        }


        /// <summary>
        /// One-row summary of the same test as RewardsForDate. reinforcers counts usage rows, so a
        /// reinforcer with two usages counts twice, and got sums the earned test. An aggregate
        /// without GROUP BY always returns exactly one row, so Single does not throw; with no
        /// usages, reinforcers is 0 and got is NULL in SQL.
        /// </summary>
        public async Task<Models.RewardStatus> RewardStatusForDate(int childId, DateTime date)
        {
            var sql = @"

select 
	count(cr.id)  reinforcers,
		sum(
			case when ifnull(ci.Value, 0)  + ifnull(cir.Value, 0) = 5 then 1 else 0 end
		) got
from 
	ChildReinforcer cr
	join ChildReinforcerUsage cru on  cru.childReinforcerId = cr.Id
	left join CheckIn ci on ci.ActivityId = cru.ActivityId and ci.Date = ? and ci.value > 0
	left join CheckInRoutine cir on cir.RoutineId = cru.RoutineId and cru.UsageType = 2  and cir.Date = ? and cir.value > 0
WHERE
	cr.childId = ?
	and cr.isActive = 1
    and cr.isDeleted = 0
	and cru.isActive = 1
    and cru.isDeleted = 0



";

            return (await conn.QueryAsync<Models.RewardStatus>(sql, date.Date, date.Date, childId)).Single();

        }


        #endregion Rewards

        #region CheckIn
        /// <summary>
        /// Returns the activity ids and values of the child's positive check-ins on that day,
        /// matching stored dates at midnight.
        /// </summary>
        public async Task<List<Models.CheckInTime>> CheckInTimesGet(int childId, DateTime date)
        {
            return await conn.QueryAsync<Models.CheckInTime>("select activityId, value from CheckIn where childId=? and date=? and value>0", childId, date.Date);
        }

        #endregion CheckIn

        #region YOUTH CHECKIN

        /// <summary>
        /// Pages the child's youth check-ins newest first, ten per page. Page 0 is the newest ten,
        /// and page 2 skips 20 rows. Deleted rows are not filtered out.
        /// </summary>
        public async Task<List<Models.TcYouthCheckIn>> TcYouthCheckInsGet(int childId, int pageNumber)
        {
            var sql = $@"

select
		*
	from
		TcYouthCheckIn 
	where
		childId = {childId}
	order by
		[Date] desc
	limit 10 offset {pageNumber * 10}
";
            return await conn.QueryAsync<Models.TcYouthCheckIn>(sql);

        }

        /// <summary>
        /// Returns the child's youth check-in for that day, or null. SingleOrDefault throws if two
        /// rows share the child and date; TcYouthCheckInInSave keeps it to one.
        /// </summary>
        public async Task<Models.TcYouthCheckIn> TcYouthCheckInInGet(int childId, DateTime date)
        {
            return (await conn.QueryAsync<Models.TcYouthCheckIn>("select * from TcYouthCheckIn where childId=? and date=? ", childId, date.Date)).SingleOrDefault();
        }

        /// <summary>
        /// Replaces any row for the child and day with a new, not-deleted row flagged ready to
        /// send. Both statements drop the time of day from yci.date, so the delete finds the row
        /// the insert wrote.
        /// </summary>
        public async Task TcYouthCheckInInSave(Models.TcYouthCheckIn yci)
        {
            await conn.ExecuteAsync("delete from TcYouthCheckIn where childId=? and date=? ", yci.childId, yci.date.Date);
            await conn.ExecuteAsync("insert into TcYouthCheckIn (childId, date, cb1, cb2, cb3, youthDeclined, isDeleted, syncStatus) values(?, ?, ?, ?, ?, ?, ?, ?)", yci.childId, yci.date.Date, yci.cb1, yci.cb2, yci.cb3, yci.youthDeclined, false, DL_READYTOSEND);

        }
        #endregion YOUTH CHECKIN

        #region CAREGIVER CHECKIN        
        /// <summary>
        /// Pages all caregiver check-ins newest first, ten per page, with no child or isDeleted
        /// filter.
        /// </summary>
        public async Task<List<Models.TcCaregiverCheckIn>> TcCaregiverCheckInsGet(int pageNumber)
        {
            var sql = $@"

select
		*
	from
		TcCaregiverCheckIn
		
	order by
		dateAndTime desc
		
	limit 10 offset {pageNumber * 10}
		
";
            return await conn.QueryAsync<Models.TcCaregiverCheckIn>(sql);

        }
        /// <summary>
        /// Returns the check-in with that id, or null.
        /// </summary>
        public async Task<Models.TcCaregiverCheckIn> TcCaregiverCheckInGet(Guid ciId)
        {
            var sql = @$"select * from TcCaregiverCheckIn where id = '{ciId}'";
            return (await conn.QueryAsync<Models.TcCaregiverCheckIn>(sql)).FirstOrDefault();

        }

        #endregion CAREGIVER CHECKIN 

        #region POWER STRUGGLE
        /// <summary>
        /// Pages a child's non-deleted power struggles newest first. Only id, startDateTime and
        /// behavior are selected, so the other properties keep their defaults.
        /// </summary>
        public async Task<List<Models.TcPowerStruggle>> TcPowerStrugglesGet(int childId, int pageNumber)
        {
            return await conn.QueryAsync<Models.TcPowerStruggle>($"select id, startDateTime, behavior  from TcPowerStruggle where childId={childId} and isDeleted = 0 order by startDateTime desc limit 10 offset {pageNumber * 10}");
        }

        /// <summary>
        /// Flags the row ready to send and inserts or replaces it by primary key, so an edit
        /// overwrites the whole row.
        /// </summary>
        public async Task TcCaregiverCheckInSave(Models.TcCaregiverCheckIn cgci)
        {
            cgci.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(cgci);
        }
        /// <summary>
        /// Same insert-or-replace pattern as TcCaregiverCheckInSave.
        /// </summary>
        public async Task TcPowerStruggleSave(Models.TcPowerStruggle ps)
        {
            ps.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(ps);
        }
        /// <summary>
        /// Returns the power struggle with that id, or null.
        /// </summary>
        public async Task<Models.TcPowerStruggle> TcPowerStruggleGet(Guid psId)
        {
            var sql = @$"select * from TcPowerStruggle where id = '{psId}'";
            return (await conn.QueryAsync<Models.TcPowerStruggle>(sql)).FirstOrDefault();

        }
        #endregion POWER STRUGGLE

        #region BEHAVIOR EARNS
        /// <summary>
        /// Active, non-deleted earns of the child, sorted by behavior with letter case ignored.
        /// </summary>
        public async Task<List<Models.TcEarn>> TcEarnsGet(int childId)
        {
            return await conn.QueryAsync<Models.TcEarn>($"select * from TcEarn where childId={childId} and isDeleted=0 and isActive=1 order by behavior COLLATE NOCASE ASC");
        }

        #endregion BEHAVIOR EARNS

        #region TOOL USE - CHART
        /// <summary>
        /// Pages a child's check-in days newest first, ten per page, counting ratings of 1, 3 and
        /// 5. For a routine saved as a full check-in the counts come from its activity rows; for a
        /// light check-in they come from the routine's own value. Example: a full routine with
        /// activities 5, 5, 3 gives value5Count 2 and value3Count 1. Two light routines rated 1 and
        /// 5 give value1Count 1 and value5Count 1.
        /// </summary>
        public async Task<List<Models.CheckInDay>> CheckInDays(int childId, int page)
        {
            var sql = $@"
    select
        cir.[Date] checkInDate,
		cir.isFullCheckIn,
		case when cir.IsFullCheckIn=1 then  sum(case when ci.[Value]=1 then 1 else 0 end) else sum(case when cir.[Value]=1 then 1 else 0 end) end value1Count,
		case when cir.IsFullCheckIn=1 then  sum(case when ci.[Value]=3 then 1 else 0 end) else sum(case when cir.[Value]=3 then 1 else 0 end) end value3Count,
		case when cir.IsFullCheckIn=1 then  sum(case when ci.[Value]=5 then 1 else 0 end) else sum(case when cir.[Value]=5 then 1 else 0 end) end value5Count


    from
        CheckInRoutine cir
        left join CheckIn ci on ci.[Date] = cir.[Date] and ci.RoutineId = cir.RoutineId and ci.[Value] > 0
	where
		cir.childId = {childId}
		and cir.[Value] > 0
	group by
		cir.[date], cir.IsFullCheckIn
	order by
		cir.[date] desc
    limit 10 offset {page * 10}

";
            // Rows are grouped by date and isFullCheckIn together, so a day with both full and
            // light routine check-ins comes back as two rows.
            return await conn.QueryAsync<Models.CheckInDay>(sql);
        }

        /// <summary>
        /// Returns who last updated the child's check-in that day, or null. SingleOrDefault relies
        /// on the save methods keeping one row per child and day.
        /// </summary>
        public async Task<Models.ChildCheckIn> ChildCheckInGet(int childId, DateTime date)
        {
            return (await conn.QueryAsync<Models.ChildCheckIn>("select * from ChildCheckIn where childId=? and date=? ", childId, date.Date)).SingleOrDefault();
        }
        #endregion TOOL USE - CHART

        #region RWRDS



        /// <summary>
        /// Rebuilds running balances from one day forward. It starts from the balance of the newest
        /// row dated before that day (0 when there is none). It then adds each non-deleted row's
        /// value in date order, stores the running total, and flags every touched row ready to
        /// send. Example: a prior balance of 10, then an earn of 3 and an adjustment of -2, give 13
        /// and 11.
        /// </summary>
        private async Task ChildTokenLedgerUpdateBalance(int childId, DateTime date)
        {
            var sql = @"
select
    tokenBalance
from
    ChildTokenLedger
where
    childId = ?
    and date < ?
    and isDeleted = 0
order by
    date desc
limit 
    1";
            // The test is date < midnight of the day, so every row of that day, timed adjustments
            // included, is recomputed below rather than used as the start.
            int balance = await conn.ExecuteScalarAsync<int>(sql, childId, date.Date);

            var all = await conn.QueryAsync<Models.ChildTokenLedger>("select * from ChildTokenLedger where childId=? and isDeleted=0 and date >= ? order by date", childId, date.Date);

            foreach (var tl in all)
            {
                balance += tl.value;
                tl.tokenBalance = balance;
                tl.syncStatus = DL_READYTOSEND;
                await conn.UpdateAsync(tl);
            }
        }
        /// <summary>
        /// Applies edited reward settings. Turning tokens on forces reminders off; turning tokens
        /// off soft-deletes the child's whole ledger; either change stores useToken with today as
        /// the start date. If the reminder flag now differs from the stored one, a notification row
        /// with the new isActive is saved. Example: with tokens off and reminders on, enabling
        /// tokens sets reminders false, which differs from the stored true, so the notification is
        /// saved inactive.
        /// </summary>
        public async Task RewardsSettingsSave(Models.RewardsSettingsData rewardsSettingsData)
        {

            bool currentUseToken = await conn.ExecuteScalarAsync<bool>("select useToken from Child where id=?", rewardsSettingsData.childId);
            // Read before any change, so the comparison below is against the stored value, not
            // against the override applied when tokens are enabled.
            bool currentRewardRemindersOn = await conn.ExecuteScalarAsync<bool>("select isActive from Notification where type=10");

            if (currentUseToken != rewardsSettingsData.useToken)
            {
                if (rewardsSettingsData.useToken)
                {
                    rewardsSettingsData.rewardRemindersOn = false;
                }
                else
                {
                    // Every ledger row of the child is soft-deleted and queued, so the balance
                    // starts again at 0 if tokens are turned back on.
                    await conn.ExecuteAsync($"update ChildTokenLedger set isDeleted=1, syncStatus={DL_READYTOSEND} where childId=?", rewardsSettingsData.childId);
                }

                await UseTokenSave(rewardsSettingsData.childId, rewardsSettingsData.useToken, DateTime.Today);
            }

            if (currentRewardRemindersOn != rewardsSettingsData.rewardRemindersOn)
            {
                // NotificationSave builds the key from type, number, child and entity id, and
                // marks an existing row deleted when isActive is false.
                Models.Notification n = new()
                {
                    childId = AppState.SelectedChildId,
                    type = GlobalConstants.NOTFICATION_OWN_PERSONALIZED_ALERT,
                    number = 1,
                    entityId = Guid.Empty,
                    isActive = rewardsSettingsData.rewardRemindersOn,
                    isRoutine = true,
                    routineId = Guid.Empty,
                    day = 0,
                    time = 0
                };

                await NotificationSave(n);
            }
        }

        #endregion RWRDS

        #region FUNCTIONAL COMMUNICATION TRAINING

        /// <summary>
        /// GetAsync throws when no Fct has this id; FctSessionGet below behaves the same way for
        /// sessions.
        /// </summary>
        public async Task<Models.Fct> FctGet(Guid fctId)
        {
            return await conn.GetAsync<Models.Fct>(fctId);
        }

        /// <summary>
        /// Non-deleted Fcts of the selected child, sorted by targeted behavior with case ignored.
        /// </summary>
        public async Task<List<Models.Fct>> FctsGet()
        {
            int childId = AppState.SelectedChildId;
            return await conn.QueryAsync<Models.Fct>($"select * from Fct where childId={childId} and isDeleted=0 order by targetedBehavior COLLATE NOCASE ASC");
        }

        public async Task<Models.FctSession> FctSessionGet(Guid fctSessionId)
        {
            return await conn.GetAsync<Models.FctSession>(fctSessionId);
        }

        /// <summary>
        /// Details of one session, ordered by attempt number.
        /// </summary>
        public async Task<List<Models.FctSessionDetail>> FctSessionDetailsGet(Guid fctSessionId)
        {
            return await conn.QueryAsync<Models.FctSessionDetail>(@"
select 
    *
from 
    FctSessionDetail fsd
where 
    fsd.fctSessionId=?
order by 
    fsd.attemptNumber
", fctSessionId);
        }

        /// <summary>
        /// Upserts the session and removes all its detail rows. Callers then save each detail
        /// through FctSessionDetailSave; details saved before this call would be deleted here.
        /// </summary>
        public async Task FctSessionSave(Models.FctSession fctSession)
        {
            fctSession.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(fctSession);
            await conn.ExecuteAsync("delete from FctSessionDetail where fctSessionId=?", fctSession.id);
        }

        public async Task FctSessionDetailSave(Models.FctSessionDetail fctSessionDetail)
        {
            fctSessionDetail.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(fctSessionDetail);
        }

        /// <summary>
        /// Soft delete: the row stays with isDeleted set so the deletion is sent on the next sync,
        /// and readers filter it out.
        /// </summary>
        public async Task FctSessionDelete(Guid fctSessionId)
        {
            await conn.ExecuteAsync($"update FctSession set isDeleted=1, syncStatus={DL_READYTOSEND} where id=?", fctSessionId);
        }

        /// <summary>
        /// Ten non-deleted sessions per page for the selected child, newest first, with the Fct's
        /// behavior and strategy joined in. page defaults to 0.
        /// </summary>
        public async Task<List<Models.FctSessionDisplay>> FctSessionsLightForPage(int page = 0)
        {
            return await conn.QueryAsync<Models.FctSessionDisplay>($@"
select 
    fs.id,
    fs.sessionDateTime,
    fs.unsuccessful,
    fs.successfulPrompts,
    fs.successfulIndependent,
    f.targetedBehavior,
    f.communicationStrategy
from 
    FctSession fs
	join Fct f on f.id = fs.fctId
where 
    fs.isDeleted=0
    and fs.childid={AppState.SelectedChildId}
order by 
    fs.sessionDateTime desc
limit 10 offset {page * 10}
");
        }

        #endregion FUNCTIONAL COMMUNICATION TRAINING

        #region TASK SEQUENCING

        /// <summary>
        /// Loads one Ts by id and attaches its steps in step-number order. GetAsync throws if the
        /// id is unknown.
        /// </summary>
        public async Task<Models.Ts> TsGet(Guid tsId)
        {
            var ts = await conn.GetAsync<Models.Ts>(tsId);
            ts.steps = await conn.QueryAsync<Models.TsStep>(@"
select 
    *
from 
    TsStep tsStep
where 
    tsStep.tsId=?
order by 
    tsStep.number
", tsId);

            return ts;
        }

        public async Task<Models.TsSession> TsSessionGet(Guid tsSessionId)
        {
            return await conn.GetAsync<Models.TsSession>(tsSessionId);
        }

        /// <summary>
        /// Steps recorded for one session, ordered by step number.
        /// </summary>
        public async Task<List<Models.TsSessionStep>> TsSessionStepsGet(Guid tsSessionId)
        {
            return await conn.QueryAsync<Models.TsSessionStep>(@"
select 
    *
from 
    TsSessionStep
where 
    tsSessionId=?
order by 
    number
", tsSessionId);
        }

        /// <summary>
        /// Same order rule as FctSessionSave: saving the session deletes its step rows, so
        /// TsSessionStepSave must be called for each step afterwards.
        /// </summary>
        public async Task TsSessionSave(Models.TsSession tsSession)
        {
            tsSession.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(tsSession);
            await conn.ExecuteAsync("delete from TsSessionStep where tsSessionId=?", tsSession.id);
        }

        public async Task TsSessionStepSave(Models.TsSessionStep tsSessionStep)
        {
            tsSessionStep.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(tsSessionStep);
        }

        /// <summary>
        /// Soft delete, queued for sync.
        /// </summary>
        public async Task TsSessionDelete(Guid tsSessionId)
        {
            await conn.ExecuteAsync($"update TsSession set isDeleted=1, syncStatus={DL_READYTOSEND} where id=?", tsSessionId);
        }

        /// <summary>
        /// Ten non-deleted sessions per page, newest first. The child filter is on the joined Ts,
        /// because a session is linked to a child only through tsId.
        /// </summary>
        public async Task<List<Models.TsSessionDisplay>> TsSessionsLightForPage(int page = 0)
        {
            return await conn.QueryAsync<Models.TsSessionDisplay>($@"
select 
    tss.id,
    tss.sessionDateTime,
    tss.completedIndependently,
    tss.inProgress,
	tss.notIntroduced,
	ts.tsName
from 
    TsSession tss
	join Ts ts on ts.id = tss.tsId
where 
    tss.isDeleted=0
    and ts.childId = {AppState.SelectedChildId}
order by 
    tss.sessionDateTime desc
limit 10 offset {page * 10}
");
        }

        #endregion TASK SEQUENCING

        #region PARENT COURSES LESSSONS

        /// <summary>
        /// Stores a quiz score keyed by lesson and quiz, and counts how often it was scored.
        /// Example: parentLessonId 12 and quizId 3 give the key '12_3'; the first save stores
        /// scoredCount 1 and the next 2. Insert-or-replace then overwrites the earlier row with the
        /// new score.
        /// </summary>
        public async Task QuizResultsSet(Models.ParentLessonQuizResult quizResults)
        {
            quizResults.pk = $"{quizResults.parentLessonId}_{quizResults.quizId}";
            var existingPl = await conn.FindAsync<Models.ParentLessonQuizResult>(quizResults.pk);

            if(existingPl!= null)
            {
                quizResults.scoredCount = existingPl.scoredCount + 1;
            }
            else
            {
                quizResults.scoredCount = 1;
            }

            quizResults.isDeleted = false;
            quizResults.scoredDate = DateTime.Now;
            quizResults.syncStatus = DL_READYTOSEND;

            await conn.InsertOrReplaceAsync(quizResults);
        }

        /// <summary>
        /// Stores one answered question keyed by quiz and question; a repeat answer replaces the
        /// previous row.
        /// </summary>
        public async Task QuizQuestionSet(Models.ParentLessonQuizQuestion quizQuestion)
        {
            quizQuestion.pk = quizQuestion.quizId + "_" + quizQuestion.questionId;
            quizQuestion.isDeleted = false;
            quizQuestion.savedDate = DateTime.Now;
            quizQuestion.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(quizQuestion);
        }

        /// <summary>
        /// One lesson with its Lesson details joined in. Single throws when the id or its Lesson
        /// row is missing.
        /// </summary>
        public async Task<Models.ParentLessonUI> ParentLessonUIGet(int parentLessonId)
        {
            var sql = $@"

                        select
	                        pl.parentLessonId,
	                        pl.lessonId,
	                        pl.isActive,
	                        pl.progress,
	                        pl.startedDate,
	                        pl.complete,
	                        pl.completedDate,
	                        pl.followUpId,
	                        l.name,
	                        l.folder,
	                        l.minutes,
	                        l.courseId
                        from
	                        ParentLesson pl
	                        join Lesson l on l.id = pl.lessonId
                        where
                            pl.parentLessonId = {parentLessonId}
                                ";

            return (await conn.QueryAsync<Models.ParentLessonUI>(sql)).Single();
        }


        /// <summary>
        /// Adds or removes a bookmark. The key holds lesson and page but not language, so there is
        /// one row per page whichever language set it. A removal is kept as a row with isDeleted
        /// true so it reaches the server, and the readers filter it out.
        /// </summary>
        public async Task ParentLessonBookmarkSet(Models.ParentLessonBookmark parentLessonBookmark)
        {           
            parentLessonBookmark.pk = $"{parentLessonBookmark.parentLessonId}_{parentLessonBookmark.pageId}";
            parentLessonBookmark.syncStatus = DL_READYTOSEND;
            parentLessonBookmark.isDeleted = !parentLessonBookmark.isAdd;            
            await conn.InsertOrReplaceAsync(parentLessonBookmark);

        }

        /// <summary>
        /// Throws when no ParentLesson has this id.
        /// </summary>
        public async Task<Models.ParentLesson> ParentLessonGet(int parentLessonId)
        {
            return await conn.GetAsync<Models.ParentLesson>(parentLessonId);
        }

        /// <summary>
        /// Keeps one state row per lesson, state type and language by deleting any existing one
        /// before inserting.
        /// </summary>
        public async Task ParentLessonStateSet(Models.ParentLessonState pls)
        {
            pls.syncStatus = DL_READYTOSEND;
            await conn.ExecuteAsync($"delete from ParentLessonState where parentLessonId={pls.parentLessonId} and stateType=? and lang=?", pls.stateType, pls.lang);
            await conn.InsertAsync(pls);

        }

        /// <summary>
        /// Marks a follow-up required only if it is neither required nor completed yet, so rows
        /// already in either state are not queued again.
        /// </summary>
        public async Task ParentFollowUpSetRequired(int followUpId)
        {
            await conn.ExecuteAsync($"update ParentFollowUp set required=1, syncStatus={DL_READYTOSEND} where followUpId={followUpId} and required=0 and completed=0");
        }

        /// <summary>
        /// Activates the lesson with the next higher displayOrder among all ParentLesson rows.
        /// Example: with displayOrders 4, 5 and 7 and input 4, it picks 5; if 5 is already active
        /// nothing changes. Nothing happens when no later lesson exists.
        /// </summary>
        public async Task ParentLessonActivateNext(int displayOrder)
        {
            var sql = $@"
                select
                    *
                from
                    ParentLesson
                where
    
                    displayOrder > {displayOrder}
                order by
                    displayOrder
                limit 
                    1
            ";
            Models.ParentLesson nextLesson = (await conn.QueryAsync<Models.ParentLesson>(sql)).SingleOrDefault();
            if (nextLesson != null && !nextLesson.isActive)
            {
                nextLesson.syncStatus = DL_READYTOSEND;
                nextLesson.isActive = true;
                await conn.UpdateAsync(nextLesson);
            }
        }

        /// <summary>
        /// Upsert by primary key, queued for sync.
        /// </summary>
        public async Task ParentLessonSave(Models.ParentLesson parentLesson)
        {
            parentLesson.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(parentLesson);
        }

        /// <summary>
        /// Non-deleted bookmarks of a lesson in one language.
        /// </summary>
        public async Task<List<Models.ParentLessonBookmark>> PearentLessonBookmarksGet(int parentLessonId, string lang)
        {
            return await conn.QueryAsync<Models.ParentLessonBookmark>($"select * from ParentLessonBookmark where parentLessonId={parentLessonId} and lang=? and isDeleted=0", lang);
        }

        public async Task<List<Models.ParentLessonState>> ParentLessonStatesGet(int parentLessonId, string lang)
        {
            // All state rows of a lesson in one language; the embedded line breaks only lay out
            // the SQL.
            return await conn.QueryAsync<Models.ParentLessonState>($"select \r\n    *\r\nfrom\r\n    ParentLessonState\r\nwhere\r\n    parentLessonId = {parentLessonId}\r\n    and lang = ?\r\n", lang);
        }

        public async Task<List<Models.Lesson>> LessonsGet()
        {
            return await conn.Table<Models.Lesson>().ToListAsync();
        }

        /// <summary>
        /// Returns every course in display order with its lessons attached, or null rather than an
        /// empty list when there are no courses. Lessons are loaded with one query per course,
        /// ordered by ParentLesson displayOrder.
        /// </summary>
        public async Task<List<Models.ParentCourse>> ParentCoursesAndLessonsGet()
        {
            var courses = await conn.QueryAsync<Models.ParentCourse>("select id courseId, title, icon, displayOrder from Course order by displayOrder");

            if (courses.Count == 0)
                return null;

            foreach (var c in courses)
            {

                var sql = $@"

                        select
	                        pl.parentLessonId,
	                        pl.lessonId,
	                        pl.isActive,
	                        pl.progress,
	                        pl.startedDate,
	                        pl.complete,
	                        pl.completedDate,
	                        pl.followUpId,
	                        l.name,
	                        l.folder,
	                        l.minutes,
	                        l.courseId
                        from
	                        ParentLesson pl
	                        join Lesson l on l.id = pl.lessonId
                        where
                            l.courseId = {c.courseId}
                        order by
                            pl.displayOrder
                                ";
                c.lessons = await conn.QueryAsync<Models.ParentLessonUI>(sql);
            }


            return courses;
        }

        public async Task<List<Models.ParentFeature>> ParentFeaturesGet()
        {
            return await conn.QueryAsync<Models.ParentFeature>("select * from ParentFeature");
        }

        /// <summary>
        /// Three separate counts over all ParentLesson rows: total, completed, and started
        /// (startedDate not null).
        /// </summary>
        public async Task<Models.ParentLessonStatus> ParentLessonStatusGet()
        {
            return new Models.ParentLessonStatus()
            {
                total = await conn.ExecuteScalarAsync<int>("select count(*) from ParentLesson"),
                completed = await conn.ExecuteScalarAsync<int>("select count(*) from ParentLesson where complete = 1"),
                started = await conn.ExecuteScalarAsync<int>("select count(*) from ParentLesson where startedDate is not null"),
            };
        }

        /// <summary>
        /// True when a ParentFeature row for the feature has Status above 2; with no such row the
        /// scalar is false.
        /// </summary>
        public async Task<bool> FeatureActive(int featureId)
        {
            return await conn.ExecuteScalarAsync<bool>($"select 1 from ParentFeature where FeatureId={featureId} and Status > 2");
        }

        /// <summary>
        /// Each of these wrappers passes one GlobalConstants feature id to FeatureActive, so all of
        /// them use the same Status &gt; 2 rule.
        /// </summary>
        public Task<bool> SetupReinforcersInEnabled()
        {
            return FeatureActive(GlobalConstants.FEATURE_SET_UP_REINFORCERS);
        }
        public Task<bool> TokenEconomyEnabled()
        {
            return FeatureActive(GlobalConstants.FEATURE_TOKEN_ECONOMY);
        }
        public Task<bool> TsPromptsEnabled()
        {
            return FeatureActive(GlobalConstants.FEATURE_TASK_SEQ_PROMPTS);
        }
        public Task<bool> FullCheckInEnabled()
        {
            return FeatureActive(GlobalConstants.FEATURE_FULL_CHECKIN);
        }
        public Task<bool> VisualScheduleEnabled()
        {
            return FeatureActive(GlobalConstants.FEATURE_VISUAL_SCHEDULE);
        }
        public Task<bool> IncidentsActive()
        {
            return FeatureActive(GlobalConstants.FEATURE_INCIDENTS);
        }
        public Task<bool> CheckInActive()
        {
            return FeatureActive(GlobalConstants.FEATURE_CHECK_IN);
        }

        /// <summary>
        /// Reads the child's useToken flag; false when the child does not exist.
        /// </summary>
        public async Task<bool> UseTokenGet(int childId)
        {

            return await conn.ExecuteScalarAsync<bool>("select useToken from Child where id=?", childId);
        }

        #endregion PARENT COURSES LESSSONS

        #region MESSAGES

        /// <summary>
        /// Insert-or-replace that leaves syncStatus alone, so the row keeps whatever status the
        /// caller set.
        /// </summary>
        public async Task UserMessageInsert(Models.UserMessage um)
        {
            await conn.InsertOrReplaceAsync(um);
        }

        /// <summary>
        /// First Parent row, or null.
        /// </summary>
        public async Task<Models.Parent> ParentGet()
        {
            return await conn.Table<Models.Parent>().FirstOrDefaultAsync();
        }

        /// <summary>
        /// Builds the contact list. Clinicians come first (messageUserType 2) unless the provider
        /// is disabled, then all non-deleted caregivers (type 3), each with their send permission.
        /// Each contact's messages, sent or received, are then counted.
        /// </summary>
        public async Task<List<Models.MessageUser>> MessagesGetUsers(bool messageProviderDisabled)
        {            
            var appContacts = new List<Models.MessageUser>();

            if (!messageProviderDisabled)
            {
                var pcs = await conn.QueryAsync<Models.ParentClinician>("select * from ParentClinician where isDeleted = 0");
                foreach (var pc in pcs)
                {
                    var mc = new Models.MessageUser()
                    {
                        messageUserType = 2,
                        userId = pc.clinicianId,
                        name = pc.firstName + " " + pc.lastName,
                        canSendMessage = pc.hasPermission

                    };

                    appContacts.Add(mc);
                }
            }

            var cgss = await conn.QueryAsync<Models.Caregiver>("select * from Caregiver where isDeleted = 0");
            foreach (var cg in cgss)
            {
                var mc = new Models.MessageUser()
                {
                    messageUserType = 3,
                    userId = cg.caregiverId,
                    name = cg.firstName + " " + cg.lastName,
                    canSendMessage = cg.isActive

                };

                appContacts.Add(mc);
            }

            
            foreach (var c in appContacts)
            {
                // count(isViewed) counts messages and sum(isViewed) counts viewed ones, so the
                // difference is the unread count. Example: 7 messages with 4 viewed give
                // messageCount 7 and newMessageCount 3. One query runs per contact.
                var ms = (await conn.QueryAsync<Models.MessageUserMessages>($"select count(isViewed) countMessages, sum(isViewed) countViewed from UserMessage where (fromUserId={c.userId} or toUserId={c.userId}) and isDeleted = 0")).SingleOrDefault();
                    
                if(ms != null)
                {
                    c.newMessageCount = ms.countMessages - ms.countViewed;
                    c.messageCount = ms.countMessages;
                }
            }

            return appContacts;
        }

        /// <summary>
        /// Returns a one-element list holding the primary parent (messageUserType 4), with message
        /// counts worked out as in MessagesGetUsers. Throws when there is no Parent row.
        /// </summary>
        public async Task<List<Models.MessageUser>> MessagesGetPrimaryParent()
        {
            var appContacts = new List<Models.MessageUser>();

            var p = await conn.Table<Models.Parent>().FirstOrDefaultAsync();
            var mc = new Models.MessageUser()
            {
                messageUserType = 4,
                userId = p.primaryUserId,
                name = p.primaryParentName,
                canSendMessage = true
            };
            appContacts.Add(mc);
            
            foreach(var c in appContacts )
            {

                var ms = (await conn.QueryAsync<Models.MessageUserMessages>($"select count(isViewed) countMessages, sum(isViewed) countViewed from UserMessage where (fromUserId={c.userId} or toUserId={c.userId}) and isDeleted = 0")).SingleOrDefault();

                if (ms != null)
                {
                    c.newMessageCount = ms.countMessages - ms.countViewed;
                    c.messageCount = ms.countMessages;
                }
            }

            return appContacts;
        }
        #endregion MESSAGES

        #region PARENT AND CAREGIVERS

        /// <summary>
        /// Saves the parent and then pushes it into AppState, so app state reflects what was
        /// stored.
        /// </summary>
        public async Task ParentSave(Models.Parent parent)
        {
            parent.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(parent);

            AppState.SetParentAppState(parent);
        }

        public async Task<List<Models.ParentClinician>> ParentCliniciansGet()
        {
            return await conn.QueryAsync<Models.ParentClinician>("select * from ParentClinician where isDeleted = 0");
        }

        /// <summary>
        /// Throws when no clinician has this id.
        /// </summary>
        public async Task<Models.ParentClinician> ParentClinicianGet(int clinicianId)
        {
            return await conn.GetAsync<Models.ParentClinician>(clinicianId);
        }

        

        /// <summary>
        /// UpdateAsync changes an existing row only; a clinician not yet stored is not inserted.
        /// </summary>
        public async Task ParentClinicianSave(Models.ParentClinician parentClinician)
        {
            parentClinician.syncStatus = DL_READYTOSEND;
            await conn.UpdateAsync(parentClinician);
        }

        public async Task<List<Models.Caregiver>> CaregiversForParentGet()
        {
            return await conn.QueryAsync<Models.Caregiver>("select * from Caregiver where isDeleted=0");
        }

        public async Task<Models.Caregiver> CaregiverGet(int id)
        {
            return await conn.GetAsync<Models.Caregiver>(id);
        }

        /// <summary>
        /// Updates an existing row without touching syncStatus. Caregiver is not among the tables
        /// the *ToSyncGet methods collect.
        /// </summary>
        public async Task CaregiverSave(Models.Caregiver caregiver)
        {            
            await conn.UpdateAsync(caregiver);
        }

        /// <summary>
        /// Invites that are not deleted and whose account has not been created yet.
        /// </summary>
        public async Task<List<Models.CaregiverInvite>> PendingCaregiversForParentGet()
        {
            return await conn.QueryAsync<Models.CaregiverInvite>("select * from CaregiverInvite where isDeleted=0 and accountCreated=0");
        }

        public async Task<Models.CaregiverInvite> CaregiverInviteGet(int id)
        {
            return await conn.GetAsync<Models.CaregiverInvite>(id);
        }


        public async Task<List<Models.CaregiverChild>> CaregiverChildrenGet(int caregiverId)
        {
            return await conn.QueryAsync<Models.CaregiverChild>($"select * from CaregiverChild where caregiverId={caregiverId}");
        }
        

        /// <summary>
        /// Updates an existing invite only, without changing syncStatus.
        /// </summary>
        public async Task CaregiverInviteSave(Models.CaregiverInvite caregiverInvite)
        {            
            await conn.UpdateAsync(caregiverInvite);
        }

        /// <summary>
        /// Reads CaregiverInviteChild rows into the CaregiverChild model, so fields are matched by
        /// column name.
        /// </summary>
        public async Task<List<Models.CaregiverChild>> CaregiverInviteChildrenGet(int caregiverInviteId)
        {
            return await conn.QueryAsync<Models.CaregiverChild>($"select * from CaregiverInviteChild where caregiverInviteId={caregiverInviteId}");
        }


        #endregion PARENT AND CAREGIVERS

        #region PARENT CHILD AND PARENT CHILD HELPER
        /// <summary>
        /// Maps every Child row to the helper, renaming id to childId.
        /// </summary>
        public async Task<List<Models.ParentChildHelper>> GetChildrenAsParentChild()
        {
            return await conn.QueryAsync<Models.ParentChildHelper>("select id childId, firstName, lastName from Child"); // ParentChildHelper is a child
        }

        public async Task<int> ChildrenCount()
        {
            return await conn.ExecuteScalarAsync<int>("select count(*) from Child");
        }

        /// <summary>
        /// First Child row in table order, or null.
        /// </summary>
        public async Task<Models.Child> ChildGetFirst()
        {
            return await conn.Table<Models.Child>().FirstOrDefaultAsync();
        }
        #endregion PARENT CHILD AND PARENT CHILD HELPER

        #region CHILD SCHEDULE

        /// <summary>
        /// Active, non-deleted behaviors the child has selected, in display order.
        /// </summary>
        public async Task<List<Models.ChildBehavior>> BehaviorsSelectedForChild(int childId)
        {            
            return await conn.QueryAsync<Models.ChildBehavior>(
                $@"select 
        *
    from
        ChildBehavior
	where
		ChildId = {childId}
		and IsDeleted = 0
		and IsActive = 1
        and IsSelected = 1

    order by
        DisplayOrder
    
	"
            );
        }

        /// <summary>
        /// Same as BehaviorsSelectedForChild without the isSelected filter, so the caller gets
        /// every active behavior along with its selected flag.
        /// </summary>
        public async Task<List<Models.ChildBehavior>> BehaviorsWithSelectedForChild(int childId)
        {
            return await conn.QueryAsync<Models.ChildBehavior>(
                $@"select 
        *
    from
        ChildBehavior
	where
		ChildId = {childId}
		and IsDeleted = 0
		and IsActive = 1
    order by
        DisplayOrder
    
	"
            );
        }

        /// <summary>
        /// RoutinesGetForDate for today.
        /// </summary>
        public async Task<List<Models.Routine>> RoutinesGetActive(int childId, bool getAll = false)
        {
            return await RoutinesGetForDate(childId, DateTime.Today, getAll);
        }

        /// <summary>
        /// Loads the child's routines in effect on a date, each with its activities. A row is in
        /// effect when activatedDate &lt;= date &lt; deactivatedDate and it is not deleted. With
        /// the day filter on, Saturday and Sunday keep only rows with isWeekend = 1 and other days
        /// only rows with isWeekday = 1, for routines and activities alike.
        /// </summary>
        public async Task<List<Models.Routine>> RoutinesGetForDate(int childId, DateTime date, bool getAll = false)
        {
            string sql = "";
            bool isWeekend = (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday);
            // getAll turns off both the weekday and weekend filters.
            bool filterByDayType = !getAll;
            bool useWeekdayFlag = (filterByDayType && !isWeekend);
            bool useWeekendFlag = filterByDayType && isWeekend;

            sql = $@"
            select
				        s.routineId,
		                s.name,
                        s.isWeekend,
                        s.isWeekday,
                        s.weekdayStartTime,
                        s.weekdayEndTime,
                        s.weekendStartTime,
                        s.weekendEndTime
			from
				Routine s
			where
				s.ChildId = ?
				and ? >= s.activatedDate
				and ? < s.deactivatedDate
				and s.isDeleted = 0
                {(useWeekdayFlag ? "and s.isWeekday = 1" : "")}
                {(useWeekendFlag ? "and s.isWeekend = 1" : "")}
			order by
				s.displayOrder, s.isWeekday desc
";

            // The three ? marks take childId, then the date for the activation check, then the
            // date for the deactivation check. A routine whose deactivatedDate is the given day
            // itself is excluded, because the upper bound is strict.
            var routines = await conn.QueryAsync<Models.Routine>(sql, childId, date.Date, date.Date);

            foreach (var s in routines)
            {
                string sql2 = $@"

                        select
		                    si.name,
		                    si.id,
                            si.isWeekday,
                            si.isWeekend,
                            si.icon,
		                    si.displayOrder
	                    from    
                            Activity si
	                    where
		                    si.routineId = ?
                            and ? >= si.activatedDate
                            and ? < si.deactivatedDate
		                    and si.isDeleted = 0

                            {(useWeekdayFlag ? "and si.isWeekday = 1" : "")}
                            {(useWeekendFlag ? "and si.isWeekend = 1" : "")}
                            
	                    order by
		                    si.displayOrder
";

                // One activity query per routine, with the same date window and day-type filter as
                // the routine.
                s.activities = await conn.QueryAsync<Models.Activity>(sql2, s.routineId, date.Date, date.Date);
            }

            return routines;
        }

        /// <summary>
        /// Routines not deleted whose deactivatedDate is after today. activatedDate and the weekday
        /// and weekend flags are not checked, and activities are not loaded.
        /// </summary>
        public async Task<List<Models.Routine>> RoutinesGetActiveRoutines(int childId)
        {
            var sql = "";
            sql = @"
                        select
				        s.routineId,
		                s.name,
                        s.isWeekend,
                        s.isWeekday,
                        s.weekdayStartTime,
                        s.weekdayEndTime,
                        s.weekendStartTime,
                        s.weekendEndTime
			    from
				    Routine s
			    where
				    s.ChildId = ?
				    and s.deactivatedDate > ?
				    and s.isDeleted = 0
    			order by
	    			s.displayOrder, s.isWeekday desc
            ";

            return await conn.QueryAsync<Models.Routine>(sql, childId, DateTime.Today.Date);
        }

        #endregion CHILD SCHEDULE

        #region VISUAL SCHEDULE

        public async Task<Models.Activity> ActivityGet(Guid activityId)
        {
            return await conn.GetAsync<Models.Activity>(activityId);
        }
        /// <summary>
        /// Updates an existing activity row and queues it for sync; a missing row is not inserted.
        /// </summary>
        public async Task ActivitySaveActivity(Models.Activity activity)
        {
            activity.syncStatus = DL_READYTOSEND;
            await conn.UpdateAsync(activity);
        }

        #endregion VISUAL SCHEDULE

        #region NOTIFICATIONS

        /// <summary>
        /// The child's notifications plus those stored with childId -1, sorted by type descending
        /// and then by number.
        /// </summary>
        public async Task<List<Models.Notification>> NotificationsGet(int childId)
        {
            return await conn.QueryAsync<Models.Notification>($"select *  from Notification where (childId={childId} or childId=-1) and isDeleted=0 order by type desc, number");
        }

        #endregion NOTIFICATIONS

        #region EDIT CHILD REINFORCER

        public async Task<Models.ChildReinforcer> ChildReinforcerGet(Guid id)
        {
            return await conn.GetAsync<Models.ChildReinforcer>(id);
        }

        public async Task<Models.ChildReinforcerUsage> ChildReinforcerUsageGet(Guid id)
        {
            return await conn.GetAsync<Models.ChildReinforcerUsage>(id);
        }

        /// <summary>
        /// Non-deleted reinforcers of the child, ordered by IsSpecial and then by Type.
        /// </summary>
        public async Task<List<Models.ChildReinforcer>> ChildReinforcersGet(int childId)
        {
            return await conn.QueryAsync<Models.ChildReinforcer>(
               $@"select 
		                *
	                from
		                ChildReinforcer
	                where
		                ChildId = {childId}
		                and IsDeleted = 0
	                order by
		                IsSpecial,
		                [Type]"
               );
        }

        /// <summary>
        /// Builds the reinforcer editor data: three flags, then every non-deleted reinforcer with
        /// its non-deleted usages. The setup flag checks featureId 701 with Status above 1, a lower
        /// threshold than the Status &gt; 2 that FeatureActive uses.
        /// </summary>
        public async Task<Models.ChildReinforcerData> ChildReinforcersGetWithUsages(int childId)
        {
            var crd = new Models.ChildReinforcerData
            {
                isPrimary = AppState.IsPrimaryParent,
                setupReinforcersEnable = await conn.ExecuteScalarAsync<bool>("select 1 from ParentFeature where featureId=701 and Status > 1"),
                rewardRemindersOn = await conn.ExecuteScalarAsync<bool>("select isActive from Notification where type=10"),
                useToken = await conn.ExecuteScalarAsync<bool>("select useToken from Child where id=?", childId),
            };


            var crs = await conn.QueryAsync<Models.ChildReinforcer>(
                $@"select 
		                *
	                from
		                ChildReinforcer
	                where
		                ChildId = {childId}
		                and IsDeleted = 0
	                order by
		                IsSpecial,
		                [Type]"
               );


            foreach (var cr in crs)
            {
                // For each usage, usedFor is the linked behavior's replacement text. usedWhen is
                // 'Daily' for type 1, the routine name for type 2, the activity name for type 3,
                // and NULL for any other type. One query runs per reinforcer.
                var cru = await conn.QueryAsync<Models.ChildReinforcerUsage>($@"select 
cru.*
,
cb.Replacement usedFor
,
case 
				when cru.UsageType = 1 then 'Daily' 
				when cru.UsageType = 2 then s.[Name] 
				when cru.UsageType = 3 then si.[Name]
			end usedWhen

	from
		ChildReinforcerUsage cru
		left join ChildBehavior cb on cb.Id = cru.ChildBehaviorId
		left join Routine s on s.routineId = cru.routineId
		left join Activity si on si.id = cru.activityId
	where
		cru.ChildReinforcerId = '{cr.id}'
		and cru.IsDeleted = 0
	order by
		cru.UsageType		                

");

                cr.childReinforcerUsages = cru;
            }


            crd.childReinforcers = crs;




            return crd;
        }

        /// <summary>
        /// Soft-deletes the reinforcer and all its usages, marking them inactive and queued for
        /// sync; the usages are updated first, then the reinforcer.
        /// </summary>
        public async Task ChildReinforcerDelete(Guid id)
        {
            await conn.ExecuteAsync($"update ChildReinforcerUsage set isActive = 0, isDeleted=1, syncStatus={DL_READYTOSEND} where childReinforcerId='{id}'");
            await conn.ExecuteAsync($"update ChildReinforcer set isActive = 0, isDeleted=1, syncStatus={DL_READYTOSEND} where id='{id}'");
        }

        /// <summary>
        /// Soft-deletes one usage and marks it inactive.
        /// </summary>
        public async Task ChildReinforcerUsageDelete(Guid id)
        {
            await conn.ExecuteAsync($"update ChildReinforcerUsage set isActive = 0,  isDeleted=1, syncStatus={DL_READYTOSEND} where id='{id}'");
        }

        #endregion EDIT CHILD REINFORCER

        #region STRATEGIES

        /// <summary>
        /// Returns the ids of strategies selected for the child. Every row carries isSelected 1;
        /// unselected strategies are simply absent.
        /// </summary>
        public async Task<List<Models.StrategyWithSelected>> ChildStrategiesForChild(int childId)
        {
            return await conn.QueryAsync<Models.StrategyWithSelected>($@"

select
	strategyId,
    1 isSelected
from
	ChildStrategy
where
	ChildId = {childId}
	and IsDeleted = 0

");
        }


        #endregion STRATEGIES

        #region TOKEN ECONOMY
        /// <summary>
        /// Reinforcers the child can buy with tokens, with their token cost, sorted by name.
        /// </summary>
        public async Task<List<Models.ChildTokenReinforcer>> ChildTokenReinforcersGet(int childId)
        {
            return await conn.QueryAsync<Models.ChildTokenReinforcer>($@"
select
		cr.id,
		cr.reinforcer,	
        cr.tokenValue
	from
		ChildReinforcer cr
	where
		cr.ChildId = {childId}
        and cr.isTokenActive = 1
		and cr.IsDeleted = 0
    order by 
        cr.reinforcer
        ");
        }

        /// <summary>
        /// Pages the ledger ten rows at a time, newest first. Deleted rows and rows with value 0
        /// are left out, such as an earn row for a day with no 5 ratings.
        /// </summary>
        public async Task<List<Models.ChildTokenLedger>> GetTokenLedger(int childId, int page = 0)
        {
            return await conn.QueryAsync<Models.ChildTokenLedger>($@"
select 
	*
from 
	ChildTokenLedger ctl
where
	ctl.ChildId = {childId}
    and ctl.isDeleted = 0
    and ctl.Value <> 0
order by
	ctl.[Date] desc
limit 10 offset {page * 10}
        ");
        }

        /// <summary>
        /// Public access to getTokenBalance.
        /// </summary>
        public async Task<int> ChildTokenBalanceGet(int childId)
        {
            return await getTokenBalance(childId);
        }

        /// <summary>
        /// Spends tokens on a reinforcer by adding a ledger row with the negated token cost and the
        /// reduced balance. Example: balance 20 and tokenValue 8 store value -8 and tokenBalance
        /// 12. The balance is not checked, so a cost above it leaves the balance negative. GetAsync
        /// throws when the reinforcer id is unknown.
        /// </summary>
        public async Task ChildTokenLedgerCashInReward(int childId, Guid childReinforcerId)
        {
            int currentBalance = await getTokenBalance(childId);
            var rein = await conn.GetAsync<Models.ChildReinforcer>(childReinforcerId);

            var tl = new Models.ChildTokenLedger()
            {
                id = Guid.NewGuid(),
                childId = childId,
                type = TOKEN_TYPE_REWARD_CASHIN,
                date = DateTime.Now,
                value = rein.tokenValue * -1,
                tokenBalance = currentBalance - rein.tokenValue,
                note = rein.reinforcer,
                isDeleted = false,
                syncStatus = DL_READYTOSEND
            };
            await conn.InsertAsync(tl);
        }


        #endregion TOKEN ECONOMY

        #region PARENT LESSON BOOKMARKS

        /// <summary>
        /// Returns the courses that have bookmarks in the given language, in course display order.
        /// Each course's bookmarks are ordered by lesson order and then page index. Courses without
        /// bookmarks are dropped at the end.
        /// </summary>
        public async Task<List<Models.ParentCourse>> ParentLessonBookmarksGet(string lang)
        {
            string bookmarksSql = @"

                     
                    select 
                        plb.parentLessonId,
                        plb.pageId,
                        plb.title,
                        l.name lessonName,
                        l.folder,
                        l.courseId
                    from 
	                    ParentLessonBookmark plb 
	                    join ParentLesson pl on pl.parentLessonId = plb.parentLessonId
	                    join Lesson l on l.id = pl.lessonId
                    where 
	                    plb.isDeleted = 0 and plb.lang=? 
                    order 
	                    by pl.displayOrder, plb.pageIndex

                                ";

            var courses = await conn.QueryAsync<Models.ParentCourse>("select id courseId, title, icon, displayOrder from Course order by displayOrder");

            var bookmarks = await conn.QueryAsync<Models.ParentLessonBookmarkUI>(bookmarksSql, lang);
            var bookmarksGrouped = bookmarks.GroupBy(c => c.courseId);


            foreach (var sectionGroup in bookmarksGrouped)
            {
                // First throws if a bookmark's lesson points to a course id that is not in Course.
                var thisCourse = courses.Where(t => t.courseId == sectionGroup.Key).First();
                thisCourse.bookmarks = sectionGroup.ToList();

            }

            return courses.Where(t => t.bookmarks != null).ToList();

        }

        #endregion PARENT LESSON BOOKMARKS

        #region INCIDENTS



        public async Task<Models.Incident> IncidentGet(Guid incidentId)
        {
            return await conn.GetAsync<Models.Incident>(incidentId);
        }

        /// <summary>
        /// Non-deleted media of one incident.
        /// </summary>
        public async Task<List<Models.IncidentMedia>> IncidentMediaGetForIncident(Guid incidentId)
        {
            return await conn.QueryAsync<Models.IncidentMedia>("select * from IncidentMedia where incidentId=? and isDeleted=0", incidentId);
        }

        /// <summary>
        /// Media rows are keyed by file name. A row that is found is soft-deleted and queued; an
        /// unknown name does nothing.
        /// </summary>
        public async Task IncidentMediaDelete(string fileName)
        {
            var im = await conn.FindAsync<Models.IncidentMedia>(fileName);
            if (im != null)
            {
                im.isDeleted = true;
                im.syncStatus = DL_READYTOSEND;
                await conn.UpdateAsync(im);
            }
        }

        public async Task IncidentMediaSave(Models.IncidentMedia incidentMedia)
        {
            incidentMedia.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(incidentMedia);
        }

        /// <summary>
        /// Stamps the save time and queues the incident. For a new incident the creator name is the
        /// first Parent row's first and last name joined by a space. SQL gives NULL when there is
        /// no Parent row or either part is NULL.
        /// </summary>
        public async Task IncidentSave(Models.Incident incident, bool isNew)
        {
            incident.lastSavedDate = DateTime.Now;
            incident.syncStatus = DL_READYTOSEND;            
            if(isNew)
            {
                incident.createdByUserName = await conn.ExecuteScalarAsync<string>("select firstName || ' ' || lastName from Parent limit 1");
            }

            await conn.InsertOrReplaceAsync(incident);
        }

        /// <summary>
        /// Soft delete; true is bound as 1.
        /// </summary>
        public async Task IncidentDelete(Guid incidentId)
        {
            await conn.ExecuteAsync($"update Incident set isDeleted=?, syncStatus={DL_READYTOSEND} where id=?", true, incidentId);
        }

        /// <summary>
        /// Ten non-deleted incidents of the selected child per page, newest first, with the
        /// behavior text joined in. Incidents whose behavior row is missing are dropped by the
        /// inner join.
        /// </summary>
        public async Task<List<Models.IncidentDisplay>> IncidentDisplaysGet(int page = 0)
        {
            int childId = AppState.SelectedChildId;
            
            return await conn.QueryAsync<Models.IncidentDisplay>($@"
                select 
                    i.id, 
                    b.behavior,
                    i.startDateTime,
                    i.intensityId
                from 
                    Incident i 
                    join ChildBehavior b on b.id = i.childBehaviorId  
                where 
                    i.isDeleted=? 
                    and i.childId=?
                order by 
                    i.startDateTime desc
                limit 10 offset {page * 10}
                ", false, childId);
        }

        #endregion INCIDENTS

        #region SET UP

        #region NOTIFICATIONS

        /// <summary>
        /// Stores a notification under a composite key. childId is replaced by the selected child
        /// unless it equals NOTIFICATION_APPLIES_TO_ALL. The key is type × 1000 + number, then the
        /// child id, then the entity id as 32 hex digits; type 7, number 2, child 15 gives
        /// '7002_15_' followed by those digits. number must stay below 1000 to keep keys distinct.
        /// An inactive notification only marks an existing row deleted; an active one is inserted
        /// or replaced and undeleted.
        /// </summary>
        public async Task NotificationSave(Models.Notification notification)
        {
            if(notification.childId != GlobalConstants.NOTIFICATION_APPLIES_TO_ALL)
            {
                notification.childId = AppState.SelectedChildId;
            }            
            notification.pk = $"{(notification.type * 1000 + notification.number)}_{notification.childId}_{notification.entityId.ToString("N")}";            
            notification.syncStatus = DL_READYTOSEND;

            if (!notification.isActive)
            {                
                // When no row exists under the key nothing is written, so deactivating a
                // notification that was never stored has no effect.
                var existingItem = await conn.FindAsync<Models.Notification>(notification.pk);
                if(existingItem != null)
                {
                    notification.isDeleted=true;
                    await conn.UpdateAsync(notification);
                }                
            }
            else
            {                
                notification.isDeleted = false;
                await conn.InsertOrReplaceAsync(notification);
            }
        }

        /// <summary>
        /// Rebuilds the NotificationSave key from the same parts and fetches the row; GetAsync
        /// throws when it is absent. childId is used as given, so callers must pass the id that
        /// NotificationSave stored.
        /// </summary>
        public async Task<Models.Notification> NotificationGet(int type, int number, int childId, Guid entityId)
        {
            string pk = $"{(type * 1000 + number)}_{childId}_{entityId.ToString("N")}";
            return await conn.GetAsync<Models.Notification>(pk);
        }

        #endregion NOTIFICATIONS

        #region FOLLOW UP AND ADJUST

        /// <summary>
        /// Writes the four start and end times and queues the routine; other columns are left
        /// alone.
        /// </summary>
        public async Task FuRoutineTimeSave(Models.Routine routine)
        {
            await conn.ExecuteAsync($"update Routine set weekdayStartTime={routine.weekdayStartTime}, weekdayEndTime={routine.weekdayEndTime}, weekendStartTime={routine.weekendStartTime}, weekendEndTime={routine.weekendEndTime}, syncStatus = {DL_READYTOSEND} where routineId = '{routine.routineId}'");

        }

        /// <summary>
        /// Updates only when the value differs, so saving the same skill does not queue the child
        /// for sync.
        /// </summary>
        public async Task CommunicationSkillSave(int childId, int communicationSkill)
        {
            await conn.ExecuteAsync($"update Child set communicationSkill={communicationSkill}, syncStatus={DL_READYTOSEND} where id={childId} and communicationSkill <> {communicationSkill}");
        }

        public async Task FctSave(Models.Fct fct)
        {
            fct.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(fct);
        }

        /// <summary>
        /// Soft-deletes the Fct and every notification whose entityId is that Fct's id.
        /// </summary>
        public async Task FctDelete(Guid fctId)
        {
            await conn.ExecuteAsync($"update Fct set isDeleted=1, syncStatus={DL_READYTOSEND} where id=?", fctId);
            await conn.ExecuteAsync($"update Notification set isDeleted=1, syncStatus={DL_READYTOSEND} where entityId=?", fctId);
        }

        public async Task ChildReinforcerSave(Models.ChildReinforcer childReinforcer)
        {
            childReinforcer.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(childReinforcer);
        }

        /// <summary>
        /// Renames a reinforcer. The name is bound as a parameter and the id is written into the
        /// SQL.
        /// </summary>
        public async Task ReinforcerNameSave(Guid reinforcerId, string reinforcer)
        {
            await conn.ExecuteAsync($"update ChildReinforcer set reinforcer=?, syncStatus={DL_READYTOSEND} where id='{reinforcerId}'", reinforcer);
   
        }
        public async Task ChildReinforcerUsageSave(Models.ChildReinforcerUsage childReinforcerUsage)
        {
            childReinforcerUsage.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(childReinforcerUsage);
        }

        /// <summary>
        /// Selecting deletes any row for the child and strategy and inserts a fresh, not-deleted
        /// one, which keeps one row per pair. Deselecting soft-deletes instead, so the removal is
        /// sent to the server.
        /// </summary>
        public async Task ChildStrategySet(bool selected, Models.ChildStrategy cs)
        {           
            if(selected)
            {
                await conn.ExecuteAsync($"delete from ChildStrategy where childId={cs.childId} and strategyId = {cs.strategyId}");
                cs.syncStatus = DL_READYTOSEND;
                cs.isDeleted = false;
                await conn.InsertAsync(cs);
            }
            else
            {
                await conn.ExecuteAsync($"update ChildStrategy set isDeleted=1, syncStatus={DL_READYTOSEND} where childId={cs.childId} and strategyId = {cs.strategyId}");
            }
        }

        /// <summary>
        /// Non-deleted Ts rows of the selected child, sorted by name with case ignored.
        /// </summary>
        public async Task<List<Models.Ts>> TssGet()
        {
            int childId = AppState.SelectedChildId;
            return await conn.QueryAsync<Models.Ts>($"select * from Ts where childId={childId} and isDeleted=0 order by tsName COLLATE NOCASE ASC");
        }

        public async Task<int> TsSessionCountGet(Guid tsId)
        {
            return await conn.ExecuteScalarAsync<int>("select count(*) from TsSession where tsId=? and isDeleted=0;", tsId);
        }

        /// <summary>
        /// Soft-deletes the Ts and the notifications tied to it by entityId.
        /// </summary>
        public async Task TsDelete(Guid tsId)
        {
            await conn.ExecuteAsync($"update Ts set isDeleted=1, syncStatus={DL_READYTOSEND} where id=?", tsId);
            
            await conn.ExecuteAsync($"update Notification set isDeleted=1, syncStatus={DL_READYTOSEND} where entityId=?", tsId);
        }

        /// <summary>
        /// Upserts the Ts and deletes all its steps, so TsStepSave must then be called for each
        /// step.
        /// </summary>
        public async Task TsSave(Models.Ts ts)
        {
            ts.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(ts);
            await conn.ExecuteAsync("delete from TsStep where tsId=?", ts.id);
        }


        public async Task TsStepSave(Models.TsStep tsStep)
        {
            tsStep.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(tsStep);
        }


        /// <summary>
        /// Sets the time-out location and minutes and queues the child.
        /// </summary>
        public async Task TimeOutSet(int childId, string timeOutLocation, int timeOutMinutes)
        {
            await conn.ExecuteAsync($"update Child set TimeOutLocation=?, TimeOutMinutes=?, syncStatus=? where id={childId}", timeOutLocation, timeOutMinutes, DL_READYTOSEND);
                
        }

        /// <summary>
        /// Handles the token choice made in a follow-up. Only switching tokens on does anything. If
        /// reminders are active they are turned off through NotificationSave and the method returns
        /// true, so the caller knows notifications changed; useToken is then stored with today's
        /// date. Switching off, or no change, returns false without writing anything.
        /// </summary>
        public async Task<bool> FuTokenSave(int childId, Models.FollowUpData folowUpData)
        {
            bool rebuildSchedule = false;

            bool currentUseToken = await conn.ExecuteScalarAsync<bool>("select useToken from Child where id=?", childId);
            bool currentRewardRemindersOn = await conn.ExecuteScalarAsync<bool>("select isActive from Notification where type=10");

            if (currentUseToken != folowUpData.useToken && folowUpData.useToken)
            {
                if(currentRewardRemindersOn)
                {
                    Models.Notification n = new()
                    {
                        type = GlobalConstants.NOTFICATION_OWN_PERSONALIZED_ALERT,
                        number = 1,
                        entityId = Guid.Empty,
                        isActive = false,
                        isRoutine = true,
                        routineId = Guid.Empty,
                        day = 0,
                        time = 0
                    };

                    await NotificationSave(n);
                    rebuildSchedule = true;
                }

                await UseTokenSave(childId, folowUpData.useToken, DateTime.Today);
            }
            return rebuildSchedule;
        }

        /// <summary>
        /// Turning tokens on stores the given start date; turning them off clears it. The quoted id
        /// still matches the integer column because SQLite applies the column's numeric affinity to
        /// the text.
        /// </summary>
        public async Task UseTokenSave(int childId, bool useToken, DateTime? tokenStartDate)
        {
            if (useToken)
            {
                await conn.ExecuteAsync($"update Child set useToken=1, tokenStartDate=?, syncStatus={DL_READYTOSEND} where id='{childId}'", tokenStartDate);
            }
            else
            {
                await conn.ExecuteAsync($"update Child set useToken=0, tokenStartDate=null, syncStatus={DL_READYTOSEND} where id='{childId}'");
            }
        }


        #endregion

        #region CHILD LIST
        /// <summary>
        /// Finds the child's non-deleted list with that listId; SingleOrDefault throws if two
        /// match.
        /// </summary>
        public async Task<Models.ChildList> ChildListGet(string listId, int childId )
        {
            return (await conn.QueryAsync<Models.ChildList>($"select * from ChildList where childId={childId} and listId=? and isDeleted=0", listId)).SingleOrDefault();
        }

        /// <summary>
        /// All items of a list, ordered by sortOrder and then itemValue; deleted items are not
        /// filtered out.
        /// </summary>
        public async Task<List<Models.ChildListItem>> ChildListItemsGet(Guid childListId)
        {
            return await conn.QueryAsync<Models.ChildListItem>($"select * from ChildListItem where childListId='{childListId}' order by sortOrder, itemValue");
        }

        public async Task<Models.ChildListItem> ChildListItemGet(Guid childListItemId)
        {
            return (await conn.QueryAsync<Models.ChildListItem>($"select * from ChildListItem where id='{childListItemId}'")).SingleOrDefault();            
        }

        /// <summary>
        /// Gives the sortOrder for a new item: before the smallest when prepend is set, otherwise
        /// after the largest. Example: existing orders 3 to 8 give 2 to prepend and 9 to append. An
        /// empty list gives 9999 to prepend and 1 to append.
        /// </summary>
        public async Task<int> ChildListItemNextSortOrder(Guid childListId, bool prepend = false)
        {
            int requestedOrder = 0;

            if(prepend)
            {
                var tmp = await conn.ExecuteScalarAsync<Nullable<int>>($"select min(SortOrder) from ChildListItem where childListId = '{childListId}'");
                requestedOrder = (tmp ?? 10000) -1;
            }
            else
            {
                var tmp = await conn.ExecuteScalarAsync<Nullable<int>>($"select max(SortOrder) from ChildListItem where childListId = '{childListId}'");
                requestedOrder = (tmp ?? 0) + 1;
            }

            return requestedOrder;

        }



        public async Task ChildListSave(Models.ChildList list)
        {
            list.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(list);
        }

        /// <summary>
        /// Queues the list for sync and hard-deletes all its items, so the caller can save the full
        /// set again afterwards.
        /// </summary>
        public async Task ChildListItemsFlush(Guid childListId)
        {
            await conn.ExecuteAsync($"update ChildList set syncStatus={DL_READYTOSEND} where id='{childListId}'");
            await conn.ExecuteAsync($"delete from ChildListItem where childListId='{childListId}'");                // just remove all - parent app sends all
        }

        public async Task ChildListItemSave(Models.ChildListItem cli)
        {
            cli.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(cli);
        }

        /// <summary>
        /// Hard delete that queues nothing. ChildListItemsSetDirty queues the list and its
        /// remaining items.
        /// </summary>
        public async Task ChildListItemDelete(Guid childListItemId)
        {
            await conn.ExecuteAsync($"delete from ChildListItem where id='{childListItemId}'");
        }
        /// <summary>
        /// Queues a list and every one of its items for sync.
        /// </summary>
        public async Task ChildListItemsSetDirty(Guid childListId)
        {
            await conn.ExecuteAsync($"update ChildList set syncStatus={DL_READYTOSEND} where id='{childListId}'");
            await conn.ExecuteAsync($"update ChildListItem set syncStatus={DL_READYTOSEND} where childListId='{childListId}'");
            
        }


        #endregion

        #region BEHAVIOR EARNS

        public async Task<Models.TcEarn> TcEarnGet(Guid eId)
        {
            var sql = @$"select * from TcEarn where id = '{eId}'";
            return (await conn.QueryAsync<Models.TcEarn>(sql)).FirstOrDefault();
        }

        /// <summary>
        /// Soft-deletes the earn and its notifications.
        /// </summary>
        public async Task TcEarnDelete(Guid eId)
        {
            await conn.ExecuteAsync($"update TcEarn set isDeleted=1, syncStatus={DL_READYTOSEND} where id=?", eId);
            await conn.ExecuteAsync($"update Notification set isDeleted=1, syncStatus={DL_READYTOSEND} where entityId=?", eId);
        }

        /// <summary>
        /// Active, non-deleted earns of the child with at least one of RewardGiven1 to RewardGiven3
        /// still 0, as entity id and name pairs sorted by name.
        /// </summary>
        public async Task<List<Models.AbEntity>> AbEntityTcEarnsGet(int childId)
        {
            return await conn.QueryAsync<Models.AbEntity>($@"

                    select Id entityId, behavior entityName, isWeekly  
                    from TcEarn 
                    where childId={childId} and isDeleted=0 and isActive=1 
                    and (RewardGiven1 = 0 or RewardGiven2 = 0 or RewardGiven3 = 0)  order by behavior COLLATE NOCASE ASC

                ");
        }        
        #endregion 

        #region BEHAVIOR CONTRACTS        
        public async Task<int> TcBehaviorContractSessionCountGet(Guid bcId)
        {
            return await conn.ExecuteScalarAsync<int>($"select count(*) from TcBehaviorContractSession where tcBehaviorContractId = '{bcId}' and IsDeleted = 0");
        }

        /// <summary>
        /// Soft-deletes the contract and the notifications linked to it by entityId.
        /// </summary>
        public async Task TcBehaviorContractDelete(Guid bcId)
        {
            await conn.ExecuteAsync($"update TcBehaviorContract set isDeleted=1, syncStatus={DL_READYTOSEND} where id=?", bcId);
            await conn.ExecuteAsync($"update Notification set isDeleted=1, syncStatus={DL_READYTOSEND} where entityId=?", bcId);
        }

        /// <summary>
        /// Non-deleted sessions of a contract, newest first.
        /// </summary>
        public async Task<List<Models.TcBehaviorContractSession>> TcBehaviorContractSessionsGet(Guid bcId)
        {
            var sql = $@"
select
	bcs.*
    
from
	TcBehaviorContractSession bcs
    
where
    bcs.tcBehaviorContractId = '{bcId}'
    and bcs.isDeleted = 0
order by
    bcs.sessionDateTime desc


";
            return await conn.QueryAsync<Models.TcBehaviorContractSession>(sql);
        }
        /// <summary>
        /// Active, non-deleted contracts of the child with their count of non-deleted sessions. The
        /// left join keeps contracts with no sessions, at 0. Sorted by contract date, newest first.
        /// </summary>
        public async Task<List<Models.TcBehaviorContract>> TcBehaviorContractsGet(int childId)
        {
            var sql = $@"
select
	bc.Id,
	bc.Behavior,
	count (bcs.Id) numSessions
from
	TcBehaviorContract bc
    left join TcBehaviorContractSession bcs on bcs.TcBehaviorContractId = bc.Id and bcs.IsDeleted = 0
where
	bc.ChildId = {childId}
    and bc.IsDeleted = 0
    and bc.IsActive = 1
group by
	bc.Id, bc.Date, bc.Behavior
order by
	bc.Date desc


";
            return await conn.QueryAsync<Models.TcBehaviorContract>(sql);
        }
        /// <summary>
        /// Loads a contract with its steps list and the list's items. The list is found by listId
        /// equal to the contract id as text, and the items by childListId equal to the contract id,
        /// so the steps list must use the contract id as its own id. With no such list, steps is
        /// null and the next line throws.
        /// </summary>
        public async Task<Models.TcBehaviorContract> TcBehaviorContractGet(Guid bcId, int childId)
        {
            var sql = $@"
select
	bc.*
    
from
	TcBehaviorContract bc
    
where
    bc.Id = '{bcId}'


";
            var ret = (await conn.QueryAsync<Models.TcBehaviorContract>(sql)).SingleOrDefault();

            if(ret != null)
            {
                ret.steps = await ChildListGet(ret.id.ToString(), childId);
                ret.steps.listItems = await ChildListItemsGet(ret.id);
            }
            
            return ret;
        }

        public async Task<Models.TcBehaviorContractSession> TcBehaviorContractSessionGet(Guid bcSessionId)
        {
            var sql = @$"select * from TcBehaviorContractSession where id = '{bcSessionId}'";
            return (await conn.QueryAsync<Models.TcBehaviorContractSession>(sql)).FirstOrDefault();
        }

        public async Task TcBehaviorContractSessionSave(Models.TcBehaviorContractSession bcSession)
        {
            bcSession.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(bcSession);
        }

        public async Task TcBehaviorContractSessionDelete(Guid bcSId)
        {
            await conn.ExecuteAsync($"update TcBehaviorContractSession set isDeleted=1, syncStatus={DL_READYTOSEND} where id=?", bcSId);
        }

        /// <summary>
        /// Active, non-deleted contracts of the child as entity pairs, sorted by behavior with case
        /// ignored.
        /// </summary>
        public async Task<List<Models.AbEntity>> AbEntityTcBehaviorContractGet(int childId)
        {
            return await conn.QueryAsync<Models.AbEntity>($@"

                    select Id entityId, behavior entityName, isWeekly  
                    from TcBehaviorContract 
                    where childId={childId} and isDeleted=0 and isActive=1 
                      order by behavior COLLATE NOCASE ASC

                ");
        }
        #endregion


        #region BEHAVIOR EARN NOTIFICATIONS - shared code with DT
        /// <summary>
        /// The notification tied to an entity, or null; SingleOrDefault throws if several rows
        /// share the entity id.
        /// </summary>
        public async Task<Models.Notification> NotificationGetForEntitiy(Guid entityId)
        {
            return (await conn.QueryAsync<Models.Notification>($"select *  from Notification where EntityId='{entityId}'")).SingleOrDefault();
        }

        /// <summary>
        /// Variant of NotificationSave whose key leaves out number, giving one row per type, child
        /// and entity. The whole-group type is stored under NOTIFICATION_APPLIES_TO_ALL and any
        /// other type under the selected child. SyncServerData builds keys the same way when
        /// AppState.ConfigId is the DT config, so the two must agree.
        /// </summary>
        public async Task NotificationDTSave(Models.Notification notification)
        {
            if (notification.type == GlobalConstants.NOTIFICATION_DT_NOTIFY_WHOLE_GROUP)
            {
                notification.childId = GlobalConstants.NOTIFICATION_APPLIES_TO_ALL;
            }
            else
            {
                notification.childId = AppState.SelectedChildId;
            }

            notification.pk = $"{notification.type * 1000}_{notification.childId}_{notification.entityId.ToString("N")}";
            notification.syncStatus = DL_READYTOSEND;

            if (!notification.isActive)
            {
                
                var existingItem = await conn.FindAsync<Models.Notification>(notification.pk);
                if (existingItem != null)
                {
                    notification.isDeleted = true;
                    await conn.UpdateAsync(notification);
                }
            }
            else
            {
                notification.isDeleted = false;
                await conn.InsertOrReplaceAsync(notification);
            }
        }

        public async Task TcEarnSave(Models.TcEarn earn)
        {
            earn.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(earn);
        }

        /// <summary>
        /// Saves a contract with its steps. The list row is inserted if it is new; if it exists, it
        /// is queued and its items are removed. Every item is then inserted with a fresh id, so
        /// item ids change on each save.
        /// </summary>
        public async Task TcBehaviorContractSave(Models.TcBehaviorContract bc)
        {
            bc.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(bc);

            if (await ChildListGetById(bc.steps.id) == null)
            {
                await ChildListSave(bc.steps);
            }
            else
            {
                await ChildListItemsFlush(bc.steps.id);
            }
                
            foreach(var li in bc.steps.listItems)
            {
                li.childListId = bc.steps.id; // just to make sure
                li.id = Guid.NewGuid();
                await ChildListItemSave(li);
            }
        }
        #endregion BEHAVIOR EARN NOTIFICATIONS

        #region IU ChildBehavior
        /// <summary>
        /// First active, non-deleted behavior with that display order, across all children.
        /// </summary>
        public async Task<Models.ChildBehavior> ChildBehaviorGetByDisplayOrder(int displayOrder)
        {
            return (await conn.QueryAsync<Models.ChildBehavior>($"select * from ChildBehavior where displayOrder=? and isDeleted=0 and isActive=1", displayOrder)).FirstOrDefault();
        }

        public async Task<Models.ChildBehavior> ChildBehaviorGet(Guid id)
        {
            return (await conn.GetAsync<Models.ChildBehavior>(id));
        }

        /// <summary>
        /// Appends a behavior after the child's current last one and marks it active and queued.
        /// Example: display orders 1 to 4 give 5. With no behaviors, max returns NULL, which is
        /// read as 0, giving 1.
        /// </summary>
        public async Task ChildBehaviorCreate(Models.ChildBehavior cb)
        {
            int maxDisplayOrder = await conn.ExecuteScalarAsync<int>($"select max(displayOrder) from ChildBehavior where childId = {cb.childId}");
            cb.displayOrder = maxDisplayOrder + 1;
            cb.isActive = true;
            cb.syncStatus = DL_READYTOSEND;

            await conn.InsertAsync(cb);
        }
        public async Task ChildBehaviorSave(Models.ChildBehavior cb)
        {
            cb.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(cb);
        }

        public async Task<Models.ChildList> ChildListGetById(Guid childListId)
        {
            return (await conn.QueryAsync<Models.ChildList>($"select * from ChildList where id='{childListId}'")).SingleOrDefault();
        }
        #endregion IU ChildBehavior

        #region CHECK IN

        /// <summary>
        /// Saves one activity rating and derives the routine and day rows from it, in this order.
        /// It replaces the activity's CheckIn, averages the positive values of that routine on that
        /// day, replaces the CheckInRoutine row with that average and isFullCheckIn true, and
        /// replaces the ChildCheckIn row with the user's name. Example: activities rated 5, 3 and 0
        /// give (5 + 3) / 2 = 4. checkIn.date is used as given, while readers pass date.Date, so
        /// callers must pass a date at midnight.
        /// </summary>
        public async Task CheckInSave(Models.CheckIn checkIn, string userName, int rewardType)
        {
            await conn.ExecuteAsync("delete from CheckIn where childId=? and date=? and activityId=?", checkIn.childId, checkIn.date, checkIn.activityId);
            await conn.ExecuteAsync("insert into CheckIn (childId, date, activityId, value, routineId,  syncStatus) values(?, ?, ?, ?, ?, ?)", checkIn.childId, checkIn.date, checkIn.activityId, checkIn.value, checkIn.routineId, DL_READYTOSEND);

            // With no positive ratings left, avg is NULL and ifnull turns it into 0.
            decimal value = await conn.ExecuteScalarAsync<decimal>("select ifnull(avg(ci.[value]),0) from CheckIn ci where ci.childId=? and ci.date=? and ci.routineId=?  and ci.value > 0", checkIn.childId, checkIn.date, checkIn.routineId);

            await conn.ExecuteAsync("delete from CheckInRoutine where childId=? and date=? and routineId=?", checkIn.childId, checkIn.date, checkIn.routineId);
            await conn.ExecuteAsync("insert into CheckInRoutine (childId, date, routineId, value, isFullCheckIn, lastSavedDate,  syncStatus) values(?, ?, ?, ?, ?, ?, ?)", checkIn.childId, checkIn.date, checkIn.routineId, value, true, DateTime.Now, DL_READYTOSEND);

            await conn.ExecuteAsync("delete from ChildCheckIn where childId=? and date=?", checkIn.childId, checkIn.date);
            // ChildCheckIn gets no syncStatus and is not collected by any *ToSyncGet method.
            await conn.ExecuteAsync("insert into ChildCheckIn (childId, date, lastUpdatedByUserName) values(?, ?, ?)", checkIn.childId, checkIn.date, userName);

        }

        /// <summary>
        /// Light check-in: stores the routine value the caller supplies, with isFullCheckIn false,
        /// and records who updated the day.
        /// </summary>
        public async Task CheckInLightRoutineSave(Models.CheckInRoutine checkInRoutine, string userName)
        {
            await conn.ExecuteAsync("delete from CheckInRoutine where childId=? and date=? and routineId=?", checkInRoutine.childId, checkInRoutine.date, checkInRoutine.routineId);
            await conn.ExecuteAsync("insert into CheckInRoutine (childId, date, routineId, value, isFullCheckIn, lastSavedDate, syncStatus) values(?, ?, ?, ?, ?, ?, ?)", checkInRoutine.childId, checkInRoutine.date, checkInRoutine.routineId, checkInRoutine.value, false, DateTime.Now, DL_READYTOSEND);

            await conn.ExecuteAsync("delete from ChildCheckIn where childId=? and date=?", checkInRoutine.childId, checkInRoutine.date);
            await conn.ExecuteAsync("insert into ChildCheckIn (childId, date, lastUpdatedByUserName) values(?, ?, ?)", checkInRoutine.childId, checkInRoutine.date, userName);
        }

        /// <summary>
        /// Positive strategy entries for a routine and day; CheckInTechniquesGet below filters
        /// techniques the same way.
        /// </summary>
        public async Task<List<Models.CheckInStrategy>> CheckInStrategiesGet(Guid routineId, DateTime date)
        {
            return await conn.QueryAsync<Models.CheckInStrategy>("select * from CheckInStrategy where routineId=? and date=? and value>0", routineId, date.Date);
        }

        public async Task<List<Models.CheckInTechnique>> CheckInTechniquesGet(Guid routineId, DateTime date)
        {
            return await conn.QueryAsync<Models.CheckInTechnique>("select * from CheckInTechnique where routineId=? and date=? and value>0", routineId, date.Date);
        }

        /// <summary>
        /// Technique-behavior entries for a routine and day that are not deleted.
        /// </summary>
        public async Task<List<Models.CheckInTechniqueBehavior>> CheckInTechniqueBehaviorsGet(Guid routineId, DateTime date)
        {
            return await conn.QueryAsync<Models.CheckInTechniqueBehavior>("select * from CheckInTechniqueBehavior where routineId=? and date=? and isDeleted=0", routineId, date.Date);
        }
        /// <summary>
        /// Routine values and the full or light flag for a child's day, including values of 0.
        /// </summary>
        public async Task<List<Models.CheckInRoutine>> CheckInRoutinesGet(int childId, DateTime date)
        {
            return await conn.QueryAsync<Models.CheckInRoutine>("select routineId, value, isFullCheckIn from CheckInRoutine where childId=? and date=?", childId, date.Date);
        }


        /// <summary>
        /// Keeps one row per routine, day and strategy by deleting and then inserting, queued for
        /// sync. The technique and technique-behavior saves below follow the same pattern on their
        /// own keys.
        /// </summary>
        public async Task CheckInStrategySave(Models.CheckInStrategy checkInStrategy)
        {
            await conn.ExecuteAsync("delete from CheckInStrategy where routineId=? and date=? and strategyId=?", checkInStrategy.routineId, checkInStrategy.date, checkInStrategy.strategyId);
            await conn.ExecuteAsync("insert into CheckInStrategy (routineId, date, strategyId, value, syncStatus) values(?, ?, ?, ?, ?)", checkInStrategy.routineId, checkInStrategy.date, checkInStrategy.strategyId, checkInStrategy.value, DL_READYTOSEND);
        }

        public async Task CheckInTechniqueSave(Models.CheckInTechnique checkInTechnique)
        {
            await conn.ExecuteAsync("delete from CheckInTechnique where routineId=? and date=? and techniqueId=?", checkInTechnique.routineId, checkInTechnique.date, checkInTechnique.techniqueId);
            await conn.ExecuteAsync("insert into CheckInTechnique (routineId, date, techniqueId, value, syncStatus) values(?, ?, ?, ?, ?)", checkInTechnique.routineId, checkInTechnique.date, checkInTechnique.techniqueId, checkInTechnique.value, DL_READYTOSEND);
        }

        public async Task CheckInTechniqueBehaviorSave(Models.CheckInTechniqueBehavior checkInTechniqueBehavior)
        {
            await conn.ExecuteAsync("delete from CheckInTechniqueBehavior where routineId=? and date=? and techniqueId=? and childBehaviorId=?", checkInTechniqueBehavior.routineId, checkInTechniqueBehavior.date, checkInTechniqueBehavior.techniqueId, checkInTechniqueBehavior.childBehaviorId);
            await conn.ExecuteAsync("insert into CheckInTechniqueBehavior (routineId, date, techniqueId, childBehaviorId, isDeleted, syncStatus) values(?, ?, ?, ?, ?, ?)", checkInTechniqueBehavior.routineId, checkInTechniqueBehavior.date, checkInTechniqueBehavior.techniqueId, checkInTechniqueBehavior.childBehaviorId, checkInTechniqueBehavior.isDeleted, DL_READYTOSEND);
        }



        #endregion CHECK IN

        #region FOLLOW UP ACTION

        /// <summary>
        /// First child whose followUpRule is not 0, or null.
        /// </summary>
        public async Task<Models.Child> GetNextFollowUpChild()
        {
            return (await conn.QueryAsync<Models.Child>("select * from Child where followUpRule != 0")).FirstOrDefault();
        }

        /// <summary>
        /// Marks the child as set up and clears its follow-up rule.
        /// </summary>
        public async Task ParentChildFollowUpClear(int childId)
        {
            await conn.ExecuteAsync($"update Child set isSetup=1, followUpRule=0, syncStatus={DL_READYTOSEND} where Id = {childId}");
        }

        /// <summary>
        /// Writes only when the rule changes, so an unchanged rule does not queue the child.
        /// </summary>
        public async Task ParentChildSetFollowUpRule(int childId, int followUpRule)
        {
            await conn.ExecuteAsync($"update Child set followUpRule = {followUpRule}, syncStatus = {DL_READYTOSEND} where Id = {childId} and followUpRule != {followUpRule}");
        }

        /// <summary>
        /// Returns the next completed follow-up flagged forAddChild whose doOrder is above that of
        /// followUpId. With 0 or less, the search starts above doOrder 0. Example: with doOrders
        /// 10, 20 and 30, passing the id of the 10 row returns the 20 row. An id that is not found
        /// reads as doOrder 0.
        /// </summary>
        public async Task<Models.FollowUp> AddChildFollowUpsForParentGetNext(int followUpId)
        {
            int displayOrder = 0;
            if (followUpId > 0)
            {
                displayOrder = await conn.ExecuteScalarAsync<int>($"select doOrder from FollowUp where id={followUpId}");
            }

            string sql = @$"
select
	fu.id,
	fu.addChildFollowUpView
from
	ParentFollowUp pfa
	join FollowUp fu on fu.Id = pfa.FollowUpId
where
	pfa.completed = 1
	and fu.forAddChild = 1
	and fu.doOrder > {displayOrder}
order by
	fu.doOrder
limit 1

";

            return (await conn.QueryAsync<Models.FollowUp>(sql)).SingleOrDefault();

        }

        /// <summary>
        /// Applies a follow-up once. When the follow-up is forAddChild, it gives every child other
        /// than the selected one this follow-up as its rule. It then activates the features and
        /// lessons its actions name, marks it completed, and sets reload flags for four landing
        /// pages. The completed check at the start makes a repeat call return early.
        /// </summary>
        public async Task ImplementParentFollowUp(int followUpId)
        {
            bool doneAlready = await conn.ExecuteScalarAsync<bool>($"select exists (select 1 from ParentFollowUp where followUpId={followUpId} and completed=1);");
            if (doneAlready)
            {
                //means we are going back and forward in the shell menu
                return;
            }
            // The EXISTS test makes this update change nothing for follow-ups not flagged
            // forAddChild.
            string sql = @$"
                    update
                      Child
                    set
                        followUpRule = {followUpId},
                        syncStatus = {DL_READYTOSEND}
                    where
                        exists (select 1 from FollowUp where id={followUpId} and forAddChild=1)
                        and id != {AppState.SelectedChildId}

                    ";
            await conn.ExecuteAsync(sql);
             
            var fuas = await conn.QueryAsync<Models.FollowUpAction>($"select * from FollowUpAction where followUpId={followUpId}");

            foreach (var fua in fuas)
            {
                switch (fua.entityType)
                {
                    case GlobalConstants.ENTITY_TYPE_FEATURE:
                        // Feature actions set status 3 and lesson actions set isActive. Rows
                        // already in that state are skipped so they are not queued again, and
                        // other entity types are ignored.
                        await conn.ExecuteAsync($"update ParentFeature set status=3, syncStatus = {DL_READYTOSEND} where featureId={fua.entityId} and status !=3");
                        break;

                    case GlobalConstants.ENTITY_TYPE_LESSON:
                        await conn.ExecuteAsync($"update ParentLesson set isActive=1, syncStatus = {DL_READYTOSEND} where lessonId={fua.entityId} and isActive=0");
                        break;
                }
            }

            // Completion is written after the actions, so the early-return check at the start only
            // passes once they have run.
            sql = $@"
                    update
                        ParentFollowUp 
                    set
                        completed = 1,
                        syncStatus = {DL_READYTOSEND}
                    where 
                        followUpId={followUpId};
                              
                            ";
            await conn.ExecuteAsync(sql);

            //set flag to refresh on the main pages
            AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_VISUAL_SCHEDULE] = true;
            AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_START_HERE] = true;
            AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_COURSES_LESSONS] = true;
            AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_TOOLS] = true;
        }

        #endregion FOLLOW UP ACTION

        #region EDIT SCHEDULE TIMES

        /// <summary>
        /// All non-deleted routines of the child, including deactivated ones. makeActive is true
        /// when deactivatedDate is after today.
        /// </summary>
        public async Task<List<Models.RoutineEdit>> RoutinesEditsGet(int childId)
        {
         var sql = $@"
                    select
                            s.routineId,
		                    s.childId,
		                    s.name,
                            s.isWeekday,
                            s.isWeekend,
                            s.weekdayStartTime,
                            s.weekdayEndTime,
                            s.weekendStartTime,
                            s.weekendEndTime,
		                    s.deactivatedDate
	                    from
		                    Routine s
	                    where
		                    s.childId = {childId}
		                    and s.isDeleted = 0
	                    order by
		                    s.displayOrder, s.isWeekday desc
                    ";
            var rs =  await conn.QueryAsync<Models.RoutineEdit>(sql);

            foreach (var r in rs)
                r.makeActive = r.deactivatedDate > DateTime.Today.Date;

            return rs;
        }

        /// <summary>
        /// One routine for editing. isUsed is 1 when any CheckIn references any of its activities,
        /// and makeActive is worked out as in RoutinesEditsGet.
        /// </summary>
        public async Task<Models.RoutineEdit> RoutineEditGet(Guid routineId)
        {
            var sql = $@"
                    select
	                        s.routineId,
		                    s.childId,
		                    s.name,
                            s.isWeekday,
                            s.isWeekend,
                            s.weekdayStartTime,
                            s.weekdayEndTime,
                            s.weekendStartTime,
                            s.weekendEndTime,
		                    s.DeactivatedDate,
                            case when count(ci.ChildId) > 0 then 1 else 0 end isUsed
	                    from
		                    Routine s
                            left join Activity si on si.routineId = s.routineId
                            left join CheckIn ci on ci.activityId = si.id
	                    where
		                    s.routineId = '{routineId}'
                    ";
            Models.RoutineEdit rs = (await conn.QueryAsync<Models.RoutineEdit>(sql)).Single();
            rs.makeActive = rs.deactivatedDate > DateTime.Today.Date;

            return rs;
        }

        /// <summary>
        /// Routine name, or null when the id is unknown.
        /// </summary>
        public async Task<string> ScheduleName(Guid routineId)
        {
            return await conn.ExecuteScalarAsync<string>($"select [Name] from Routine where routineId='{routineId}';");
        }

        /// <summary>
        /// Non-deleted activities of a routine in display order. Each has usedCount, the number of
        /// CheckIn rows that reference it, and makeActive worked out from deactivatedDate.
        /// </summary>
        public async Task<List<Models.ActivityEdit>> ActivitiesEditGet(Guid routineId)
        {
            var sql = @"
                            select 
	                            si.id activityId,
	                            si.routineId,
	                            si.name,
si.isWeekday,
si.isWeekend,
	                            si.displayOrder,
	                            si.deactivatedDate,
	                            count (ci.ChildId) as usedCount
                            from 
	                            Activity si
	                            left join CheckIn ci on ci.activityId = si.id
                            where
	                            si.routineId = ?
	                            and si.IsDeleted = 0
                            group by
	                            si.id, si.routineId, si.Name, 
si.isWeekday,
si.isWeekend,
si.DisplayOrder, si.DeactivatedDate
                            order by
	                            si.DisplayOrder
                            ";

            var acts = await conn.QueryAsync<Models.ActivityEdit>(sql, routineId);
            foreach (var a in acts)
                a.makeActive = a.deactivatedDate > DateTime.Today.Date;

            return acts;
        }
        /// <summary>
        /// Stores a new display order and queues the activity.
        /// </summary>
        public async Task ActivitySortOrderSave(Models.ActivityEdit activityEdit)
        {
            await conn.ExecuteAsync($"update Activity set displayOrder = {activityEdit.displayOrder}, syncStatus={DL_READYTOSEND} where Id ='{activityEdit.activityId}'");
        }
        /// <summary>
        /// Saves a routine from the edit form and returns whether an existing routine changed.
        /// displayOrder is the weekday start time, or the weekend one for routines without
        /// weekdays, so routines sort by start time. Deactivation sets deactivatedDate to today
        /// unless it is already in the past. An active routine gets the far-future default, which
        /// reactivates a deactivated one.
        /// </summary>
        public async Task<bool> RoutineSave(Models.RoutineEdit routineEdit)
        {
            bool changed = false;
            DateTime deactivatedDate = DateTime.Parse("2200-01-01").Date;
            routineEdit.displayOrder = routineEdit.isWeekday ? routineEdit.weekdayStartTime : routineEdit.weekendStartTime;
            

            // FindAsync returns null for a new routine, which then takes the insert branch below.
            var schedule = await conn.FindAsync<Models.Routine>(routineEdit.routineId);
            if (schedule != null)
            {
                
                if (routineEdit.makeActive == false)
                {
                    if (schedule.deactivatedDate > DateTime.Today.Date)
                    {
                        deactivatedDate = DateTime.Today.Date;
                    }
                    else
                    {
                        deactivatedDate = schedule.deactivatedDate; // already out of service so no changes
                    }
                }
                
                // Any field difference, including the computed deactivatedDate, counts as a change
                // and rewrites the row.
                if (
                    schedule.name != routineEdit.name || 
                    schedule.isWeekday != routineEdit.isWeekday ||
                    schedule.isWeekend != routineEdit.isWeekend ||
                    schedule.weekdayStartTime != routineEdit.weekdayStartTime ||
                    schedule.weekdayEndTime != routineEdit.weekdayEndTime ||
                    schedule.weekendStartTime != routineEdit.weekendStartTime ||
                    schedule.weekendEndTime != routineEdit.weekendEndTime ||
                    schedule.deactivatedDate != deactivatedDate || 
                    schedule.isDeleted != routineEdit.delete
                    )
                {
                    schedule.name = routineEdit.name;
                    schedule.isWeekday = routineEdit.isWeekday;
                    schedule.isWeekend = routineEdit.isWeekend;
                    schedule.weekdayStartTime = routineEdit.weekdayStartTime;
                    schedule.weekdayEndTime = routineEdit.weekdayEndTime;
                    schedule.weekendStartTime = routineEdit.weekendStartTime;
                    schedule.weekendEndTime = routineEdit.weekendEndTime;
                    
                    schedule.displayOrder = routineEdit.displayOrder;
                    schedule.deactivatedDate = deactivatedDate;
                    schedule.isDeleted = routineEdit.delete;
                    
                    schedule.syncStatus = DL_READYTOSEND;
                    changed = true;

                    // A routine being deactivated or deleted clears both day flags on its
                    // activities and turns off its notifications.
                    if (!routineEdit.makeActive || routineEdit.delete)
                    {
                        await conn.ExecuteAsync("update Activity set isWeekday=?, isWeekend=?, syncStatus=? where routineId=?", false, false, DL_READYTOSEND, routineEdit.routineId);
                        await conn.ExecuteAsync("update Notification set isDeleted=?, isActive=?, syncStatus=? where routineId=?", true, false, DL_READYTOSEND, routineEdit.routineId);
                    }
                }                
            }
            else
            {
                if (!routineEdit.makeActive)
                {
                    deactivatedDate = DateTime.Today.Date;
                }

                // A new routine starts today, and changed stays false for it.
                schedule = new Models.Routine()
                {
                    routineId = routineEdit.routineId,
                    childId = routineEdit.childId,
                    name = routineEdit.name,
                    isWeekday = routineEdit.isWeekday,
                    isWeekend = routineEdit.isWeekend,
                    weekdayStartTime = routineEdit.weekdayStartTime,
                    weekdayEndTime = routineEdit.weekdayEndTime,
                    weekendStartTime = routineEdit.weekendStartTime,
                    weekendEndTime = routineEdit.weekendEndTime,
                    displayOrder = routineEdit.displayOrder,
                    activatedDate = DateTime.Today.Date,
                    deactivatedDate = deactivatedDate,
                    isDeleted = routineEdit.delete,
                    syncStatus = DL_READYTOSEND                    
                };
            }

            // Runs in every branch. When nothing changed, the row is written back as read and
            // stays unqueued.
            await conn.InsertOrReplaceAsync(schedule);

            // Activities cannot keep a day type the routine dropped: clearing isWeekday or
            // isWeekend on the routine also clears it on every one of its activities.
            if(!routineEdit.isWeekday)
            {
                await conn.ExecuteAsync("update Activity set isWeekday=?, syncStatus=? where routineId=?", false, DL_READYTOSEND, routineEdit.routineId);
            }

            if (!routineEdit.isWeekend)
            {
                await conn.ExecuteAsync("update Activity set isWeekend=?, syncStatus=? where routineId=?", false, DL_READYTOSEND, routineEdit.routineId);
            }

            return changed;
        }

        /// <summary>
        /// The next display order is the count of non-deleted activities plus one; three activities
        /// give 4. The largest existing value is not consulted.
        /// </summary>
        public async Task<int> NextActivityDisplayOrder(Guid routineId)
        {
            return await conn.ExecuteScalarAsync<int>($"select count(displayOrder) from Activity where routineId='{routineId}' and isDeleted=0") + 1;
        }

        /// <summary>
        /// One activity for editing, with its use count. Single throws when the id matches nothing,
        /// because the GROUP BY then returns no rows.
        /// </summary>
        public async Task<Models.ActivityEdit> ActivitiyEditGet(Guid activityId)
        {
            var sql = @"
                            select 
	                            si.id activityId,
	                            si.routineId,
	                            si.Name,
si.isWeekday,
si.isWeekend,
	                            si.displayOrder,
	                            si.deactivatedDate,
	                            count (ci.childId) as usedCount
                            from 
	                            Activity si
	                            left join CheckIn ci on ci.activityId = si.id
                            where
	                            si.id = ?
                            group by
	                            si.id, si.routineId, si.Name, 
si.isWeekday,
si.isWeekend,
si.DisplayOrder, si.DeactivatedDate
	                            
                            ";

            Models.ActivityEdit act =  (await conn.QueryAsync<Models.ActivityEdit>(sql, activityId)).Single();
            
            act.makeActive = act.deactivatedDate > DateTime.Today.Date;


            return act;
        }

        /// <summary>
        /// Saves an activity from the edit form using the same deactivation rules as RoutineSave.
        /// Unchanged activities are rewritten without being queued. New ones start today with the
        /// default icon and no user image.
        /// </summary>
        public async Task ActivitySave(Models.ActivityEdit activityEdit)
        {
            var activity = await conn.FindAsync<Models.Activity>(activityEdit.activityId);
            DateTime deactivatedDate = DateTime.Parse("2200-01-01").Date;

            if (activity != null)
            {
                if (activityEdit.makeActive == false)
                {
                    if (activity.deactivatedDate > DateTime.Today.Date)
                    {
                        deactivatedDate = DateTime.Today.Date;
                    }
                    else
                    {
                        deactivatedDate = activity.deactivatedDate; // already out of service so no changes
                    }
                }

                if (activity.name != activityEdit.name 
                    || activity.isWeekday != activityEdit.isWeekday 
                    || activity.isWeekend!= activityEdit.isWeekend
                    ||  activity.displayOrder != activityEdit.displayOrder
                    || activity.deactivatedDate != deactivatedDate 
                    || activity.isDeleted != activityEdit.delete
                    )
                {
                    activity.name = activityEdit.name;
                    activity.isWeekday = activityEdit.isWeekday;
                    activity.isWeekend = activityEdit.isWeekend;
                    activity.displayOrder = activityEdit.displayOrder;
                    activity.deactivatedDate = deactivatedDate;
                    activity.isDeleted = activityEdit.delete;
                    activity.syncStatus = DL_READYTOSEND;
                }

            }
            else
            {
                if (!activityEdit.makeActive)
                {
                    deactivatedDate = DateTime.Today.Date;
                }

                activity = new Models.Activity()
                {
                    id = activityEdit.activityId,
                    routineId = activityEdit.routineId,
                    isWeekday = activityEdit.isWeekday,
                    isWeekend= activityEdit.isWeekend,
                    name = activityEdit.name,
                    displayOrder = activityEdit.displayOrder,
                    activatedDate = DateTime.Today.Date,
                    deactivatedDate = deactivatedDate,
                    isDeleted = activityEdit.delete,
                    userImage = false ,
                    icon = GlobalConstants.DEFAULT_ACTIVITY_ICON,
                    syncStatus = DL_READYTOSEND
                };
            }

            await conn.InsertOrReplaceAsync(activity);
        }

        /// <summary>
        /// Sets a behavior's selected flag and returns true only when the flag was switched off.
        /// Switching it off also deactivates and deletes the notifications of the
        /// scheduled-behavior type whose number equals the behavior's display order. GetAsync
        /// throws on an unknown id.
        /// </summary>
        public async Task<bool> ChildBehaviorSetSelected(Guid id, bool selected)
        {
            bool changed = false;

            var cb = await conn.GetAsync<Models.ChildBehavior>(id);
            if(cb.isSelected != selected)
            {
                cb.isSelected = selected;
                cb.syncStatus = DL_READYTOSEND;
                await conn.InsertOrReplaceAsync(cb); // send this back to parent untouched - we don't set the time here
                if (!selected)
                {                    
                    //this will turn off all notifications for the behavior, leave them for when checkin changed
                    await conn.ExecuteAsync($"update Notification set isDeleted=?, isActive=?, syncStatus=? where type=? and number=?", true, false, DL_READYTOSEND, GlobalConstants.NOTIFICATION_IU_SCHEDULED_BEHAVIORS, cb.displayOrder);
                    changed = true;
                }
            }

            return changed;
        }
        #endregion EDIT SCHEDULE TIMES

        #region EDIT MANAGE FCTS & TSS

        /// <summary>
        /// Fct id and name pairs for a child, sorted by name with case ignored; AbEntityTssGet does
        /// the same for Ts rows.
        /// </summary>
        public async Task<List<Models.AbEntity>> AbEntityFctsGet(int childId)
        {
            return await conn.QueryAsync<Models.AbEntity>($"select Id entityId, targetedBehavior entityName  from Fct where childId={childId} and isDeleted=0 order by TargetedBehavior COLLATE NOCASE ASC");
        }

        public async Task<List<Models.AbEntity>> AbEntityTssGet(int childId)
        {
            return await conn.QueryAsync<Models.AbEntity>($"select Id entityId, tsName entityName  from Ts where childId={childId} and isDeleted=0 order by tsName COLLATE NOCASE ASC");
        }


        #endregion EDIT MANAGE FCTS & TSS

        #endregion SET UP

        /// <summary>
        /// Returns null when the selected child id has no row.
        /// </summary>
        public async Task<Models.Child> ChildGetSelected()
        {
            return await ChildGet(AppState.SelectedChildId);
        }

        #region EULA

        /// <summary>
        /// Sets the flag on every Parent row.
        /// </summary>
        public async Task ParentSetEulaAccepted()
        {
            await conn.ExecuteAsync($"update Parent set eulaAccepted = 1, syncStatus={DL_READYTOSEND}");
        }

        #endregion EULA

        public async Task<List<Models.DebugLog>> DebugLogs()
        {
            return await conn.Table<Models.DebugLog>().ToListAsync();
        }

        public async Task DebugLogsClear()
        {
            await conn.DeleteAllAsync<Models.DebugLog>();
        }

        /// <summary>
        /// Appends a debug message stamped with the current time; DebugLog is not part of sync.
        /// </summary>
        public async Task DebugLogAdd(string message)
        {
            Models.DebugLog dl = new Models.DebugLog() { logDate = DateTime.Now, message = message };

            await conn.InsertAsync(dl);
        }

        #region RESOURCES

        /// <summary>
        /// Non-deleted resources, sorted by title with case ignored.
        /// </summary>
        public async Task<List<Models.UserResource>> ResourcesGet()
        {
            return await conn.QueryAsync<Models.UserResource>("select * from UserResource where isDeleted=0 order by title COLLATE NOCASE ASC");
        }

        public async Task<Models.UserResource> UserResourceGet(Guid id)
        {
            return await conn.GetAsync<Models.UserResource>(id);
        }

        #endregion RESOURCES

        #region CHILD

        /// <summary>
        /// FindAsync returns null for an unknown id, unlike the GetAsync readers above, which
        /// throw.
        /// </summary>
        public async Task<Models.Child> ChildGet(int id)
        {
            return await conn.FindAsync<Models.Child>(id);
        }

        public async Task ChildSave(Models.Child child)
        {
            child.syncStatus = DL_READYTOSEND;
            await conn.InsertOrReplaceAsync(child);
        }

        public async Task<List<Models.Child>> ChildrenGet()
        {
            return await conn.Table<Models.Child>().ToListAsync();
        }

        #endregion CHILD

        #region SYNC

        /// <summary>
        /// Each *ToSyncGet method first moves ready rows to sending and then returns every row at
        /// sending, so rows left at sending by a send that never completed are returned again. For
        /// Parent, SingleOrDefault throws if more than one Parent row is at sending.
        /// </summary>
        public async Task<Models.Parent> ParentToSyncGet()
        {
            await conn.ExecuteAsync($"update Parent set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.Parent>($"select * from Parent where syncStatus={DL_SENDING}")).SingleOrDefault();
        }
        public async Task<List<Models.Child>> ChildrenToSyncGet()
        {
            await conn.ExecuteAsync($"update Child set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.Child>($"select * from Child where syncStatus={DL_SENDING}");
        }

        public async Task<List<Models.ChildBehavior>> ChildBehaviorsToSyncGet()
        {
            await conn.ExecuteAsync($"update ChildBehavior set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.ChildBehavior>($"select * from ChildBehavior where syncStatus={DL_SENDING}");
        }
        public async Task<List<Models.ChildReinforcer>> ChildReinforcersToSyncGet()
        {
            await conn.ExecuteAsync($"update ChildReinforcer set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.ChildReinforcer>($"select * from ChildReinforcer where syncStatus={DL_SENDING}");
        }
        public async Task<List<Models.ChildReinforcerUsage>> ChildReinforcerUsagesToSyncGet()
        {
            await conn.ExecuteAsync($"update ChildReinforcerUsage set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.ChildReinforcerUsage>($"select * from ChildReinforcerUsage where syncStatus={DL_SENDING}");
        }
        public async Task<List<Models.ChildStrategy>> ChildStrategiesToSyncGet()
        {
            await conn.ExecuteAsync($"update ChildStrategy set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.ChildStrategy>($"select * from ChildStrategy where syncStatus={DL_SENDING}");
        }

        public async Task<List<Models.Incident>> IncidentsToSyncGet()
        {
            await conn.ExecuteAsync($"update Incident set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.Incident>($"select * from Incident where syncStatus={DL_SENDING}"));
        }

        public async Task<List<Models.IncidentMedia>> IncidentMediasToSyncGet()
        {
            await conn.ExecuteAsync($"update IncidentMedia set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.IncidentMedia>($"select * from IncidentMedia where syncStatus={DL_SENDING}"));
        }

        public async Task<List<Models.CheckIn>> CheckInsToSyncGet()
        {
            await conn.ExecuteAsync($"update CheckIn set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.CheckIn>($"select * from CheckIn where syncStatus={DL_SENDING}"));
        }
        public async Task<List<Models.CheckInRoutine>> CheckInRoutinesToSyncGet()
        {
            await conn.ExecuteAsync($"update CheckInRoutine set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.CheckInRoutine>($"select * from CheckInRoutine where syncStatus={DL_SENDING}"));
        }

        public async Task<List<Models.CheckInStrategy>> CheckInStrategiesToSyncGet()
        {
            await conn.ExecuteAsync($"update CheckInStrategy set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.CheckInStrategy>($"select * from CheckInStrategy where syncStatus={DL_SENDING}"));
        }

        public async Task<List<Models.CheckInTechnique>> CheckInTechniquesToSyncGet()
        {
            await conn.ExecuteAsync($"update CheckInTechnique set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.CheckInTechnique>($"select * from CheckInTechnique where syncStatus={DL_SENDING}"));
        }

        public async Task<List<Models.CheckInTechniqueBehavior>> CheckInTechniqueBehaviorsToSyncGet()
        {
            await conn.ExecuteAsync($"update CheckInTechniqueBehavior set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.CheckInTechniqueBehavior>($"select * from CheckInTechniqueBehavior where syncStatus={DL_SENDING}"));
        }

        /// <summary>
        /// Includes the rows soft-deleted when tokens were turned off, since those were queued as
        /// well.
        /// </summary>
        public async Task<List<Models.ChildTokenLedger>> ChildTokenLedgersToSyncGet()
        {
            await conn.ExecuteAsync($"update ChildTokenLedger set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.ChildTokenLedger>($"select * from ChildTokenLedger where syncStatus={DL_SENDING}"));
        }

        public async Task<List<Models.Routine>> RoutinesToSyncGet()
        {
            await conn.ExecuteAsync($"update Routine set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.Routine>($"select * from Routine where syncStatus={DL_SENDING}"));
        }

        public async Task<List<Models.Activity>> ActivitiesToSyncGet()
        {
            await conn.ExecuteAsync($"update Activity set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.Activity>($"select * from Activity where syncStatus={DL_SENDING}"));
        }


        public async Task<List<Models.ParentLesson>> ParentLessonsToSyncGet()
        {
            await conn.ExecuteAsync($"update ParentLesson set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.ParentLesson>($"select * from ParentLesson where syncStatus={DL_SENDING}"));
        }

        public async Task<List<Models.ParentLessonBookmark>> ParentLessonBookmarkToSyncGet()
        {
            await conn.ExecuteAsync($"update ParentLessonBookmark set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.ParentLessonBookmark>($"select * from ParentLessonBookmark where syncStatus={DL_SENDING}");
        }

        public async Task<List<Models.ParentLessonState>> ParentLessonStatesToSyncGet()
        {
            await conn.ExecuteAsync($"update ParentLessonState set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.ParentLessonState>($"select * from ParentLessonState where syncStatus={DL_SENDING}"));
        }

        public async Task<List<Models.ParentLessonQuizResult>> ParentLessonQuizResultsToSyncGet()
        {
            await conn.ExecuteAsync($"update ParentLessonQuizResult set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.ParentLessonQuizResult>($"select * from ParentLessonQuizResult where syncStatus={DL_SENDING}"));
        }
        public async Task<List<Models.ParentLessonQuizQuestion>> ParentLessonQuizQuestionsToSyncGet()
        {
            await conn.ExecuteAsync($"update ParentLessonQuizQuestion set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.ParentLessonQuizQuestion>($"select * from ParentLessonQuizQuestion where syncStatus={DL_SENDING}"));
        }

        public async Task<List<Models.ParentFeature>> ParentFeaturesToSyncGet()
        {
            await conn.ExecuteAsync($"update ParentFeature set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.ParentFeature>($"select * from ParentFeature where syncStatus={DL_SENDING}"));
        }

        public async Task<List<Models.ParentFollowUp>> ParentFollowUpsToSyncGet()
        {
            await conn.ExecuteAsync($"update ParentFollowUp set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.ParentFollowUp>($"select * from ParentFollowUp where syncStatus={DL_SENDING}"));
        }

        public async Task<List<Models.Notification>> NotificationsToSyncGet()
        {
            await conn.ExecuteAsync($"update Notification set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return (await conn.QueryAsync<Models.Notification>($"select * from Notification where syncStatus={DL_SENDING}"));
        }

        #region MESSAGES

        /// <summary>
        /// Includes messages flagged by MessagesForUserMarkViewed.
        /// </summary>
        public async Task<List<Models.UserMessage>> UserMessagesToSyncGet()
        {
            await conn.ExecuteAsync($"update UserMessage set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.UserMessage>($"select * from UserMessage where syncStatus={DL_SENDING}");
        }
        public async Task<List<Models.ParentClinician>> ParentCliniciansToSyncGet()
        {
            await conn.ExecuteAsync($"update ParentClinician set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.ParentClinician>($"select * from ParentClinician where syncStatus={DL_SENDING}");            
        }

        public async Task<List<Models.UserMedia>> UserMediasToSyncGet()
        {
            await conn.ExecuteAsync($"update UserMedia set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.UserMedia>($"select * from UserMedia where syncStatus={DL_SENDING}");
        }

        #endregion MESSAGES

        #region FCT and TS
        public async Task<List<Models.Fct>> FctsToSyncGet()
        {
            await conn.ExecuteAsync($"update Fct set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.Fct>($"select * from Fct where syncStatus={DL_SENDING}");
        }

        public async Task<List<Models.FctSession>> FctSessionsToSyncGet()
        {
            await conn.ExecuteAsync($"update FctSession set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.FctSession>($"select * from FctSession where syncStatus={DL_SENDING}");
        }

        public async Task<List<Models.FctSessionDetail>> FctSessionDetailsToSyncGet()
        {
            await conn.ExecuteAsync($"update FctSessionDetail set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.FctSessionDetail>($"select * from FctSessionDetail where syncStatus={DL_SENDING}");
        }

        public async Task<List<Models.Ts>> TssToSyncGet()
        {
            await conn.ExecuteAsync($"update Ts set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.Ts>($"select * from Ts where syncStatus={DL_SENDING}");
        }

        public async Task<List<Models.TsStep>> TsStepsToSyncGet()
        {
            await conn.ExecuteAsync($"update TsStep set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.TsStep>($"select * from TsStep where syncStatus={DL_SENDING}");
        }

        public async Task<List<Models.TsSession>> TsSessionsToSyncGet()
        {
            await conn.ExecuteAsync($"update TsSession set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.TsSession>($"select * from TsSession where syncStatus={DL_SENDING}");
        }

        public async Task<List<Models.TsSessionStep>> TsSessionStepsToSyncGet()
        {
            await conn.ExecuteAsync($"update TsSessionStep set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.TsSessionStep>($"select * from TsSessionStep where syncStatus={DL_SENDING}");
        }
        #endregion FCT and TS

        #region CHILD LISTS
        public async Task<List<Models.ChildList>> ChildListsToSyncGet()
        {
            await conn.ExecuteAsync($"update ChildList set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.ChildList>($"select * from ChildList where syncStatus={DL_SENDING}");
        }

        public async Task<List<Models.ChildListItem>> ChildListItemsToSyncGet()
        {
            await conn.ExecuteAsync($"update ChildListItem set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.ChildListItem>($"select * from ChildListItem where syncStatus={DL_SENDING}");
        }

        #endregion CHILD LISTS

        #region TOOLS

        public async Task<List<Models.TcBehaviorContract>> TcBehaviorContractsToSyncGet()
        {
            await conn.ExecuteAsync($"update TcBehaviorContract set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.TcBehaviorContract>($"select * from TcBehaviorContract where syncStatus={DL_SENDING}");
        }

        public async Task<List<Models.TcBehaviorContractSession>> TcBehaviorContractSessionsToSyncGet()
        {
            await conn.ExecuteAsync($"update TcBehaviorContractSession set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.TcBehaviorContractSession>($"select * from TcBehaviorContractSession where syncStatus={DL_SENDING}");
        }
        public async Task<List<Models.TcCaregiverCheckIn>> TcCaregiverCheckInsToSyncGet()
        {
            await conn.ExecuteAsync($"update TcCaregiverCheckIn set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.TcCaregiverCheckIn>($"select * from TcCaregiverCheckIn where syncStatus={DL_SENDING}");
        }

        public async Task<List<Models.TcEarn>> TcEarnsToSyncGet()
        {
            await conn.ExecuteAsync($"update TcEarn set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.TcEarn>($"select * from TcEarn where syncStatus={DL_SENDING}");
        }

        public async Task<List<Models.TcPowerStruggle>> TcPowerStrugglesToSyncGet()
        {
            await conn.ExecuteAsync($"update TcPowerStruggle set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.TcPowerStruggle>($"select * from TcPowerStruggle where syncStatus={DL_SENDING}");
        }

        public async Task<List<Models.TcYouthCheckIn>> TcYouthCheckInsToSyncGet()
        {
            await conn.ExecuteAsync($"update TcYouthCheckIn set syncStatus={DL_SENDING} where syncStatus={DL_READYTOSEND}");
            return await conn.QueryAsync<Models.TcYouthCheckIn>($"select * from TcYouthCheckIn where syncStatus={DL_SENDING}");
        }
        #endregion

        #region DONE SYNC

        /// <summary>
        /// True when any child still has a nonzero follow-up rule.
        /// </summary>
        public async Task<bool> AnyChildrenNeedFollowUp()
        {
            return await conn.ExecuteScalarAsync<bool>("select exists (select 1 from Child where followUpRule != 0);");
        }

        /// <summary>
        /// First follow-up that is required and not completed, or null.
        /// </summary>
        public async Task<Models.ParentFollowUp> ParentFollowUpGetRequired()
        {
            return (await conn.QueryAsync<Models.ParentFollowUp>("select * from ParentFollowUp where required=1 and completed=0")).FirstOrDefault();
        }

        /// <summary>
        /// Null when no follow-up has this id.
        /// </summary>
        public async Task<Models.FollowUp> FollowUpGet(int followUpId)
        {
            return await conn.FindAsync<Models.FollowUp>(followUpId);
        }

        /// <summary>
        /// Closes a successful send by moving every row at sending in each synced table to done.
        /// Rows saved again during the send were put back to ready, so they stay queued. The
        /// updates are separate statements, so an interruption leaves some tables at sending, and
        /// the next *ToSyncGet returns those rows again.
        /// </summary>
        public async Task SyncSendComplete()
        {
            await conn.ExecuteAsync($"update Parent set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update Child set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update ChildBehavior set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update ChildStrategy set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update ChildReinforcer set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update ChildReinforcerUsage set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update Incident set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update IncidentMedia set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update CheckIn set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update CheckInRoutine set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");

            await conn.ExecuteAsync($"update CheckInStrategy set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update CheckInTechnique set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update CheckInTechniqueBehavior set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");

            await conn.ExecuteAsync($"update ChildTokenLedger set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");

            await conn.ExecuteAsync($"update Routine set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");

            await conn.ExecuteAsync($"update Activity set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update ParentLesson set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update ParentLessonState set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update ParentLessonBookmark set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update ParentLessonQuizResult set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update ParentLessonQuizQuestion set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update ParentFeature set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update ParentFollowUp set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update UserMedia set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update Notification set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update UserMessage set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update ParentClinician set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");

            await conn.ExecuteAsync($"update Fct set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update FctSession set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update FctSessionDetail set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");

            await conn.ExecuteAsync($"update Ts set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update TsStep set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update TsSession set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update TsSessionStep set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update TcEarn set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update ChildList set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update ChildListItem set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update TcBehaviorContract set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update TcBehaviorContractSession set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update TcCaregiverCheckIn set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update TcPowerStruggle set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");
            await conn.ExecuteAsync($"update TcYouthCheckIn set syncStatus={DL_DONE} where syncStatus={DL_SENDING}");

        }

        /// <summary>
        /// Queues every row of each synced table, including rows that came from the server, so the
        /// next sync sends all of that data.
        /// </summary>
        public async Task MarkAllDataForResend()
        {
            await conn.ExecuteAsync($"update Parent set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update Child set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update ChildBehavior set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update ChildStrategy set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update ChildReinforcer set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update ChildReinforcerUsage set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update Incident set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update IncidentMedia set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update CheckIn set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update CheckInRoutine set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update CheckInStrategy set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update CheckInTechnique set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update CheckInTechniqueBehavior set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update ChildTokenLedger set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update Routine set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update Activity set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update ParentLesson set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update ParentLessonState set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update ParentLessonBookmark set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update ParentLessonQuizResult set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update ParentLessonQuizQuestion set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update ParentFeature set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update ParentFollowUp set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update UserMedia set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update Notification set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update UserMessage set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update ParentClinician set syncStatus={DL_READYTOSEND}");

            await conn.ExecuteAsync($"update Fct set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update FctSession set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update FctSessionDetail set syncStatus={DL_READYTOSEND}");

            await conn.ExecuteAsync($"update Ts set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update TsStep set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update TsSession set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update TsSessionStep set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update TcEarn set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update ChildList set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update ChildListItem set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update TcBehaviorContract set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update TcBehaviorContractSession set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update TcCaregiverCheckIn set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update TcPowerStruggle set syncStatus={DL_READYTOSEND}");
            await conn.ExecuteAsync($"update TcYouthCheckIn set syncStatus={DL_READYTOSEND}");
        }

        /// <summary>
        /// Writes one server payload into the local tables and returns true when any section
        /// carried rows. Incoming rows are stored as done so they are not sent back. Collections
        /// read without a null check must be present, even if empty. Some sections raise AppState
        /// reload flags for landing pages. Sections that clear child rows run before the sections
        /// that bring those rows back, so their order must be kept.
        /// </summary>
        public async Task<bool> SyncServerData(Models.SyncData5Data sdRes)
        {
            bool anyNewData = false;

            #region PARENT
            if (sdRes.parent != null)
            {
                // Stored as done and then copied into AppState; a positive demoMode also flags the
                // settings page for reload.
                sdRes.parent.syncStatus = DL_DONE;
                await conn.InsertOrReplaceAsync(sdRes.parent);
                AppState.SetParentAppState(sdRes.parent);

                if(sdRes.parent.demoMode > 0)
                {
                    AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_SETTINGS] = true;
                }
                anyNewData = true;
            }
            #endregion PARENT

            #region CHILD
            if (sdRes.children.Count > 0)
            {
                foreach (var c in sdRes.children)
                {
                    c.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(c);
                }
                // The shell's child-count update is started without being awaited, so this method
                // does not wait for it to finish.
                _ = Task.Run(() => { ((AppShell)Shell.Current).UpdateChildrenCountAsync(); });

                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_SETTINGS] = true;
                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_VISUAL_SCHEDULE] = true;
                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_VISUAL_SCHEDULE_CAREGIVER] = true;
                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_TOOLS] = true;
                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_MESSAGES_CONTACTS] = true;

                anyNewData = true;
            }
            #endregion CHILD

            #region CHILD BEHAVIOR
            if (sdRes.childBehaviors.Count > 0)
            {
                foreach (var cb in sdRes.childBehaviors)
                {
                    cb.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(cb);
                }
                anyNewData = true;
            }
            #endregion CHILD BEHAVIOR            

            #region CHILD REINFORCER
            if (sdRes.childReinforcers.Count > 0)
            {
                foreach (var cr in sdRes.childReinforcers)
                {
                    cr.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(cr);
                }
                anyNewData = true;
            }
            #endregion CHILD REINFORCER


            #region USAGES

            if (sdRes.childReinforcerUsages.Count > 0)
            {
                foreach (var cru in sdRes.childReinforcerUsages)
                {
                    cru.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(cru);
                }
                anyNewData = true;
            }
            #endregion CHILD REINFORCER  USAGES

            #region CHILD STRATEGY
            if (sdRes.childStrategies.Count > 0)
            {

                foreach (var cs in sdRes.childStrategies)
                {
                    // Each incoming strategy replaces the local row for that child and strategy; a
                    // deleted one is removed outright instead of being kept soft-deleted.
                    await conn.ExecuteAsync("delete from ChildStrategy where childId = ? and strategyId= ?", cs.childId, cs.strategyId);
                    if (!cs.isDeleted)
                    {
                        cs.syncStatus = DL_DONE;
                        await conn.InsertAsync(cs);
                    }
                }
                anyNewData = true;
            }
            #endregion

            #region INCIDENTS
            if (sdRes.incidents.Count > 0)
            {
                foreach (var i in sdRes.incidents)
                {
                    // Incidents deleted on the server are removed locally instead of being stored
                    // with the flag.
                    if(i.isDeleted)
                    {
                        await conn.ExecuteAsync("delete from Incident where Id=?", i.id);
                        continue;
                    }
                    i.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(i);
                }
                anyNewData = true;
            }
            #endregion INCIDENTS

            #region INCIDENT MEDIAS
            if (sdRes.incidentMedias.Count > 0)
            {
                foreach (var im in sdRes.incidentMedias)
                {
                    im.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(im);
                }
                anyNewData = true;
            }
            #endregion INCIDENT MEDIAS

            #region CHILD CHECK IN
            if (sdRes.childCheckIns.Count > 0)
            {
                foreach (var cci in sdRes.childCheckIns)
                {                    
                    // One ChildCheckIn row per child and day, replaced by the incoming one.
                    await conn.ExecuteAsync("delete from ChildCheckIn where childId=? and date=?", cci.childId, cci.date);
                    await conn.ExecuteAsync("insert into ChildCheckIn (childId, date, lastUpdatedByUserName) values(?, ?, ?)", cci.childId, cci.date, cci.lastUpdatedByUserName);
                }
                anyNewData = true;
            }
            #endregion CHILD CHECK IN

            #region CHECK IN
            if (sdRes.checkIns.Count > 0)
            {
                foreach (var ci in sdRes.checkIns)
                {
                    // Check-ins are replaced by child, day and activity, and routine values by
                    // child, day and routine, using the dates exactly as sent.
                    await conn.ExecuteAsync("delete from CheckIn where childId=? and date=? and activityId=?", ci.childId, ci.date, ci.activityId);
                    await conn.ExecuteAsync("insert into CheckIn (childId, date, activityId, value, routineId, syncStatus) values(?, ?, ?, ?, ?, ?)", ci.childId, ci.date, ci.activityId, ci.value, ci.routineId, DL_DONE);
                }
                anyNewData = true;
            }

            if (sdRes.checkInRoutines.Count > 0)
            {
                foreach (var ci in sdRes.checkInRoutines)
                {
                    await conn.ExecuteAsync("delete from CheckInRoutine where childId=? and date=? and routineId=?", ci.childId, ci.date, ci.routineId);
                    await conn.ExecuteAsync("insert into CheckInRoutine (childId, date, routineId, value, isFullCheckIn, syncStatus) values(?, ?, ?, ?, ?, ?)", ci.childId, ci.date, ci.routineId, ci.value, ci.isFullCheckIn, DL_DONE);
                }
                anyNewData = true;
            }

            if (sdRes.checkInStrategies.Count > 0)
            {                
                foreach (var cis in sdRes.checkInStrategies)
                {                    
                    // A strategy or technique value of 0 means removal: the row is deleted and
                    // nothing is inserted.
                    await conn.ExecuteAsync("delete from CheckInStrategy where routineId=? and date=? and strategyId=?", cis.routineId, cis.date, cis.strategyId);
                    if (cis.value != 0)
                    {
                        await conn.ExecuteAsync("insert into CheckInStrategy (routineId, date, strategyId, value, syncStatus) values(?, ?, ?, ?, ?)", cis.routineId, cis.date, cis.strategyId, cis.value, DL_DONE);                        
                    }
                }
                anyNewData = true;
            }


            if (sdRes.checkInTechniques.Count > 0)
            {
                foreach (var cit in sdRes.checkInTechniques)
                {
                    await conn.ExecuteAsync("delete from CheckInTechnique where routineId=? and date=? and techniqueId=?", cit.routineId, cit.date, cit.techniqueId);
                    if (cit.value != 0)
                    {
                        await conn.ExecuteAsync("insert into CheckInTechnique (routineId, date, techniqueId, value, syncStatus) values(?, ?, ?, ?, ?)", cit.routineId, cit.date, cit.techniqueId, cit.value, DL_DONE);
                    }
                }
                anyNewData = true;
            }

            if (sdRes.checkInTechniqueBehaviors.Count > 0)
            {
                foreach (var citb in sdRes.checkInTechniqueBehaviors)
                {
                    // Deleted technique behaviors are removed; the others are inserted with
                    // isDeleted 0.
                    await conn.ExecuteAsync("delete from CheckInTechniqueBehavior where routineId=? and date=? and techniqueId=? and childBehaviorId=?", citb.routineId, citb.date, citb.techniqueId, citb.childBehaviorId);
                    if (citb.isDeleted == false)
                    {
                        await conn.ExecuteAsync("insert into CheckInTechniqueBehavior (routineId, date, techniqueId, childBehaviorId, isDeleted, syncStatus) values(?, ?, ?, ?, 0, ?)", citb.routineId, citb.date, citb.techniqueId, citb.childBehaviorId, DL_DONE);                        
                    }
                }
                anyNewData = true;
            }
            #endregion CHECK IN

            #region CHILD TOKEN LEDGER
            if (sdRes.childTokenLedgers.Count > 0)
            {
                foreach (var ctl in sdRes.childTokenLedgers)
                {
                    // Ledger rows are taken as sent, balances included; no balance recalculation
                    // runs here.
                    ctl.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(ctl);
                }
                anyNewData = true;

            }
            #endregion CHILD TOKEN LEDGER

            #region ROUTINE
            if (sdRes.routines.Count > 0)
            {
                foreach (var s in sdRes.routines)
                {
                    s.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(s);
                }
                anyNewData = true;
            }
            #endregion ROUTINE

            #region ACTIVITY
            if (sdRes.activities.Count > 0)
            {
                foreach (var si in sdRes.activities)
                {
                    si.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(si);
                }
                anyNewData = true;
            }
            #endregion ACTIVITY

            #region PARENT LESSON
            if (sdRes.parentLessons.Count > 0)
            {
                foreach (var pl in sdRes.parentLessons)
                {
                    pl.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(pl);
                }
                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_START_HERE] = true;
                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_COURSES_LESSONS] = true;
                anyNewData = true;
            }

            if (sdRes.parentLessonBookmarks.Count > 0)
            {
                foreach (var plb in sdRes.parentLessonBookmarks)
                {
                    // Bookmark, quiz result and quiz question keys are built locally, so they are
                    // rebuilt here in the same format as ParentLessonBookmarkSet, QuizResultsSet
                    // and QuizQuestionSet, which lets incoming rows replace the matching local
                    // ones.
                    plb.pk = $"{plb.parentLessonId}_{plb.pageId}";
                    plb.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(plb);
                }
                anyNewData = true;
            }

            if (sdRes.parentLessonStates.Count > 0)
            {
                foreach (var pls in sdRes.parentLessonStates)
                {
                    pls.syncStatus = DL_DONE;
                    // Same delete-then-insert rule as ParentLessonStateSet: one row per lesson,
                    // state type and language.
                    await conn.ExecuteAsync($"delete from ParentLessonState where parentLessonId={pls.parentLessonId} and stateType=? and lang=?", pls.stateType, pls.lang);
                    await conn.InsertAsync(pls);
                }

                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_START_HERE] = true;
                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_COURSES_LESSONS] = true;

                anyNewData = true;
            }

            if (sdRes.parentLessonQuizResults.Count > 0)
            {
                foreach (var plqr in sdRes.parentLessonQuizResults)
                {
                    plqr.pk = $"{plqr.parentLessonId}_{plqr.quizId}";                    
                    plqr.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(plqr);
                }
                anyNewData = true;
            }
            
            if (sdRes.parentLessonQuizQuestions.Count > 0)
            {
                foreach (var q in sdRes.parentLessonQuizQuestions)
                {
                    q.pk = q.quizId + "_" + q.questionId;
                    q.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(q);
                }

                anyNewData = true;
            }
            #endregion PARENT LESSON

            #region PARENT FEATURE
            if (sdRes.parentFeatures.Count > 0)
            {
                foreach (var pf in sdRes.parentFeatures)
                {
                    pf.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(pf);
                }

                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_VISUAL_SCHEDULE] = true;
                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_VISUAL_SCHEDULE_CAREGIVER] = true;
                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_TOOLS] = true;
                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_MESSAGES_CONTACTS] = true;

                anyNewData = true;
            }
            #endregion PARENT FEATURE

            #region USER MEDIA
            if (sdRes.userMedias.Count > 0)
            {
                foreach (var um in sdRes.userMedias)
                {
                    um.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(um);
                }
                anyNewData = true;
            }
            #endregion USER MEDIA

            #region PARENT FOLLOW UP
            if (sdRes.parentFollowUps != null && sdRes.parentFollowUps.Count > 0)
            { 
                foreach (var pfu in sdRes.parentFollowUps)
                {
                    pfu.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(pfu);
                }
                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_SETTINGS] = true;
                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_VISUAL_SCHEDULE] = true;
                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_VISUAL_SCHEDULE_CAREGIVER] = true;
                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_TOOLS] = true;
                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_MESSAGES_CONTACTS] = true;

                anyNewData = true;
                
            }
            #endregion PARENT FOLLOW UP

            #region NOTIFICATION
            if (sdRes.notifications.Count > 0)
            {
                // The key format depends on the app config. The DT form leaves out number,
                // matching NotificationDTSave; the other form matches NotificationSave. Deleted
                // notifications are removed by that key.
                bool isDT = AppState.ConfigId == GlobalConstants.APP_CONFIG_DT;
                foreach (var n in sdRes.notifications)
                {

                    if (isDT)
                    {
                        n.pk = $"{(n.type * 1000)}_{n.childId}_{n.entityId.ToString("N")}";
                    }
                    else
                    {
                        n.pk = $"{(n.type * 1000 + n.number)}_{n.childId}_{n.entityId.ToString("N")}";
                    }

                    n.syncStatus = DL_DONE;
                    if (n.isDeleted)
                    {

                        await conn.DeleteAsync<Models.Notification>(n.pk);
                    }
                    else
                    { 
                        await conn.InsertOrReplaceAsync(n);
                    }
                    anyNewData = true;
                }
            }
            #endregion NOTIFICATION

            #region USER MESSAGE

            if (sdRes.userMessages.Count > 0)
            {
                anyNewData = true;

                foreach (var um in sdRes.userMessages)
                {
                    // Straight double quotes in the body become a right double quotation mark
                    // before storage; a null body throws here.
                    um.body = um.body.Replace("\"", "”");
                    um.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(um);

                    if(um.isDeleted)
                    {
                        // A deleted message keeps its row, now marked deleted, and loses its media
                        // rows.
                        await conn.ExecuteAsync("delete from UserMessageMedia where messageId=?", um.id);
                    }
                }

                // This loop only logs when an unviewed, undeleted message arrived; it changes no
                // data.
                foreach (var um in sdRes.userMessages)
                {
                    if(!um.isViewed && !um.isDeleted)
                    {
                        AbConsole.Log("SYNC", "TEHERE ARE NEW MESSAGES!");
                        break;
                    }
                }
            }

            // Message media rows are stored with no syncStatus change and do not set anyNewData on
            // their own.
            if (sdRes.userMessageMedias.Count > 0)
            {
                foreach (var umm in sdRes.userMessageMedias)
                {
                    await conn.InsertOrReplaceAsync(umm);
                }
            }

            #endregion USER MESSAGE

            #region PARENT CLINICIANS
            if (sdRes.parentClinicians != null && sdRes.parentClinicians.Count > 0)
            {
                foreach (var pc in sdRes.parentClinicians)
                {
                    pc.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(pc);
                }
                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_MESSAGES_CONTACTS] = true;
                anyNewData = true;
            }

            #endregion PARENT CLINICIANS

            #region PARENT CAREGIVERS
            if (sdRes.caregivers != null && sdRes.caregivers.Count > 0)
            {
                foreach (var cg in sdRes.caregivers)
                {
                    // Each caregiver's child links are deleted here. The caregiverChildren section
                    // below inserts the current set, so it must run after this loop.
                    await conn.InsertOrReplaceAsync(cg);
                    await conn.ExecuteAsync($"delete from CaregiverChild where caregiverId={cg.caregiverId}");                    
                }

                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_MESSAGES_CONTACTS] = true;
                anyNewData = true;

            }

            if (sdRes.caregiverChildren != null && sdRes.caregiverChildren.Count > 0)
            {
                foreach (var cgc in sdRes.caregiverChildren)
                {
                    await conn.InsertAsync(cgc);
                }

                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_MESSAGES_CONTACTS] = true;
                anyNewData = true;
            }

            if(sdRes.caregiverInvites != null && sdRes.caregiverInvites.Count > 0)
            {
                foreach (var cgi in sdRes.caregiverInvites)
                {
                    await conn.InsertOrReplaceAsync(cgi);
                    // The same applies to invites: their child links are cleared here and
                    // re-inserted by the caregiverInviteChildren section that follows.
                    await conn.ExecuteAsync($"delete from CaregiverInviteChild where caregiverInviteId={cgi.id}");
                }

                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_MESSAGES_CONTACTS] = true;
                anyNewData = true;
            }

            if (sdRes.caregiverInviteChildren != null && sdRes.caregiverInviteChildren.Count > 0)
            {
                foreach (var cgic in sdRes.caregiverInviteChildren)
                {
                    await conn.InsertAsync(cgic);
                }

                AppState.attendMainPagesNeedReload[GlobalConstants.LANDING_PAGE_MESSAGES_CONTACTS] = true;
                anyNewData = true;
            }

            #endregion PARENT CAREGIVERS

            #region FCTs AND TSs

            #region FCT
            if (sdRes.fcts.Count > 0)
            {
                foreach (var fct in sdRes.fcts)
                {
                    fct.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(fct);
                }
                anyNewData = true;
            }
            #endregion FCT

            #region FCT SESSION
            if (sdRes.fctSessions.Count > 0)
            {
                foreach (var fctSession in sdRes.fctSessions)
                {
                    fctSession.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(fctSession);
                    // A session's details are cleared so the fctSessionDetails section below can
                    // insert the server's full set. Ts steps and Ts session steps follow the same
                    // order.
                    await conn.ExecuteAsync("delete from FctSessionDetail where fctSessionId=?", fctSession.id);
                }
                anyNewData = true;
            }
            #endregion FCT SESSION

            #region FCT SESSION DETAIL
            if (sdRes.fctSessionDetails.Count > 0)
            {
                foreach (var fctSessionDetail in sdRes.fctSessionDetails)
                {
                    fctSessionDetail.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(fctSessionDetail);
                }
                anyNewData = true;
            }
            #endregion FCT SESSION DETAIL

            #region TS
            if (sdRes.tss.Count > 0)
            {
                foreach (var ts in sdRes.tss)
                {
                    ts.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(ts);
                    await conn.ExecuteAsync("delete from TsStep where tsId=?", ts.id);
                }
                anyNewData = true;
            }
            #endregion TS

            #region TS STEP
            if (sdRes.tsSteps.Count > 0)
            {
                foreach (var tsStep in sdRes.tsSteps)
                {
                    tsStep.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(tsStep);
                }
                anyNewData = true;
            }
            #endregion TS STEP

            #region TS SESSION
            if (sdRes.tsSessions.Count > 0)
            {
                foreach (var tsSession in sdRes.tsSessions)
                {
                    tsSession.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(tsSession);
                    await conn.ExecuteAsync("delete from TsSessionStep where tsSessionId=?", tsSession.id);
                }
                anyNewData = true;
            }
            #endregion TS SESSION

            #region TS SESSION STEP
            if (sdRes.tsSessionSteps.Count > 0)
            {
                foreach (var tsSessionStep in sdRes.tsSessionSteps)
                {
                    tsSessionStep.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(tsSessionStep);
                }
                anyNewData = true;
            }
            #endregion TS SESSION STEP

            #endregion FCTs AND TSs

            #region USER RESOURCES
            if (sdRes.userResources.Count > 0)
            {
                foreach (var resource in sdRes.userResources)
                {
                    // Resources are stored as sent, and any cached file with the resource's file
                    // name is deleted so an old copy is not reused.
                    await conn.InsertOrReplaceAsync(resource);        
                    string resourceTempFileName = Path.Combine(FileSystem.CacheDirectory, resource.fileName);
                    if (File.Exists(resourceTempFileName))
                    {
                        File.Delete(resourceTempFileName);
                    }
                }

                anyNewData = true;

            }
            #endregion USER RESOURCES

            #region CHILD LIST
            if (sdRes.childLists.Count > 0)
            {
                foreach (var item in sdRes.childLists)
                {
                    item.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(item);
                    // A list's items are cleared before the childListItems section re-inserts
                    // them.
                    await conn.ExecuteAsync($"delete from ChildListItem where childListId='{item.id}'");
                }

                anyNewData = true;
            }
            #endregion CHILD LIST

            #region CHILD LIST ITEM
            if (sdRes.childListItems.Count > 0)
            {
                foreach (var item in sdRes.childListItems)
                {
                    item.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(item);
                }

                anyNewData = true;
            }
            #endregion CHILD LIST ITEM

            #region TOOLS
            if (sdRes.tcBehaviorContracts.Count > 0)
            {
                foreach (var bc in sdRes.tcBehaviorContracts)
                {
                    bc.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(bc);
                }
                anyNewData = true;
            }

            if (sdRes.tcBehaviorContractSessions.Count > 0)
            {
                foreach (var bc in sdRes.tcBehaviorContractSessions)
                {
                    bc.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(bc);
                }
                anyNewData = true;
            }
            
            if (sdRes.tcCaregiverCheckIns.Count > 0)
            {
                foreach (var ici in sdRes.tcCaregiverCheckIns)
                {
                    ici.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(ici);
                }
                anyNewData = true;
            }
            
            if (sdRes.tcEarns.Count > 0)
            {
                foreach (var e in sdRes.tcEarns)
                {
                    e.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(e);
                }
                anyNewData = true;
            }
            
            if(sdRes.tcPowerStruggles.Count > 0)
            {
                foreach (var ps in sdRes.tcPowerStruggles)
                {
                    ps.syncStatus = DL_DONE;
                    await conn.InsertOrReplaceAsync(ps);
                }
                anyNewData = true;
            }

            if (sdRes.tcYouthCheckIns.Count > 0)
            {
                foreach (var ci in sdRes.tcYouthCheckIns)
                {
                    // Youth check-ins are replaced by child and day, with the incoming isDeleted
                    // value stored as sent.
                    await conn.ExecuteAsync("delete from TcYouthCheckIn where childId=? and date=?", ci.childId, ci.date);
                    await conn.ExecuteAsync("insert into TcYouthCheckIn (childId, date, cb1, cb2, cb3, youthDeclined, isDeleted, syncStatus) values(?, ?, ?, ?, ?, ?, ? , ?)", ci.childId, ci.date, ci.cb1, ci.cb2, ci.cb3, ci.youthDeclined, ci.isDeleted, DL_DONE);
                }
                anyNewData = true;
            }
            #endregion

            // True if any section had rows; message media alone do not count.
            return anyNewData;
        }

        #endregion DONE SYNC

        #endregion

        
    }
}
