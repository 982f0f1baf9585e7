// Stands in for the conference server: what each user writes and reads back — schedule and
// meetings, notes, messages, questions and likes, leads, e-mails to delegates and the logs.
using System.Text.Json.Nodes;

namespace ConferenceServer
{
    public static class AttendeeApi
    {
        public static void Map(WebApplication app, Store s)
        {
            var api = app.MapGroup(Api.Conference);

            // Schedule: presentations the user attends and meetings with other delegates.
            api.MapGet("/schedule", (HttpContext c) =>
            {
                var me = Api.Me(c);
                return Api.Ok(J.Array(s.Schedules.Since(Api.Since(c), me).Select(s.Schedules.Out)));
            });
            api.MapPost("/schedule", (HttpContext c) => Api.Ok(s.Schedules.Out(SaveSchedule(c, s))));
            api.MapDelete("/schedule/{id:int}", (HttpContext c, int id) =>
            {
                var me = Api.Me(c);
                var row = s.Schedules.Find(id);
                if (row == null || row.Owner != me)
                {
                    throw Api.NotFound("schedule item");
                }
                if (!row.Deleted)
                {
                    Table.Delete(row);
                    TouchPresentation(s, row);
                    Mirror(s, row, me);
                }
                return Api.Done;
            });

            // Notes: the signed-in user's, or a shared anonymous set without a token.
            api.MapGet("/note", (HttpContext c) => Api.Ok(J.Array(s.Notes.Since(Api.Since(c), Api.Uid(c)).Select(s.Notes.Out))));
            api.MapPost("/note", (HttpContext c) =>
            {
                var note = Api.Object(c);
                note.Remove("Status");
                if (J.Long(note["DateUnix"]) == 0)
                {
                    note["DateUnix"] = Store.Now;
                }
                return Api.Ok(s.Notes.Out(s.Notes.Save(note, Api.Uid(c))));
            });
            api.MapDelete("/note/{id:int}", (HttpContext c, int id) =>
            {
                var row = s.Notes.Find(id);
                if (row == null || row.Owner != Api.Uid(c))
                {
                    throw Api.NotFound("note");
                }
                if (!row.Deleted)
                {
                    Table.Delete(row);
                }
                return Api.Done;
            });

            // Messages: the user's conversations, each keyed by its first message.
            api.MapGet("/message", (HttpContext c) => Api.Ok(J.Array(Inbox(c, s)
                .GroupBy(r => J.Int(r.Data["OriginalMessageID"]))
                .Select(g => new JsonObject
                {
                    ["OriginalMessageID"] = g.Key,
                    ["Messages"] = J.Array(g.Select(s.Messages.Out))
                }))));
            api.MapPost("/message", (HttpContext c) => Api.Ok(Send(c, s)));
            api.MapPut("/message/status", (HttpContext c) =>
            {
                var update = Api.Object(c);
                return SetStatus(c, s, J.Int(update["MessageID"]), J.Int(update["Status"]));
            });
            api.MapPut("/message/{id:int}/seen", (HttpContext c, int id) => SetStatus(c, s, id, 2));
            api.MapDelete("/message/{id:int}", (HttpContext c, int id) =>
            {
                var me = Api.Me(c);
                var messages = s.Messages.Active.Where(m => J.Int(m.Data["OriginalMessageID"]) == id && Visible(s, m, me)).ToList();
                if (messages.Count == 0)
                {
                    throw Api.NotFound("conversation");
                }
                s.HiddenConversations[(me, id)] = messages.Max(s.Messages.IdOf);
                return Api.Done;
            });

            // Questions to a presentation's speakers; new ones are published at once.
            api.MapGet("/question", (HttpContext c) =>
            {
                var me = Api.Me(c);
                var presentation = Api.Long(c, "presentationID");
                return Api.Ok(J.Array(s.Questions.Active
                    .Where(r => presentation == null || J.Int(r.Data["PresentationID"]) == presentation)
                    .Select(r => QuestionOut(s, r, me))));
            });
            api.MapPost("/question", (HttpContext c) =>
            {
                var me = Api.Me(c);
                var posted = Api.Object(c);
                var presentation = J.Int(posted["PresentationID"]);
                if (s.Presentations.Live(presentation) == null)
                {
                    throw Api.NotFound("presentation");
                }
                var row = s.Questions.Insert(new JsonObject
                {
                    ["Content"] = Required(posted, "Content"),
                    ["PresentationID"] = presentation,
                    ["IsAnonymous"] = J.Bool(posted["IsAnonymous"]),
                    ["IsPublished"] = true,
                    ["DateUnix"] = Store.Now
                }, me);
                return Api.Ok(QuestionOut(s, row, me));
            });
            api.MapPut("/question/{id:int}", (HttpContext c, int id) =>
            {
                var me = Api.Me(c);
                var row = OwnQuestion(s, id, me);
                var posted = Api.Object(c);
                row.Data["Content"] = Required(posted, "Content");
                row.Data["IsAnonymous"] = J.Bool(posted["IsAnonymous"]);
                Table.Touch(row);
                return Api.Ok(QuestionOut(s, row, me));
            });
            api.MapDelete("/question/{id:int}", (HttpContext c, int id) =>
            {
                var row = OwnQuestion(s, id, Api.Me(c));
                Table.Delete(row);
                s.Likes.RemoveWhere(l => l.Question == id);
                return Api.Done;
            });
            api.MapPut("/question/{id:int}/like", (HttpContext c, int id) => Like(c, s, id, true));
            api.MapDelete("/question/{id:int}/like", (HttpContext c, int id) => Like(c, s, id, false));

            // Leads: delegates whose badge the user scanned.
            api.MapGet("/lead", (HttpContext c) =>
            {
                var me = Api.Me(c);
                return Api.Ok(J.Array(s.Leads.Active.Where(r => r.Owner == me)
                    .Select(r => s.DelegateOfUser(J.Int(r.Data["UserID"]))).Where(d => d != null)
                    .Select(d => (JsonNode?)s.DelegateOut(d!, me))));
            });
            api.MapPost("/lead", (HttpContext c) => Api.Ok(AddLead(c, s)));
            api.MapDelete("/lead/{userId:int}", (HttpContext c, int userId) =>
            {
                var me = Api.Me(c);
                Table.Delete(s.Lead(me, userId) ?? throw Api.NotFound("lead"));
                return Api.Done;
            });

            api.MapPost("/email", (HttpContext c) =>
            {
                var me = Api.Me(c);
                var posted = Api.Object(c);
                var to = s.DelegateOfUser(J.Int(posted["UserID"])) ?? throw Api.NotFound("user");
                s.Mails.Insert(new JsonObject
                {
                    ["FromUserID"] = me,
                    ["UserID"] = J.Int(posted["UserID"]),
                    ["To"] = J.Str(to.Data["Email"]),
                    ["Text"] = Required(posted, "Message"),
                    ["DateUnix"] = Store.Now
                }, me);
                return Api.Done;
            });

            // Screen visits and error logs the app uploads.
            api.MapPost("/logmodule", (HttpContext c) =>
            {
                Keep(s.LogModules, Api.List(c), Api.Me(c));
                return Api.Done;
            });
            api.MapGet("/logmodule", (HttpContext c) =>
            {
                var me = Api.Me(c);
                return Api.Ok(J.Array(s.LogModules.Active.Where(r => r.Owner == me).Select(s.LogModules.Out)));
            });
            app.MapPost("/api/usersystem/log", (HttpContext c) =>
            {
                var logs = Api.List(c);
                Keep(s.Logs, logs, Api.Uid(c));
                return Api.Ok(logs);
            });
            app.MapGet("/api/usersystem/log", (HttpContext c) =>
                Api.Ok(J.Array(s.Logs.Active.Where(r => r.Owner == Api.Uid(c)).Select(s.Logs.Out))));
        }

