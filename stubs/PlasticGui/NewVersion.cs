// Stand-in for the maker's PlasticGui new-version logic: the check for a newer version against the
// web services (the stand-in store), its cached result, the texts the dialog shows, and the
// tray's notifications, download and upgrade.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Avalonia.Threading;

using AppUiFramework.Threading;

using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Responses;
using Codice.LogWrapper;
using Codice.Utils;
using StandInServer;

namespace PlasticGui.NewVersion
{
    public interface INewVersionNotify
    {
        /// <summary>
        /// A null response means there is no newer version.
        /// </summary>
        void OnNewVersion(NewVersionResponse newVersion, bool isNewVersionDownloaded);
    }

    /// <summary>
    /// Tells the tray about the newest version and runs its download and upgrade. The download is
    /// a plain stand-in: the package file that the store names for the newest version is copied
    /// into the user config folder in steps; the upgrade runs no installer, it only closes the
    /// program.
    /// </summary>
    public class NewVersionNotificationLogic : INewVersionNotify, IDisposable
    {
        public interface IPushNotification
        {
            void ShowForUpdate();
            void ShowForInstall(Action installNewVersionAction);
            void Hide();
            void NotifyDownloadNewVersionStarted();
        }

        public interface IDownloadNewVersionBar
        {
            bool IsVisible { get; set; }
            void ShowError(string text);
            void UpdateProgressText(string progressText, bool isFinishedDownloading);
            void UpdateProgressPercentage(int progressPercentage);
            void ShowRestartAndUpgradeButton();
            void Reset();
            void SetNewVersionNotificationLogic(NewVersionNotificationLogic newVersionNotificationLogic);
        }

        public interface IApplicationCloser
        {
            bool Close();
        }

        public NewVersionNotificationLogic(
            IPushNotification pushNotification,
            IDownloadNewVersionBar downloadNewVersionBar,
            IApplicationCloser applicationCloser,
            NewVersionUpdater.INewVersionUpdater newVersionUpdater)
        {
            mPushNotification = pushNotification;
            mDownloadNewVersionBar = downloadNewVersionBar;
            mApplicationCloser = applicationCloser;
            mNewVersionUpdater = newVersionUpdater;

            mDownloadNewVersionBar?.SetNewVersionNotificationLogic(this);
            mNewVersionUpdater.RegisterNotify(this);
        }

        /// <summary>
        /// Supported when the store's newest version names a package file that the store holds.
        /// </summary>
        public static bool IsAutoUpgradeSupported()
        {
            return File.Exists(GetPackageFile(new PlasticWebRestApi().GetLastVersion()));
        }

        void INewVersionNotify.OnNewVersion(NewVersionResponse newVersion, bool isNewVersionDownloaded)
        {
            if (mDownloadedFile != null)
                mPushNotification.ShowForInstall(RestartAndUpgrade);
            else if (newVersion != null)
                mPushNotification.ShowForUpdate();
            else
                mPushNotification.Hide();
        }

        /// <summary>
        /// Copies the package in steps on a background thread; each step reports to the download
        /// bar on the UI thread. Once copied, the install is offered.
        /// </summary>
        public void DownloadNewVersion()
        {
            string package = GetPackageFile(mNewVersionUpdater.GetCachedNewVersion() ??
                new PlasticWebRestApi().GetLastVersion());

            if (!File.Exists(package))
                throw new NotSupportedException("Automatic upgrade is not supported.");

            CancelDownload();
            CancellationTokenSource cancel = mDownloadCancel = new CancellationTokenSource();
            string target = Path.Combine(UserConfigFolder.GetSubFolder("downloads"), Path.GetFileName(package));

            if (mDownloadNewVersionBar != null)
            {
                mDownloadNewVersionBar.Reset();
                mDownloadNewVersionBar.IsVisible = true;
            }

            mPushNotification.NotifyDownloadNewVersionStarted();

            Task.Run(() => CopyInSteps(package, target, cancel.Token)).ContinueWith(task =>
                Dispatcher.UIThread.Post(() => EndDownload(task, target, cancel.Token)));
        }

        public void CancelDownload()
        {
            mDownloadCancel?.Cancel();
            mDownloadCancel = null;
        }

        /// <summary>
        /// No installer runs: the downloaded package is only logged, and the program is closed.
        /// </summary>
        public void RestartAndUpgrade()
        {
            mLog.InfoFormat("Restart and upgrade with {0}", mDownloadedFile);
            mApplicationCloser.Close();
        }

