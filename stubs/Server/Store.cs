// Stands in for the app's backend: the server stand-in's in-memory data, seeded from data/seed.json,
// and its sync engine (Sync5). Nothing here is the real backend.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace AttendMobile.StubServer;

public sealed class Account
{
    public int Id, FamilyId, ParentTypeId;
    public string Email = "", Password = "", Language = "en", Branding = "m";
    public bool Active = true, IsPrimary = true;
    public JsonObject Code = new();
}

/// <summary>A push the server asked the push service to deliver (delivery is not done here).</summary>
public sealed record Push(int Id, string Token, string ClickAction, string Title, string Body);

/// <summary>An e-mail or log the server would hand on (password reset, invite, schedule, ...).</summary>
public sealed record Note(string Kind, string To, string Text);

sealed class Row { public JsonObject Data = new(); public long Stamp; public Guid? Src; }
sealed class Mark { public long Last; public string Lang = ""; public int UiVer; }
sealed class Device { public int UserId; public string FcmToken = ""; public int AppBuild; public bool Active = true, Reset, Resend; }

public sealed partial class Store
{
    /// <summary>The lists of Sync5's serverData, in order: scope ('f' family, 'u' user, 'm' messages),
    /// key fields, and whether devices send it.</summary>
    static readonly (string Name, char Scope, string[] Key, bool FromDevice)[] Specs =
    [
        ("children", 'f', ["id"], true), ("childBehaviors", 'f', ["id"], true), ("childReinforcers", 'f', ["id"], true),
        ("childReinforcerUsages", 'f', ["id"], true), ("childStrategies", 'f', ["childId", "strategyId"], true),
        ("incidents", 'f', ["id"], true), ("incidentMedias", 'f', ["fileName"], true),
        ("childCheckIns", 'f', ["childId", "date"], false), ("checkIns", 'f', ["childId", "date", "activityId"], true),
        ("checkInRoutines", 'f', ["childId", "date", "routineId"], true),
        ("checkInStrategies", 'f', ["routineId", "date", "strategyId"], true),
        ("checkInTechniques", 'f', ["routineId", "date", "techniqueId"], true),
        ("checkInTechniqueBehaviors", 'f', ["routineId", "date", "techniqueId", "childBehaviorId"], true),
        ("childTokenLedgers", 'f', ["id"], true), ("routines", 'f', ["routineId"], true), ("activities", 'f', ["id"], true),
        ("parentLessons", 'u', ["parentLessonId"], true), ("parentLessonBookmarks", 'u', ["parentLessonId", "pageId"], true),
        ("parentLessonStates", 'u', ["parentLessonId", "stateType", "lang"], true),
        ("parentLessonQuizResults", 'u', ["parentLessonId", "quizId"], true),
        ("parentLessonQuizQuestions", 'u', ["parentLessonId", "quizId", "questionId"], true),
        ("parentFeatures", 'u', ["featureId"], true), ("userMedias", 'f', ["fileName"], true),
        ("parentFollowUps", 'u', ["followUpId"], true), ("notifications", 'u', ["childId", "type", "number", "entityId"], true),
        ("userMessages", 'm', ["id"], true), ("userMessageMedias", 'm', ["fileName"], false),
        ("parentClinicians", 'f', ["clinicianId"], true), ("caregivers", 'f', ["caregiverId"], false),
        ("caregiverChildren", 'f', ["caregiverId", "childId"], false), ("caregiverInvites", 'f', ["id"], false),
        ("caregiverInviteChildren", 'f', ["caregiverInviteId", "childId"], false),
        ("fcts", 'f', ["id"], true), ("fctSessions", 'f', ["id"], true), ("fctSessionDetails", 'f', ["fctSessionId", "attemptNumber"], true),
        ("tss", 'f', ["id"], true), ("tsSteps", 'f', ["id"], true), ("tsSessions", 'f', ["id"], true),
        ("tsSessionSteps", 'f', ["tsSessionId", "number"], true), ("userResources", 'u', ["id"], false),
        ("childLists", 'f', ["id"], true), ("childListItems", 'f', ["id"], true), ("tcBehaviorContracts", 'f', ["id"], true),
        ("tcBehaviorContractSessions", 'f', ["id"], true), ("tcCaregiverCheckIns", 'u', ["id"], true),
        ("tcEarns", 'f', ["id"], true), ("tcPowerStruggles", 'f', ["id"], true), ("tcYouthCheckIns", 'f', ["childId", "date"], true),
    ];

