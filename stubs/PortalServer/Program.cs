// A small working replacement of the school portal's web API that the app calls, on 127.0.0.1.
// Start: dotnet run --project stubs/PortalServer -- 5080   (the only argument is the port; 5080 if none)
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using PortalServer;

int port = 5080;
if (args.Length > 0 && !int.TryParse(args[0], out port))
{
    Console.Error.WriteLine("usage: PortalServer [port]");
    return 2;
}

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
// Observation uploads carry whole videos.
builder.WebHost.ConfigureKestrel(o => o.Limits.MaxRequestBodySize = null);
builder.Services.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(o => o.MultipartBodyLengthLimit = long.MaxValue);
// The app reads the model classes' property names exactly, so names are written as declared.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

var data = PortalData.Load(AppContext.BaseDirectory);

// One line per request.
app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{ctx.Request.Method} {ctx.Request.Path} -> {ctx.Response.StatusCode}");
});

// The parent a request's bearer token belongs to, or null. The scheme is matched case-insensitively.
Parent Caller(HttpContext ctx)
{
    foreach (var header in ctx.Request.Headers.Authorization)
    {
        foreach (var part in (header ?? "").Split(','))
        {
            var value = part.Trim();
            if (!value.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            var token = value.Substring(7).Trim();
            lock (data.Lock)
            {
                if (data.Tokens.TryGetValue(token, out var guid))
                {
                    var parent = data.ParentByGuid(guid);
                    if (parent != null)
                    {
                        return parent;
                    }
                }
            }
        }
    }
    return null;
}

async Task<JsonNode> Body(HttpContext ctx)
{
    try
    {
        return await JsonNode.ParseAsync(ctx.Request.Body) ?? new JsonObject();
    }
    catch (JsonException)
    {
        return new JsonObject();
    }
}

static string Str(JsonNode body, string name)
{
    var node = body?[name];
    if (node == null)
    {
        return null;
    }
    return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
}

static int Int(JsonNode body, string name) =>
    int.TryParse(Str(body, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;

static string Base64(byte[] bytes) => bytes == null ? null : Convert.ToBase64String(bytes);

IResult Unauthorized() => Results.Json(new { Message = "Authorization has been denied for this request." }, statusCode: 401);

// ---- sign in ----

app.MapPost("/token", async (HttpContext ctx) =>
{
    if (!ctx.Request.HasFormContentType)
    {
        return Results.Json(new { error = "invalid_request" }, statusCode: 400);
    }
    var form = await ctx.Request.ReadFormAsync();
    string user = form["username"], password = form["password"], grant = form["grant_type"];
    lock (data.Lock)
    {
        var parent = data.Parents.FirstOrDefault(p => string.Equals(p.Email, user?.Trim(), StringComparison.OrdinalIgnoreCase));
        if (grant != "password" || parent == null || parent.Password != password)
        {
            return Results.Json(new { error = "invalid_grant", error_description = "The user name or password is incorrect." }, statusCode: 400);
        }
        // Tokens live only in this in-memory table until the process stops or the account is
        // removed. The expires_in sent with them is never checked, and the refresh token is not
        // stored, so no later request can use it.
        var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
        data.Tokens[token] = parent.UserGUID;
        return Results.Json(new
        {
            access_token = token,
            token_type = "bearer",
            expires_in = 86399,
            refresh_token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant()
        });
    }
});

app.MapGet("/login", (HttpContext ctx) =>
{
    var parent = Caller(ctx);
    if (parent == null) return Unauthorized();
    return Results.Json(new { parent.UserGUID, UserFirstName = parent.FirstName, UserLastName = parent.LastName, UserTitle = parent.Title });
});

app.MapGet("/parentpupil", (HttpContext ctx) =>
{
    var parent = Caller(ctx);
    if (parent == null) return Unauthorized();
    lock (data.Lock)
    {
        var children = data.ChildrenOf(parent);
        var branchIds = children.Select(c => c.BranchID).Distinct().ToList();
        return Results.Json(new
        {
            Pupils = children.Select(c => new
            {
                c.PupilID, c.BranchID, c.PupilFirstName, c.PupilLastName, c.ClassName,
                PupilThumbnail = Base64(c.Thumbnail == null ? null : data.Images.GetValueOrDefault(c.Thumbnail))
            }),
            Branches = data.Branches.Where(b => branchIds.Contains(b.BranchID)).Select(b => new
            {
                b.BranchID, b.BranchKey, b.BranchFriendlyName,
                BranchThumbnail = Base64(b.Thumbnail == null ? null : data.Images.GetValueOrDefault(b.Thumbnail))
            }),
            ParentPupil = children.Select(c => new ParentPupil { UserGUID = parent.UserGUID, PupilID = c.PupilID })
        });
    }
});

app.MapGet("/getconfigkeysforparentportal", (HttpContext ctx, string BranchKey) =>
{
    if (Caller(ctx) == null) return Unauthorized();
    lock (data.Lock)
    {
        var branch = data.BranchByKey(BranchKey);
        if (branch == null || !data.ConfigKeys.TryGetValue(branch.BranchKey, out var keys))
        {
            return Results.NotFound();
        }
        // RequestDate is the portal's own "today".
        var list = keys.Select(k => new
        {
            Config_Key = k.Key,
            Config_Value = k.Key == "RequestDate" ? DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) : k.Value
        });
        return Results.Json(new { ConfigKeys = list });
    }
});

// ---- the feed ----

app.MapGet("/getallobservationidsforuser", (HttpContext ctx, string BranchKey) =>
{
    var parent = Caller(ctx);
    if (parent == null) return Unauthorized();
    lock (data.Lock)
    {
        var branch = data.BranchByKey(BranchKey);
        var pupilIds = branch == null ? new List<int>() : data.ChildrenOf(parent, branch).Select(c => c.PupilID).ToList();
        var ids = data.ObservationPupils
            .Where(op => pupilIds.Contains(op.PupilID))
            .Join(data.Observations, op => op.ObsID, o => o.ObID, (op, o) => new { op, o })
            .OrderByDescending(x => x.o.ObDate)
            .Select(x => new
            {
                EYFSPupilObservation_ObservationID = x.o.ObID,
                EYFSPupilObservation_PupilID = x.op.PupilID,
                EYFSObservation_Date = x.o.ObDate.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
            })
            .ToList();
        return Results.Json(new { ObservationIDs = ids });
    }
});

// Observations of the parent's children in the setting that changed (posted, liked, commented)
// after DeviceDate, the device's last sync time as DateTime.ToString() gives it.
app.MapGet("/getobservationactivity", (HttpContext ctx, string BranchKey, string DeviceDate) =>
{
    var parent = Caller(ctx);
    if (parent == null) return Unauthorized();
    var since = PortalData.ParseDate(DeviceDate, PortalData.MonthFirst) ?? DateTime.MinValue;
    lock (data.Lock)
    {
        var branch = data.BranchByKey(BranchKey);
        var pupilIds = branch == null ? new List<int>() : data.ChildrenOf(parent, branch).Select(c => c.PupilID).ToList();
        var activity = data.ObservationPupils
            .Where(op => pupilIds.Contains(op.PupilID) && data.LastChanged.GetValueOrDefault(op.ObsID) > since)
            .Select(op => new { ObservationActivity_ObservationID = op.ObsID, ParentPupil_PupilID = op.PupilID })
            .ToList();
        return Results.Json(new { ObservationActivity = activity });
    }
});

app.MapPost("/getupdatedobservations", async (HttpContext ctx, string BranchKey, int PupilID) =>
{
    if (Caller(ctx) == null) return Unauthorized();
    var body = await Body(ctx);
    var wanted = (Str(body, "Observations") ?? "")
        .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(s => int.TryParse(s, out var id) ? id : 0)
        .ToHashSet();
    lock (data.Lock)
    {
        var obIds = data.ObservationPupils.Where(op => op.PupilID == PupilID && wanted.Contains(op.ObsID)).Select(op => op.ObsID).ToHashSet();
        var details = data.Details.Where(d => obIds.Contains(d.ObID)).ToList();
        var detailIds = details.Select(d => d.ObDetailID).ToHashSet();
        return Results.Json(new
        {
            ObsTable = data.Observations.Where(o => obIds.Contains(o.ObID)).ToList(),
            ObsDetailTable = details,
            ObsPhotoTable = data.Media.Where(m => detailIds.Contains(m.ObDetailID)).ToList(),
            ObsCommentTable = data.Comments.Where(c => obIds.Contains(c.CommObID)).ToList(),
            ObsNextStepTable = data.NextSteps.Where(n => obIds.Contains(n.NSObID)).ToList(),
            ObsAssessmentTable = data.Assessments.Where(a => obIds.Contains(a.AssessObID)).ToList(),
            ObsLikeTable = data.Likes.Where(l => obIds.Contains(l.ObsID)).ToList(),
            ObsPupilTable = data.ObservationPupils.Where(op => obIds.Contains(op.ObsID)).ToList()
        });
    }
});

app.MapPost("/getthumbnailnew", async (HttpContext ctx) =>
{
    if (Caller(ctx) == null) return Unauthorized();
    var fileName = Str(await Body(ctx), "FileName");
    lock (data.Lock)
    {
        var media = data.Media.FirstOrDefault(m => m.MediaThumbPath == fileName);
        var thumb = media == null ? null : data.Files.GetValueOrDefault(media.MediaID)?.Thumbnail;
        if (thumb == null) return Results.NotFound();
        return Results.Json(new { Thumbnail = Base64(thumb) });
    }
});

app.MapPost("/fetchmedia", async (HttpContext ctx) =>
{
    if (Caller(ctx) == null) return Unauthorized();
    var mediaId = Int(await Body(ctx), "MediaID");
    lock (data.Lock)
    {
        var file = data.Files.GetValueOrDefault(mediaId);
        if (file?.Data == null) return Results.NotFound();
        return Results.Json(new { MediaData = Base64(file.Data), MediaContentType = file.ContentType });
    }
});

// ---- likes and comments ----

// Each call toggles the parent's like on the observation (the app always sends TypeID 1).
app.MapPost("/obslike", async (HttpContext ctx) =>
{
    var parent = Caller(ctx);
    if (parent == null) return Unauthorized();
    var body = await Body(ctx);
    int obsId = Int(body, "ObsID"), pupilId = Int(body, "PupilID");
    lock (data.Lock)
    {
        if (!data.Observations.Any(o => o.ObID == obsId)) return Results.NotFound();
        var mine = data.Likes.FirstOrDefault(l => l.ObsID == obsId && l.UserID == parent.ID && l.UserName == parent.FullName);
        if (mine != null)
        {
            data.Likes.Remove(mine);
        }
        else
        {
            data.Likes.Add(new ObservationLike { LikeID = data.NewId(), ObsID = obsId, PupilID = pupilId, UserID = parent.ID, UserName = parent.FullName });
        }
        data.Touch(obsId);
        return Results.Ok();
    }
});

app.MapPost("/myvoicev2", async (HttpContext ctx) =>
{
    var parent = Caller(ctx);
    if (parent == null) return Unauthorized();
    var body = await Body(ctx);
    int obsId = Int(body, "VoiceObsID"), pupilId = Int(body, "VoicePupilID");
    var text = Str(body, "VoiceComment");
    lock (data.Lock)
    {
        if (!data.Observations.Any(o => o.ObID == obsId) || string.IsNullOrWhiteSpace(text))
        {
            return Results.Json(new { Voice_ID = 0 }, statusCode: 400);
        }
        var pupil = data.PupilById(pupilId);
        var comment = new ObservationComment
        {
            CommID = data.NewId(),
            CommObID = obsId,
            CommDate = PortalData.ParseDate(Str(body, "VoiceDate"), "yyyy-MM-ddTHH:mm:ss.FFFFFFFK") ?? DateTime.Now,
            CommUserName = parent.FullName,
            CommPupilID = pupilId,
            CommPupilName = pupil == null ? "" : pupil.PupilFirstName + " " + pupil.PupilLastName,
            Comment = text,
            CommUserGuid = parent.UserGUID
        };
        data.Comments.Add(comment);
        data.Touch(obsId);
        return Results.Json(new { Voice_ID = comment.CommID });
    }
});

app.MapPost("/deletemyvoice", async (HttpContext ctx) =>
{
    if (Caller(ctx) == null) return Unauthorized();
    var voiceId = Int(await Body(ctx), "VoiceID");
    lock (data.Lock)
    {
        var comment = data.Comments.FirstOrDefault(c => c.CommID == voiceId);
        if (comment == null) return Results.NotFound();
        data.Comments.Remove(comment);
        data.Touch(comment.CommObID);
        return Results.Ok();
    }
});

// ---- accounts ----
// Forgotten password and registration are used from the sign-in page, before any token exists,
// so they take no token.

app.MapPost("/forgottenpassword", async (HttpContext ctx) =>
{
    // Only tells whether the address belongs to a parent. No message is sent and no password
    // changes.
    var email = Str(await Body(ctx), "EmailAddress")?.Trim();
    lock (data.Lock)
    {
        var known = data.Parents.Any(p => string.Equals(p.Email, email, StringComparison.OrdinalIgnoreCase));
        return known ? Results.Ok() : Results.NotFound();
    }
});

app.MapPost("/registration", async (HttpContext ctx) =>
{
    var body = await Body(ctx);
    var code = Str(body, "RegCode")?.Trim();
    var dob = PortalData.ParseDate(Str(body, "PupilDOB"), PortalData.DayFirst);
    var email = Str(body, "EmailAddress")?.Trim();
    var password = Str(body, "Password");
    lock (data.Lock)
    {
        var reg = data.RegistrationCodes.FirstOrDefault(r => string.Equals(r.RegCode, code, StringComparison.OrdinalIgnoreCase));
        var pupil = reg == null ? null : data.PupilById(reg.PupilID);
        var pupilDob = pupil == null ? null : PortalData.ParseDate(pupil.DOB, "dd/MM/yyyy");
        if (pupil == null || dob == null || pupilDob == null || dob.Value.Date != pupilDob.Value.Date)
        {
            return Results.Json(new { Message = "The registration code or date of birth is not correct." }, statusCode: 400);
        }
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password)
            || data.Parents.Any(p => string.Equals(p.Email, email, StringComparison.OrdinalIgnoreCase)))
        {
            return Results.Json(new { Message = "This email address cannot be registered." }, statusCode: 400);
        }
        var parent = new Parent
        {
            ID = data.NewId(),
            UserGUID = Guid.NewGuid().ToString(),
            Email = email,
            Password = password,
            Title = Str(body, "Title") ?? "",
            FirstName = Str(body, "FirstName") ?? "",
            LastName = Str(body, "LastName") ?? "",
            TelNo = Str(body, "TelNo") ?? ""
        };
        data.Parents.Add(parent);
        data.ParentPupils.Add(new ParentPupil { UserGUID = parent.UserGUID, PupilID = pupil.PupilID });
        return Results.Ok();
    }
});

