// Stand-in for the maker's PlasticGui new-version logic: the check for a newer version against the
// web services (the stand-in store), its cached result and the texts the dialog shows.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Avalonia.Threading;

using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Responses;
using Codice.LogWrapper;

namespace PlasticGui.NewVersion
{
    public interface INewVersionNotify
    {
        /// <summary>
        /// A null response means there is no newer version.
        /// </summary>
        void OnNewVersion(NewVersionResponse newVersion, bool isNewVersionDownloaded);
    }

    public class NewVersionNotificationLogic
    {
        /// <summary>
        /// The stand-in has no installer to download and run, so a new version is always fetched
        /// through its download link.
        /// </summary>
        public static bool IsAutoUpgradeSupported()
        {
            return false;
        }

        public void DownloadNewVersion()
        {
            throw new NotSupportedException("Automatic upgrade is not supported.");
        }
    }

    public static class NewVersionTextParameters
    {
        public static void AddTextParameters(Dictionary<string, string> parameters, NewVersionResponse newVersion)
        {
            parameters["version"] = newVersion.Version;
            parameters["releaseDate"] = newVersion.ReleaseDate ?? string.Empty;
            parameters["versionsBehind"] = "installed " + RunningVersion.Get();
            parameters["releaseNotes"] = newVersion.ReleaseNotes ?? string.Empty;
            parameters["releaseNotesLink"] = newVersion.ReleaseNotesLink ?? string.Empty;
        }
    }

    static class RunningVersion
    {
        /// <summary>
        /// The version of the running program.
        /// </summary>
        public static Version Get()
        {
            return Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
        }
    }
}

namespace PlasticGui.NewVersion.NewVersionUpdater
{
    public interface INewVersionUpdater
    {
        NewVersionResponse GetCachedNewVersion();
        void RegisterNotify(INewVersionNotify notify);
        void UnregisterNotify(INewVersionNotify notify);
        void CheckNewVersion(CancellationToken cancellationToken);
    }

    public class NewVersionUpdater : INewVersionUpdater
    {
        public NewVersionUpdater(IPlasticWebRestApi restApi)
        {
            mRestApi = restApi;
        }

        /// <summary>
        /// The newer version that the last check found, or null.
        /// </summary>
        public NewVersionResponse GetCachedNewVersion()
        {
            return mCachedNewVersion;
        }

        public void RegisterNotify(INewVersionNotify notify)
        {
            if (!mNotifies.Contains(notify))
                mNotifies.Add(notify);
        }

        public void UnregisterNotify(INewVersionNotify notify)
        {
            mNotifies.Remove(notify);
        }

        /// <summary>
        /// Asks the web services on a background thread and tells the registered notifies on the
        /// UI thread, unless the check was cancelled meanwhile. A failed check is only logged.
        /// </summary>
        public void CheckNewVersion(CancellationToken cancellationToken)
        {
            Task.Run(() => GetNewerVersion(mRestApi.GetLastVersion())).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    mLog.ErrorFormat("The new version check failed: {0}", task.Exception.InnerException.Message);
                    return;
                }

                Dispatcher.UIThread.Post(() =>
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    mCachedNewVersion = task.Result;

                    foreach (INewVersionNotify notify in mNotifies.ToArray())
                        notify.OnNewVersion(task.Result, false);
                });
            });
        }

        static NewVersionResponse GetNewerVersion(NewVersionResponse lastVersion)
        {
            if (lastVersion == null || !Version.TryParse(lastVersion.Version, out Version version))
                return null;

            return version > RunningVersion.Get() ? lastVersion : null;
        }

        NewVersionResponse mCachedNewVersion;

        readonly List<INewVersionNotify> mNotifies = new List<INewVersionNotify>();
        readonly IPlasticWebRestApi mRestApi;

        static readonly ILog mLog = LogManager.GetLogger("NewVersionUpdater");
    }
}

namespace PlasticGui.WorkspaceWindow.NotificationBar
{
    public interface INotificationBar
    {
        void CleanActions();
    }
}

namespace PlasticGui.EventTracking
{
    public static class GetCloudOrganization
    {
        /// <summary>
        /// The organization usage events are told under: the organization itself.
        /// </summary>
        public static string FromOrganizationInfo(string organization, string server, bool isCloud)
        {
            return organization;
        }
    }
}

namespace Codice.Client.Common.EventTracking
{
    public static class GetEventCloudOrganization
    {
        /// <summary>
        /// The events of the program are not tied to an organization.
        /// </summary>
        public static string Default()
        {
            return string.Empty;
        }
    }
}
