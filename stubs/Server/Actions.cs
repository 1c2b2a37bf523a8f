// Stands in for the app's backend: the server stand-in's actions besides sync (login, passwords,
// profile, messages, caregivers and invites, notices). Callers hold Store.Gate.
using System.Text.Json.Nodes;

namespace AttendMobile.StubServer;

public sealed partial class Store
{
    static IResult Bad(string message, int status = 400) => Results.Text(message, statusCode: status);
    static object Ok(int id = 0, bool success = true, string error = "") =>
        new { success, errorMessage = error, intId = id, serverDown = false };
    internal static object Checked(List<string> errors) => new { valid = errors.Count == 0, errorMessages = errors, serverDown = false };

    internal object Login(AuthReq r)
    {
        var a = AccountByEmail(r.UserName);
        object Answer(bool ok, bool active = true, bool clinician = false, string token = "") => new
        {
            isAuthenticated = ok, eulaAccepted = ok && B(ParentRow(a!), "eulaAccepted"), userId = ok ? a!.Id : 0, token,
            errorMessage = ok ? "" : "Invalid user name or password.", isLocked = false, isActive = active,
            isClinician = clinician, branding = ok ? a!.Branding : "m", language = ok ? a!.Language : "en",
            serverOffline = false, newMobileAppNeeded = ok && r.AppBuild < MinAppBuild, participantActive = active,
            licenseExpired = ok && Expired(a!),
        };
        if (a == null)
            return Answer(false, clinician: Seed["clinicians"]!.AsArray().Any(c =>
                S(c, "email")!.Equals(r.UserName?.Trim(), StringComparison.OrdinalIgnoreCase) && S(c, "password") == r.Password));
        if (a.Password != r.Password) return Answer(false);
        if (!a.Active) return Answer(false, active: false);
        return Answer(true, token: IssueToken(a, r.AppDeviceId, r.AppBuild));
    }

    internal object CodeInfo(string? text)
    {
        var code = Code(text);
        var clinician = code == null ? null : Clinician(I(code, "clinicianId"));
        return new
        {
            codeValid = code != null && !CodeUsedUp(code), hasClinician = clinician != null,
            clinicianName = clinician == null ? null : $"{S(clinician, "firstName")} {S(clinician, "lastName")}",
            registerWithCode = new RegisterReq(0, S(code, "code") ?? text, null, null, null, 0, S(code, "language") ?? "en",
                0, null, null, null, null, null, I(code, "programId"), null, false, clinician != null, Guid.Empty),
            partnerId = I(code, "partnerId"), isUsed = code != null && CodeUsedUp(code), serverDown = false,
            errorMessage = code == null ? "Invalid registration code." : CodeUsedUp(code) ? "This registration code has already been used." : null,
            branding = S(code, "branding") ?? "m",
        };
    }

    internal object RegisterDevice(DeviceReq r)
    {
        if (AccountById(r.UserId) == null) return Bad("Unknown user.");
        SeeDevice(r.AppDeviceId, r.UserId, r.AppBuild, r.FcmToken ?? "");
        devices[r.AppDeviceId].Active = true;
        return Ok(r.UserId);
    }

    internal object SetPassword(PasswordSetReq r)
    {
        var a = AccountById(r.UserId);
        if (a == null || !DeviceOf(r.AppDeviceId, a.Id)) return Bad("Unknown user or device.", 403);
        var errors = PasswordErrors(r.Password, a.Language);
        if (errors.Count == 0) a.Password = r.Password!;
        return Checked(errors);
    }

    internal object PasswordReset(string? email)
    {
        var a = AccountByEmail(email);
        if (a == null) return Checked(["No account uses this email."]);
        Outbox.Add(new Note("password-reset", a.Email, $"Password reset link for user {a.Id}"));
        return Checked([]);
    }

    /// <summary>An email is good when well formed and not another account's.</summary>
    internal List<string> EmailErrors(Account a, string? email) =>
        !ValidEmail(email?.Trim()) ? ["Invalid email."]
        : AccountByEmail(email) is { } owner && owner != a ? ["An account with this email already exists."] : [];

