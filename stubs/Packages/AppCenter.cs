// Plain stand-in for Microsoft.AppCenter, a crash-reporting service that NuGet does not serve
// here: nothing is sent anywhere; TrackError writes the error to standard error.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) { }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var props = properties == null ? "" : string.Join(" ", properties.Select(p => p.Key + "=" + p.Value));
            Console.Error.WriteLine("TrackError: " + exception.Message + " " + props);
        }
    }
}
