// Stands in for the conference server: sign-in (/token), the signed-in user's profile, devices,
// photo and position, active users, and the files the app downloads.
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.AspNetCore.WebUtilities;

namespace ConferenceServer
{
    public static class ProfileApi
    {
        /// <summary>
        /// Fields of the User model that the user may change with PUT profile.
        /// </summary>
        static readonly string[] ProfileFields =
        {
            "TitlePrefix", "FirstName", "MiddleName", "LastName", "TitlePostfix", "Email", "IsEmailVisible", "Phone",
            "CompanyName", "JobTitle", "About", "LinkedIn", "LinkedInUri", "Twitter", "TwitterUri", "Xing", "Facebook",
            "FacebookUri", "GooglePlus", "Website", "IsShareLocationEnabled"
        };

        public static void Map(WebApplication app, Store s, string clientId)
        {
            app.MapPost("/token", (HttpContext c) => Token(c, s, clientId));

            var p = app.MapGroup(Api.Conference + "/profile");
            p.MapGet("", (HttpContext c) => Api.Ok(s.DelegateOut(Self(c, s), Api.Me(c))));
            p.MapPut("", (HttpContext c) => UpdateProfile(c, s));
            p.MapGet("/time", () => Api.Ok(Store.Now));

            p.MapPost("/device/register", (HttpContext c) =>
            {
                var me = Api.Me(c);
                var device = Api.Object(c);
                var id = J.Str(device["DeviceID"]);
                if (string.IsNullOrWhiteSpace(id))
                {
                    id = Guid.NewGuid().ToString("N");
                }
                var row = s.Devices.Active.FirstOrDefault(r => r.Owner == me && J.Str(r.Data["DeviceID"]) == id)
                    ?? s.Devices.Insert(new JsonObject(), me);
                row.Data["DeviceID"] = id;
                row.Data["Type"] = J.Int(device["Type"]);
                Table.Touch(row);
                return Api.Ok(new JsonObject { ["DeviceID"] = id, ["Type"] = J.Int(device["Type"]) });
            });
            p.MapPost("/device/unregister", (HttpContext c) =>
            {
                var me = Api.Me(c);
                var id = Api.String(c) ?? "";
                RemoveDevice(s, me, id);
                return Api.Ok(id);
            });

            p.MapPost("/photo", (HttpContext c) => Api.Ok(SavePhoto(c, s)));

            p.MapPut("/login", (HttpContext c) =>
            {
                var me = Api.Me(c);
                var login = Api.Body(c) as JsonObject ?? new JsonObject();
                var stored = (JsonObject)login.DeepClone();
                stored.Remove("LoginID");
                stored["DateUnix"] = Store.Now;
                s.Logins.Insert(stored, me);
                SetActive(s, me, true);
                return Api.Ok(login);
            });
            p.MapPut("/logout", (HttpContext c) =>
            {
                var me = Api.Me(c);
                var device = Api.String(c) ?? "";
                RemoveDevice(s, me, device);
                SetActive(s, me, false);
                s.Revoke(c.Request.Headers.Authorization.ToString());
                return Api.Ok(device);
            });

            p.MapPost("/position", (HttpContext c) =>
            {
                var me = Api.Me(c);
                var position = Api.Object(c);
                s.Positions[me] = new JsonObject
                {
                    ["X"] = J.Long(position["X"]),
                    ["Y"] = J.Long(position["Y"]),
                    ["LastUpdatedUnix"] = Store.Now
                };
                return Api.Done;
            });

            p.MapGet("/export", (HttpContext c) => Api.Ok(Export(c, s)));

            p.MapPost("/forgottenPassword", (HttpContext c) =>
            {
                var request = Api.Object(c);
                var email = J.Str(request["Email"]) ?? "";
                var code = J.Str(request["Code"]) ?? "";
                var user = s.Delegates.Active.FirstOrDefault(r => J.Str(r.Data["UserName"]) != null &&
                    string.Equals(J.Str(r.Data["Email"]), email, StringComparison.OrdinalIgnoreCase));
                if (user == null || !string.Equals(code, J.Str(s.Event["Code"]), StringComparison.OrdinalIgnoreCase))
                {
                    throw Api.NotFound("user with this e-mail and event code");
                }
                s.Mails.Insert(new JsonObject
                {
                    ["To"] = email,
                    ["Subject"] = "New password",
                    ["Text"] = $"Your user name is {J.Str(user.Data["UserName"])}.",
                    ["DateUnix"] = Store.Now
                });
                return Api.Done;
            });

            var user = app.MapGroup(Api.Conference + "/user");
            user.MapGet("/active", (HttpContext c) =>
            {
                var id = Api.Long(c, "id");
                return id.HasValue ? Api.Ok(s.ActiveUsers.Contains((int)id.Value)) : Api.Ok(s.ActiveUsers.OrderBy(x => x).ToList());
            });

            app.MapGet(Api.Conference + "/delegate/{userId:int}/position", (int userId) =>
            {
                var shared = s.DelegateOfUser(userId) is Row d && J.Bool(d.Data["IsShareLocationEnabled"]);
                return Api.Ok(shared && s.Positions.TryGetValue(userId, out var position) ? position : null);
            });

            app.MapGet("/api/file", (HttpContext c) => File(s, c.Request.Query["name"].ToString()));
            app.MapGet("/api/file/{name}", (string name) => File(s, name));
            app.MapGet("/api/picture", (HttpContext c) => File(s, c.Request.Query["name"].ToString()));
        }

