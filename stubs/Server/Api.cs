// Stands in for the app's backend: the routes the app calls (/api/ApiMobile/*, /mzip/*, /Media2/*)
// and the request shapes it sends (camelCase JSON, often chunked).
using System.IO.Compression;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;

namespace AttendMobile.StubServer;

public record AuthReq(string? UserName, string? Password, Guid AppDeviceId, string? Platform, int AppBuild);
public record RegisterReq(int RegisterId, string? Code, string? Email, string? ParentFirstName, string? ParentLastName,
    int TimeZoneOffset, string? Language, int ParentTypeId, string? ChildFirstName, string? ChildLastName, string? ChildDOB,
    string? ChildGender, string? Concerns, int ProgramId, string? Password, bool OptIn, bool ClinicianAccess, Guid ParentExternalId);
public record DeviceReq(Guid AppDeviceId, int AppBuild, int UserId, string? FcmToken);
public record PasswordReq(string? Password, string? Lang);
public record PasswordSetReq(int UserId, Guid AppDeviceId, string? Password);
public record ProfileReq(int UserId, Guid AppDeviceId, string? FirstName, string? LastName, int ParentTypeId, string? Email);
public record LanguageReq(int UserId, string? Language);
public record DeviceCheckReq(Guid AppDeviceId, int UtcOffset);
public record MediaReq(string? FileName, string? Title);
public record MessageReq(Guid MessageId, int FromUserId, int ToUserId, int MessageType, string? Subject, string? Body,
    Guid ReplyToMessageId, List<MediaReq>? Medias);
public record UnreadReq(int UserId, int ForUserId);
public record CaregiverReq(int CaregiverId, int ParentId, string? Email, string? FirstName, string? LastName,
    int ParticipantTypeId, string? Language, bool IsActive, bool IsDeleted);
public record CaregiverChildReq(int CaregiverId, int ChildId, bool HasAccess);
public record CaregiverDataReq(CaregiverReq? Caregiver, List<CaregiverChildReq>? CaregiverChildren);
public record InviteReq(int Id, int PrimaryParentUserId, string? Email, string? FirstName, string? LastName, string? Language,
    int ParticipantTypeId, bool OptIn, string? Password);
public record InviteDataReq(InviteReq? CaregiverInvite, List<CaregiverChildReq>? CaregiverChildren);
public record ScheduleReq(int UserId, int ChildId, string? Email);
public record DeleteAccountReq(int FromUserId, string? FromUserEmail, bool ExpungeData, string? Body);
public record DebugLogReq(int UserId, Guid AppDeviceId, string? ErrorMessage, int AppBuild, int MobileUiVersion);
public record DemoPushReq(int Id, string? FcmToken);

static class Api
{
    static readonly FileExtensionContentTypeProvider Types = new();
    static readonly Regex SafeName = new(@"^[\w][\w.\-]*$");

    static string ContentType(string name) => Types.TryGetContentType(name, out var t) ? t : "application/octet-stream";

