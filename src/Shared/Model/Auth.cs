/*
 * Entity that holds an access token string and a refresh token string.
 */
using Conference.Shared.Infrastructure;
using Newtonsoft.Json;

namespace Conference.Shared.Model
{
    public class Auth : BaseEntity
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }
    }
}
