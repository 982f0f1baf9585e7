namespace Conference.Shared.Helpers
{
    /// <summary>
    /// The app's JSON reading, over Newtonsoft.Json.
    /// </summary>
    public static class JsonConvert
    {
        public static T DeserializeObject<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }
    }
}