    public static void Map(WebApplication app, Store s)
    {
        IResult Answer(object o) => o as IResult ?? Results.Json(o);
        // Actions the app calls without a token: they must not mind a stale one.
        IResult Open(Func<object> f) { lock (s.Gate) return Answer(f()); }
        // Actions the app calls with a token from AuthenticateUser5; Sync5 answers refusals itself.
        IResult Authed(HttpContext c, Func<Account, object> f, bool sync = false)
        {
            var auth = c.Request.Headers.Authorization.ToString();
            lock (s.Gate)
            {
                var a = s.AccountByToken(auth.StartsWith("Bearer ") ? auth[7..].Trim() : null);
                if (a == null) return Results.Unauthorized();
                if (!sync && (!a.Active || s.Expired(a))) return Results.StatusCode(403);
                return Answer(f(a));
            }
        }

        var api = app.MapGroup("/api/ApiMobile");
        api.MapPost("AuthenticateUser5", (AuthReq r) => Open(() => s.Login(r)));
        // Answers the new user id as bare integer text.
        api.MapPost("RegisterWithCodeAndActivate", (RegisterReq r) => Open(() => s.Register(r) switch
        {
            { Error: null } ok => Results.Text(ok.Id.ToString()),
            var bad => Results.Text(bad.Error, statusCode: 400),
        }));
        api.MapPost("GetCodeInfo", ([FromBody] string code) => Open(() => s.CodeInfo(code)));
        api.MapPost("RegisterDevice5", (DeviceReq r) => Open(() => s.RegisterDevice(r)));
        api.MapPost("ValidatePasswordForLang", (PasswordReq r) => Open(() => Store.Checked(Store.PasswordErrors(r.Password, r.Lang))));
        api.MapPost("SetPassword", (PasswordSetReq r) => Open(() => s.SetPassword(r)));
        api.MapPost("SendPasswordResetAsync", ([FromBody] string email) => Open(() => s.PasswordReset(email)));
        api.MapPost("ValidateEmail", (HttpContext c, [FromBody] string email) => Authed(c, a => Store.Checked(s.EmailErrors(a, email))));
        api.MapPost("ProfileSave", (HttpContext c, ProfileReq p) => Authed(c, a => s.ProfileSave(a, p)));
        api.MapPost("SetUserLanguage", (HttpContext c, LanguageReq r) => Authed(c, a => s.SetLanguage(a, r)));
        api.MapPost("Sync5", (HttpContext c, JsonObject body) => Authed(c, a =>
            Store.I(body, "parentId") != a.Id ? Results.StatusCode(403)
            : s.Sync(a, body, $"{c.Request.Scheme}://{c.Request.Host}"), sync: true));
        api.MapPost("CoreDataGet4/{parentId:int}/{language}", (int parentId, string language) => Open(() =>
            s.AccountById(parentId) == null ? Results.NotFound() : s.CoreData(language)));
        api.MapGet("ClearSync/{appDeviceId:guid}", (HttpContext c, Guid appDeviceId) => Authed(c, a =>
        {
            s.ClearSync(appDeviceId);
            return new { success = true, errorMessage = "", intId = 0, serverDown = false };
        }));
        api.MapPost("SyncCheckDataOnServer", (HttpContext c, DeviceCheckReq r) => Authed(c, a =>
            new { dataAvailable = s.DataAvailable(a, r.AppDeviceId) }));
        api.MapPost("SendUserMessage", (MessageReq m) => Open(() => s.SendMessage(m)));
        api.MapGet("UserMessageGet/{userId:int}/{messageId:guid}", (int userId, Guid messageId) => Open(() => s.MessageGet(userId, messageId)));
        api.MapPost("UserMessagesGetUnread", (HttpContext c, UnreadReq r) => Authed(c, a => s.Unread(a, r)));
        api.MapGet("UserMessagesMarkViewed/{userId:int}/{forUserId:int}", (int userId, int forUserId) => Open(() => s.MarkViewed(userId, forUserId)));
        api.MapPost("CaregiverInviteSend", (HttpContext c, InviteDataReq d) => Authed(c, a => s.InviteSend(a, d)));
        api.MapPost("ParticipantInviteReSend", (HttpContext c, [FromBody] int id) => Authed(c, a => s.InviteResend(a, id)));
        api.MapPost("DeleteCaregiverInvite", (HttpContext c, [FromBody] int id) => Authed(c, a => s.InviteDelete(a, id)));
        api.MapPost("DeleteCaregiver2", (HttpContext c, CaregiverReq cg) => Authed(c, a => s.CaregiverSave(a, cg, null, delete: true)));
        api.MapPost("SaveCaregiver", (HttpContext c, CaregiverDataReq d) => Authed(c, a => s.CaregiverSave(a, d.Caregiver, d.CaregiverChildren)));
        api.MapPost("SendVisualScheduleAsync", (ScheduleReq r) => Open(() => s.VisualSchedule(r)));
        api.MapPost("DeleteAccountRequest", (DeleteAccountReq r) => Open(() => s.DeleteAccountRequest(r)));
        api.MapPost("SendDebugLogToServer", (DebugLogReq r) => Open(() => s.DebugLog(r)));
        api.MapPost("GetNotifctionForDemo", (HttpContext c, [FromBody] int userId) => Authed(c, a => s.DemoNotifications(a, userId)));
        api.MapPost("SendDemoNotifcation", (HttpContext c, DemoPushReq r) => Authed(c, a => s.DemoPush(r)));

        // Incident photos and videos: one multipart part "file"; only 200 counts as success.
        api.MapPost("UploadMediaFile/{userId:int}/{appDeviceId:guid}", async (HttpRequest req, int userId, Guid appDeviceId) =>
        {
            if (!req.HasFormContentType) return Results.BadRequest();
            var file = (await req.ReadFormAsync()).Files["file"];
            var name = Path.GetFileName(file?.FileName ?? "");
            if (file == null || !SafeName.IsMatch(name)) return Results.BadRequest();
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            return Open(() =>
            {
                if (s.AccountById(userId) is not { } a || !s.DeviceOf(appDeviceId, userId)) return Results.StatusCode(403);
                s.SaveMedia(a, name, ms.ToArray());
                return new { success = true, fileName = name, errorMessage = "" };
            });
        });

        app.MapGet("/Media2/ViewMediaMobile/{userId:int}/{fileName}", (int userId, string fileName) => Open(() =>
            s.AccountById(userId) is { } a && s.Media(a, fileName) is { } bytes
                ? Results.File(bytes, ContentType(fileName)) : Results.NotFound()));
        app.MapGet("/Media2/ViewResourceMobile/{fileName}", (string fileName) =>
        {
            var path = Path.Combine(s.DataDir, "resources", fileName);
            return SafeName.IsMatch(fileName) && File.Exists(path) ? Results.File(path, ContentType(fileName)) : Results.NotFound();
        });

        // ui_{branding}_{lang}.zip: the UI folder at the zip root. {folder}.zip: a lesson folder (or
        // shared), every entry under "{folder}/". Streamed, so with no Content-Length (chunked).
        app.MapGet("/mzip/{file}", (string file) =>
        {
            var name = file.EndsWith(".zip") ? file[..^4] : "";
            var ui = Regex.Match(name, @"^ui_(\w+)_(en|es)$");
            if (ui.Success)
            {
                var brand = ui.Groups[1].Value;
                bool known = brand == "m" || s.Seed["codes"]!.AsArray().Any(c => Store.S(c, "branding") == brand);
                return known ? Zip(Path.Combine(s.DataDir, "ui"), "", file) : Results.NotFound();
            }
            var dir = Path.Combine(s.DataDir, "lessons", name);
            return SafeName.IsMatch(name) && !name.StartsWith("ui_") && Directory.Exists(dir)
                ? Zip(dir, name + "/", file) : Results.NotFound();
        });
    }

    static IResult Zip(string dir, string prefix, string file)
    {
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (var f in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).Order())
                zip.CreateEntryFromFile(f, prefix + Path.GetRelativePath(dir, f).Replace('\\', '/'));
        var bytes = ms.ToArray();
        return Results.Stream(body => body.WriteAsync(bytes).AsTask(), "application/zip", file);
    }
}
