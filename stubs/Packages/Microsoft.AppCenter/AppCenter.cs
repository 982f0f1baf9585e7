// Stand-in for the Microsoft.AppCenter analytics and crash service (not served here): what it is
// given is written to the log (standard error) instead of being sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Console.Error.WriteLine($"AppCenter: started {string.Join(", ", services.Select(x => x.Name))}");
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name)
        {
            Console.Error.WriteLine($"AppCenter: event {name}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var details = properties == null ? "" : " " + string.Join(", ", properties.Select(x => $"{x.Key}={x.Value}"));
            Console.Error.WriteLine($"AppCenter: error {exception.GetType().Name}: {exception.Message}{details}");
        }
    }
}