    /// <summary>The app replaces a parent row's children whenever it gets the parent row, so a change on
    /// either side is sent as the parent with all of its children.</summary>
    static readonly (string Child, string Parent, string Fk)[] Relations =
    [
        ("fctSessionDetails", "fctSessions", "fctSessionId"), ("tsSteps", "tss", "tsId"),
        ("tsSessionSteps", "tsSessions", "tsSessionId"), ("childListItems", "childLists", "childListId"),
        ("caregiverChildren", "caregivers", "caregiverId"), ("caregiverInviteChildren", "caregiverInvites", "caregiverInviteId"),
    ];

    static readonly Dictionary<string, string[]> Keys = new(Specs.Select(s => KeyValuePair.Create(s.Name, s.Key))
        .Append(KeyValuePair.Create("parent", new[] { "id" })));

    public readonly object Gate = new();
    public string DataDir { get; }
    public JsonObject Seed { get; }
    public readonly List<Push> Pushes = [];
    public readonly List<Note> Outbox = [];

    readonly Dictionary<int, Account> accounts = [];
    readonly Dictionary<string, int> tokens = [];
    readonly Dictionary<Guid, Device> devices = [];
    readonly Dictionary<string, Mark> marks = [];
    readonly Dictionary<string, Dictionary<string, Dictionary<string, Row>>> buckets = [];
    readonly Dictionary<(int, string), byte[]> media = [];
    readonly Dictionary<string, int> codeUses = [];
    long stamp;
    int nextUserId = 1001, nextChildId = 1, nextParentLessonId = 1, nextInviteId = 1;