        /// <summary>
        /// OAuth2 token endpoint: password grant for "USER_EVENTCODE" with the user's password, and
        /// refresh_token grant for a refresh token issued here; client_id must match.
        /// </summary>
        static IResult Token(HttpContext c, Store s, string clientId)
        {
            var form = QueryHelpers.ParseQuery(Api.Text(c));
            string Value(string name) => form.TryGetValue(name, out var v) ? v.ToString() : "";
            IResult Refuse(string error) => Results.Text($"{{\"error\":\"{error}\"}}", "application/json", statusCode: 400);

            // The client id comes as a post value or as the user of Basic authentication.
            var basic = c.Request.Headers.Authorization.ToString();
            var client = Value("client_id");
            if (basic.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                var pair = Encoding.UTF8.GetString(Convert.FromBase64String(basic.Substring(6).Trim()));
                client = Uri.UnescapeDataString(pair.Split(':')[0]);
            }
            if (client != clientId)
            {
                return Refuse("invalid_client");
            }
            int user;
            string? refresh = null;
            switch (Value("grant_type"))
            {
                case "password":
                    user = SignIn(s, Value("username"), Value("password"));
                    break;
                case "refresh_token":
                    refresh = Value("refresh_token");
                    user = s.UserOfRefresh(refresh);
                    break;
                default:
                    return Refuse("unsupported_grant_type");
            }
            if (user == 0)
            {
                return Refuse("invalid_grant");
            }
            var (access, issuedRefresh) = s.Issue(user, refresh);
            SetActive(s, user, true);
            return Api.Ok(new JsonObject
            {
                ["access_token"] = access,
                ["refresh_token"] = issuedRefresh,
                ["token_type"] = "bearer",
                ["expires_in"] = Store.TokenSeconds
            });
        }

