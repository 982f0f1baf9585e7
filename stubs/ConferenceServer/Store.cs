// Stands in for the conference server: the in-memory data of one event, loaded from the --data
// JSON file, with change times for delta reads, deletes, per-user rows and the issued tokens.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace ConferenceServer
{
    /// <summary>
    /// One stored item: its JSON as the app's models name the fields, when it last changed (Unix
    /// seconds), whose it is (a user id, 0 for shared rows) and whether it was deleted.
    /// </summary>
    public sealed class Row
    {
        public JsonObject Data = new JsonObject();

        public long Changed;

        public int Owner;

        public bool Deleted;
    }

    /// <summary>
    /// Rows of one kind, keyed by an int id field (e.g. "NoteID"); new rows get the next free id.
    /// HasStatus: the model has a Status field, so deleted rows are reported once in delta reads.
    /// </summary>
    public sealed class Table
    {
        public readonly string Key;

        public readonly bool HasStatus;

        public readonly List<Row> Rows = new List<Row>();

        int lastId;

        public Table(string key, bool hasStatus = false)
        {
            Key = key;
            HasStatus = hasStatus;
        }

        public int IdOf(Row row) => J.Int(row.Data[Key]);

        public Row? Find(int id) => id <= 0 ? null : Rows.Find(r => IdOf(r) == id);

        public Row? Live(int id)
        {
            var row = Find(id);
            return row == null || row.Deleted ? null : row;
        }

        public IEnumerable<Row> Active => Rows.Where(r => !r.Deleted);

        public Row Insert(JsonObject data, int owner = 0)
        {
            var id = J.Int(data[Key]);
            if (id <= 0 || Find(id) != null)
            {
                id = lastId + 1;
            }
            lastId = Math.Max(lastId, id);
            data.Remove(Key);
            data.Insert(0, Key, id);
            var row = new Row { Data = data, Owner = owner, Changed = Store.Now };
            Rows.Add(row);
            return row;
        }

        /// <summary>
        /// Updates the owner's live row with the posted id, or inserts the posted item as new.
        /// </summary>
        public Row Save(JsonObject data, int owner)
        {
            var row = Live(J.Int(data[Key]));
            if (row == null || row.Owner != owner)
            {
                data.Remove(Key);
                return Insert(data, owner);
            }
            data.Remove(Key);
            data.Insert(0, Key, IdOf(row));
            row.Data = data;
            Touch(row);
            return row;
        }

        public static void Touch(Row row) => row.Changed = Store.Now;

        public static void Delete(Row row)
        {
            row.Deleted = true;
            Touch(row);
        }

        /// <summary>
        /// A full read (no lastChange) gives the live rows; a delta read gives rows changed at or
        /// after lastChange, deleted ones included when the model can say so through Status.
        /// </summary>
        public IEnumerable<Row> Since(long? since, int? owner = null)
        {
            return Rows.Where(r => (owner == null || r.Owner == owner) &&
                (since == null ? !r.Deleted : r.Changed >= since && (HasStatus || !r.Deleted)));
        }

        /// <summary>
        /// A copy of the row for a reply, without server-only fields, with Status set.
        /// </summary>
        public JsonObject Out(Row row)
        {
            var o = (JsonObject)row.Data.DeepClone();
            foreach (var hidden in Store.Hidden)
            {
                o.Remove(hidden);
            }
            if (HasStatus)
            {
                o["Status"] = row.Deleted ? 1 : 0;
            }
            return o;
        }
    }

    /// <summary>
    /// Reading values out of JSON nodes whatever their backing type.
    /// </summary>
    public static class J
    {
        public static long Long(JsonNode? n)
        {
            if (n is JsonValue v)
            {
                if (v.TryGetValue(out long l)) return l;
                if (v.TryGetValue(out int i)) return i;
                if (v.TryGetValue(out double d)) return (long)d;
            }
            return 0;
        }

        public static int Int(JsonNode? n) => (int)Long(n);

        public static int? IntOrNull(JsonNode? n) => n is JsonValue ? Int(n) : null;

        public static string? Str(JsonNode? n) => n is JsonValue v && v.TryGetValue(out string? s) ? s : null;

        public static bool Bool(JsonNode? n) => n is JsonValue v && v.TryGetValue(out bool b) && b;

        public static List<int> Ints(JsonNode? n) => n is JsonArray a ? a.Select(Int).ToList() : new List<int>();

        public static JsonArray Array(IEnumerable<JsonNode?> items) => new JsonArray(items.ToArray());

        public static JsonArray IntArray(IEnumerable<int> items) => Array(items.Select(i => (JsonNode?)i));
    }

    public sealed class Store
    {
        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// Fields of the data file that the app never gets.
        /// </summary>
        public static readonly string[] Hidden = { "UserName", "Password", "BadgeCode" };

        public const int TokenSeconds = 3600;

        public JsonObject Event = new JsonObject();

        /// <summary>
        /// Module settings documents by module name (GET setting?module=).
        /// </summary>
        public JsonObject Settings = new JsonObject();

        public readonly Table Delegates = new Table("DelegateID", true);
        public readonly Table Tags = new Table("TagID");
        public readonly Table Industries = new Table("IndustryID");
        public readonly Table Streams = new Table("StreamID");
        public readonly Table Sessions = new Table("SessionID");
        public readonly Table Presentations = new Table("PresentationID", true);
        public readonly Table SponsorCategories = new Table("SponsorCategoryID", true);
        public readonly Table Sponsors = new Table("SponsorID", true);
        public readonly Table Polls = new Table("PollID");
        public readonly Table PollResults = new Table("PollResultID");
        public readonly Table Feedback = new Table("FeedbackID");
        public readonly Table FeedbackResults = new Table("FeedbackResultID");
        public readonly Table EvaluationForms = new Table("EvaluationFormID");
        public readonly Table EvaluationResults = new Table("EvaluationFormResultID");
        public readonly Table Questions = new Table("QuestionID");
        public readonly Table Notes = new Table("NoteID", true);
        public readonly Table Schedules = new Table("ScheduleID", true);
        public readonly Table Messages = new Table("MessageID");
        public readonly Table Leads = new Table("LeadID");
        public readonly Table Devices = new Table("UserDeviceID");
        public readonly Table Logins = new Table("LoginID");
        public readonly Table LogModules = new Table("LogModuleID");
        public readonly Table Logs = new Table("LogID");
        public readonly Table Mails = new Table("MailID");

        /// <summary>
        /// Question likes as (question, user); shared positions by user; users counted as active.
        /// </summary>
        public readonly HashSet<(int Question, int User)> Likes = new HashSet<(int, int)>();
        public readonly Dictionary<int, JsonObject> Positions = new Dictionary<int, JsonObject>();
        public readonly HashSet<int> ActiveUsers = new HashSet<int>();

        /// <summary>
        /// Conversations a user deleted: messages up to this id stay hidden from that user.
        /// </summary>
        public readonly Dictionary<(int User, int Original), int> HiddenConversations = new Dictionary<(int, int), int>();

        /// <summary>
        /// Files by name: those of the data file, posted photos and exports; else FilesDir.
        /// </summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        public string FilesDir = "";

        public int NextRecipientId = 1;

        readonly Dictionary<string, (int User, long Expires, string Refresh)> accessTokens = new Dictionary<string, (int, long, string)>();
        readonly Dictionary<string, int> refreshTokens = new Dictionary<string, int>();

        (string Name, Table Table)[] Named => new[]
        {
            ("Delegates", Delegates), ("Tags", Tags), ("Industries", Industries), ("Streams", Streams),
            ("Sessions", Sessions), ("Presentations", Presentations), ("SponsorCategories", SponsorCategories),
            ("Sponsors", Sponsors), ("Polls", Polls), ("Feedback", Feedback), ("EvaluationForms", EvaluationForms),
            ("Questions", Questions), ("Notes", Notes), ("Schedules", Schedules), ("Messages", Messages)
        };

        /// <summary>
        /// Loads the data file: "Event" is one object, "Settings" maps module names to their
        /// settings documents, each table an array of items in the app's
        /// JSON shape; "OwnerUserID" on a per-user item (note, schedule, question, message) names
        /// its owner; "Files" maps file names to base64 content, and a "files" folder beside the
        /// data file is served as well. Loaded rows count as changed one second before start.
        /// </summary>
        public static Store Load(string path)
        {
            var root = JsonNode.Parse(File.ReadAllText(path)) as JsonObject
                ?? throw new InvalidDataException($"{path}: the data file must hold one JSON object");
            var store = new Store { FilesDir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path))!, "files") };
            store.Event = root["Event"]?.DeepClone() as JsonObject ?? new JsonObject();
            store.Settings = root["Settings"]?.DeepClone() as JsonObject ?? new JsonObject();
            var seeded = Now - 1;
            foreach (var (name, table) in store.Named)
            {
                foreach (var item in (root[name] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    var data = (JsonObject)item.DeepClone();
                    var owner = J.Int(data["OwnerUserID"]);
                    data.Remove("OwnerUserID");
                    var row = table.Insert(data, owner);
                    row.Changed = seeded;
                    row.Deleted = table.HasStatus && J.Int(data["Status"]) == 1;
                }
            }
            foreach (var file in root["Files"] as JsonObject ?? new JsonObject())
            {
                store.Files[file.Key] = Convert.FromBase64String(J.Str(file.Value) ?? "");
            }
            foreach (var row in store.Delegates.Active.Where(r => J.Bool(r.Data["IsActive"])))
            {
                store.ActiveUsers.Add(J.Int(row.Data["UserID"]));
            }
            foreach (var row in store.Presentations.Rows.Where(r => r.Data["EventDay"] == null))
            {
                row.Data["EventDay"] = store.EventDay(J.Long(row.Data["StartDateUnix"]));
            }
            foreach (var row in store.Messages.Rows)
            {
                foreach (var recipient in (row.Data["Recipients"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                {
                    store.NextRecipientId = Math.Max(store.NextRecipientId, J.Int(recipient["RecipientID"]) + 1);
                }
            }
            return store;
        }

        /// <summary>
        /// Day index from the event's first day (0-based), by calendar days in the event's zone.
        /// </summary>
        public int EventDay(long unix)
        {
            TimeZoneInfo zone;
            try
            {
                zone = TimeZoneInfo.FindSystemTimeZoneById(J.Str(Event["TimeZoneIANA"]) ?? "UTC");
            }
            catch (TimeZoneNotFoundException)
            {
                zone = TimeZoneInfo.Utc;
            }
            DateTime Local(long t) => TimeZoneInfo.ConvertTimeFromUtc(DateTimeOffset.FromUnixTimeSeconds(t).UtcDateTime, zone).Date;
            return (Local(unix) - Local(J.Long(Event["StartDateUnix"]))).Days;
        }

        // ----- people ---------------------------------------------------------------------------

        public Row? DelegateOfUser(int userId) => userId == 0 ? null : Delegates.Active.FirstOrDefault(r => J.Int(r.Data["UserID"]) == userId);

        public static string FullName(JsonObject d)
        {
            return string.Join(" ", new[] { "TitlePrefix", "FirstName", "MiddleName", "LastName", "TitlePostfix" }
                .Select(k => J.Str(d[k])).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x!.Trim()));
        }

        public Row? Lead(int owner, int leadUserId, bool withDeleted = false)
        {
            return Leads.Rows.FirstOrDefault(r => r.Owner == owner && (withDeleted || !r.Deleted) && J.Int(r.Data["UserID"]) == leadUserId);
        }

        /// <summary>
        /// A delegate as the given user sees it: own row flagged, active and lead state filled in,
        /// an e-mail that its owner hides left out, link lists always present.
        /// </summary>
        public JsonObject DelegateOut(Row row, int me)
        {
            var o = Delegates.Out(row);
            var userId = J.Int(o["UserID"]);
            var lead = me == 0 ? null : Lead(me, userId);
            o["IsCurrentUser"] = me != 0 && userId == me;
            o["IsActive"] = ActiveUsers.Contains(userId);
            o["IsLead"] = lead != null;
            o["LeadCreatedUnix"] = lead == null ? 0 : J.Long(lead.Data["LeadCreatedUnix"]);
            if (userId != me && o["IsEmailVisible"] is JsonValue visible && visible.TryGetValue(out bool shown) && !shown)
            {
                o.Remove("Email");
            }
            foreach (var list in new[] { "Tags", "IndustriesIam", "IndustriesIamInterestedIn" })
            {
                o[list] ??= new JsonArray();
            }
            return o;
        }

        // ----- tokens ---------------------------------------------------------------------------

        static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();

        public (string Access, string Refresh) Issue(int user, string? refresh = null)
        {
            if (refresh == null)
            {
                refresh = NewToken();
                refreshTokens[refresh] = user;
            }
            var access = NewToken();
            accessTokens[access] = (user, Now + TokenSeconds, refresh);
            return (access, refresh);
        }

        public int UserOfRefresh(string? token) => token != null && refreshTokens.TryGetValue(token, out var user) ? user : 0;

        /// <summary>
        /// The user of an "Authorization: Bearer" header with a live access token, else 0.
        /// </summary>
        public int UserOfHeader(string? header)
        {
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }
            var token = header.Substring(7).Trim();
            return accessTokens.TryGetValue(token, out var t) && t.Expires > Now ? t.User : 0;
        }

        /// <summary>
        /// Sign-out: the access token of the header and its refresh token stop working.
        /// </summary>
        public void Revoke(string? header)
        {
            var token = header?.Substring(Math.Min(7, header.Length)).Trim() ?? "";
            if (accessTokens.Remove(token, out var t))
            {
                refreshTokens.Remove(t.Refresh);
                foreach (var other in accessTokens.Where(a => a.Value.Refresh == t.Refresh).Select(a => a.Key).ToList())
                {
                    accessTokens.Remove(other);
                }
            }
        }
    }
}
