// Stands in for the conference server: request helpers shared by the endpoint files (body, user,
// query, JSON replies and errors).
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ConferenceServer
{
    /// <summary>
    /// Thrown by a handler to answer with a status code and {"error": message}.
    /// </summary>
    public sealed class ApiError : Exception
    {
        public readonly int Status;

        public ApiError(int status, string message) : base(message)
        {
            Status = status;
        }
    }

    public static class Api
    {
        public const string Conference = "/api/conference";

        /// <summary>
        /// The user of the request's bearer token, 0 without a valid one.
        /// </summary>
        public static int Uid(HttpContext c) => c.Items["uid"] is int uid ? uid : 0;

        /// <summary>
        /// The signed-in user; 401 without a valid bearer token.
        /// </summary>
        public static int Me(HttpContext c)
        {
            var uid = Uid(c);
            return uid != 0 ? uid : throw new ApiError(401, "invalid_token");
        }

        public static string Text(HttpContext c) => c.Items["body"] as string ?? "";

        public static JsonNode? Body(HttpContext c)
        {
            var text = Text(c);
            return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
        }

        public static JsonObject Object(HttpContext c) => Body(c) as JsonObject ?? throw new ApiError(400, "a JSON object is expected");

        public static JsonArray List(HttpContext c)
        {
            return Body(c) switch
            {
                JsonArray a => a,
                JsonObject o => new JsonArray(o),
                _ => throw new ApiError(400, "a JSON array is expected")
            };
        }

        public static string? String(HttpContext c) => J.Str(Body(c));

        public static long? Since(HttpContext c) => Long(c, "lastChange");

        public static long? Long(HttpContext c, string name)
        {
            var text = c.Request.Query[name].ToString();
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            return long.TryParse(text, out var value) ? value : throw new ApiError(400, $"{name} must be a number");
        }

        public static ApiError NotFound(string what) => new ApiError(404, what + " not found");

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static IResult Ok(object? value)
        {
            return Results.Text(JsonSerializer.Serialize(value, Options), "application/json");
        }

        public static IResult Done => Ok(true);
    }
}