        static string Required(JsonObject posted, string field)
        {
            var text = J.Str(posted[field]);
            return string.IsNullOrWhiteSpace(text) ? throw new ApiError(400, field + " is required") : text;
        }

        static void Keep(Table table, JsonArray items, int owner)
        {
            foreach (var item in items.OfType<JsonObject>())
            {
                var copy = (JsonObject)item.DeepClone();
                copy.Remove(table.Key);
                table.Insert(copy, owner);
            }
        }

        /// <summary>
        /// Stores a posted Schedule: a presentation (times taken from it, once per user, within
        /// its capacity) or a meeting (own times, optionally with a delegate, who gets a copy).
        /// </summary>
        static Row SaveSchedule(HttpContext c, Store s)
        {
            var me = Api.Me(c);
            var posted = Api.Object(c);
            posted.Remove("Status");
            var presentationId = J.Int(posted["PresentationID"]);
            if (presentationId != 0)
            {
                var presentation = s.Presentations.Live(presentationId) ?? throw Api.NotFound("presentation");
                var taken = s.Schedules.Active.Where(r => J.Int(r.Data["PresentationID"]) == presentationId).ToList();
                var mine = taken.FirstOrDefault(r => r.Owner == me);
                if (mine != null)
                {
                    return mine;
                }
                var capacity = J.Int(presentation.Data["Capacity"]);
                if (capacity > 0 && taken.Count >= capacity)
                {
                    throw new ApiError(409, "the presentation is full");
                }
                posted["DateFromUnix"] = J.Long(presentation.Data["StartDateUnix"]);
                posted["DateToUnix"] = J.Long(presentation.Data["EndDateUnix"]);
                var row = s.Schedules.Save(posted, me);
                TouchPresentation(s, row);
                return row;
            }
            posted["PresentationID"] = null;
            var from = J.Long(posted["DateFromUnix"]);
            var to = J.Long(posted["DateToUnix"]);
            if (from == 0 || to <= from)
            {
                throw new ApiError(400, "a meeting needs DateFromUnix before DateToUnix");
            }
            if (J.Int(posted["DelegateID"]) is int other && other != 0 && s.Delegates.Live(other) == null)
            {
                throw Api.NotFound("delegate");
            }
            var meeting = s.Schedules.Save(posted, me);
            Mirror(s, meeting, me);
            return meeting;
        }