    public Store(string dataDir)
    {
        DataDir = dataDir;
        Seed = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "seed.json")))!.AsObject();
    }

    public int MinAppBuild => (int)Seed["minAppBuild"]!;
    public int UiVersion => int.Parse(File.ReadAllText(Path.Combine(DataDir, "ui", "ver.txt")).Trim());

    // ---- small JSON helpers ----
    internal static string D(DateTime d) => d.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
    internal static int I(JsonNode? o, string k) => o?[k] is JsonValue v && v.TryGetValue<int>(out var i) ? i : 0;
    internal static bool B(JsonNode? o, string k) => o?[k] is JsonValue v && v.TryGetValue<bool>(out var b) && b;
    internal static string? S(JsonNode? o, string k) => o?[k] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
    static string KeyText(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out var s) ? s.ToLowerInvariant() : n?.ToJsonString() ?? "";
    static string KeyOf(JsonObject o, string[] fields) => string.Join("|", fields.Select(f => KeyText(o[f])));
    static JsonArray Arr(IEnumerable<JsonNode?> items) => new(items.ToArray());
    internal static bool ValidEmail(string? e) => e != null && Regex.IsMatch(e, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    /// <summary>The seed gives a text either as a plain string or per language ({"en": .., "es": ..}).</summary>
    internal static string Tr(JsonNode? n, string lang) =>
        n is JsonObject o ? (S(o, lang) ?? S(o, "en") ?? "") : n?.GetValue<string>() ?? "";

    Dictionary<string, Row> Rows(string bucket, string list)
    {
        if (!buckets.TryGetValue(bucket, out var b)) buckets[bucket] = b = [];
        if (!b.TryGetValue(list, out var l)) b[list] = l = [];
        return l;
    }

    static string BucketOf(char scope, Account a) => scope switch { 'u' => $"u{a.Id}", 'f' => $"f{a.FamilyId}", _ => "m" };

    /// <summary>Stores a row by its key (merging it into the stored one) and gives it a new change stamp.</summary>
    Row Put(string bucket, string list, JsonObject data, Guid? src = null)
    {
        var l = Rows(bucket, list);
        var key = KeyOf(data, Keys[list]);
        if (!l.TryGetValue(key, out var r)) l[key] = r = new Row();
        foreach (var (k, v) in data) if (k != "syncStatus") r.Data[k] = v?.DeepClone();
        r.Stamp = ++stamp;
        r.Src = src;
        return r;
    }

    Row? Get(string bucket, string list, params object[] key) =>
        Rows(bucket, list).GetValueOrDefault(string.Join("|", key.Select(k => k.ToString()!.ToLowerInvariant())));

    // ---- accounts ----
    internal Account? AccountById(int id) => accounts.GetValueOrDefault(id);
    internal Account? AccountByEmail(string? email) =>
        accounts.Values.FirstOrDefault(a => a.Email.Equals(email?.Trim(), StringComparison.OrdinalIgnoreCase));
    internal Account? AccountByToken(string? token) =>
        token != null && tokens.TryGetValue(token, out var id) ? accounts.GetValueOrDefault(id) : null;

    /// <summary>The licence is the family's: a caregiver's ends with the primary parent's code.</summary>
    internal bool Expired(Account a)
    {
        var end = DateTime.Parse(S(accounts[a.FamilyId].Code, "licenseEnd") ?? "2000-01-01", CultureInfo.InvariantCulture);
        return DateTime.UtcNow.Date > end.Date;
    }

    internal JsonObject ParentRow(Account a) => Get($"u{a.Id}", "parent", a.Id)!.Data;
    internal string Name(Account a) => $"{S(ParentRow(a), "firstName")} {S(ParentRow(a), "lastName")}".Trim();
    IEnumerable<int> FamilyChildIds(Account a) => Rows($"f{a.FamilyId}", "children").Values.Select(r => I(r.Data, "id"));

    internal string IssueToken(Account a, Guid device, int appBuild)
    {
        var token = Guid.NewGuid().ToString("N");
        tokens[token] = a.Id;
        SeeDevice(device, a.Id, appBuild, null);
        return token;
    }

    internal void SeeDevice(Guid device, int userId, int appBuild, string? fcmToken)
    {
        if (!devices.TryGetValue(device, out var d)) devices[device] = d = new Device();
        d.UserId = userId;
        d.AppBuild = appBuild;
        if (fcmToken != null) d.FcmToken = fcmToken;
    }

    /// <summary>What the backend's admin does to a known device: deactivate it (until it registers
    /// again), reset it (it wipes its data and takes all again), or ask it to send all of its data.</summary>
    public void SetDevice(Guid device, bool active = true, bool reset = false, bool resend = false)
    {
        lock (Gate) { var d = devices[device]; d.Active = active; d.Reset = reset; d.Resend = resend; }
    }

    internal bool DeviceOf(Guid device, int userId) => devices.TryGetValue(device, out var d) && d.UserId == userId;

    internal void ClearSync(Guid device)
    {
        foreach (var k in marks.Keys.Where(k => k.StartsWith($"{device}:")).ToList()) marks.Remove(k);
    }

    /// <summary>Creates an account's parent row and what every new parent gets: features, lessons,
    /// follow-ups and resources.</summary>
    void SetUpParent(Account a, string first, string last, string primaryName)
    {
        var u = $"u{a.Id}";
        Put(u, "parent", new JsonObject
        {
            ["id"] = a.Id, ["parentTypeId"] = a.ParentTypeId, ["parentType"] = S(Seed["parentTypes"], a.ParentTypeId.ToString()),
            ["firstName"] = first, ["lastName"] = last, ["eulaAccepted"] = false, ["demoMode"] = 0,
            ["isPrimary"] = a.IsPrimary, ["primaryParentName"] = primaryName, ["primaryUserId"] = a.FamilyId,
            ["messageProviderDisabled"] = false, ["syncStatus"] = 0, ["previewMode"] = false,
            ["configurationId"] = I(a.Code, "configurationId"), ["configurationName"] = S(a.Code, "configurationName"),
        });
        foreach (var f in Seed["newParentFeatures"]!.AsArray())
            Put(u, "parentFeatures", new JsonObject { ["featureId"] = I(f, "featureId"), ["status"] = I(f, "status") });
        var followUps = Seed["followUps"]!.AsArray();
        int order = 0;
        foreach (var l in Seed["lessons"]!.AsArray())
            Put(u, "parentLessons", new JsonObject
            {
                ["parentLessonId"] = nextParentLessonId++, ["lessonId"] = I(l, "id"), ["isActive"] = B(l, "active"),
                ["progress"] = 0, ["startedDate"] = null, ["complete"] = false, ["completedDate"] = null,
                ["displayOrder"] = ++order,
                ["followUpId"] = I(followUps.FirstOrDefault(f => I(f, "lessonId") == I(l, "id")), "id"),
            });
        foreach (var f in followUps)
            Put(u, "parentFollowUps", new JsonObject { ["followUpId"] = I(f, "id"), ["required"] = false, ["completed"] = false });
        foreach (var r in Seed["resources"]!.AsArray())
            Put(u, "userResources", new JsonObject
            {
                ["id"] = S(r, "id"), ["title"] = S(r, "title"), ["url"] = S(r, "url") ?? "", ["fileName"] = S(r, "fileName") ?? "",
                ["origFileName"] = S(r, "origFileName") ?? "", ["type"] = I(r, "type"), ["isDeleted"] = false,
            });
    }

    internal JsonObject? Code(string? code) => Seed["codes"]!.AsArray()
        .FirstOrDefault(c => S(c, "code")!.Equals(code?.Trim(), StringComparison.OrdinalIgnoreCase))?.AsObject();

    internal bool CodeUsedUp(JsonObject code) =>
        I(code, "maxUses") > 0 && codeUses.GetValueOrDefault(S(code, "code")!) >= I(code, "maxUses");

    internal JsonObject? Clinician(int id) =>
        Seed["clinicians"]!.AsArray().FirstOrDefault(c => I(c, "id") == id)?.AsObject();

    internal static List<string> PasswordErrors(string? pw, string? lang)
    {
        bool es = lang == "es";
        var errs = new List<string>();
        pw ??= "";
        if (pw.Length < 8) errs.Add(es ? "La contraseña debe tener al menos 8 caracteres." : "Password must be at least 8 characters.");
        if (!pw.Any(char.IsLetter)) errs.Add(es ? "La contraseña debe tener una letra." : "Password must contain a letter.");
        if (!pw.Any(char.IsDigit)) errs.Add(es ? "La contraseña debe tener un número." : "Password must contain a number.");
        return errs;
    }

    /// <summary>Creates the account, its parent and its first child from the registration form.
    /// Returns the new user id, or an error text.</summary>
    internal (int Id, string? Error) Register(RegisterReq r)
    {
        var code = Code(r.Code);
        if (code == null) return (0, "Invalid registration code.");
        if (CodeUsedUp(code)) return (0, "This registration code has already been used.");
        var email = r.Email?.Trim();
        if (!ValidEmail(email)) return (0, "Invalid email.");
        if (AccountByEmail(email) != null) return (0, "An account with this email already exists.");
        var lang = r.Language is "en" or "es" ? r.Language : S(code, "language") ?? "en";
        var pwErrors = PasswordErrors(r.Password, lang);
        if (pwErrors.Count > 0) return (0, pwErrors[0]);
        if (string.IsNullOrWhiteSpace(r.ParentFirstName) || string.IsNullOrWhiteSpace(r.ChildFirstName))
            return (0, "Parent and child first names are required.");
        if (!DateTime.TryParse(r.ChildDOB, CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None, out var dob))
            return (0, "Invalid child date of birth.");

        var a = new Account
        {
            Id = nextUserId++, Email = email!, Password = r.Password!, Language = lang,
            Branding = S(code, "branding") ?? "m", ParentTypeId = r.ParentTypeId, Code = code,
        };
        a.FamilyId = a.Id;
        accounts[a.Id] = a;
        codeUses[S(code, "code")!] = codeUses.GetValueOrDefault(S(code, "code")!) + 1;
        var first = r.ParentFirstName!.Trim();
        var last = r.ParentLastName?.Trim() ?? "";
        SetUpParent(a, first, last, $"{first} {last}".Trim());
        var programId = r.ProgramId > 0 ? r.ProgramId : I(code, "programId");
        Put($"f{a.Id}", "children", new JsonObject
        {
            ["id"] = nextChildId++, ["parentId"] = a.Id, ["childNumber"] = 1, ["firstName"] = r.ChildFirstName!.Trim(),
            ["lastName"] = r.ChildLastName?.Trim() ?? "", ["dob"] = D(dob.Date), ["gender"] = r.ChildGender ?? "",
            ["useToken"] = false, ["tokenStartDate"] = null, ["programId"] = programId, ["program"] = S(code, "programName"),
            ["timeOutLocation"] = null, ["timeOutMinutes"] = 0, ["communicationSkill"] = 0, ["isSetup"] = false,
            ["followUpRule"] = 0, ["syncStatus"] = 0,
        });
        if (Clinician(I(code, "clinicianId")) is { } c)
            Put($"f{a.Id}", "parentClinicians", new JsonObject
            {
                ["clinicianId"] = I(c, "id"), ["email"] = S(c, "email"), ["firstName"] = S(c, "firstName"),
                ["lastName"] = S(c, "lastName"), ["hasPermission"] = r.ClinicianAccess, ["isDeleted"] = false,
            });
        return (a.Id, null);
    }

    // ---- sync ----

    /// <summary>What changed for this user since the device's mark, leaving out what the device itself
    /// sent after <paramref name="sentAfter"/>. Null parent when it did not change.</summary>
    (JsonObject? Parent, Dictionary<string, List<Row>> Lists) Changes(Account a, Guid dev, long since, long sentAfter)
    {
        bool Fresh(Row r) => r.Stamp > since && !(r.Src == dev && r.Stamp > sentAfter);
        var visibleMessages = Rows("m", "userMessages").Values.Where(r => IsParty(r.Data, a.Id)).ToList();
        var messageIds = visibleMessages.Select(r => KeyText(r.Data["id"])).ToHashSet();
        var lists = new Dictionary<string, List<Row>>();
        foreach (var (name, scope, _, _) in Specs)
        {
            IEnumerable<Row> rows = name switch
            {
                "userMessages" => visibleMessages,
                "userMessageMedias" => Rows("m", name).Values.Where(r => messageIds.Contains(KeyText(r.Data["messageId"]))),
                _ => Rows(BucketOf(scope, a), name).Values,
            };
            lists[name] = rows.Where(Fresh).ToList();
        }
        var fam = $"f{a.FamilyId}";
        foreach (var (child, parent, fk) in Relations)
        {
            var pk = Keys[parent][0];
            var ids = lists[parent].Select(r => KeyText(r.Data[pk])).Concat(lists[child].Select(r => KeyText(r.Data[fk]))).ToHashSet();
            if (ids.Count == 0) continue;
            lists[parent] = Rows(fam, parent).Values.Where(r => ids.Contains(KeyText(r.Data[pk]))).ToList();
            lists[child] = Rows(fam, child).Values.Where(r => ids.Contains(KeyText(r.Data[fk]))).ToList();
        }
        var p = Get($"u{a.Id}", "parent", a.Id);
        return (p != null && Fresh(p) ? p.Data : null, lists);
    }

    internal static bool IsParty(JsonObject m, int userId) => I(m, "fromUserId") == userId || I(m, "toUserId") == userId;

    /// <summary>Stores every row the device sent, by its key.</summary>
    void StoreRows(Account a, Guid dev, JsonObject req)
    {
        if (req["parent"] is JsonObject p && I(p, "id") == a.Id)
        {
            var mine = p.DeepClone().AsObject();
            foreach (var k in new[] { "isPrimary", "primaryUserId", "primaryParentName", "configurationId", "configurationName" })
                mine.Remove(k);
            Put($"u{a.Id}", "parent", mine, dev);
        }
        // A parent row comes with all of its rows, so the ones stored before are replaced.
        foreach (var (child, parent, fk) in Relations)
        {
            if (req[parent] is not JsonArray sent || !Specs.Single(s => s.Name == parent).FromDevice) continue;
            var ids = sent.OfType<JsonObject>().Select(r => KeyText(r[Keys[parent][0]])).ToHashSet();
            var rows = Rows($"f{a.FamilyId}", child);
            foreach (var key in rows.Where(r => ids.Contains(KeyText(r.Value.Data[fk]))).Select(r => r.Key).ToList()) rows.Remove(key);
        }
        foreach (var (name, scope, _, fromDevice) in Specs)
        {
            if (!fromDevice || req[name] is not JsonArray rows) continue;
            foreach (var row in rows.OfType<JsonObject>())
            {
                if (scope == 'm' && !IsParty(row, a.Id)) continue;
                Put(BucketOf(scope, a), name, row, dev);
                if (name is "checkIns" or "checkInRoutines")
                    Put($"f{a.FamilyId}", "childCheckIns", new JsonObject
                    {
                        ["childId"] = I(row, "childId"), ["date"] = row["date"]?.DeepClone(), ["lastUpdatedByUserName"] = Name(a),
                    });
            }
        }
    }

    /// <summary>Sync5: stores what the device sent and answers what changed for the user since that
    /// device's last sync. Refused (nothing stored) for an inactive account, an old app build or an
    /// expired licence.</summary>
    internal JsonObject Sync(Account a, JsonObject req, string baseUrl)
    {
        Guid.TryParse(S(req, "appDeviceId"), out var dev);
        var lang = a.Language;
        bool appOld = I(req, "appBuild") < MinAppBuild, expired = Expired(a);
        DateTime.TryParse(S(req, "lastSyncedDateTime"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var last);
        var ui = UiVersion;
        var settings = new JsonObject
        {
            ["deviceActive"] = true, ["deviceIsReset"] = false, ["newCore"] = false, ["newMobileAppNeeded"] = appOld,
            ["mobileUiVersion"] = ui, ["utcOffsetChanged"] = false, ["resendAllData"] = false,
        };
        var data = new JsonObject
        {
            ["language"] = lang, ["participantActive"] = a.Active, ["licenseExpired"] = expired, ["parent"] = null,
        };
        foreach (var s in Specs) data[s.Name] = new JsonArray();
        var res = new JsonObject
        {
            ["isError"] = false, ["errorMessage"] = null, ["newDataFromServer"] = false,
            ["lastSyncedDateTime"] = D(DateTime.UtcNow), ["systemSettings"] = settings, ["serverData"] = data,
        };
        var d = devices.GetValueOrDefault(dev);
        settings["deviceActive"] = d?.Active ?? true;
        if (appOld || expired || !a.Active || d is { Active: false }) return res;

        SeeDevice(dev, a.Id, I(req, "appBuild"), null);
        d = devices[dev];
        settings["deviceIsReset"] = d.Reset;
        settings["resendAllData"] = d.Resend;
        var markKey = $"{dev}:{a.Id}";
        bool first = last.Year < 2002 || !marks.ContainsKey(markKey) || d.Reset;
        d.Reset = d.Resend = false;
        if (first) marks[markKey] = new Mark();
        var mark = marks[markKey];
        long before = stamp;
        StoreRows(a, dev, req);
        var (parent, lists) = Changes(a, dev, mark.Last, before);
        bool any = parent != null;
        data["parent"] = parent?.DeepClone();
        foreach (var (name, rows) in lists)
        {
            any |= rows.Count > 0;
            data[name] = Arr(rows.Select(r =>
            {
                var o = r.Data.DeepClone().AsObject();
                if (name == "userResources" && S(o, "url") is { } u && u.StartsWith('/')) o["url"] = baseUrl + u;
                return o;
            }));
        }
        bool newCore = first || mark.Lang != lang;
        settings["newCore"] = newCore;
        res["newDataFromServer"] = any || newCore || mark.UiVer != ui;
        mark.Last = stamp;
        mark.Lang = lang;
        mark.UiVer = ui;
        return res;
    }

    internal bool DataAvailable(Account a, Guid dev) =>
        !marks.TryGetValue($"{dev}:{a.Id}", out var m) || Changes(a, dev, m.Last, long.MaxValue) is var (p, l) && (p != null || l.Values.Any(x => x.Count > 0));

    /// <summary>CoreDataGet4: courses, lessons, follow-ups and their actions, in the asked language.</summary>
    internal JsonObject CoreData(string lang) => new()
    {
        ["courses"] = Arr(Seed["courses"]!.AsArray().Select(c => new JsonObject
        {
            ["id"] = I(c, "id"), ["title"] = Tr(c!["title"], lang), ["icon"] = S(c, "icon") ?? "", ["displayOrder"] = I(c, "displayOrder"),
        })),
        ["lessons"] = Arr(Seed["lessons"]!.AsArray().Select(l => new JsonObject
        {
            ["id"] = I(l, "id"), ["name"] = Tr(l!["name"], lang), ["folder"] = S(l, "folder"), ["minutes"] = I(l, "minutes"), ["courseId"] = I(l, "courseId"),
        })),
        ["followUps"] = Seed["followUps"]!.DeepClone(),
        ["followUpActions"] = Seed["followUpActions"]!.DeepClone(),
    };

    // ---- media ----
    internal void SaveMedia(Account a, string fileName, byte[] bytes) => media[(a.FamilyId, fileName)] = bytes;
    internal byte[]? Media(Account a, string fileName) => media.GetValueOrDefault((a.FamilyId, fileName));
}
