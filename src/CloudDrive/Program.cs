/*
 * Starts the application. It sets up message boxes, the user config folder and workspace file
 * locations, runs upgrades of older config files and configures logging. Then it runs the Avalonia
 * desktop app until that exits. The order matters, because the upgrades and the log config lookup
 * read paths from the user config folder, which is set first from --configfolder. Unhandled
 * exceptions and assembly loads are hooked for logging only while the app runs.
 */
using System;
using System.IO;
using System.Reflection;

using Avalonia;

using PlasticAvalonia;
using PlasticAvalonia.Configuration;

using AppUiFramework.Theme;

using Codice.Client.Common;
using Codice.CM.WorkspaceServer;
using Codice.Utils;
using Codice.LogWrapper;
using CloudDrive.Startup;
using PlasticGui;

using PlasticAvalonia.Ui;

namespace CloudDrive
{
    class Program
    {
        public static void Main(string[] args)
        {
            var timer = TraceTimer.Create("Startup");

            timer.Add("Init GuiMessage", () =>
                GuiMessage.Initialize(
                    new PlasticGuiMessage(null),
                    "BranoMex"));

            // Read straight from args, because the folder must be known before any path inside it
            // is resolved.
            UserConfigFolder.Initialize(GetUserConfigFolder(args));

            ClientConfig.UseCloudDriveWorkingDir();

            WorkspacesFile.SetName(Constants.CLOUD_DRIVE_WORKSPACES_FILE);

            // Needs both the config folder and the new workspaces file name, so it runs after both
            // are set.
            UpgradeCloudDriveWorkspacesFile.TryToUpgrade();

            string workspaceConfigDir = UserConfigFolder.GetSubFolder(
                "wkspaces");

            WorkspaceConfigFile.EnableWorkspaceMetadataOutsideWorkspaceFolder(
                workspaceConfigDir);

            // When the old metadata folder name is still in use, the folder is renamed to the
            // drive's own name and the client config is pointed at it.
            if (UpgradeWorkspaceMetadataFolderName.NeedsUpgrade())
            {
                string newWorkspaceMetadataFolderName = Constants.CLOUD_DRIVE_WK_CONFIG_DIR;

                UpgradeWorkspaceMetadataFolderName.Upgrade(
                    newWorkspaceMetadataFolderName,
                    workspaceConfigDir);

                ClientConfig.Get().GetClientConfigData().
                    CloudDriveWkConfigDir = newWorkspaceMetadataFolderName;
            }

            // Runs after the config folder is set, because the log config may be read from that
            // folder or written into it.
            timer.Add("Init Logging", () =>
                ConfigureLogging());

            AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;
            AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;

            try
            {
                if (PlatformIdentifier.IsMac())
                    MacOsAppNap.Disable(MacOsApp.GetFolderPath());

                // Blocks until the desktop app shuts down. The finally block then unhooks both
                // handlers.
                AppBuilder
                    .Configure<App>()
                    .UsePlatformDetect()
                    .LogToTrace()
                    .StartWithClassicDesktopLifetime(args);
            }
            finally
            {
                AppDomain.CurrentDomain.UnhandledException -= HandleUnhandledException;
                AppDomain.CurrentDomain.AssemblyLoad -= CurrentDomain_AssemblyLoad;
            }
        }

        static void HandleUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // IsTerminating is logged before the exception goes to the shared handler.
            mLog.ErrorFormat("The runtime is terminating [{0}]", args.IsTerminating);

            PlasticExceptionHandler.HandleException(
                (Exception)args.ExceptionObject);
        }

        static void CurrentDomain_AssemblyLoad(
            object sender, AssemblyLoadEventArgs args)
        {
            // Does nothing unless debug logging is on, which also covers loads that happen before
            // logging is configured.
            if (mLog == null || !mLog.IsDebugEnabled())
                return;

            // Checked before Location is read, because Location throws for dynamic assemblies. An
            // empty Location means there is no file to measure.
            if (args.LoadedAssembly.IsDynamic)
                return;

            if (string.IsNullOrEmpty(args.LoadedAssembly.Location))
                return;

            try
            {
                string message = string.Format(
                    "Loaded assembly {0}", args.LoadedAssembly.Location);

                FileInfo info = new FileInfo(args.LoadedAssembly.Location);

                if (info.Exists)
                    message += string.Format("({0})",
                        Codice.Client.Common.SizeConverter.ConvertToSizeString(info.Length));

                mLog.Debug(message);
            }
            catch (Exception ex)
            {
                // A failure while logging is reported at debug level and never interrupts the
                // load.
                mLog.DebugFormat(
                    "Error logging the loaded assembly '{0}' {1}",
                    args.LoadedAssembly.Location, ex.Message);

                mLog.DebugFormat("Stack trace: {0}", ex.StackTrace);
            }
        }

        static void ConfigureLogging()
        {
            // Failures are swallowed, so a bad log config never stops startup.
            try
            {
                string branomexConfFile = GetLogConfigFile(
                    string.Format("{0}.log.conf", "branomex"));

                Configurator.Configure(branomexConfFile);

                mLog.InfoFormat(
                    string.Format(
                        "{0} version: {1}",
                        AppDomain.CurrentDomain.FriendlyName,
                        Assembly.GetExecutingAssembly().GetName().Version)
                );
            }
            catch { }
        }

        /// <summary>
        /// A copy next to the executable wins, for example &lt;app&gt;/branomex.log.conf. Otherwise
        /// the copy in the user config folder is used, and it is written with defaults the first
        /// time.
        /// </summary>
        static string GetLogConfigFile(string configfile)
        {
            string appPath = Path.Combine(ApplicationLocation.GetAppPath(), configfile);
            if (File.Exists(appPath))
                return appPath;

            string configFile = UserConfigFolder.GetConfigFile(configfile);
            if (!File.Exists(configFile))
                WriteLogConfiguration.To(
                    configFile,
                    "branomex",
                    "branomex");

            return configFile;
        }

        static string GetUserConfigFolder(string[] args)
        {
            foreach (string arg in args)
            {
                // Only the first "--configfolder=" is used, and its value may be empty. The
                // default is the relative name "branomex".
                if (arg.StartsWith(CONFIG_FOLDER_ARG))
                {
                    string value = arg.Substring(CONFIG_FOLDER_ARG.Length);
                    Console.WriteLine("Using custom config folder: '" + value + "'.");
                    return value;
                }
            }

            return "branomex";
        }

        const string CONFIG_FOLDER_ARG = "--configfolder=";

        static readonly ILog mLog = LogManager.GetLogger("Program");
    }
}