        static void TouchPresentation(Store s, Row schedule)
        {
            if (s.Presentations.Find(J.Int(schedule.Data["PresentationID"])) is Row presentation)
            {
                Table.Touch(presentation);
            }
        }

        /// <summary>
        /// A meeting with a delegate who has an account is copied into that user's schedule
        /// (SourceScheduleID links the copy); changes and deletes of the original follow.
        /// </summary>
        static void Mirror(Store s, Row source, int me)
        {
            if (J.Int(source.Data["SourceScheduleID"]) != 0)
            {
                return;
            }
            var sourceId = s.Schedules.IdOf(source);
            var copies = s.Schedules.Active.Where(r => J.Int(r.Data["SourceScheduleID"]) == sourceId).ToList();
            var other = s.Delegates.Live(J.Int(source.Data["DelegateID"])) is Row person ? J.Int(person.Data["UserID"]) : 0;
            var self = s.DelegateOfUser(me);
            foreach (var stale in copies.Where(r => source.Deleted || r.Owner != other))
            {
                Table.Delete(stale);
            }
            if (source.Deleted || other == 0 || other == me || self == null)
            {
                return;
            }
            var copy = copies.FirstOrDefault(r => r.Owner == other);
            var data = new JsonObject
            {
                ["ScheduleID"] = copy == null ? 0 : s.Schedules.IdOf(copy),
                ["PresentationID"] = null,
                ["DelegateID"] = J.Int(self.Data["DelegateID"]),
                ["DateFromUnix"] = J.Long(source.Data["DateFromUnix"]),
                ["DateToUnix"] = J.Long(source.Data["DateToUnix"]),
                ["Location"] = J.Str(source.Data["Location"]),
                ["Note"] = J.Str(source.Data["Note"]),
                ["Reminder"] = copy?.Data["Reminder"]?.DeepClone(),
                ["SourceScheduleID"] = sourceId
            };
            s.Schedules.Save(data, other);
        }

        /// <summary>
        /// Sets the signed-in user's recipient state of a message (1 delivered, 2 seen); seen
        /// also covers the earlier messages of the conversation.
        /// </summary>
        static IResult SetStatus(HttpContext c, Store s, int id, int status)
        {
            var me = Api.Me(c);
            var row = s.Messages.Live(id);
            if (row == null || !Visible(s, row, me))
            {
                throw Api.NotFound("message");
            }
            if (status < 0 || status > 2)
            {
                throw new ApiError(400, "Status must be 0, 1 or 2");
            }
            var original = J.Int(row.Data["OriginalMessageID"]);
            var messages = status == 2
                ? s.Messages.Active.Where(m => J.Int(m.Data["OriginalMessageID"]) == original && s.Messages.IdOf(m) <= id)
                : new[] { row };
            foreach (var message in messages)
            {
                foreach (var recipient in Recipients(message).Where(r => J.Int(r["UserID"]) == me && J.Int(r["Status"]) != status))
                {
                    recipient["Status"] = status;
                    Table.Touch(message);
                }
            }
            return Api.Done;
        }

        static IEnumerable<JsonObject> Recipients(Row message) => (message.Data["Recipients"] as JsonArray ?? new JsonArray()).OfType<JsonObject>();

        static bool Visible(Store s, Row message, int me)
        {
            var involved = J.Int(message.Data["UserID"]) == me || Recipients(message).Any(r => J.Int(r["UserID"]) == me);
            var hidden = s.HiddenConversations.TryGetValue((me, J.Int(message.Data["OriginalMessageID"])), out var upTo)
                && s.Messages.IdOf(message) <= upTo;
            return involved && !hidden;
        }

        /// <summary>
        /// The signed-in user's messages (sent or received), all or those changed since lastChange.
        /// </summary>
        static IEnumerable<Row> Inbox(HttpContext c, Store s)
        {
            var me = Api.Me(c);
            var since = Api.Since(c);
            return s.Messages.Active.Where(m => Visible(s, m, me) && (since == null || m.Changed >= since)).OrderBy(s.Messages.IdOf);
        }