    internal object ProfileSave(Account a, ProfileReq p)
    {
        if (p.UserId != a.Id) return Bad("Not your profile.", 403);
        if (EmailErrors(a, p.Email) is { Count: > 0 } errors) return Checked(errors);
        a.Email = p.Email!.Trim();
        a.ParentTypeId = p.ParentTypeId;
        Put($"u{a.Id}", "parent", new JsonObject
        {
            ["id"] = a.Id, ["firstName"] = p.FirstName ?? "", ["lastName"] = p.LastName ?? "",
            ["parentTypeId"] = p.ParentTypeId, ["parentType"] = S(Seed["parentTypes"], p.ParentTypeId.ToString()),
        });
        if (a.IsPrimary)
            foreach (var m in accounts.Values.Where(x => x.FamilyId == a.FamilyId))
                Put($"u{m.Id}", "parent", new JsonObject { ["id"] = m.Id, ["primaryParentName"] = Name(a) });
        else
            Put($"f{a.FamilyId}", "caregivers", new JsonObject
            {
                ["caregiverId"] = a.Id, ["email"] = a.Email, ["firstName"] = p.FirstName ?? "", ["lastName"] = p.LastName ?? "",
            });
        return Checked([]);
    }

    internal object SetLanguage(Account a, LanguageReq r)
    {
        if (r.UserId != a.Id) return Bad("Not your account.", 403);
        if (r.Language is not ("en" or "es")) return Bad("Unknown language.");
        a.Language = r.Language;
        return Ok(a.Id);
    }

    // ---- messages ----

    /// <summary>A parent can write to the family's other members and to the family's clinicians.</summary>
    internal object SendMessage(MessageReq m)
    {
        var from = AccountById(m.FromUserId);
        if (from == null || !from.Active) return Bad("Unknown sender.");
        string? toName = null;
        if (AccountById(m.ToUserId) is { } to && to != from && to.FamilyId == from.FamilyId && to.Active) toName = Name(to);
        else if (Get($"f{from.FamilyId}", "parentClinicians", m.ToUserId) is { } c && !B(c.Data, "isDeleted"))
            toName = $"{S(c.Data, "firstName")} {S(c.Data, "lastName")}";
        if (toName == null) return Bad("This user cannot get your messages.");
        var id = (m.MessageId == Guid.Empty ? Guid.NewGuid() : m.MessageId).ToString();
        var row = Put("m", "userMessages", new JsonObject
        {
            ["id"] = id, ["createdDateTime"] = D(DateTime.UtcNow), ["replyToMessageId"] = m.ReplyToMessageId.ToString(),
            ["isViewed"] = false, ["isDeleted"] = false, ["fromUserId"] = from.Id, ["fromUserName"] = Name(from),
            ["subject"] = m.Subject ?? "", ["body"] = m.Body ?? "", ["messageType"] = m.MessageType, ["toUserId"] = m.ToUserId,
            ["toUserName"] = toName, ["displayOrder"] = Rows("m", "userMessages").Count + 1, ["updateText"] = false,
        });
        foreach (var f in m.Medias ?? [])
            Put("m", "userMessageMedias", new JsonObject { ["fileName"] = f.FileName, ["messageId"] = id, ["title"] = f.Title ?? "" });
        foreach (var d in devices.Values.Where(d => d.UserId == m.ToUserId && d.FcmToken != ""))
            Pushes.Add(new Push(0, d.FcmToken, $"newmessage:{id}:{from.Id}", $"New message from {Name(from)}", m.Body ?? ""));
        return row.Data.DeepClone();
    }

    internal object MessageGet(int userId, Guid id) =>
        Get("m", "userMessages", id) is { } r && IsParty(r.Data, userId) ? r.Data.DeepClone() : Bad("No such message.", 404);

    IEnumerable<Row> MessagesFrom(int forUserId, int toUserId) => Rows("m", "userMessages").Values
        .Where(r => I(r.Data, "toUserId") == toUserId && I(r.Data, "fromUserId") == forUserId && !B(r.Data, "isViewed")).ToList();