        public void Dispose()
        {
            CancelDownload();
            mNewVersionUpdater.UnregisterNotify(this);
        }

        void CopyInSteps(string package, string target, CancellationToken cancel)
        {
            byte[] content = File.ReadAllBytes(package);

            using (FileStream output = File.Create(target))
            {
                for (int step = 1; step <= DOWNLOAD_STEPS; step++)
                {
                    cancel.ThrowIfCancellationRequested();

                    int from = content.Length * (step - 1) / DOWNLOAD_STEPS;
                    output.Write(content, from, content.Length * step / DOWNLOAD_STEPS - from);

                    int percentage = 100 * step / DOWNLOAD_STEPS;
                    Dispatcher.UIThread.Post(() =>
                    {
                        if (!cancel.IsCancellationRequested)
                            mDownloadNewVersionBar?.UpdateProgressPercentage(percentage);
                    });

                    Thread.Sleep(DOWNLOAD_STEP_MS);
                }
            }
        }

        void EndDownload(Task download, string target, CancellationToken cancel)
        {
            if (cancel.IsCancellationRequested)
            {
                File.Delete(target);

                if (mDownloadNewVersionBar != null)
                    mDownloadNewVersionBar.IsVisible = false;
                return;
            }

            if (download.IsFaulted)
            {
                mLog.ErrorFormat("The download failed: {0}", download.Exception.InnerException.Message);
                mDownloadNewVersionBar?.ShowError(download.Exception.InnerException.Message);
                return;
            }

            mDownloadedFile = target;
            mDownloadNewVersionBar?.UpdateProgressText("Update downloaded", true);
            mDownloadNewVersionBar?.ShowRestartAndUpgradeButton();
            mPushNotification.ShowForInstall(RestartAndUpgrade);
        }

        static string GetPackageFile(NewVersionResponse newVersion)
        {
            return string.IsNullOrEmpty(newVersion?.Package) ? null : StandInStore.GetPath(newVersion.Package);
        }

        string mDownloadedFile;
        CancellationTokenSource mDownloadCancel;

        readonly IPushNotification mPushNotification;
        readonly IDownloadNewVersionBar mDownloadNewVersionBar;
        readonly IApplicationCloser mApplicationCloser;
        readonly NewVersionUpdater.INewVersionUpdater mNewVersionUpdater;

        const int DOWNLOAD_STEPS = 20;
        const int DOWNLOAD_STEP_MS = 100;

        static readonly ILog mLog = LogManager.GetLogger("NewVersionNotificationLogic");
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

    /// <summary>
    /// Checks the web services for a newer version: once when started, then periodically on the
    /// builder's timer.
    /// </summary>
    public class NewVersionUpdater : NewVersionUpdater.INewVersionUpdater
    {
        public interface INewVersionUpdater
        {
            NewVersionResponse GetCachedNewVersion();
            void RegisterNotify(INewVersionNotify notify);
            void UnregisterNotify(INewVersionNotify notify);
            void CheckNewVersion(CancellationToken cancellationToken);
            void Start();
            void Dispose();
        }

        public NewVersionUpdater(IPlasticWebRestApi restApi)
        {
            mRestApi = restApi;
        }

        public NewVersionUpdater(IPlasticWebRestApi restApi, PlasticTimerBuilder timerBuilder)
            : this(restApi)
        {
            mTimerBuilder = timerBuilder;
        }

        public void Start()
        {
            CheckNewVersion(mStop.Token);

            if (mTimerBuilder == null)
                return;

            mTimer = mTimerBuilder.Build(CHECK_PERIOD_MS);
            mTimer.Tick += (sender, e) => CheckNewVersion(mStop.Token);
            mTimer.Start();
        }

        public void Dispose()
        {
            mStop.Cancel();
            mTimer?.Stop();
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

        PlasticDispatcherTimer mTimer;
        readonly PlasticTimerBuilder mTimerBuilder;
        readonly CancellationTokenSource mStop = new CancellationTokenSource();

        readonly List<INewVersionNotify> mNotifies = new List<INewVersionNotify>();
        readonly IPlasticWebRestApi mRestApi;

        const int CHECK_PERIOD_MS = 60 * 60 * 1000;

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
    public static class GetEventCloudOrganization
    {
        /// <summary>
        /// The events of the program are not tied to an organization.
        /// </summary>
        public static string Default()
        {
            return string.Empty;
        }

        /// <summary>
        /// The organization a user's event is told under.
        /// </summary>
        public static string FromData(string user, string organization)
        {
            return organization;
        }
    }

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