        static int SignIn(Store s, string userName, string password)
        {
            var split = userName.LastIndexOf('_');
            if (split <= 0 || !string.Equals(userName.Substring(split + 1), J.Str(s.Event["Code"]), StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }
            var name = userName.Substring(0, split);
            var row = s.Delegates.Active.FirstOrDefault(r =>
                string.Equals(J.Str(r.Data["UserName"]), name, StringComparison.OrdinalIgnoreCase) &&
                J.Str(r.Data["Password"]) is string p && p.Length > 0 && p == password);
            return row == null ? 0 : J.Int(row.Data["UserID"]);
        }

        static Row Self(HttpContext c, Store s) => s.DelegateOfUser(Api.Me(c)) ?? throw Api.NotFound("user");

        static IResult UpdateProfile(HttpContext c, Store s)
        {
            var row = Self(c, s);
            var posted = Api.Object(c);
            foreach (var field in ProfileFields.Where(posted.ContainsKey))
            {
                row.Data[field] = posted[field]?.DeepClone();
            }
            Links(s, row, posted, "Tags", s.Tags);
            Links(s, row, posted, "IndustriesIam", s.Industries);
            Links(s, row, posted, "IndustriesIamInterestedIn", s.Industries);
            Table.Touch(row);
            return Api.Done;
        }

        /// <summary>
        /// Replaces a list of tag or industry ids when it is posted; unknown ids are refused.
        /// </summary>
        static void Links(Store s, Row row, JsonObject posted, string field, Table table)
        {
            if (posted[field] is not JsonArray list)
            {
                return;
            }
            var ids = J.Ints(list).Distinct().ToList();
            var unknown = ids.FirstOrDefault(id => table.Live(id) == null);
            if (unknown != 0 || ids.Contains(0))
            {
                throw new ApiError(400, $"{field}: unknown id {unknown}");
            }
            row.Data[field] = J.IntArray(ids);
        }

        static string SavePhoto(HttpContext c, Store s)
        {
            var row = Self(c, s);
            var text = Api.String(c) ?? throw new ApiError(400, "a base64 string is expected");
            var comma = text.IndexOf(',');
            var bytes = Convert.FromBase64String(text.StartsWith("data:") && comma > 0 ? text.Substring(comma + 1) : text);
            var extension = bytes.Length > 3 && bytes[0] == 0x89 && bytes[1] == (byte)'P' ? ".png"
                : bytes.Length > 3 && bytes[0] == (byte)'G' && bytes[1] == (byte)'I' ? ".gif" : ".jpg";
            var name = $"user_{J.Int(row.Data["UserID"])}_{Guid.NewGuid().ToString("N").Substring(0, 8)}{extension}";
            s.Files[name] = bytes;
            row.Data["Picture"] = name;
            row.Data["PicturePath"] = "/api/file?name=" + name;
            row.Data["PictureChangedUnix"] = Store.Now;
            Table.Touch(row);
            return "/api/file?name=" + name;
        }

        /// <summary>
        /// The user's leads and notes as a CSV file; the reply is the link to download it.
        /// </summary>
        static string Export(HttpContext c, Store s)
        {
            var me = Api.Me(c);
            string Csv(params string?[] cells) => string.Join(",", cells.Select(x => "\"" + (x ?? "").Replace("\"", "\"\"") + "\"")) + "\n";
            var csv = new StringBuilder(Csv("Kind", "Name", "Company", "Email", "Phone", "Text"));
            foreach (var lead in s.Leads.Active.Where(r => r.Owner == me))
            {
                if (s.DelegateOfUser(J.Int(lead.Data["UserID"])) is Row row)
                {
                    var d = s.DelegateOut(row, me);
                    csv.Append(Csv("Lead", Store.FullName(d), J.Str(d["CompanyName"]), J.Str(d["Email"]), J.Str(d["Phone"]), null));
                }
            }
            foreach (var note in s.Notes.Active.Where(r => r.Owner == me))
            {
                csv.Append(Csv("Note", J.Str(note.Data["Title"]), null, null, null, J.Str(note.Data["Content"])));
            }
            var name = $"export_{me}_{Guid.NewGuid().ToString("N").Substring(0, 8)}.csv";
            s.Files[name] = Encoding.UTF8.GetBytes(csv.ToString());
            return $"https://{c.Request.Host}/api/file?name={name}";
        }

        static void RemoveDevice(Store s, int me, string deviceId)
        {
            foreach (var row in s.Devices.Active.Where(r => r.Owner == me && J.Str(r.Data["DeviceID"]) == deviceId).ToList())
            {
                Table.Delete(row);
            }
        }

        static void SetActive(Store s, int user, bool active)
        {
            var changed = active ? s.ActiveUsers.Add(user) : s.ActiveUsers.Remove(user);
            if (changed && s.DelegateOfUser(user) is Row row)
            {
                Table.Touch(row);
            }
        }

        static readonly FileExtensionContentTypeProvider ContentTypes = new FileExtensionContentTypeProvider();

        static IResult File(Store s, string name)
        {
            if (string.IsNullOrEmpty(name) || Path.GetFileName(name) != name)
            {
                throw Api.NotFound("file");
            }
            var path = Path.Combine(s.FilesDir, name);
            var bytes = s.Files.TryGetValue(name, out var stored) ? stored
                : System.IO.File.Exists(path) ? System.IO.File.ReadAllBytes(path) : throw Api.NotFound("file");
            return Results.Bytes(bytes, ContentTypes.TryGetContentType(name, out var type) ? type : "application/octet-stream");
        }
    }
}
