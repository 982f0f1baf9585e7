// Stands in for the conference server: the event and its program (sponsors, speakers, delegates,
// streams, sessions, presentations, tags, industries) with delta reads, and the polls, feedback
// and evaluation forms that users answer.
using System.Text.Json.Nodes;

namespace ConferenceServer
{
    public static class EventApi
    {
        public static void Map(WebApplication app, Store s)
        {
            var api = app.MapGroup(Api.Conference);

            api.MapGet("/event", () => Api.Ok(s.Event));
            api.MapGet("/event/next", () =>
            {
                var upcoming = J.Long(s.Event["EndDateUnix"]) >= Store.Now;
                return Api.Ok(upcoming ? new JsonObject { ["Code"] = J.Str(s.Event["Code"]) } : null);
            });

            MapList(api, "/sponsorCategory", s, s.SponsorCategories, s.SponsorCategories.Out);
            MapList(api, "/sponsor", s, s.Sponsors, row => SponsorOut(s, row));
            MapList(api, "/stream", s, s.Streams, s.Streams.Out);
            MapList(api, "/session", s, s.Sessions, s.Sessions.Out);
            MapList(api, "/presentation", s, s.Presentations, row => PresentationOut(s, row));
            MapList(api, "/tag", s, s.Tags, s.Tags.Out);
            MapList(api, "/industry", s, s.Industries, s.Industries.Out);
            api.MapGet("/speaker", (HttpContext c) => Api.Ok(People(c, s, true)));
            api.MapGet("/delegate", (HttpContext c) => Api.Ok(People(c, s, false)));

            api.MapGet("/presentation/{id:int}", (HttpContext c, int id) =>
            {
                Api.Me(c);
                return Api.Ok(PresentationOut(s, s.Presentations.Live(id) ?? throw Api.NotFound("presentation")));
            });

            api.MapGet("/presentation/{id:int}/poll", (HttpContext c, int id) =>
            {
                var me = Api.Me(c);
                var poll = s.Polls.Active.FirstOrDefault(r => J.Int(r.Data["PresentationID"]) == id);
                return Api.Ok(poll == null ? null : PollOut(s, poll, me));
            });
            api.MapPost("/poll/{id:int}/vote", (HttpContext c, int id) => Vote(c, s, id));

            api.MapGet("/setting", (HttpContext c) =>
            {
                Api.Me(c);
                var module = c.Request.Query["module"].ToString();
                var settings = s.Settings.FirstOrDefault(x => string.Equals(x.Key, module, StringComparison.OrdinalIgnoreCase));
                return Api.Ok(settings.Value == null ? null : new JsonObject
                {
                    ["Module"] = settings.Key,
                    ["Settings"] = settings.Value.ToJsonString()
                });
            });

            api.MapGet("/evaluationform", (HttpContext c) =>
            {
                var me = Api.Me(c);
                return Api.Ok(J.Array(s.EvaluationForms.Active.Select(row =>
                {
                    var form = s.EvaluationForms.Out(row);
                    form["IsSubmitted"] = Answers(s.EvaluationResults, "EvaluationFormID", s.EvaluationForms.IdOf(row), me).Any();
                    return form;
                })));
            });
            api.MapPost("/evaluationform/{id:int}/result", (HttpContext c, int id) => Evaluate(c, s, id));
            api.MapGet("/evaluationform/{id:int}/result", (HttpContext c, int id) =>
            {
                var me = Api.Me(c);
                return Api.Ok(J.Array(Answers(s.EvaluationResults, "EvaluationFormID", id, me).Select(r => new JsonObject
                {
                    ["EvaluationFormQuestionID"] = J.Int(r.Data["EvaluationFormQuestionID"]),
                    ["Answer"] = J.Str(r.Data["Answer"])
                })));
            });

            api.MapGet("/feedback", (HttpContext c) =>
            {
                var me = Api.Me(c);
                var presentation = Api.Long(c, "presentationID");
                return Api.Ok(J.Array(s.Feedback.Active
                    .Where(r => presentation == null || J.Int(r.Data["PresentationID"]) == presentation)
                    .Select(row => FeedbackOut(s, row, me))));
            });
            api.MapGet("/presentation/{id:int}/feedback", (HttpContext c, int id) =>
            {
                var me = Api.Me(c);
                var row = s.Feedback.Active.FirstOrDefault(r => J.Int(r.Data["PresentationID"]) == id);
                return Api.Ok(row == null ? null : FeedbackOut(s, row, me));
            });
            api.MapPost("/feedback", (HttpContext c) => SendFeedback(c, s, null));
            api.MapPost("/feedback/{id:int}/result", (HttpContext c, int id) => SendFeedback(c, s, id));
        }