app.MapPost("/removeparentaccount", async (HttpContext ctx) =>
{
    var caller = Caller(ctx);
    if (caller == null) return Unauthorized();
    var guid = Str(await Body(ctx), "UserGUID") ?? caller.UserGUID;
    lock (data.Lock)
    {
        var parent = data.ParentByGuid(guid);
        if (parent == null) return Results.NotFound();
        data.Parents.Remove(parent);
        data.ParentPupils.RemoveAll(pp => string.Equals(pp.UserGUID, parent.UserGUID, StringComparison.OrdinalIgnoreCase));
        foreach (var token in data.Tokens.Where(t => string.Equals(t.Value, parent.UserGUID, StringComparison.OrdinalIgnoreCase)).Select(t => t.Key).ToList())
        {
            data.Tokens.Remove(token);
        }
        return Results.Ok();
    }
});

// ---- home observations ----

// Multipart: part "jsonContent" (the observation) plus one part per media file and per thumbnail.
// The observation is stored once per setting of the tagged children.
app.MapPost("/observationparent", async (HttpContext ctx) =>
{
    var parent = Caller(ctx);
    if (parent == null) return Unauthorized();
    if (!ctx.Request.HasFormContentType) return Results.BadRequest();
    var form = await ctx.Request.ReadFormAsync();

    string json = form["jsonContent"];
    var files = new List<(string Name, string FileName, byte[] Bytes)>();
    foreach (var f in form.Files)
    {
        using var ms = new MemoryStream();
        await f.CopyToAsync(ms);
        if (f.Name == "jsonContent")
        {
            json = System.Text.Encoding.UTF8.GetString(ms.ToArray());
            continue;
        }
        files.Add((f.Name, f.FileName, ms.ToArray()));
    }

    JsonNode ob;
    try { ob = JsonNode.Parse(json ?? ""); } catch (JsonException) { ob = null; }
    if (ob == null) return Results.BadRequest();

    byte[] FindFile(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        var hit = files.FirstOrDefault(f => f.FileName == name);
        if (hit.Bytes == null)
        {
            var stem = Path.GetFileNameWithoutExtension(name);
            hit = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f.FileName ?? "") == stem || f.Name == stem);
        }
        return hit.Bytes;
    }

    lock (data.Lock)
    {
        var defaultKey = Str(ob, "BranchKey");
        var tagged = new List<(PupilSeed Pupil, BranchSeed Branch)>();
        foreach (var p in ob["Pupils"] as JsonArray ?? new JsonArray())
        {
            var pupil = data.PupilById(Int(p, "PupilID"));
            if (pupil == null) continue;
            var branch = data.BranchByKey(Str(p, "BranchKey") ?? defaultKey) ?? data.Branches.FirstOrDefault(b => b.BranchID == pupil.BranchID);
            tagged.Add((pupil, branch));
        }
        if (tagged.Count == 0) return Results.BadRequest();

        var when = PortalData.ParseDate(Str(ob, "ObservationDate"), "yyyy-MM-ddTHH:mm:ss.FFFFFFFK") ?? DateTime.Now;
        foreach (var group in tagged.GroupBy(t => t.Branch?.BranchID ?? t.Pupil.BranchID))
        {
            var obs = new Observation
            {
                ObID = data.NewId(),
                Title = Str(ob, "ObservationTitle") ?? "",
                Author = parent.FullName,
                TypeID = 1,
                ObClass = group.First().Pupil.ClassName,
                ObDate = when,
                GroupDesc = "Home observation",
                Approved = true,
                CIPCount = 0
            };
            data.Observations.Add(obs);
            foreach (var t in group)
            {
                data.ObservationPupils.Add(new ObservationPupil { ObsID = obs.ObID, PupilID = t.Pupil.PupilID });
            }
            var detail = new ObservationDetail { ObDetailID = data.NewId(), ObID = obs.ObID, ObDetail = Str(ob, "ObservationComment") ?? "" };
            data.Details.Add(detail);

            foreach (var m in ob["Media"] as JsonArray ?? new JsonArray())
            {
                int typeId = Int(m, "TypeID");
                string file = Str(m, "File"), thumbFile = Str(m, "ThumbnailFile");
                var bytes = FindFile(file);
                if (bytes == null) continue;
                var mediaId = data.NewId();
                data.Media.Add(new ObservationMedia
                {
                    ObDetailID = detail.ObDetailID,
                    MediaID = mediaId,
                    MediaTypeID = typeId,
                    MediaThumbPath = mediaId + "_" + (string.IsNullOrEmpty(thumbFile) ? Path.GetFileNameWithoutExtension(file) : thumbFile)
                });
                data.Files[mediaId] = new MediaFile
                {
                    Data = bytes,
                    ContentType = PortalData.ContentTypeOf(file, typeId),
                    Thumbnail = typeId == 2 ? null : FindFile(thumbFile)
                };
            }
            data.Touch(obs.ObID);
        }
        return Results.Ok();
    }
});

