using Newtonsoft.Json;

namespace Conference.Shared.Infrastructure
{
    /// <summary>
    /// Base of every stored model: ID is the local auto-increment key; IsDirty marks a local change
    /// not yet sent to the server, IsDeleted a local delete waiting for it.
    /// </summary>
    public abstract class BaseEntity
    {
        [JsonIgnore]
        public int ID { get; set; }

        [JsonIgnore]
        public bool IsDirty { get; set; }

        [JsonIgnore]
        public bool IsDeleted { get; set; }
    }
}