        /// <summary>
        /// GET path[?lastChange=] for the signed-in user: all live rows, or those changed since.
        /// </summary>
        static void MapList(RouteGroupBuilder api, string path, Store s, Table table, Func<Row, JsonObject> output)
        {
            api.MapGet(path, (HttpContext c) =>
            {
                Api.Me(c);
                return Api.Ok(J.Array(table.Since(Api.Since(c)).Select(output)));
            });
        }

        /// <summary>
        /// Speakers or the other delegates; a delta read also returns delegates whose lead state
        /// changed for the asking user.
        /// </summary>
        static JsonArray People(HttpContext c, Store s, bool speakers)
        {
            var me = Api.Uid(c);
            var since = Api.Since(c);
            var leadsChanged = since == null ? new HashSet<int>() : s.Leads.Rows
                .Where(r => r.Owner == me && r.Changed >= since).Select(r => J.Int(r.Data["UserID"])).ToHashSet();
            var rows = s.Delegates.Rows.Where(r => J.Bool(r.Data["IsSpeaker"]) == speakers &&
                (since == null ? !r.Deleted : r.Changed >= since || leadsChanged.Contains(J.Int(r.Data["UserID"]))));
            return J.Array(rows.Select(r => s.DelegateOut(r, me)));
        }

        /// <summary>
        /// A sponsor with its category and session ids expanded to the objects the app reads.
        /// </summary>
        static JsonObject SponsorOut(Store s, Row row)
        {
            var o = s.Sponsors.Out(row);
            o["SponsorCategories"] = J.Array(J.Ints(o["SponsorCategories"]).Select(s.SponsorCategories.Live)
                .Where(r => r != null).Select(r => (JsonNode?)s.SponsorCategories.Out(r!)));
            o["Sessions"] = J.Array(J.Ints(o["Sessions"]).Select(s.Sessions.Live)
                .Where(r => r != null).Select(r => (JsonNode?)s.Sessions.Out(r!)));
            o["SponsorDocuments"] ??= new JsonArray();
            return o;
        }

        /// <summary>
        /// A presentation with its speaker ids and the delegates who put it in their schedule.
        /// </summary>
        public static JsonObject PresentationOut(Store s, Row row)
        {
            var o = s.Presentations.Out(row);
            var id = s.Presentations.IdOf(row);
            o["Delegates"] ??= new JsonArray();
            o["ScheduledDelegates"] = J.Array(s.Schedules.Active
                .Where(r => J.Int(r.Data["PresentationID"]) == id)
                .Select(r => (Schedule: r, Person: s.DelegateOfUser(r.Owner)))
                .Where(x => x.Person != null)
                .Select(x =>
                {
                    var d = x.Person!.Data;
                    var vm = new JsonObject();
                    foreach (var field in new[] { "DelegateID", "TitlePrefix", "FirstName", "MiddleName", "LastName", "TitlePostfix", "JobTitle", "About", "CompanyName", "Picture", "PicturePath" })
                    {
                        vm[field] = d[field]?.DeepClone();
                    }
                    vm["FullName"] = Store.FullName(d);
                    vm["ScheduleID"] = s.Schedules.IdOf(x.Schedule);
                    return (JsonNode?)vm;
                }));
            return o;
        }

        static JsonObject FeedbackOut(Store s, Row row, int me)
        {
            var feedback = s.Feedback.Out(row);
            feedback["IsSubmitted"] = Answers(s.FeedbackResults, "FeedbackID", s.Feedback.IdOf(row), me).Any();
            return feedback;
        }