// A stand-in: nothing is converted; the audio is handed back as it came, under MP3Base64.
app.MapPost("/convertaudio", async (HttpContext ctx) =>
{
    if (Caller(ctx) == null) return Unauthorized();
    var body = await Body(ctx);
    return Results.Json(new { MP3Base64 = Str(body, "FileBase64") ?? "" });
});

// ---- wellbeing ----

app.MapGet("/GetParentPortalWellbeingDailySummary", (HttpContext ctx, string FetchDate, int PupilID) =>
{
    if (Caller(ctx) == null) return Unauthorized();
    var day = PortalData.ParseDate(FetchDate, PortalData.DayFirst);
    lock (data.Lock)
    {
        var rec = day == null ? null : data.Wellbeing.FirstOrDefault(w =>
            (int?)w["PupilID"] == PupilID && PortalData.ParseDate((string)w["Date"], "yyyy-MM-dd")?.Date == day.Value.Date);
        JsonNode Part(string name) => rec?[name]?.DeepClone() ?? new JsonArray();
        // Toileting is one entry holding both lists, even on a day with no records.
        var result = new JsonObject
        {
            ["Attendance"] = Part("Attendance"),
            ["Toileting"] = new JsonArray(new JsonObject { ["Toilet"] = Part("Toilet"), ["ToiletStatus"] = Part("ToiletStatus") }),
            ["BottleFeed"] = Part("BottleFeed"),
            ["Sleeping"] = Part("Sleeping"),
            ["Accident"] = Part("Accident"),
            ["Medication"] = Part("Medication"),
            ["Food"] = Part("Food")
        };
        return Results.Content(result.ToJsonString(), "application/json");
    }
});

// ---- error reports (no token) ----

app.MapPost("/tormerix2error", async (HttpContext ctx) =>
{
    var body = await Body(ctx);
    var line = $"error report: {Str(body, "StackTrace")?.Split('\n')[0].Trim()} [{Str(body, "DeviceModel")}, {Str(body, "AppVersion")}, {Str(body, "BranchName")}]";
    lock (data.Lock)
    {
        data.ErrorReports.Add(body.ToJsonString());
    }
    Console.WriteLine(line);
    return Results.Ok();
});

Console.WriteLine($"portal listening on http://127.0.0.1:{port}");
app.Run();
return 0;
