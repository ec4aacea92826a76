// Stand-in for the Xamarin.Essentials package (the package itself throws
// NotImplementedInReferenceAssemblyException for every call on this platform): Launcher.OpenAsync
// and VersionTracking. The launcher hands the address to the phone stand-in through OpenRequested;
// version tracking keeps the versions and builds seen in the Plugin.Settings store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Plugin.Settings;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>
        /// Raised with the address to open; the phone stand-in shows it.
        /// </summary>
        public static event Action<string> OpenRequested;

        public static Task OpenAsync(Uri uri)
        {
            OpenRequested?.Invoke(uri.ToString());
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// The app's version and build are those of the program that was started (the phone stand-in
    /// plays the installed app package). On first use the current version and build are added to
    /// the end of their trails in the settings store.
    /// </summary>
    public static class VersionTracking
    {
        const string versionsKey = "VersionTracking.Versions";
        const string buildsKey = "VersionTracking.Builds";
        const char separator = '|';

        static readonly Assembly app = Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly;
        static readonly List<string> versions;
        static readonly List<string> builds;

        static VersionTracking()
        {
            var settings = CrossSettings.Current;
            string storedVersions = settings.GetValueOrDefault(versionsKey, (string)null);
            string storedBuilds = settings.GetValueOrDefault(buildsKey, (string)null);

            IsFirstLaunchEver = storedVersions == null || storedBuilds == null;
            versions = Split(storedVersions);
            builds = Split(storedBuilds);

            if (MoveToEnd(versions, CurrentVersion))
            {
                settings.AddOrUpdateValue(versionsKey, string.Join(separator.ToString(), versions));
            }
            IsFirstLaunchForCurrentBuild = MoveToEnd(builds, CurrentBuild);
            if (IsFirstLaunchForCurrentBuild)
            {
                settings.AddOrUpdateValue(buildsKey, string.Join(separator.ToString(), builds));
            }
        }

        static List<string> Split(string stored)
        {
            return string.IsNullOrEmpty(stored) ? new List<string>() : stored.Split(separator).ToList();
        }

        /// <summary>
        /// True when the value was not already the last one launched, so the trail changed.
        /// </summary>
        static bool MoveToEnd(List<string> trail, string value)
        {
            if (trail.Count > 0 && trail[trail.Count - 1] == value)
            {
                return false;
            }
            trail.Remove(value);
            trail.Add(value);
            return true;
        }

        public static bool IsFirstLaunchEver { get; }

        public static bool IsFirstLaunchForCurrentBuild { get; }

        public static string CurrentVersion
        {
            get
            {
                var informational = app.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                return string.IsNullOrEmpty(informational) ? app.GetName().Version.ToString() : informational.Split('+')[0];
            }
        }

        public static string CurrentBuild
        {
            get { return app.GetName().Version.ToString(); }
        }

        /// <summary>
        /// The build launched before the current one; null when there was none.
        /// </summary>
        public static string PreviousBuild
        {
            get { return builds.Count >= 2 ? builds[builds.Count - 2] : null; }
        }
    }
}
