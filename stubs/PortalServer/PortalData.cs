// Data of the small working replacement of the school portal's web API: the records it serves,
// loaded from seed.json and media/ at start and kept in memory for the life of the process.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace PortalServer
{
    // Shapes served to the app. Property names are those of the app's model classes.
    public class Observation
    {
        public int ObID { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public int TypeID { get; set; }
        public string ObClass { get; set; }
        public DateTime ObDate { get; set; }
        public string GroupDesc { get; set; }
        public bool Approved { get; set; }
        public int CIPCount { get; set; }
    }

    public class ObservationDetail
    {
        public int ObDetailID { get; set; }
        public int ObID { get; set; }
        public string ObDetail { get; set; }
    }

    public class ObservationMedia
    {
        public int ObDetailID { get; set; }
        public int MediaID { get; set; }
        public int MediaTypeID { get; set; }
        public string MediaThumbPath { get; set; }
    }

    public class ObservationComment
    {
        public int CommID { get; set; }
        public int CommObID { get; set; }
        public DateTime CommDate { get; set; }
        public string CommUserName { get; set; }
        public int CommPupilID { get; set; }
        public string CommPupilName { get; set; }
        public string Comment { get; set; }
        public string CommUserGuid { get; set; }
    }

    public class ObservationNextStep
    {
        public int NSID { get; set; }
        public int NSPupilID { get; set; }
        public int NSObID { get; set; }
        public DateTime NSDate { get; set; }
        public DateTime? NSCompleteDate { get; set; }
        public string NSText { get; set; }
        public bool NSComplete { get; set; }
    }

    public class ObservationAssessment
    {
        public int AssessID { get; set; }
        public int AssessObID { get; set; }
        public DateTime AssessDate { get; set; }
        public string AssessArea { get; set; }
        public string AssessAreaAbbr { get; set; }
        public string AssessCategory { get; set; }
        public string AssessCategoryAbbr { get; set; }
        public string AssessLevel { get; set; }
        public string AssessOutcome { get; set; }
        public string AssessOutcomeCode { get; set; }
        public int AssessAchievement { get; set; }
    }

    public class ObservationLike
    {
        public int LikeID { get; set; }
        public int ObsID { get; set; }
        public int PupilID { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
    }

    public class ObservationPupil
    {
        public int ObsID { get; set; }
        public int PupilID { get; set; }
    }

    public class ParentPupil
    {
        public string UserGUID { get; set; }
        public int PupilID { get; set; }
    }

    // Seed-only shapes.
    public class Parent
    {
        public int ID { get; set; }
        public string UserGUID { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string TelNo { get; set; }
        [JsonIgnore] public string FullName => FirstName + " " + LastName;
    }

    public class BranchSeed
    {
        public int BranchID { get; set; }
        public string BranchKey { get; set; }
        public string BranchFriendlyName { get; set; }
        public string Thumbnail { get; set; }
    }

    public class PupilSeed
    {
        public int PupilID { get; set; }
        public int BranchID { get; set; }
        public string PupilFirstName { get; set; }
        public string PupilLastName { get; set; }
        public string ClassName { get; set; }
        public string DOB { get; set; }
        public string Thumbnail { get; set; }
    }

    public class RegistrationCode
    {
        public string RegCode { get; set; }
        public int PupilID { get; set; }
    }

    public class ObservationSeed : Observation
    {
        public List<int> Pupils { get; set; } = new();
    }

    public class MediaSeed : ObservationMedia
    {
        public string File { get; set; }
        public string Thumb { get; set; }
    }

    public class Seed
    {
        public List<Parent> Parents { get; set; } = new();
        public List<BranchSeed> Branches { get; set; } = new();
        public List<PupilSeed> Pupils { get; set; } = new();
        public List<ParentPupil> ParentPupil { get; set; } = new();
        public List<RegistrationCode> RegistrationCodes { get; set; } = new();
        public Dictionary<string, Dictionary<string, string>> ConfigKeys { get; set; } = new();
        public List<ObservationSeed> Observations { get; set; } = new();
        public List<ObservationDetail> Details { get; set; } = new();
        public List<MediaSeed> Media { get; set; } = new();
        public List<ObservationComment> Comments { get; set; } = new();
        public List<ObservationNextStep> NextSteps { get; set; } = new();
        public List<ObservationAssessment> Assessments { get; set; } = new();
        public List<ObservationLike> Likes { get; set; } = new();
        public List<JsonObject> Wellbeing { get; set; } = new();
    }

    /// <summary>A stored media file: the full file and, for images and videos, its thumbnail.</summary>
    public class MediaFile
    {
        public byte[] Data { get; set; }
        public string ContentType { get; set; }
        public byte[] Thumbnail { get; set; }
    }

    /// <summary>All portal records. Every read and change happens under <see cref="Lock"/>.</summary>
    public class PortalData
    {
        public readonly object Lock = new();

        public List<Parent> Parents = new();
        public List<BranchSeed> Branches = new();
        public List<PupilSeed> Pupils = new();
        public List<ParentPupil> ParentPupils = new();
        public List<RegistrationCode> RegistrationCodes = new();
        public Dictionary<string, Dictionary<string, string>> ConfigKeys = new();
        public List<Observation> Observations = new();
        public List<ObservationPupil> ObservationPupils = new();
        public List<ObservationDetail> Details = new();
        public List<ObservationMedia> Media = new();
        public List<ObservationComment> Comments = new();
        public List<ObservationNextStep> NextSteps = new();
        public List<ObservationAssessment> Assessments = new();
        public List<ObservationLike> Likes = new();
        public List<JsonObject> Wellbeing = new();
        public Dictionary<int, MediaFile> Files = new();
        public Dictionary<string, byte[]> Images = new();          // pupil and branch pictures by seed file name
        public Dictionary<int, DateTime> LastChanged = new();      // observation id -> time of its latest change
        public Dictionary<string, string> Tokens = new();          // bearer token -> parent GUID
        public List<string> ErrorReports = new();

        int nextId;

        /// <summary>A new id, above every id in the seed.</summary>
        public int NewId() => ++nextId;

        public static PortalData Load(string baseDir)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(baseDir, "seed.json")), options);
            var mediaDir = Path.Combine(baseDir, "media");
            byte[] Read(string name) => string.IsNullOrEmpty(name) ? null : File.ReadAllBytes(Path.Combine(mediaDir, name));

            var d = new PortalData
            {
                Parents = seed.Parents,
                Branches = seed.Branches,
                Pupils = seed.Pupils,
                ParentPupils = seed.ParentPupil,
                RegistrationCodes = seed.RegistrationCodes,
                ConfigKeys = seed.ConfigKeys,
                Details = seed.Details,
                Comments = seed.Comments,
                NextSteps = seed.NextSteps,
                Assessments = seed.Assessments,
                Likes = seed.Likes,
                Wellbeing = seed.Wellbeing,
            };

            foreach (var o in seed.Observations)
            {
                d.Observations.Add(new Observation
                {
                    ObID = o.ObID, Title = o.Title, Author = o.Author, TypeID = o.TypeID, ObClass = o.ObClass,
                    ObDate = o.ObDate, GroupDesc = o.GroupDesc, Approved = o.Approved, CIPCount = o.CIPCount
                });
                foreach (var p in o.Pupils)
                {
                    d.ObservationPupils.Add(new ObservationPupil { ObsID = o.ObID, PupilID = p });
                }
                d.LastChanged[o.ObID] = o.ObDate;
            }

            foreach (var m in seed.Media)
            {
                d.Media.Add(new ObservationMedia { ObDetailID = m.ObDetailID, MediaID = m.MediaID, MediaTypeID = m.MediaTypeID, MediaThumbPath = m.MediaThumbPath });
                d.Files[m.MediaID] = new MediaFile { Data = Read(m.File), ContentType = ContentTypeOf(m.File, m.MediaTypeID), Thumbnail = Read(m.Thumb) };
            }

            foreach (var name in seed.Branches.Select(b => b.Thumbnail).Concat(seed.Pupils.Select(p => p.Thumbnail)).Where(n => !string.IsNullOrEmpty(n)).Distinct())
            {
                d.Images[name] = Read(name);
            }

            var ids = new List<int> { 0 };
            ids.AddRange(seed.Parents.Select(x => x.ID));
            ids.AddRange(seed.Observations.Select(x => x.ObID));
            ids.AddRange(seed.Details.Select(x => x.ObDetailID));
            ids.AddRange(seed.Media.Select(x => x.MediaID));
            ids.AddRange(seed.Comments.Select(x => x.CommID));
            ids.AddRange(seed.NextSteps.Select(x => x.NSID));
            ids.AddRange(seed.Assessments.Select(x => x.AssessID));
            ids.AddRange(seed.Likes.Select(x => x.LikeID));
            d.nextId = ids.Max();
            return d;
        }

        public static string ContentTypeOf(string fileName, int mediaTypeId)
        {
            switch (Path.GetExtension(fileName ?? "").ToLowerInvariant())
            {
                case ".png": return "image/png";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".mp4": return "video/mp4";
                case ".mov": return "video/quicktime";
                case ".mp3": return "audio/mpeg";
                case ".m4a": return "audio/mp4";
                case ".wav": return "audio/wav";
                case ".3gp": return mediaTypeId == 2 ? "audio/3gpp" : "video/3gpp";
            }
            return mediaTypeId == 1 ? "image/jpeg" : mediaTypeId == 2 ? "audio/mpeg" : "video/mp4";
        }

        public Parent ParentByGuid(string guid) =>
            Parents.FirstOrDefault(p => string.Equals(p.UserGUID, guid, StringComparison.OrdinalIgnoreCase));

        public BranchSeed BranchByKey(string key) =>
            Branches.FirstOrDefault(b => string.Equals(b.BranchKey, key, StringComparison.OrdinalIgnoreCase));

        public PupilSeed PupilById(int id) => Pupils.FirstOrDefault(p => p.PupilID == id);

        /// <summary>The parent's children, optionally only those of one setting.</summary>
        public List<PupilSeed> ChildrenOf(Parent parent, BranchSeed branch = null) =>
            ParentPupils.Where(pp => string.Equals(pp.UserGUID, parent.UserGUID, StringComparison.OrdinalIgnoreCase))
                .Select(pp => PupilById(pp.PupilID))
                .Where(p => p != null && (branch == null || p.BranchID == branch.BranchID))
                .Distinct()
                .ToList();

        public void Touch(int obId) => LastChanged[obId] = DateTime.Now;

        /// <summary>
        /// Reads a date the app sent, trying the given layouts in order (the first that fits wins),
        /// then a general parse. Null when nothing fits.
        /// </summary>
        public static DateTime? ParseDate(string text, params string[] formats)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            text = text.Trim();
            if (DateTime.TryParseExact(text, formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var exact)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out exact))
            {
                // Kept as plain local time, like the seeded dates.
                return DateTime.SpecifyKind(exact.Kind == DateTimeKind.Utc ? exact.ToLocalTime() : exact, DateTimeKind.Unspecified);
            }
            return null;
        }

        /// <summary>Day-first layouts before month-first ones, as the portal's own dates are day-first.</summary>
        public static readonly string[] DayFirst =
        {
            "dd/MM/yyyy", "d/M/yyyy", "dd/MM/yyyy HH:mm:ss", "d/M/yyyy H:mm:ss", "dd-MM-yyyy", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss",
            "MM/dd/yyyy", "M/d/yyyy", "MM/dd/yyyy HH:mm:ss", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:ss tt"
        };

        /// <summary>Month-first layouts first: DateTime.ToString() with the invariant culture.</summary>
        public static readonly string[] MonthFirst =
        {
            "MM/dd/yyyy HH:mm:ss", "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:ss tt", "MM/dd/yyyy",
            "dd/MM/yyyy HH:mm:ss", "d/M/yyyy H:mm:ss", "dd/MM/yyyy", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd"
        };
    }
}