        /// <summary>
        /// Stores a MessageSendViewModel: a new conversation to RecipientIDs, or a reply to
        /// OriginalMessageID (to its other participants unless RecipientIDs says otherwise).
        /// </summary>
        static JsonObject Send(HttpContext c, Store s)
        {
            var me = Api.Me(c);
            var posted = Api.Object(c);
            var text = Required(posted, "Text");
            var original = J.Int(posted["OriginalMessageID"]);
            var recipients = J.Ints(posted["RecipientIDs"]).Distinct().Where(u => u != me).ToList();
            if (original != 0)
            {
                var thread = s.Messages.Active.Where(m => J.Int(m.Data["OriginalMessageID"]) == original).ToList();
                if (!thread.Any(m => Visible(s, m, me)))
                {
                    throw Api.NotFound("conversation");
                }
                if (recipients.Count == 0)
                {
                    recipients = thread.SelectMany(m => Recipients(m).Select(r => J.Int(r["UserID"])).Append(J.Int(m.Data["UserID"])))
                        .Distinct().Where(u => u != me).ToList();
                }
            }
            if (recipients.Count == 0)
            {
                throw new ApiError(400, "RecipientIDs is required");
            }
            var unknown = recipients.FirstOrDefault(u => s.DelegateOfUser(u) == null);
            if (unknown != 0)
            {
                throw new ApiError(400, $"unknown recipient {unknown}");
            }
            var sender = s.DelegateOfUser(me);
            var date = J.Long(posted["DateUnix"]);
            var row = s.Messages.Insert(new JsonObject
            {
                ["ParentMessageID"] = J.Int(posted["ParentMessageID"]) is int parent && parent != 0 ? parent : null,
                ["Title"] = sender == null ? null : Store.FullName(sender.Data),
                ["Text"] = text,
                ["MessageType"] = 0,
                ["Data"] = null,
                ["DateUnix"] = date > 0 ? date : Store.Now,
                ["UserID"] = me
            }, me);
            original = original != 0 ? original : s.Messages.IdOf(row);
            row.Data["OriginalMessageID"] = original;
            row.Data["Recipients"] = J.Array(recipients.Select(u => (JsonNode?)new JsonObject
            {
                ["RecipientID"] = s.NextRecipientId++,
                ["RecipientName"] = Store.FullName(s.DelegateOfUser(u)!.Data),
                ["UserID"] = u,
                ["OriginalMessageID"] = original,
                ["Status"] = 1
            }));
            var reply = s.Messages.Out(row);
            reply["LocalMessageID"] = J.Int(posted["LocalMessageID"]);
            return reply;
        }

        static JsonObject QuestionOut(Store s, Row row, int me)
        {
            var o = s.Questions.Out(row);
            var id = s.Questions.IdOf(row);
            o["LikesCount"] = s.Likes.Count(l => l.Question == id);
            o["IsLiked"] = s.Likes.Contains((id, me));
            return o;
        }

        static Row OwnQuestion(Store s, int id, int me)
        {
            var row = s.Questions.Live(id) ?? throw Api.NotFound("question");
            return row.Owner == me ? row : throw new ApiError(403, "not your question");
        }

        static IResult Like(HttpContext c, Store s, int id, bool like)
        {
            var me = Api.Me(c);
            var row = s.Questions.Live(id) ?? throw Api.NotFound("question");
            var changed = like ? s.Likes.Add((id, me)) : s.Likes.Remove((id, me));
            if (changed)
            {
                Table.Touch(row);
            }
            return Api.Done;
        }

        /// <summary>
        /// POST lead?code=: the code of a scanned badge (a delegate's BadgeCode, e-mail or user id)
        /// makes that delegate the user's lead; the reply is the lead's user id.
        /// </summary>
        static int AddLead(HttpContext c, Store s)
        {
            var me = Api.Me(c);
            var code = c.Request.Query["code"].ToString().Trim();
            var person = s.Delegates.Active.FirstOrDefault(r => code.Length > 0 &&
                    (J.Str(r.Data["BadgeCode"]) == code || string.Equals(J.Str(r.Data["Email"]), code, StringComparison.OrdinalIgnoreCase)))
                ?? (int.TryParse(code, out var userId) ? s.DelegateOfUser(userId) : null)
                ?? throw Api.NotFound("delegate for this code");
            var lead = J.Int(person.Data["UserID"]);
            if (lead == me)
            {
                throw new ApiError(400, "one's own badge is no lead");
            }
            var row = s.Lead(me, lead, true);
            if (row == null)
            {
                s.Leads.Insert(new JsonObject { ["UserID"] = lead, ["LeadCreatedUnix"] = Store.Now }, me);
            }
            else if (row.Deleted)
            {
                row.Deleted = false;
                row.Data["LeadCreatedUnix"] = Store.Now;
                Table.Touch(row);
            }
            return lead;
        }
    }
}