    internal object Unread(Account a, UnreadReq r) => r.UserId != a.Id ? Bad("Not your messages.", 403)
        : Arr(MessagesFrom(r.ForUserId, a.Id).Where(m => !B(m.Data, "isDeleted")).Select(m => m.Data.DeepClone()));

    internal object MarkViewed(int userId, int forUserId)
    {
        foreach (var r in MessagesFrom(forUserId, userId))
            Put("m", "userMessages", new JsonObject { ["id"] = S(r.Data, "id"), ["isViewed"] = true });
        return new JsonObject();
    }

    // ---- caregivers and invites ----

    void SetCaregiverChildren(Account primary, int caregiverId, IEnumerable<int> withAccess)
    {
        var access = withAccess.ToHashSet();
        foreach (var child in FamilyChildIds(primary))
            Put($"f{primary.FamilyId}", "caregiverChildren", new JsonObject
            {
                ["caregiverId"] = caregiverId, ["childId"] = child, ["hasAccess"] = access.Contains(child),
            });
    }

    /// <summary>Records the invite (and its children) and "sends" its e-mail. An invite that carries a
    /// password also creates the caregiver's account at once, as a caregiver of this family.</summary>
    internal object InviteSend(Account a, InviteDataReq d)
    {
        object Fail(string e) => new { success = false, errorMessage = e, emailSent = false };
        var inv = d.CaregiverInvite;
        var email = inv?.Email?.Trim();
        if (!a.IsPrimary) return Fail("Only the primary parent can invite caregivers.");
        if (inv == null || !ValidEmail(email)) return Fail("Invalid email.");
        if (AccountByEmail(email) != null) return Fail("An account with this email already exists.");
        bool create = !string.IsNullOrEmpty(inv.Password);
        if (create && PasswordErrors(inv.Password, inv.Language) is [var pwError, ..]) return Fail(pwError);
        var children = (d.CaregiverChildren ?? []).Where(c => c.HasAccess).Select(c => c.ChildId).Intersect(FamilyChildIds(a)).ToList();
        var id = nextInviteId++;
        var lang = inv.Language is "en" or "es" ? inv.Language : a.Language;
        var fam = $"f{a.FamilyId}";
        Put(fam, "caregiverInvites", new JsonObject
        {
            ["id"] = id, ["primaryParentUserId"] = a.Id, ["email"] = email, ["firstName"] = inv.FirstName ?? "",
            ["lastName"] = inv.LastName ?? "", ["language"] = lang, ["participantTypeId"] = inv.ParticipantTypeId,
            ["isDeleted"] = false, ["accountCreated"] = create, ["optIn"] = inv.OptIn, ["password"] = "",
        });
        foreach (var c in children) Put(fam, "caregiverInviteChildren", new JsonObject { ["caregiverInviteId"] = id, ["childId"] = c });
        if (create)
        {
            var cg = new Account
            {
                Id = nextUserId++, FamilyId = a.FamilyId, Email = email!, Password = inv.Password!, Language = lang,
                Branding = a.Branding, ParentTypeId = inv.ParticipantTypeId, IsPrimary = false, Code = a.Code,
            };
            accounts[cg.Id] = cg;
            SetUpParent(cg, inv.FirstName ?? "", inv.LastName ?? "", Name(a));
            Put(fam, "caregivers", new JsonObject
            {
                ["caregiverId"] = cg.Id, ["parentId"] = a.Id, ["email"] = email, ["firstName"] = inv.FirstName ?? "",
                ["lastName"] = inv.LastName ?? "", ["participantTypeId"] = inv.ParticipantTypeId, ["language"] = lang,
                ["isActive"] = true, ["isDeleted"] = false,
            });
            SetCaregiverChildren(a, cg.Id, children);
        }
        Outbox.Add(new Note("caregiver-invite", email!, $"Invitation {id} from {Name(a)}"));
        return new { success = true, errorMessage = "", emailSent = true };
    }