        static JsonObject PollOut(Store s, Row row, int me)
        {
            var o = s.Polls.Out(row);
            var id = s.Polls.IdOf(row);
            foreach (var item in (o["PollItems"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                item["PollID"] = id;
            }
            o["PollItems"] ??= new JsonArray();
            o["IsVoted"] = Answers(s.PollResults, "PollID", id, me).Any();
            return o;
        }

        /// <summary>
        /// The rows of one user's answers to one poll, feedback or form.
        /// </summary>
        static IEnumerable<Row> Answers(Table results, string key, int id, int me)
        {
            return results.Active.Where(r => r.Owner == me && J.Int(r.Data[key]) == id);
        }

        static void Replace(Table results, string key, int id, int me, IEnumerable<JsonObject> answers)
        {
            foreach (var old in Answers(results, key, id, me).ToList())
            {
                Table.Delete(old);
            }
            foreach (var answer in answers)
            {
                answer[key] = id;
                answer["DateUnix"] = Store.Now;
                results.Insert(answer, me);
            }
        }

        /// <summary>
        /// A vote (list of PollItemID and Content) replaces the user's earlier vote in that poll.
        /// </summary>
        static IResult Vote(HttpContext c, Store s, int id)
        {
            var me = Api.Me(c);
            var poll = s.Polls.Live(id) ?? throw Api.NotFound("poll");
            var items = (poll.Data["PollItems"] as JsonArray ?? new JsonArray()).Select(i => J.Int(i?["PollItemID"])).ToHashSet();
            var votes = Api.List(c).OfType<JsonObject>().Select(v => new JsonObject
            {
                ["PollItemID"] = J.Int(v["PollItemID"]),
                ["Content"] = J.Str(v["Content"])
            }).ToList();
            if (votes.Count == 0 || votes.Any(v => !items.Contains(J.Int(v["PollItemID"]))))
            {
                throw new ApiError(400, "votes must name items of this poll");
            }
            Replace(s.PollResults, "PollID", id, me, votes.Select(v => (JsonObject)v.DeepClone()));
            return Api.Ok(J.Array(votes));
        }

        /// <summary>
        /// Answers (EvaluationFormQuestionID and Answer) replace the user's earlier ones; every
        /// required question needs an answer.
        /// </summary>
        static IResult Evaluate(HttpContext c, Store s, int id)
        {
            var me = Api.Me(c);
            var form = s.EvaluationForms.Live(id) ?? throw Api.NotFound("evaluation form");
            var questions = (form.Data["EvaluationFormQuestions"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
            var answers = Api.List(c).OfType<JsonObject>().Select(a => new JsonObject
            {
                ["EvaluationFormQuestionID"] = J.Int(a["EvaluationFormQuestionID"]),
                ["Answer"] = J.Str(a["Answer"])
            }).ToList();
            var known = questions.Select(q => J.Int(q["EvaluationFormQuestionID"])).ToHashSet();
            var answered = answers.Where(a => !string.IsNullOrWhiteSpace(J.Str(a["Answer"])))
                .Select(a => J.Int(a["EvaluationFormQuestionID"])).ToHashSet();
            if (answers.Any(a => !known.Contains(J.Int(a["EvaluationFormQuestionID"]))))
            {
                throw new ApiError(400, "answers must name questions of this form");
            }
            var missing = questions.FirstOrDefault(q => J.Bool(q["IsRequired"]) && !answered.Contains(J.Int(q["EvaluationFormQuestionID"])));
            if (missing != null)
            {
                throw new ApiError(400, $"question {J.Int(missing["EvaluationFormQuestionID"])} needs an answer");
            }
            Replace(s.EvaluationResults, "EvaluationFormID", id, me, answers);
            return Api.Done;
        }

        /// <summary>
        /// One FeedbackResultViewModel or a list of them (FeedbackID, Answer1..5, AnswerCustom);
        /// each replaces the user's earlier answer to that feedback.
        /// </summary>
        static IResult SendFeedback(HttpContext c, Store s, int? id)
        {
            var me = Api.Me(c);
            var posted = Api.List(c).OfType<JsonObject>().ToList();
            var unknown = posted.Select(p => id ?? J.Int(p["FeedbackID"])).FirstOrDefault(f => s.Feedback.Live(f) == null, -1);
            if (posted.Count == 0)
            {
                throw new ApiError(400, "a feedback result is expected");
            }
            if (unknown != -1)
            {
                throw Api.NotFound($"feedback {unknown}");
            }
            foreach (var answer in posted)
            {
                var feedbackId = id ?? J.Int(answer["FeedbackID"]);
                var stored = (JsonObject)answer.DeepClone();
                stored.Remove("FeedbackResultID");
                Replace(s.FeedbackResults, "FeedbackID", feedbackId, me, new[] { stored });
            }
            return Api.Done;
        }
    }
}
