// Stand-in for the Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes
// packages: AppCenter.Start(secret, services), the Analytics and Crashes service types, and
// Crashes.TrackError. Nothing is sent anywhere; a tracked error is written to standard error.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// There is no service to connect to, so starting records nothing; the services passed
        /// are the types below.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var text = new System.Text.StringBuilder("Tracked error: ").Append(exception);
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    text.AppendLine().Append("  ").Append(property.Key).Append(" = ").Append(property.Value);
                }
            }
            Console.Error.WriteLine(text.ToString());
        }
    }
}