    Row? Invite(Account a, int id) => Get($"f{a.FamilyId}", "caregiverInvites", id);

    internal object InviteResend(Account a, int id)
    {
        var inv = Invite(a, id);
        if (inv == null || B(inv.Data, "isDeleted")) return Ok(id, false, "The invitation was not found.");
        if (B(inv.Data, "accountCreated")) return Ok(id, false, "The invitation was already accepted.");
        Outbox.Add(new Note("caregiver-invite", S(inv.Data, "email")!, $"Invitation {id} from {Name(a)} (sent again)"));
        return Ok(id);
    }

    internal object InviteDelete(Account a, int id)
    {
        if (Invite(a, id) == null) return Ok(id, false, "The invitation was not found.");
        Put($"f{a.FamilyId}", "caregiverInvites", new JsonObject { ["id"] = id, ["isDeleted"] = true });
        return Ok(id);
    }

    /// <summary>Saves a caregiver's active flag and child access; an inactive caregiver can no longer
    /// log in or sync.</summary>
    internal object CaregiverSave(Account a, CaregiverReq? c, IEnumerable<CaregiverChildReq>? children, bool delete = false)
    {
        var fam = $"f{a.FamilyId}";
        if (c == null || Get(fam, "caregivers", c.CaregiverId) == null || AccountById(c.CaregiverId) is not { } cg)
            return Ok(0, false, "The caregiver was not found.");
        if (!a.IsPrimary) return Ok(c.CaregiverId, false, "Only the primary parent can change caregivers.");
        cg.Active = c.IsActive && !delete;
        Put(fam, "caregivers", new JsonObject { ["caregiverId"] = cg.Id, ["isActive"] = cg.Active, ["isDeleted"] = delete });
        if (children != null)
            SetCaregiverChildren(a, cg.Id, children.Where(x => x.HasAccess).Select(x => x.ChildId));
        return Ok(cg.Id);
    }

    // ---- notices ----

    internal object VisualSchedule(ScheduleReq r)
    {
        var a = AccountById(r.UserId);
        var email = string.IsNullOrWhiteSpace(r.Email) ? a?.Email : r.Email.Trim();
        string? error = a == null ? "Unknown user." : !FamilyChildIds(a).Contains(r.ChildId) ? "Unknown child."
            : !ValidEmail(email) ? "Invalid email." : null;
        if (error == null) Outbox.Add(new Note("visual-schedule", email!, $"Visual schedule of child {r.ChildId}"));
        return new { sent = error == null, errorMessage = error, serverDown = false };
    }

    internal object DeleteAccountRequest(DeleteAccountReq r)
    {
        if (AccountById(r.FromUserId) is not { } a) return Ok(0, false, "Unknown user.");
        Outbox.Add(new Note("delete-account", a.Email, $"expungeData={r.ExpungeData}: {r.Body}"));
        return Ok(a.Id);
    }

    internal object DebugLog(DebugLogReq r)
    {
        Outbox.Add(new Note("debug-log", $"{r.UserId}/{r.AppDeviceId}", $"build {r.AppBuild} ui {r.MobileUiVersion}: {r.ErrorMessage}"));
        return new JsonObject();
    }

    internal object DemoNotifications(Account a, int userId) => userId != a.Id ? Bad("Not your account.", 403)
        : Arr(Seed["demoNotifications"]!.AsArray().Select(n => new JsonObject { ["id"] = I(n, "id"), ["title"] = S(n, "title") }));

    /// <summary>Records the push for the push service; delivering it is not done here.</summary>
    internal object DemoPush(DemoPushReq r)
    {
        var n = Seed["demoNotifications"]!.AsArray().FirstOrDefault(x => I(x, "id") == r.Id);
        if (n == null) return Bad("Unknown demo notification.");
        Pushes.Add(new Push(r.Id, r.FcmToken ?? "", S(n, "clickAction") ?? "", S(n, "title") ?? "", S(n, "body") ?? ""));
        return new JsonObject();
    }
}
